using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using ObraLor.DTOs;
using ObraLor.Host;
using ObraLor.Resources;
using ObraLor.Services;
using RenraLin.Cache.Abstractions;
using ObraLor.ViewModels;
using RenraLin.ViewModels;
using Xamarin.Essentials;
using Xunit;

namespace ObraLor.Tests.Support
{
    /// <summary>Starts the app on its main screen, waits on the UI loop for what a test expects and answers its alerts.</summary>
    static class AppDriver
    {
        static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);

        public static Session Start(out MainViewModel main, int towns = 5)
        {
            _ = BackendServer.Url;
            var p = new HeadlessPlatform();
            p.Start(() => new ObraLor.App());
            Until(p, () => p.CurrentPage.BindingContext is MainViewModel { FavItems: { } } m && m.LocationList?.Count == towns);
            main = (MainViewModel)p.CurrentPage.BindingContext;
            return new Session(p);
        }

        /// <summary>
        /// The app, then its platform: the app sleeps until its banner (a static the apps of later
        /// tests share) has stopped, so the banner's loop is not left on a loop nobody pumps.
        /// </summary>
        public sealed class Session : IDisposable
        {
            public Session(HeadlessPlatform platform) => Platform = platform;

            public HeadlessPlatform Platform { get; }

            public void Dispose()
            {
                Platform.App.SendSleep();
                Platform.Loop.RunUntil(() => !SynoRioResources.Banner.IsRunning, TimeSpan.FromSeconds(5));
                Platform.Dispose();
            }
        }

        public static void Until(HeadlessPlatform p, Func<bool> condition) =>
            Assert.True(p.Loop.RunUntil(condition, Wait));

        /// <summary>The task's result, the UI loop running meanwhile (the app's awaits come back to it).</summary>
        public static T Run<T>(HeadlessPlatform p, Task<T> task)
        {
            Run(p, (Task)task);
            return task.Result;
        }

        public static void Run(HeadlessPlatform p, Task task) => Until(p, () => task.IsCompleted);

        /// <summary>Waits for the next alert and gives it, unanswered.</summary>
        public static Dialog NextAlert(HeadlessPlatform p)
        {
            Until(p, () => p.Pending != null);
            return p.Pending;
        }

        /// <summary>Waits for the next alert, answers it (with its last option unless told) and gives its title and message.</summary>
        public static (string Title, string Message) Alert(HeadlessPlatform p, string answer = null)
        {
            var dialog = NextAlert(p);
            p.Answer(answer ?? dialog.Options[^1]);
            return (dialog.Title, dialog.Message);
        }

        /// <summary>Waits for the next alert, checks its message, answers it and checks no other follows.</summary>
        public static void AnswerOnly(HeadlessPlatform p, string message)
        {
            Assert.Equal(message, NextAlert(p).Message);
            p.Answer(p.Pending.Options[0]);
            p.Loop.RunFor(TimeSpan.FromSeconds(1));
            Assert.Null(p.Pending);
        }

        /// <summary>Runs the action with the console captured, and gives what was written.</summary>
        public static string Printed(Action action)
        {
            using var output = new ConsoleOutput();
            action();
            return output.ToString();
        }

        public static SynoRioNavigationContext Context(HeadlessPlatform p) =>
            (SynoRioNavigationContext)((BaseViewModel)p.CurrentPage.BindingContext).NavigationContext;

        /// <summary>
        /// Edits the app's config in this run's stores until disposed; the app's cache of it
        /// (its keys) is emptied both ways, so the app reads the edit.
        /// </summary>
        public static IDisposable Config(Action<JsonNode> edit, params string[] cacheKeys)
        {
            var file = Path.Combine(TestEnvironment.Stores, "firebase", "spots-realtime-db.example", "config.json");
            var original = File.ReadAllText(file);
            var config = JsonNode.Parse(original);
            edit(config);
            File.WriteAllText(file, config.ToJsonString());
            DIService.Instance.Get<ICacheService>().Clear(cacheKeys);
            return new Restore(() =>
            {
                File.WriteAllText(file, original);
                DIService.Instance.Get<ICacheService>().Clear(cacheKeys);
            });
        }

        public sealed class Restore : IDisposable
        {
            readonly Action _restore;
            public Restore(Action restore) => _restore = restore;
            public void Dispose() => _restore();
        }

        /// <summary>No favourites and no permission or first-time flags: the device as new.</summary>
        public static void ResetFavourites()
        {
            foreach (var key in new[] { "Favs", "FavPermissionsChecked", "FavAddFirstTimeChecked" })
                Preferences.Remove(key);
        }
    }

    /// <summary>The console captured from its making until disposed: ToString gives what was written meanwhile.</summary>
    public sealed class ConsoleOutput : IDisposable
    {
        readonly TextWriter previous = Console.Out;
        readonly StringWriter output = new StringWriter();

        public ConsoleOutput() => Console.SetOut(TextWriter.Synchronized(output));

        public override string ToString() => output.ToString();

        public void Dispose() => Console.SetOut(previous);
    }

    /// <summary>
    /// A test of the app's screens: the replacement server is up, the console is captured for the
    /// test (what the platform prints: shares, mails...) and the device's position is put back after it.
    /// </summary>
    public abstract class ScreenTest : IDisposable
    {
        readonly string previousPosition = Environment.GetEnvironmentVariable("OBRALOR_POSITION");
        protected readonly ConsoleOutput console;

        protected ScreenTest()
        {
            _ = BackendServer.Url;
            console = new ConsoleOutput();
        }

        public void Dispose()
        {
            console.Dispose();
            Environment.SetEnvironmentVariable("OBRALOR_POSITION", previousPosition);
        }

        protected static void StartOnMainView(HeadlessPlatform p)
        {
            p.Start(() => new ObraLor.App());
            AppDriver.Until(p, () => (p.CurrentPage.BindingContext as MainViewModel)?.LocationList?.Any() == true);
        }

        /// <summary>
        /// Sends the app to sleep, as the phone does when it closes, once the banner's pending restarts
        /// are done: the banner is shared by the apps of this process, and its loop must not stay
        /// running on this loop, which nothing pumps after the test (a later app's banner would never show).
        /// </summary>
        protected static void Close(HeadlessPlatform p)
        {
            p.Loop.RunFor(TimeSpan.FromSeconds(1));
            p.App.SendSleep();
            p.Loop.RunUntil(() => !SynoRioResources.Banner.IsRunning, TimeSpan.FromSeconds(2));
        }
    }
}
