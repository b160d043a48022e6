/*
 * Tests waste type recognition from a photo: fast mode from the main page, the photo button on the
 * waste types page, and corrections sent when the user changes the recognised type on the map. It
 * also covers the service's mapping from tags to types, each recognition failure alert, cached
 * logins and the QR camera resolution choice. Device sets the host's photo, position and camera
 * through OBRALOR_ environment variables and returns a Restore that clears all three, so each
 * setting lasts only for its using block. The "WasteTypeRecognitionServiceFirstTime" preference
 * decides whether fast mode shows its introduction, and tests remove or set it before starting the
 * app.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using ObraLor.Abstractions.Services;
using ObraLor.Helpers;
using ObraLor.Resources.Localization;
using ObraLor.Services;
using ObraLor.Tests.Support;
using ObraLor.ViewModels;
using ObraLor.Views;
using RenraLin.Services.Diagnostics;
using RenraLin.Login.Models;
using RenraLin.Services.Diagnostics.Abstraction;
using Xamarin.Essentials;
using Xunit;
using ZXing.Mobile;
using static ObraLor.Tests.Support.AppDriver;

namespace ObraLor.Tests.Recognition
{
    public class RecognitionTests
    {
        /// <summary>
        /// Passed with every recognition config edit below, next to the edit itself.
        /// </summary>
        const string Recognition = "GetWasteTypeRecognitionConfigAsync";

        /// <summary>The phone's position, camera and the picture it takes, until disposed.</summary>
        static IDisposable Device(string photo, string position = "40.4168,-3.7038", string camera = null)
        {
            var path = Path.Combine(TestEnvironment.Root, "photos", photo ?? "");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            if (photo != null)
                File.WriteAllText(path, "a photo of " + photo);
            // A null photo leaves OBRALOR_PHOTO unset. The failure test uses this to get the
            // camera-failed alert.
            Environment.SetEnvironmentVariable("OBRALOR_PHOTO", photo == null ? null : path);
            Environment.SetEnvironmentVariable("OBRALOR_POSITION", position);
            // A null camera argument clears OBRALOR_CAMERA. "0" is passed only in the
            // camera-required case.
            Environment.SetEnvironmentVariable("OBRALOR_CAMERA", camera);
            // The three variables are cleared, not restored to earlier values, so every Device
            // scope ends with none of them set.
            return new Restore(() =>
            {
                foreach (var setting in new[] { "OBRALOR_PHOTO", "OBRALOR_POSITION", "OBRALOR_CAMERA" })
                    Environment.SetEnvironmentVariable(setting, null);
            });
        }

        [Fact]
        public void FastModeShowsItsIntroductionOnceThenOpensTheMapForTheRecognisedTypeAtThePosition()
        {
            // Without the first-time flag, fast mode shows its introduction alert once.
            Preferences.Remove("WasteTypeRecognitionServiceFirstTime");
            using var device = Device("glass-bottle.jpg");
            using var app = Start(out _);
            var p = app.Platform;

            p.Tap("FastModeCommand");
            AnswerOnly(p, AppResources.FastModeFirstTimeDisplayAlertMessage);
            Until(p, () => p.CurrentPage is MapView);
            // The map's context holds the recognised type "1" and the device position.
            Assert.Equal(("1", 40.4168, -3.7038), (Context(p).WasteType.Id, Context(p).Location.Latitude, Context(p).Location.Longitude));

            // On the second run, fast mode goes straight to the map, and no dialog is left
            // pending.
            p.Back();
            Until(p, () => p.CurrentPage is MainView);
            p.Tap("FastModeCommand");
            Until(p, () => p.CurrentPage is MapView);
            Assert.Null(p.Pending);
        }

        [Fact]
        public void ThePhotoButtonInDebugModeShowsTheRawScoresThenOpensTheMapForTheRecognisedTypeInTheTown()
        {
            // A reflection handle on DebugService's private static counter. The finally block sets
            // it back to 0, so debug mode does not carry into later tests.
            var count = typeof(DebugService).GetField("_count", BindingFlags.NonPublic | BindingFlags.Static);
            using var device = Device("can.jpg");
            using var app = Start(out _);
            var p = app.Platform;
            p.Type("autocomplete", "Sevilla");
            p.Tap("nextButton");
            Until(p, () => p.CurrentPage is WasteTypesView);
            try
            {
                var debug = DIService.Instance.Get<IDebugService>();
                // Increments the counter until debug mode switches on, however many taps that
                // takes.
                while (!debug.IsDebugOn)
                    debug.IncrementCount();

                p.Tap("OpenWasteTypeRecognitionCommand");
                Until(p, () => p.Pending != null);
                // In debug mode, the raw scores per tag are shown in an alert before the map
                // opens.
                Assert.Equal(("Image Recognition Results", $"can - 81{Environment.NewLine}paper - 40"), (p.Pending.Title, p.Pending.Message));
                p.Answer("Ok");
                Until(p, () => p.CurrentPage is MapView);
                // The map uses the typed town, "Sevilla", as its city, with the can's type "3".
                Assert.Equal(("3", "Sevilla"), (Context(p).WasteType.Id, Context(p).City));
            }
            finally
            {
                count.SetValue(null, 0);
            }
        }

        [Fact]
        public void ChoosingAnotherWasteTypeOnTheMapWithinTheCorrectionWindowSendsTheCorrection()
        {
            // The flag is stored as a quoted string, so fast mode skips its introduction.
            Preferences.Set("WasteTypeRecognitionServiceFirstTime", "\"TRUE\"");
            using var device = Device("glass-bottle.jpg");
            using var app = Start(out _);
            var p = app.Platform;
            p.Tap("FastModeCommand");
            Until(p, () => p.CurrentPage is MapView);

            // The type list is narrowed by typing, and "Packaging" is tapped while the correction
            // window is still open.
            p.Type("wasteTypes", "Packag");
            p.Tap("Packaging");
            var corrections = Path.Combine(TestEnvironment.Root, "backend", "corrections.json");
            // Waits for a correction that pairs this photo's name with "plastic", and does not
            // fail while the file is missing.
            Until(p, () => File.Exists(corrections) && JsonNode.Parse(File.ReadAllText(corrections)).AsArray()
                .Any(c => (string)c["imagename"] == "glass-bottle.jpg" && (string)c["correction"] == "plastic"));
        }

        [Fact]
        public void ATypeWithNoRecognitionMappingChosenWithinTheCorrectionWindowStillReloadsTheMap()
        {
            Preferences.Set("WasteTypeRecognitionServiceFirstTime", "\"TRUE\"");
            using var device = Device("glass-bottle.jpg");
            using var app = Start(out _);
            var p = app.Platform;
            p.Tap("FastModeCommand");
            // The wait also needs IsInitializing false, so the type change below lands on a fully
            // set up map.
            Until(p, () => p.CurrentPage.BindingContext is MapViewModel { MapItems: not null, IsInitializing: false, IsLoadingMap: false });
            var map = (MapViewModel)p.CurrentPage.BindingContext;

            map.SelectedWasteType = map.WasteTypes.Single(w => w.Item.Id == "10");   // "Others"
            // The map still reloads to the spots of the chosen type.
            Until(p, () => map.MapItems?.FirstOrDefault()?.Label == "Punto Limpio - Calle de Toledo 90" && !map.IsLoadingMap);
        }

        [Fact]
        public async Task TheRecognitionLoginIsCachedForEachAccountApart()
        {
            // The stub server echoes each request's Provider as TokenId, so every returned token
            // shows which account's response came back.
            using var server = new TestHttpServer((request, body) => (200, $"{{\"Success\":true,\"TokenId\":\"{JObject.Parse(body).Value<string>("Provider")}\"}}"));
            var login = DIService.Instance.Get<ILoginService>();
            Assert.Equal("one", (await login.Login(server.Url, 60, new LoginItem { Provider = "one" })).TokenId);
            Assert.Equal("two", (await login.Login(server.Url, 60, new LoginItem { Provider = "two" })).TokenId);
            Assert.Equal("one", (await login.Login(server.Url, 60, new LoginItem { Provider = "one" })).TokenId);
            // The repeated "one" login is answered from the cache, so the server saw only two
            // requests.
            Assert.Equal(2, server.Requests.Count);
        }

        [Fact]
        public void TagsMapToAWasteTypeBySubcategoryThenCategoryBelowTheThresholdToTheDefaultAndAnUnknownTagThrows()
        {
            using var app = Start(out _);
            var p = app.Platform;
            var service = DIService.Instance.Get<IWasteTypeRecognitionService>();
            // Expected type per photo: the bottle gives "1", the can gives "3", and the blurry
            // photo falls back to the default "10".
            foreach (var (photo, type) in new[] { ("glass-bottle.jpg", "1"), ("can.jpg", "3"), ("blurry.jpg", "10") })
                using (Device(photo))
                    Assert.Equal(type, Run(p, service.RecognizeWasteType()).WasteType.Id);

            // The battery's tag maps to no type. Task.Exception is an AggregateException, so the
            // ArgumentOutOfRangeException is found as its inner exception.
            using (Device("battery.jpg"))
            {
                var recognition = service.RecognizeWasteType();
                Until(p, () => recognition.IsCompleted);
                Assert.IsType<ArgumentOutOfRangeException>(recognition.Exception.InnerException);
            }
        }

        [Fact]
        public void EachRecognitionFailureShowsItsOwnAlertAndOnlyThatOne()
        {
            using var app = Start(out _);
            var p = app.Platform;
            p.Type("autocomplete", "Sevilla");
            p.Tap("nextButton");
            Until(p, () => p.CurrentPage is WasteTypesView);
            // Applies one failing setting, taps the photo button and requires that exact alert
            // alone. The page must remain WasteTypesView, and the setting is disposed afterwards.
            void Fails(IDisposable setting, string message)
            {
                using (setting)
                {
                    p.Tap("OpenWasteTypeRecognitionCommand");
                    AnswerOnly(p, message);
                    Assert.IsType<WasteTypesView>(p.CurrentPage);
                }
            }

            Fails(Device("glass-bottle.jpg", camera: "0"), AppResources.CameraRequiredDisplayAlertMessage);
            Fails(Device(null), AppResources.CameraFailedDisplayAlertMessage);
            using (Device("glass-bottle.jpg"))
            {
                // Both config edits sit inside a Device scope, so a photo exists and the failure
                // comes from the service itself.
                Fails(Config(c => c["wastetyperecognition"]["isdisable"] = true, Recognition), AppResources.ImageRecognitionServiceNotAvailableDisplayAlertMessage);
                Fails(Config(c => c["wastetyperecognition"]["backendendpoint"] = BackendServer.Url + "nothing", Recognition), AppResources.ImageRecognitionServiceFailedDisplayAlertMessage);
            }
            Fails(Device("battery.jpg"), AppResources.ImageRecognitionServiceNoCategoryRecognizedDisplayAlertMessage);
            // Mapping "battery" to type 99 gives the tag a type, which then produces the
            // type-not-exists alert.
            using (Device("battery.jpg"))
                Fails(Config(c => c["wastetyperecognition"]["wastetypemappings"]["99"] = new JsonObject { ["category"] = "battery", ["subcategories"] = new JsonArray() }, Recognition),
                    AppResources.WasteTypeNotExistsDisplayAlertMessage);

            p.Back();
            Until(p, () => p.CurrentPage is MainView);
            // From the main page with the introduction skipped, fast mode shows the same
            // no-category alert for the battery.
            Preferences.Set("WasteTypeRecognitionServiceFirstTime", "\"TRUE\"");
            using (Device("battery.jpg"))
            {
                p.Tap("FastModeCommand");
                AnswerOnly(p, AppResources.ImageRecognitionServiceNoCategoryRecognizedDisplayAlertMessage);
            }
        }

        [Fact]
        public void TheQRScannerTakesTheResolutionOfTheDisplaysShapeWhoseHeightIsClosest()
        {
            // Candidate camera resolutions as width by height.
            var resolutions = new[] { (3840, 2160), (1280, 720), (1920, 1080), (640, 480) }
                .Select(r => new CameraResolution { Width = r.Item1, Height = r.Item2 }).ToList();

            // From this list, the 2160-high resolution is chosen.
            Assert.Equal(2160, CameraHelper.SelectLowestResolutionMatchingDisplayAspectRatio(resolutions).Height);
            // With only 640 by 480 left, no resolution is chosen and the result is null.
            Assert.Null(CameraHelper.SelectLowestResolutionMatchingDisplayAspectRatio(resolutions.Skip(3).ToList()));
        }
    }
}
