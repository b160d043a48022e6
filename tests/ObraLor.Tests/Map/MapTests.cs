/*
 * Drives the app headlessly through the map screen the way a user reaches it, and checks its pins,
 * pickup services, filter chips, details dialogs and region reloads. Each test gets its own
 * HeadlessPlatform from Start, which also keeps it in the platform field so Dispose can send the
 * app to sleep and tear it down. OpenMap chains Start with typing a town, tapping next and
 * choosing a waste type, then blocks in WaitLoaded until the MapViewModel has items and has
 * stopped loading. Pins, Managers, TapPin and Pan read or act on the map named "synoRioMap" and on
 * the view model, so each test reads as user steps followed by assertions. Every wait runs the
 * platform loop until its condition holds or the shared Wait limit passes, and the test asserts
 * that the condition held.
 */
using System;
using System.IO;
using System.Linq;
using Com.OneSignal;
using Com.OneSignal.Abstractions;
using ObraLor.Helpers;
using ObraLor.Host;
using ObraLor.Resources;
using ObraLor.Resources.Localization;
using ObraLor.Tests.Support;
using ObraLor.ViewModels;
using ObraLor.Views;
using RenraLin.DTOs;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xunit;
using static ObraLor.Tests.Support.AppDriver;
using GoogleMap = Xamarin.Forms.GoogleMaps.Map;

namespace ObraLor.Tests.Map
{
    /// <summary>The map screen's jobs, reached as a person does: town, waste type, map.</summary>
    public class MapTests : IDisposable
    {
        /// <summary>
        /// Upper bound for every RunUntil in this class. A condition still false after 20 seconds
        /// makes the surrounding Assert.True fail, so a stuck screen fails the test instead of
        /// hanging it.
        /// </summary>
        static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);
        /// <summary>
        /// Assigned by Start so that Dispose can reach the platform the test created. It stays null
        /// when a test never calls Start, which the null-conditional calls in Dispose allow.
        /// </summary>
        HeadlessPlatform platform;

        // The app goes to the background first, so the shared banner stops on this loop and not
        // on a dead one, where the next test's app would find it still running.
        public void Dispose()
        {
            platform?.App.SendSleep();
            // The result of this wait is not asserted, so a banner that keeps running only delays
            // teardown by up to Wait.
            platform?.Loop.RunUntil(() => !SynoRioResources.Banner.IsRunning, Wait);
            platform?.Dispose();
        }

        HeadlessPlatform Start()
        {
            // The value is discarded. Only the evaluation of the BackendServer.Url getter before
            // the app starts matters here.
            _ = BackendServer.Url;
            // The platform is stored in the field before startup, so it is still there for Dispose
            // if the readiness assertion below fails.
            var p = platform = new HeadlessPlatform();
            p.Start(() => new ObraLor.App());
            // The main page counts as ready once its MainViewModel has a non-empty LocationList. A
            // missing view model or a null list yields null through the ?. chain, and the == true
            // comparison treats that as not ready.
            Assert.True(p.Loop.RunUntil(() => (p.CurrentPage.BindingContext as MainViewModel)?.LocationList?.Any() == true, Wait));
            return p;
        }

        /// <summary>
        /// wasteType is the name tapped on WasteTypesView, so passing
        /// "OpenWasteTypeRecognitionCommand" takes the photo recognition path instead of a listed
        /// type. The method returns only after the map has loaded.
        /// </summary>
        HeadlessPlatform OpenMap(string town, string wasteType)   // or the waste type recognition
        {
            var p = Start();
            p.Type("autocomplete", town);
            // The next button only becomes enabled after the typed town is taken, so the tap waits
            // for it.
            Assert.True(p.Loop.RunUntil(() => p.Find<Button>("nextButton").IsEnabled, Wait));
            p.Tap("NextCommand");
            // The wait is on both the page and the wanted entry, because the page can be current
            // before that entry exists.
            Assert.True(p.Loop.RunUntil(() => p.CurrentPage is WasteTypesView && p.Find(wasteType) != null, Wait));
            p.Tap(wasteType);
            WaitLoaded(p);
            return p;
        }

