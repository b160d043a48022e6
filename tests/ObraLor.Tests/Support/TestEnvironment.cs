using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;

namespace ObraLor.Tests.Support
{
    /// <summary>
    /// Runs before any test: the device's state, the caches, the backend's working data and the
    /// replacement stores all go to a fresh folder of this run, the stores seeded with stubs/Data
    /// whose addresses of the local server (127.0.0.1:5080) name this run's Port instead.
    /// </summary>
    static class TestEnvironment
    {
        public static string Root { get; private set; }

        public static string Checkout { get; private set; }

        public static string Stores { get; private set; }

        /// <summary>A free port for this run's BackendServer.</summary>
        public static int Port { get; private set; }

        [ModuleInitializer]
        internal static void Init()
        {
            Root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ObraLor.Tests." + Guid.NewGuid().ToString("N"))).FullName;
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "ObraLor.sln"))) dir = dir.Parent;
            Checkout = dir.FullName;
            // Created: GetFolderPath(LocalApplicationData) gives "" for a folder that does not exist,
            // and the caches would then go to the working folder, kept from run to run.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateDirectory(Path.Combine(Root, "local")).FullName);
            Environment.SetEnvironmentVariable("OBRALOR_DATA", Path.Combine(Root, "device"));
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Stores = CopyOf(Path.Combine(Checkout, "stubs", "Data"), "stores");
            foreach (var file in Directory.GetFiles(Stores, "*.json", SearchOption.AllDirectories))
                File.WriteAllText(file, File.ReadAllText(file).Replace("127.0.0.1:5080", "127.0.0.1:" + Port));
            Environment.SetEnvironmentVariable("OBRALOR_STORES", Stores);
            Environment.SetEnvironmentVariable("OBRALOR_BACKEND_DATA", Path.Combine(Root, "backend"));
            Environment.SetEnvironmentVariable("OBRALOR_RESOURCES", $"http://127.0.0.1:{Port}/resources/");
            // Loaded first, as on the phone: Xamarin.Forms' DependencyService reads the [Dependency]
            // registrations of the assemblies loaded at its first use, whichever test that is.
            _ = typeof(ObraLor.App).Assembly;
        }

        /// <summary>A copy of a folder under this run's root.</summary>
        public static string CopyOf(string source, string name)
        {
            var target = Path.Combine(Root, name);
            Directory.CreateDirectory(target);
            if (Directory.Exists(source))
                foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
                {
                    var to = Path.Combine(target, Path.GetRelativePath(source, file));
                    Directory.CreateDirectory(Path.GetDirectoryName(to));
                    File.Copy(file, to);
                }
            return target;
        }
    }
}
