/*
 * Drives the new spot screen with the device placed in Madrid through OBRALOR_POSITION, which the
 * constructor sets before each test. OpenNewSpot starts a given platform on the main view, picks
 * the current location and Glass, opens the map and taps its new-spot item, then returns the
 * NewSynoRioViewModel once it reports the Glass type. The tests preview addresses on
 * "checkSynoRioMap", save spots into a private copy of the stores and check the map page that
 * follows, or cancel back to it. Each test closes its platform with Close from ScreenTest.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using ObraLor.Host;
using ObraLor.Resources.Localization;
using ObraLor.Tests.Support;
using ObraLor.ViewModels;
using ObraLor.Views;
using RenraLin.CustomRenders.Map;
using Xamarin.Forms.Maps;
using Xunit;
using static ObraLor.Tests.Support.AppDriver;

namespace ObraLor.Tests.NewSpot
{
    /// <summary>The new spot screen as the map's "new spot" toolbar item opens it, the device in Madrid.</summary>
    public class NewSpotTests : ScreenTest
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test starts with this position even
        /// when an earlier test cleared it.
        /// </summary>
        public NewSpotTests() => Environment.SetEnvironmentVariable("OBRALOR_POSITION", "40.4168,-3.7038");

        static NewSynoRioViewModel OpenNewSpot(HeadlessPlatform p)
        {
            StartOnMainView(p);
            p.Tap("UseCurrentLocationCommand");
            // Seeing the Glass entry shows that the waste types for the current location have
            // loaded.
            Assert.True(p.Loop.RunUntil(() => p.Find("Glass") != null, TimeSpan.FromSeconds(10)));
            p.Tap("Glass");
            Assert.True(p.Loop.RunUntil(() => p.CurrentPage is MapView && p.Find(AppResources.NewSynoRioScreenTitle) != null, TimeSpan.FromSeconds(10)));
            p.Tap(AppResources.NewSynoRioScreenTitle);
            // A TypeName of "Glass" shows both that the new spot page is bound and that it took
            // the map's waste type.
            Assert.True(p.Loop.RunUntil(() => (p.CurrentPage.BindingContext as NewSynoRioViewModel)?.TypeName == "Glass", TimeSpan.FromSeconds(10)));
            return (NewSynoRioViewModel)p.CurrentPage.BindingContext;
        }

        [Fact]
        public void TakeMyAddressPreviewsThePositionsAddressOnTheMapOrShowsTheGpsAlert()
        {
            using var p = new HeadlessPlatform();
            var viewModel = OpenNewSpot(p);

            p.Tap("TakeAddressCommand");
            // The command turns the device position into an address and previews it as a single
            // pin.
            Assert.True(p.Loop.RunUntil(() => viewModel.MapItems?.Count == 1, TimeSpan.FromSeconds(10)));
            Assert.Equal("Plaza Mayor, 28012 Madrid, España", viewModel.Address);
            var map = p.Find<CustomMap>("checkSynoRioMap");
            var pin = Assert.Single(map.Pins);
            Assert.Equal(new Position(40.4168, -3.7038), pin.Position);
            // The preview map is centred on the pin.
            Assert.Equal(pin.Position, map.VisibleRegion.Center);
            Assert.True(pin.SendMarkerClick());

            // With the position cleared, the same command shows the GPS failure alert instead of a
            // preview.
            Environment.SetEnvironmentVariable("OBRALOR_POSITION", null);
            p.Tap("TakeAddressCommand");
            Assert.Equal(AppResources.GpsFailedDisplayAlertMessage, Alert(p).Message);
            Close(p);
        }

        [Fact]
        public void CheckAddressShowsTheWrongAddressAlertForAnUnknownAddressAndPreviewsAKnownOne()
        {
            using var p = new HeadlessPlatform();
            var viewModel = OpenNewSpot(p);

            p.Type("Address", "Nowhere street 5");
            p.Tap("CheckAddressCommand");
            Assert.Equal(AppResources.WrongAddressMessage, Alert(p).Message);
            // After the wrong-address alert, 200 ms of loop time lets any later work run. MapItems
            // must still be null, and no NullReferenceException may reach the captured console.
            p.Loop.RunFor(TimeSpan.FromMilliseconds(200));
            Assert.Null(viewModel.MapItems);
            Assert.DoesNotContain("NullReferenceException", console.ToString());

            p.Type("Address", "Calle Larios");
            p.Tap("CheckAddressCommand");
            Assert.True(p.Loop.RunUntil(() => viewModel.MapItems?.Count == 1, TimeSpan.FromSeconds(10)));
            Assert.Equal("Calle Larios, 29005 Málaga, España", viewModel.Address);
            // A known address in another city is previewed at its own coordinates.
            Assert.Equal(new Position(36.7196, -4.4214), Assert.Single(p.Find<CustomMap>("checkSynoRioMap").Pins).Position);
            Close(p);
        }

        [Fact]
        public void SaveAsksForTheAddressThenAddsTheSpotAndShowsItOnTheMapAtItsPlaceOrAfterARefreshThere()
        {
            // Saving writes to the stores, so the test uses a copy pointed to by OBRALOR_STORES.
            // The finally block points the variable back at the shared stores.
            var stores = TestEnvironment.CopyOf(TestEnvironment.Stores, "stores-newspot");
            Environment.SetEnvironmentVariable("OBRALOR_STORES", stores);
            try
            {
                using var p = new HeadlessPlatform();
                OpenNewSpot(p);
                var page = (NewSynoRioView)p.CurrentPage;
                p.Tap(AppResources.SaveToolbarItem);
                // Saving with empty fields shows the required-fields alert.
                Assert.Equal(AppResources.NewItemFieldsRequiredMessage, Alert(p).Message);
                // After that alert, the loading dialog must hide and every toolbar item must be
                // enabled again, so the user can retry.
                Assert.True(p.Loop.RunUntil(() => !page.LoadingDialog.IsVisible && page.ToolbarItems.All(t => t.IsEnabled), TimeSpan.FromSeconds(5)));

                p.Type("Label", "Contenedor nuevo");
                p.Type("Address", "Calle Larios");
                p.Tap(AppResources.SaveToolbarItem);
                Assert.True(p.Loop.RunUntil(() => p.CurrentPage is MapView, TimeSpan.FromSeconds(10)));
                // The last entry in the copy's SynoRioItem.json is the saved spot. It carries type
                // "1" and the address and coordinates geocoded from "Calle Larios".
                var saved = JArray.Parse(File.ReadAllText(Path.Combine(stores, "azure", "spots-backend.example", "SynoRioItem.json"))).Last;
                Assert.Equal(("1", "Contenedor nuevo", "Calle Larios, 29005 Málaga, España", 36.7196, -4.4214),
                    ((string)saved["Type"], (string)saved["Label"], (string)saved["Address"], (double)saved["Latitude"], (double)saved["Longitude"]));
                var map = p.Find<Xamarin.Forms.GoogleMaps.Map>("synoRioMap");
                Assert.True(p.Loop.RunUntil(() => map.Pins.Any(pin => pin.Label == "Contenedor nuevo"), TimeSpan.FromSeconds(10)));
                // After the save, the map page is centred on the new spot.
                Assert.Equal(new Xamarin.Forms.GoogleMaps.Position(36.7196, -4.4214), map.VisibleRegion.Center);

                Assert.True(p.Loop.RunUntil(() => p.Find("dialogCloseImage") != null, TimeSpan.FromSeconds(10)));
                p.Tap("dialogCloseImage");   // the new spot's details
                Assert.True(p.Loop.RunUntil(() => p.Find("dialogCloseImage") == null, TimeSpan.FromSeconds(10)));
                p.Tap(AppResources.NewSynoRioScreenTitle);   // another at the same place: the map stays, its refresh shows it
                Assert.True(p.Loop.RunUntil(() => (p.CurrentPage.BindingContext as NewSynoRioViewModel)?.TypeName == "Glass", TimeSpan.FromSeconds(10)));
                p.Type("Label", "Contenedor segundo");
                p.Type("Address", "Calle Larios");
                p.Tap(AppResources.SaveToolbarItem);
                Assert.True(p.Loop.RunUntil(() => p.CurrentPage is MapView, TimeSpan.FromSeconds(10)));
                // The second spot at the same place leaves the map where it is, so only the
                // refresh command brings its pin in.
                p.Tap("RefreshCommand");
                Assert.True(p.Loop.RunUntil(() => map.Pins.Any(pin => pin.Label == "Contenedor segundo"), TimeSpan.FromSeconds(10)));
                Close(p);
            }
            finally
            {
                Environment.SetEnvironmentVariable("OBRALOR_STORES", TestEnvironment.Stores);
            }
        }

        [Fact]
        public void CancelReturnsToTheMap()
        {
            using var p = new HeadlessPlatform();
            OpenNewSpot(p);

            p.Tap(AppResources.CancelToolbarItem);
            Assert.True(p.Loop.RunUntil(() => p.CurrentPage is MapView, TimeSpan.FromSeconds(10)));
            Close(p);
        }
    }
}