        static MapViewModel WaitLoaded(HeadlessPlatform p)
        {
            // Loaded means the current page's view model is a MapViewModel with non-null MapItems
            // and IsLoadingMap false. On timeout, the failure message shows any dialog still
            // pending.
            Assert.True(p.Loop.RunUntil(() => p.CurrentPage.BindingContext is MapViewModel { MapItems: not null, IsLoadingMap: false }, Wait), p.Pending?.ToString());
            return (MapViewModel)p.CurrentPage.BindingContext;
        }

        /// <summary>
        /// Returns the pin labels in the map control's own order, so tests compare exact ordered
        /// sequences rather than sets.
        /// </summary>
        static string[] Pins(HeadlessPlatform p) => p.Find<GoogleMap>("synoRioMap").Pins.Select(x => x.Label).ToArray();

        /// <summary>
        /// Returns the pickup manager Ids in the view model's order.
        /// </summary>
        static string[] Managers(MapViewModel vm) => vm.WastePickupManagers.Select(m => m.Id).ToArray();

        static void TapPin(HeadlessPlatform p, string label)
        {
            var map = p.Find<GoogleMap>("synoRioMap");
            // Single throws when no pin or several pins carry the label, so the label must name
            // exactly one pin. SendPinClicked then raises the click as a user tap would.
            map.SendPinClicked(map.Pins.Single(x => x.Label == label));
        }

        static void Pan(HeadlessPlatform p, double latitude, double longitude)
        {
            var map = p.Find<GoogleMap>("synoRioMap");
            // Re-centres the view on the given position while keeping the current latitude and
            // longitude spans, so this is a pan without any zoom.
            map.SetVisibleRegion(new MapSpan(new Position(latitude, longitude), map.VisibleRegion.LatitudeDegrees, map.VisibleRegion.LongitudeDegrees));
        }

        [Fact]
        public void LoadsTheTypesSpotsInTheRegionWithTheirIconsAndTheNearbyPickupServicesAndAgainWhenMoved()
        {
            var p = OpenMap("Madrid", "Others");
            var vm = (MapViewModel)p.CurrentPage.BindingContext;

            Assert.Equal(new[] { "Punto Limpio - Calle de Toledo 90" }, Pins(p));
            Assert.Equal(Color.FromHex("#6A1B9A"), p.Find<GoogleMap>("synoRioMap").Pins[0].Icon.Color);   // custommap "cleanpoint"
            Assert.Equal(new[] { "madrid-enseres", "madrid-aceite" }, Managers(vm));   // type 10 only, by order
            // Once the managers are listed, the pickup services panel is expected to become
            // visible.
            Assert.True(p.Loop.RunUntil(() => p.CurrentPage.FindByName<StackLayout>("wastePickupManagersPanel").IsVisible, Wait));

            Pan(p, 41.3851, 2.1734);   // Barcelona
            // Pins and IsLoadingMap are checked together, so the manager assertion on the next
            // line reads the finished reload and not a list caught mid-load.
            Assert.True(p.Loop.RunUntil(() => Pins(p).SequenceEqual(new[] { "Punto Limpio - Carrer de Sepúlveda 100" }) && !vm.IsLoadingMap, Wait));
            Assert.Equal(new[] { "barcelona-aceite" }, Managers(vm));
        }

