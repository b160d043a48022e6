// Stand-in for Microsoft.AppCenter, Microsoft.AppCenter.Analytics and Microsoft.AppCenter.Crashes:
// nothing is sent to App Center; the start, each event and each error are written to the console.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        /// <summary>
        /// The app secret is ignored in this stub, whereas the real AppCenter.Start uses it to
        /// configure the SDK for that App Center app.
        /// </summary>
        public static void Start(string appSecret, params Type[] services) =>
            Console.WriteLine($"[AppCenter] start: {string.Join(", ", services.Select(s => s.Name))}");

        internal static string Format(IDictionary<string, string> properties) =>
            properties == null ? "" : " {" + string.Join(", ", properties.Select(p => $"{p.Key}={p.Value}")) + "}";
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null) =>
            Console.WriteLine($"[AppCenter] event: {name}{AppCenter.Format(properties)}");
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null) =>
            Console.WriteLine($"[AppCenter] error: {exception?.GetType().Name}: {exception?.Message}{AppCenter.Format(properties)}");
    }
}
