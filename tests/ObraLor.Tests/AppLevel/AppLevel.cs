using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Com.OneSignal.Abstractions;
using Newtonsoft.Json.Linq;
using ObraLor.Host;
using ObraLor.Resources;
using ObraLor.Services;
using ObraLor.Tests.Support;
using ObraLor.ViewModels;
using RenraLin.Services.Diagnostics;
using Xunit;

namespace ObraLor.Tests.AppLevel
{
    /// <summary>
    /// What the app-level tests share: the app started on its main screen. Each test's app is a
    /// process of its own: what the app keeps in statics for its process (the banner, whether it
    /// is loaded and its last item, the debug mode, the last notification) starts anew, and is
    /// left anew for the tests that follow, as their banner would otherwise wait for this test's
    /// loop, which nobody runs.
    /// </summary>
    public abstract class AppTest : IDisposable
    {
        protected HeadlessPlatform p;

        protected void Start(Action before = null)
        {
            _ = BackendServer.Url;
            p = new HeadlessPlatform();
            NewProcess();
            before?.Invoke();
            p.Start(() => new ObraLor.App());
            Assert.True(p.Loop.RunUntil(() => (p.CurrentPage.BindingContext as MainViewModel)?.LocationList?.Any() == true, TimeSpan.FromSeconds(20)));
        }

        public void Dispose()
        {
            p.Dispose();
            NewProcess();
        }

        static void NewProcess()
        {
            typeof(SynoRioResources).GetField("_banner", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            typeof(BannerService).GetField("_bannerLoaded", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            typeof(BannerService).GetField("_bannerLastItem", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            typeof(DebugService).GetField("_count", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0);
            NotificationService.LastNotificationContext = null;
        }
    }

    static class AppLevel
    {
        /// <summary>The map screen once its waste type is selected.</summary>
        public static MapViewModel Map(this HeadlessPlatform p)
        {
            Assert.True(p.Loop.RunUntil(() => (p.CurrentPage.BindingContext as MapViewModel)?.SelectedWasteType != null, TimeSpan.FromSeconds(10)));
            return (MapViewModel)p.CurrentPage.BindingContext;
        }

        /// <summary>Back to the main screen.</summary>
        public static void Home(this HeadlessPlatform p)
        {
            p.Back();
            Assert.True(p.Loop.RunUntil(() => p.CurrentPage.BindingContext is MainViewModel, TimeSpan.FromSeconds(5)));
        }

        public static OSNotificationPayload Payload(object additionalData, string title = "Title", string body = "Body") =>
            new OSNotificationPayload { title = title, body = body, additionalData = JObject.FromObject(additionalData).ToObject<Dictionary<string, object>>() };
    }
}
