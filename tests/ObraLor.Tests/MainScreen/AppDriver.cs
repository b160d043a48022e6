using System;
using System.IO;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using ObraLor.DTOs;
using ObraLor.Host;
using ObraLor.Resources;
using ObraLor.Services;
using RenraLin.Cache.Abstractions;
using ObraLor.Tests.Support;
using ObraLor.ViewModels;
using RenraLin.ViewModels;
using Xamarin.Essentials;
using Xunit;

namespace ObraLor.Tests.MainScreen
{
    /// <summary>Starts the app on its main screen and waits on the UI loop for what a test expects.</summary>
    static class AppDriver
    {
        public static Session Start(out MainViewModel main)
        {
            _ = BackendServer.Url;
            var p = new HeadlessPlatform();
            p.Start(() => new ObraLor.App());
            Until(p, () => p.CurrentPage.BindingContext is MainViewModel { FavItems: { }, LocationList: { Count: 5 } });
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
            Assert.True(p.Loop.RunUntil(condition, TimeSpan.FromSeconds(15)));

        public static T Run<T>(HeadlessPlatform p, Task<T> task)
        {
            Until(p, () => task.IsCompleted);
            return task.Result;
        }

        /// <summary>Waits for the next alert, checks its message, answers it and checks no other follows.</summary>
        public static void AnswerOnly(HeadlessPlatform p, string message)
        {
            Until(p, () => p.Pending != null);
            Assert.Equal(message, p.Pending.Message);
            p.Answer(p.Pending.Options[0]);
            p.Loop.RunFor(TimeSpan.FromSeconds(1));
            Assert.Null(p.Pending);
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
}