        [Fact]
        public void TheCustomJsonSourceGivesTheEnabledSpotsOfTheTypeInTheRegionWhoseTagsHoldTheFilter()
        {
            var p = Start();
            // The in-app message's click name packs the map request into pipe-separated fields:
            // type 10, the coordinates used elsewhere for Madrid, an empty field, the filter
            // "Aceite" and "ecopuntos". The map opens from the start page without the town and
            // waste type steps.
            OneSignal.ClickInAppMessage(new OSInAppMessageAction { clickName = "OpenMap|10|40.4168|-3.7038||Aceite|ecopuntos" });
            // WaitLoaded also hands back the view model, so no separate cast is needed.
            var vm = WaitLoaded(p);

            // "Aceite usado" (eco-2) holds "Aceite"; not the disabled eco-3, the glass eco-4 or eco-5 in Barcelona.
            Assert.Equal(new[] { "EcoPunto - Calle de Alcalá 20", "EcoPunto - Calle de la Paz 5" }, Pins(p));
            Assert.Equal(new[] { "madrid-aceite" }, Managers(vm));

            // While a filter is applied, the filter button is found under the name
            // FilterApplied.png instead of Filter.png.
            p.Tap("FilterApplied.png");
            p.Tap("Aceite");   // the initial filter's chip unselects it
            // Unselecting reloads the map. The wait also needs all three chips present, because
            // the next line reads them in order.
            Assert.True(p.Loop.RunUntil(() => vm.FilterApplied == null && vm.FilterOptions?.Count == 3 && !vm.IsLoadingMap, Wait));
            Assert.Equal(new[] { "Aceite", "Pilas", "Aceite usado" }, vm.FilterOptions.Select(f => f.Value));
            p.Tap("Pilas");
            // The "Pilas" filter leaves exactly one pin once the reload has finished.
            Assert.True(p.Loop.RunUntil(() => vm.FilterApplied == "Pilas" && Pins(p).Length == 1 && !vm.IsLoadingMap, Wait));
        }

