/*
 * Feeds OneSignal notifications to the running app, both opened by the user and received in the
 * foreground, and checks the navigation, alerts and log lines that follow. Open wraps the fields
 * of an anonymous object into an opened-notification result through Payload. OneSignal.Receive
 * delivers a notification while the app is active. The first test covers the app's state: an open
 * while asleep waits for resume, and a foreground receive asks through an alert first. The second
 * test checks which field wins when several are present, and captures printed output to see which
 * opens were logged and which url was launched.
 */
using System;
using Com.OneSignal;
using Com.OneSignal.Abstractions;
using ObraLor.Resources.Localization;
using ObraLor.ViewModels;
using Xunit;
using static ObraLor.Tests.AppLevel.AppLevel;
using static ObraLor.Tests.Support.AppDriver;

namespace ObraLor.Tests.AppLevel
{
    public class NotificationTests : AppTest
    {
        /// <summary>
        /// The properties of the anonymous object become the payload fields, such as Id, SynoRioId,
        /// Latitude, Longitude, WasteTypeId and Url.
        /// </summary>
        static void Open(object data) => OneSignal.Open(new OSNotificationOpenedResult { notification = new OSNotification { payload = Payload(data) } });

        [Fact]
        public void OpenedInTheBackgroundOpensOnResumeAndReceivedInTheForegroundAsksFirst()
        {
            Start();

            // The app is put to sleep before the open, so the main screen must still show after
            // 1.5 seconds. The map is expected only after SendResume.
            p.App.SendSleep();
            Open(new { Id = "n1", SynoRioId = "mad-1" });
            p.Loop.RunFor(TimeSpan.FromSeconds(1.5));
            Assert.IsType<MainViewModel>(p.CurrentPage.BindingContext);
            p.App.SendResume();
            var map = p.Map();
            // The spot "mad-1" opens the map with waste type 1 at the coordinates the test data
            // holds for it.
            Assert.Equal(("1", 40.4155, -3.7074), (map.SelectedWasteType.Item.Id, map.SynoRioNavigationContext.Location.Latitude, map.SynoRioNavigationContext.Location.Longitude));
            p.Home();

            // A foreground notification with coordinates raises an alert. The payload's title and
            // body become the alert's title and message, and the options are the see option and
            // Ok.
            OneSignal.Receive(new OSNotification { payload = Payload(new { Id = "n2", Latitude = "41.65", Longitude = "-0.885" }, "Zaragoza", "Near you") });
            var alert = NextAlert(p);
            Assert.Equal(("Zaragoza", "Near you", $"{AppResources.OpenSynoRioDisplayAlertSeeOption}|{AppResources.Ok}"), (alert.Title, alert.Message, string.Join("|", alert.Options)));
            // Choosing the see option opens the map at the notification's latitude, 41.65, with
            // waste type 10.
            p.Answer(AppResources.OpenSynoRioDisplayAlertSeeOption);
            Assert.Equal(("10", 41.65), (p.Map().SelectedWasteType.Item.Id, p.Map().SynoRioNavigationContext.Location.Latitude));
            p.Home();

            // A payload without extra data gets an alert whose only option is Ok, and answering it
            // leaves the main screen in place.
            OneSignal.Receive(new OSNotification { payload = new OSNotificationPayload { title = "News", body = "Just news" } });
            Assert.Equal(new[] { AppResources.Ok }, NextAlert(p).Options);
            p.Answer(AppResources.Ok);
            p.Loop.RunFor(TimeSpan.FromSeconds(1));
            Assert.IsType<MainViewModel>(p.CurrentPage.BindingContext);
        }

        [Fact]
        public void SpotIdComesBeforeCoordinatesAndCoordinatesBeforeUrlAndWhatIsMissingIsAlerted()
        {
            Start();
            // Printed collects what the action writes to output, so the log and launcher lines can
            // be checked after all five opens.
            var output = Printed(() =>
            {
                // Notification "a" carries a spot id, coordinates and a url. The spot wins: the
                // map shows bcn-1's latitude 41.387, and url /a is never launched.
                Open(new { Id = "a", SynoRioId = "bcn-1", Latitude = "37.39", Longitude = "-5.99", Url = "https://obralor.example/a" });
                Assert.Equal(("1", 41.387), (p.Map().SelectedWasteType.Item.Id, p.Map().SynoRioNavigationContext.Location.Latitude));
                p.Home();
                // Notification "b" has no spot id. Complete coordinates with waste type 3 win over
                // the url.
                Open(new { Id = "b", Latitude = "37.39", Longitude = "-5.99", WasteTypeId = "3", Url = "https://obralor.example/b" });
                Assert.Equal(("3", 37.39), (p.Map().SelectedWasteType.Item.Id, p.Map().SynoRioNavigationContext.Location.Latitude));
                p.Home();
                // Notification "c" has a latitude but no longitude, so it falls through to its
                // url, which the launcher prints.
                Open(new { Id = "c", Latitude = "37.39", Url = "https://obralor.example/c" });
                p.Loop.RunFor(TimeSpan.FromSeconds(1.5));

                // Notification "d" has an unknown spot id, which gives the not-loaded alert.
                // Notification "e" has an unknown waste type, 99, which gives the not-exists
                // alert. Neither is logged as opened.
                Open(new { Id = "d", SynoRioId = "nowhere" });
                Assert.Equal(AppResources.SynoRioItemNotLoadedDisplayAlertMessage, NextAlert(p).Message);
                p.Answer(AppResources.Ok);
                Open(new { Id = "e", Latitude = "37.39", Longitude = "-5.99", WasteTypeId = "99" });
                Assert.Equal(AppResources.WasteTypeNotExistsDisplayAlertMessage, NextAlert(p).Message);
                p.Answer(AppResources.Ok);
            });

            Assert.Contains("[launcher] open https://obralor.example/c", output);
            Assert.DoesNotContain("obralor.example/a", output);
            Assert.DoesNotContain("obralor.example/b", output);
            foreach (var id in new[] { "a", "b", "c" }) Assert.Contains($"NotificationOpened {{Id={id}}}", output);
            foreach (var id in new[] { "d", "e" }) Assert.DoesNotContain($"NotificationOpened {{Id={id}}}", output);
            Assert.IsType<MainViewModel>(p.CurrentPage.BindingContext);
        }
    }
}
