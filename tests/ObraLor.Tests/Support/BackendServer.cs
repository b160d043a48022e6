/*
 * Starts the stub backend as a child dotnet process the first time Url is read, then polls it
 * until it serves a resource file. The Lazy makes that start happen once per run, however many
 * tests read Url. Reading Url blocks until the server answers, or throws if it never does.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading;

namespace ObraLor.Tests.Support
{
    /// <summary>
    /// The replacement REST server (stubs/Backend, built beside the tests), started once per test run
    /// on TestEnvironment's port with this run's stores and backend data, and stopped when the run ends.
    /// </summary>
    static class BackendServer
    {
        static readonly Lazy<string> url = new Lazy<string>(Start);

        public static string Url => url.Value;

        static string Start()
        {
            var url = $"http://127.0.0.1:{TestEnvironment.Port}/";
            // The test build's output path relative to the test project is reused under
            // stubs/Backend, so the backend comes from the matching build folder.
            var build = Path.GetRelativePath(Path.Combine(TestEnvironment.Checkout, "tests", "ObraLor.Tests"), AppContext.BaseDirectory);
            var start = new ProcessStartInfo("dotnet") { UseShellExecute = false };
            start.ArgumentList.Add(Path.Combine(TestEnvironment.Checkout, "stubs", "Backend", build, "Backend.dll"));
            start.ArgumentList.Add("--urls");
            start.ArgumentList.Add(url);
            start.Environment["OBRALOR_STORES"] = TestEnvironment.Stores;
            start.Environment["Logging__LogLevel__Default"] = "Warning";
            var process = Process.Start(start);
            // Killed when the test process exits, so the server does not outlive the run.
            AppDomain.CurrentDomain.ProcessExit += (_, _) => process.Kill();

            using var client = new HttpClient();
            // Up to 101 tries 200 ms apart, about 20 s. At try 100, or once the process has
            // exited, the filter stops catching and the error leaves Url.
            for (var tries = 0; ; tries++)
            {
                try
                {
                    // A fetched resource file shows that the server is listening and serving its
                    // stores.
                    client.GetStringAsync(url + "resources/citypositions.metadata.json").Wait();
                    return url;
                }
                catch (AggregateException) when (tries < 100 && !process.HasExited)
                {
                    Thread.Sleep(200);
                }
            }
        }
    }
}