        [Fact]
        public void AnotherWasteTypeReloadsAndInsideTheCorrectionWindowTheCorrectionIsSent()
        {
            // The photo's content is only a marker. OBRALOR_PHOTO makes the app's camera return
            // this file, and it is cleared in the finally block.
            var photo = Path.Combine(TestEnvironment.Root, "glass-bottle.jpg");
            File.WriteAllText(photo, "a glass bottle");
            Environment.SetEnvironmentVariable("OBRALOR_PHOTO", photo);
            var corrections = Path.Combine(TestEnvironment.Root, "backend", "corrections.json");
            // Counts the entries in the backend's corrections.json, or returns 0 while the file
            // does not exist. The test therefore measures corrections added relative to before,
            // not totals.
            int Sent() => File.Exists(corrections) ? System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(corrections)).AsArray().Count : 0;
            var before = Sent();
            try
            {
                var p = OpenMap("Madrid", "OpenWasteTypeRecognitionCommand");   // the photo's type
                var vm = (MapViewModel)p.CurrentPage.BindingContext;
                // The glass photo was recognised as type "1", and the map offers to correct that
                // choice.
                Assert.Equal("1", vm.SelectedWasteType.Item.Id);
                Assert.True(vm.WasteTypeWrongSelectionVisible);

                // The type is changed through the view model rather than the UI. Inside the
                // correction window this both reloads the pins and appends one correction, and
                // both are waited for together.
                vm.SelectedWasteType = vm.WasteTypes.Single(w => w.Item.Id == "3");
                Assert.True(p.Loop.RunUntil(() => Pins(p).SequenceEqual(new[] { "Contenedor de envases - Puerta del Sol" }) && Sent() == before + 1, Wait));
                Assert.Contains("\"correction\": \"plastic\"", File.ReadAllText(corrections));
                Assert.True(p.Loop.RunUntil(() => p.Find("wasteTypeWrongSelection") == null, Wait));   // faded out

                // A second change after the window has closed only reloads the pins.
                vm.SelectedWasteType = vm.WasteTypes.Single(w => w.Item.Id == "4");   // the window is over
                Assert.True(p.Loop.RunUntil(() => Pins(p).SequenceEqual(new[] { "Contenedor orgánico - Calle de Atocha 30" }), Wait));
                // The extra second gives any late correction time to be written before the count
                // is checked as unchanged.
                p.Loop.RunFor(TimeSpan.FromSeconds(1));
                Assert.Equal(before + 1, Sent());
            }
            finally { Environment.SetEnvironmentVariable("OBRALOR_PHOTO", null); }
        }

        [Fact]
        public void WasteTypesGoneBeforeTheMapOpensShowTheAlertAndTheTypesSpotsStillLoad()
        {
            var p = Start();
            p.Type("autocomplete", "Madrid");
            p.Tap("NextCommand");
            Assert.True(p.Loop.RunUntil(() => p.CurrentPage is WasteTypesView && p.Find("Others") != null, Wait));
            // The waste types config is emptied only after the types page is showing. The listed
            // "Others" entry is therefore still tappable, while the map finds no waste types when
            // it opens.
            using (Config(c => c["wastetypes"]["Default"] = new System.Text.Json.Nodes.JsonArray(), "WasteTypesConfig"))
            {
                p.Tap("Others");
                // The alert about the missing waste types must be answered. The map then still
                // loads the spots of the tapped type.
                AnswerOnly(p, AppResources.WasteTypesNotLoadedDisplayAlertMessage);
                WaitLoaded(p);
                Assert.Equal(new[] { "Punto Limpio - Calle de Toledo 90" }, Pins(p));
            }
        }

        [Fact]
        public void FilterChipsShowOnlyTheItemsWhoseTagsHoldTheChipAndTheMapTapClosesThePanel()
        {
            var p = OpenMap("Madrid", "Others");
            var vm = (MapViewModel)p.CurrentPage.BindingContext;
            // The panel is fetched once and its IsVisible property is read after each toggle.
            var panel = p.CurrentPage.FindByName<StackLayout>("filterOptionsPanel");

            // Filter.png toggles the chip panel, and the open state is checked at once.
            p.Tap("Filter.png");
            Assert.True(panel.IsVisible);
            p.Tap("Aceite");
            Assert.True(p.Loop.RunUntil(() => vm.FilterApplied == "Aceite" && !vm.IsLoadingMap, Wait));
            Assert.Equal(new[] { "Punto Limpio - Calle de Toledo 90" }, Pins(p));
            // The Punto Limpio's pin stays on the map for the "Aceite" chip.
            Assert.Equal(new[] { "madrid-aceite" }, Managers(vm));   // its tag is "Aceite usado"

            // Tapping another chip replaces the applied filter rather than adding to it.
            p.Tap("Electrodomésticos");
            Assert.True(p.Loop.RunUntil(() => vm.FilterApplied == "Electrodomésticos" && !vm.IsLoadingMap, Wait));
            Assert.Equal(new[] { "madrid-enseres" }, Managers(vm));

            p.Tap("Electrodomésticos");   // the applied chip again: no filter
            // With no filter, both managers seen without a filter in Madrid come back.
            Assert.True(p.Loop.RunUntil(() => vm.FilterApplied == null && vm.WastePickupManagers?.Count == 2 && !vm.IsLoadingMap, Wait));

            // A second tap on the button closes the panel. After it is reopened, a click on the
            // map must close it as well.
            p.Tap("Filter.png");
            Assert.True(p.Loop.RunUntil(() => !panel.IsVisible, Wait));
            p.Tap("Filter.png");
            p.Find<GoogleMap>("synoRioMap").SendMapClicked(new Position(40.41, -3.70));
            Assert.True(p.Loop.RunUntil(() => !panel.IsVisible, Wait));
        }

        [Fact]
        public void PickupServicesPanelListsOpensARowsDetailsAndCloses()
        {
            var p = OpenMap("Madrid", "Others");
            var panel = p.CurrentPage.FindByName<StackLayout>("wastePickupManagersPanel");
            // The panel counts as populated once one manager's row text can be found.
            Assert.True(p.Loop.RunUntil(() => panel.IsVisible && p.Find("Recogida de aceite usado a domicilio") != null, Wait));

            // Tapping a manager row opens its details dialog, and bodyTitle holds its description
            // text.
            p.Tap("Recogida de muebles y enseres de Madrid");
            Assert.True(p.Loop.RunUntil(() => p.Find("bodyTitle") is Label { Text: "Book a pickup by phone or on the web; leave the items at the door the evening before." }, Wait));
            // In this host, external actions show up as printed tagged lines, and Printed captures
            // them for the given action.
            Assert.Contains("[dialer] call 010", Printed(() => p.Tap("Call.png")));
            Assert.False(p.Find<ImageButton>("QRCode.png").IsEnabled);   // no verification system
            p.Tap("dialogCloseImage");
            // Closing the dialog removes bodyTitle from the page.
            Assert.True(p.Loop.RunUntil(() => p.Find("bodyTitle") == null, Wait));

            ((Label)panel.Children[0]).GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(panel.Children[0]);
            // Raising the tap on the panel's first child label hides the panel. The "Pickup
            // services" button then toggles it open and shut again.
            Assert.True(p.Loop.RunUntil(() => !panel.IsVisible, Wait));
            p.Tap("Pickup services");
            Assert.True(p.Loop.RunUntil(() => panel.IsVisible, Wait));
            p.Tap("Pickup services");
            Assert.True(p.Loop.RunUntil(() => !panel.IsVisible, Wait));
        }

        [Fact]
        public void SpotDetailsShowTheTranslatedBodyAndImageAndEachButtonRuns()
        {
            var p = OpenMap("Madrid", "Others");
            TapPin(p, "Punto Limpio - Calle de Toledo 90");
            // TextOf returns null until the label exists, so the == true comparison treats a
            // missing label as not yet shown.
            Assert.True(p.Loop.RunUntil(() => HeadlessPlatform.TextOf(p.Find("bodyLabel"))?.Contains("opening hours: of lunes") == true, Wait));
            Assert.Equal("Details", HeadlessPlatform.TextOf(p.Find("titleLabel")));
            Assert.True(p.Find<VisualElement>("dialogImage").IsVisible);

            var output = Printed(() =>
            {
                // All five buttons are tapped inside one capture. The 300 ms run lets queued
                // actions print before the capture ends.
                foreach (var button in new[] { "Call.png", "Email.png", "Browser.png", "Navigate.png", "Share.png" })
                    p.Tap(button);
                p.Loop.RunFor(TimeSpan.FromMilliseconds(300));
            });
            Assert.Contains("[dialer] call 010", output);
            Assert.Contains("[email] to puntolimpio@madrid.example", output);
            Assert.Contains("[launcher] open https://madrid.example/puntolimpio", output);
            // The map line carries the spot's position and its quoted label.
            Assert.Contains("[map] open 40.41,-3.71 \"Punto Limpio - Calle de Toledo 90\"", output);
            Assert.Contains("[share] Recycle Others at Punto Limpio - Calle de Toledo 90, Calle de Toledo 90, 28005 Madrid.", output);

            p.Tap("Report wrong data");   // the incident alert of wrong data
            // The report opens an action sheet, and Cancel dismisses it without reporting.
            Assert.True(p.Loop.RunUntil(() => p.Pending?.Kind == "sheet", Wait));
            p.Answer("Cancel");
            p.Tap("QRCode.png");   // a verification without JustScan: the assign-points screen
            Assert.True(p.Loop.RunUntil(() => p.CurrentPage is AssignPointsParentView, Wait));
        }

        [Fact]
        public void ASpotsCO2ButtonOpensItsCalculatorAndIncidentReachesTheServerWhileDisabledButtonsStayDisabled()
        {
            // Sets the device position for this test only. The finally block clears it.
            Environment.SetEnvironmentVariable("OBRALOR_POSITION", "40.4155,-3.7074");
            try
            {
                var p = OpenMap("Madrid", "Glass");
                var vm = (MapViewModel)p.CurrentPage.BindingContext;
                Assert.NotNull(p.Find<GoogleMap>("synoRioMap").Pins.Single().Icon.Bytes);   // custommap "glass" image
                TapPin(p, "Contenedor de vidrio - Plaza Mayor");
                // The spot's details dialog is up once its Alert.png button can be found.
                Assert.True(p.Loop.RunUntil(() => p.Find("Alert.png") != null, Wait));

                // These buttons are disabled for this spot. Tapping them must print no dialer,
                // email or launcher line, and must open no page or dialog.
                var disabled = new[] { "Call.png", "Email.png", "Browser.png", "QRCode.png" };
                Assert.All(disabled, b => Assert.False(p.Find<ImageButton>(b).IsEnabled));
                var output = Printed(() => { foreach (var b in disabled) p.Tap(b); p.Loop.RunFor(TimeSpan.FromMilliseconds(300)); });
                Assert.DoesNotContain("[dialer]", output);
                Assert.DoesNotContain("[email]", output);
                Assert.DoesNotContain("[launcher]", output);
                Assert.True(p.CurrentPage is MapView && p.Pending == null);

                p.Tap("Alert.png");
                Assert.True(p.Loop.RunUntil(() => p.Pending?.Kind == "sheet", Wait));
                // "Full" is the incident chosen from the sheet. The thank-you alert that follows
                // is the app's confirmation that the report was sent.
                p.Answer("Full");
                Assert.True(p.Loop.RunUntil(() => p.Pending?.Message == "Thank you: the incident has been reported.", Wait));
                p.Answer("OK");
                // Reporting an incident leaves the disabled buttons disabled.
                Assert.All(disabled, b => Assert.False(p.Find<ImageButton>(b).IsEnabled));

                p.Tap("Calculator.png");
                Assert.True(p.Loop.RunUntil(() => p.CurrentPage is CO2CalculatorView, Wait));
                // The calculator receives the spot's label through the view model's navigation
                // context.
                Assert.Equal("Contenedor de vidrio - Plaza Mayor", vm.SynoRioNavigationContext.SynoRioLabel);
            }
            finally { Environment.SetEnvironmentVariable("OBRALOR_POSITION", null); }
        }

        [Fact]
        public void TheLoadedRegionIsTheVisibleSpanAndMovesPastHalfItsDiagonalReload()
        {
            // Worked example: a 2° by 4° span centred on 40,-3 gives top 41, bottom 39, left -5
            // and right -1.
            var region = new MapSpan(new Position(40, -3), 2, 4).CalculateBoundingCoordinates();
            Assert.Equal((41d, 39d, -5d, -1d), (region.Top, region.Bottom, region.Left, region.Right));
            // With the extra arguments (1, 2), this box spans ±1.5° of latitude and ±3° of
            // longitude. Its east edge, 179 + 3 = 182, wraps to -178, so Left (176) ends up
            // greater than Right.
            var wrapped = new MapSpan(new Position(0, 179), 2, 4).CalculateBoundingCoordinates(1, 2);
            Assert.Equal((1.5, -1.5, 176d, -178d), (wrapped.Top, wrapped.Bottom, wrapped.Left, wrapped.Right));

            var p = OpenMap("Madrid", "Glass");
            var vm = (MapViewModel)p.CurrentPage.BindingContext;
            var loaded = vm.MapItems;
            // Size of the visible box, used as the unit for both pans below.
            var size = p.Find<GoogleMap>("synoRioMap").VisibleRegion.CalculateBoundingCoordinates().Size;
            Pan(p, 40.4168 - 0.45 * size, -3.7038);   // the spot leaves the view, the pins stay
            // A pan of 0.45 Size must not reload. After half a second, MapItems is still the very
            // same instance.
            p.Loop.RunFor(TimeSpan.FromMilliseconds(500));
            Assert.Same(loaded, vm.MapItems);
            // A pan of 0.55 Size does reload, and no glass spot lies in the new region, so the
            // list comes back empty.
            Pan(p, 40.4168 - 0.55 * size, -3.7038);
            Assert.True(p.Loop.RunUntil(() => vm.MapItems != loaded && !vm.IsLoadingMap, Wait));
            Assert.Empty(vm.MapItems);
        }

        [Fact]
        public void PickupServicesShowWithinTheRadiusOfOneOfTheirServicePoints()
        {
            var p = OpenMap("Madrid", "Others");
            var vm = (MapViewModel)p.CurrentPage.BindingContext;
            // Madrid's service points: enseres 15 km and aceite 8 km around 40.4168,-3.7038; 1° of longitude is 84.8 km here.
            BoundingCoordinates At(double kilometersEast) => new MapSpan(new Position(40.4168, -3.7038 + kilometersEast / 84.8), 0.03, 0.04).CalculateBoundingCoordinates();

            // At 7.5 km both managers are in range. At 8.5 km only enseres, with its 15 km radius,
            // remains. At 15.5 km neither is in range.
            foreach (var (km, expected) in new[] { (7.5, new[] { "madrid-enseres", "madrid-aceite" }), (8.5, new[] { "madrid-enseres" }), (15.5, new string[0]) })
            {
                // The loader is called directly with the box, with no panning, and the loop runs
                // until its task completes.
                var load = vm.LoadSynoRiosAndWastePickupManagers(At(km));
                Assert.True(p.Loop.RunUntil(() => load.IsCompleted, Wait));
                Assert.Equal(expected, Managers(vm));
            }
        }
    }
}
