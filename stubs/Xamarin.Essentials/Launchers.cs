// Stand-in for Xamarin.Essentials' Launcher, Email, Share, PhoneDialer and Map: each writes what
// was asked to the console, one line per call.
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        public static Task OpenAsync(Uri uri) => OpenAsync(uri.ToString());

        /// <summary>
        /// Unlike Xamarin.Essentials, which throws ArgumentNullException for a null or blank uri,
        /// this stub prints whatever string it gets.
        /// </summary>
        public static Task OpenAsync(string uri)
        {
            Console.WriteLine($"[launcher] open {uri}");
            return Task.CompletedTask;
        }
    }

    public static class Email
    {
        public static Task ComposeAsync(string subject, string body, params string[] to)
        {
            Console.WriteLine($"[email] to {string.Join(", ", to)} subject \"{subject}\" body \"{body}\"");
            return Task.CompletedTask;
        }
    }

    public static class PhoneDialer
    {
        public static void Open(string number) => Console.WriteLine($"[dialer] call {number}");
    }

    public class ShareTextRequest
    {
        public string Text { get; set; }
    }

    public static class Share
    {
        public static Task RequestAsync(ShareTextRequest request)
        {
            Console.WriteLine($"[share] {request.Text}");
            return Task.CompletedTask;
        }
    }

    public enum NavigationMode
    {
        Default = 1
    }

    public class MapLaunchOptions
    {
        public string Name { get; set; }
        public NavigationMode NavigationMode { get; set; }
    }

    public static class Map
    {
        public static Task OpenAsync(double latitude, double longitude, MapLaunchOptions options)
        {
            Console.WriteLine($"[map] open {latitude.ToString(CultureInfo.InvariantCulture)},{longitude.ToString(CultureInfo.InvariantCulture)} \"{options.Name}\" {options.NavigationMode}");
            return Task.CompletedTask;
        }
    }
}
