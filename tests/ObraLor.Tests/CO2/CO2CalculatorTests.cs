/*
 * Drives the CO2 calculator screen through the app's UI on a headless platform, opening it either
 * from the main screen's calculator button or from a map spot's details. The inherited ScreenTest
 * helpers start the app on its main view and close it; results are read from the
 * CO2CalculatorViewModel bound to the current page. A share is observed as a "[share]" line in the
 * inherited console capture, and an alert is observed through the platform's Pending dialog, which
 * each test answers before closing. Config is altered either through AppDriver.Config together
 * with the CO2CalculatorConfig name, or by editing a copied store directory and pointing
 * OBRALOR_STORES at it.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using ObraLor.Host;
using ObraLor.Resources;
using ObraLor.Resources.Localization;
using ObraLor.Services;
using ObraLor.Tests.Support;
using ObraLor.ViewModels;
using ObraLor.Views;
using RenraLin.Cache.Abstractions;
using RenraLin.Controls;
using Xamarin.Forms;
using Xunit;

namespace ObraLor.Tests.CO2
{
    /// <summary>The CO2 calculator as the main screen's calculator button and a spot's details open it.</summary>
    public class CO2CalculatorTests : ScreenTest
    {
        /// <summary>
        /// Returns only once the view model's groups are non-null, because they load asynchronously
        /// after navigation; the wait is capped at ten seconds.
        /// </summary>
        static CO2CalculatorViewModel OpenFromMainView(HeadlessPlatform p)
        {
            StartOnMainView(p);
            p.Tap("OpenCO2CalculatorCommand");
            Assert.True(p.Loop.RunUntil(() => (p.CurrentPage.BindingContext as CO2CalculatorViewModel)?.CO2CalculatorGroups != null, TimeSpan.FromSeconds(10)));
            return (CO2CalculatorViewModel)p.CurrentPage.BindingContext;
        }

        [Fact]
        public void FromTheMainViewLoadsEveryGroupAndSumsItemsOfTwoGroupsThenSharesTheResult()
        {
            using var p = new HeadlessPlatform();
            var viewModel = OpenFromMainView(p);
            // The default config yields these four groups in this order, and when the calculator
            // is opened from the main view no group starts expanded.
            Assert.Equal(new[] { "Glass", "Paper and cardboard", "Packaging", "Organic" }, viewModel.CO2CalculatorGroups.Select(g => g.Name));
            Assert.False(viewModel.IsExpanded);

            // Tapping a group's name toggles it open; each "+" adds one item of the open group.
            p.Tap("Glass");                  // Bottle, 0.3 each
            p.Tap("+"); p.Tap("+"); p.Tap("+");
            // Closing Glass again leaves only Paper and cardboard's "+" on screen for the next
            // taps.
            p.Tap("Glass");
            p.Tap("Paper and cardboard");    // Newspaper, 0.05 each
            p.Tap("+"); p.Tap("+");
            p.Tap("CalculateCommand");
            // Worked sum: 3 × 0.3 + 2 × 0.05 = 0.9 + 0.1 = 1.0. The expected text uses the same
            // "N2" formatting as the app under the current culture, so decimal separators match.
            Assert.Equal(1.0.ToString("N2"), viewModel.Result);

            p.Tap("ShareCommand");
            Assert.True(p.Loop.RunUntil(() => console.ToString().Contains("[share]"), TimeSpan.FromSeconds(5)));
            // The shared text is ShareText1 filled with the formatted result, followed by a fixed
            // account tag.
            Assert.Contains($"[share] {string.Format(AppResources.CO2CalculatorShareText1, viewModel.Result)} - @example_account", console.ToString());
            Close(p);
        }

        [Fact]
        public void AGroupWithNoItemsAddsNothingToTheSum()
        {
            // Deletes the items array of the fourth group, which is Organic, for the scope of this
            // test's using block.
            using var config = AppDriver.Config(c => c["co2calculator"]["Default"]["co2calculatorgroups"][3].AsObject().Remove("co2calculatoritems"), "CO2CalculatorConfig");
            using var p = new HeadlessPlatform();
            var viewModel = OpenFromMainView(p);
            // A group without items keeps a null list rather than an empty one, so the calculation
            // has to skip it: one bottle gives 1 × 0.3 = 0.3.
            Assert.Null(viewModel.CO2CalculatorGroups.Single(g => g.Name == "Organic").CO2CalculatorItems);

            p.Tap("Glass");
            p.Tap("+");
            p.Tap("CalculateCommand");
            Assert.Equal(0.3.ToString("N2"), viewModel.Result);
            Close(p);
        }

        [Fact]
        public void AZeroResultIsShownAndSharingItShowsTheZeroResultAlertInstead()
        {
            using var p = new HeadlessPlatform();
            var viewModel = OpenFromMainView(p);

            // Calculating with no items gives zero, formatted the same way as any other result.
            p.Tap("CalculateCommand");
            Assert.Equal(0.ToString("N2"), viewModel.Result);
            p.Tap("ShareCommand");
            Assert.True(p.Loop.RunUntil(() => p.Pending != null, TimeSpan.FromSeconds(5)));
            Assert.Equal(AppResources.Co2CalculatorZeroResultDisplayAlertMessage, p.Pending.Message);
            // Sharing a zero result shows the alert instead of the share sheet, so no "[share]"
            // line may appear.
            Assert.DoesNotContain("[share]", console.ToString());
            p.Answer(AppResources.Ok);
            Close(p);
        }

        [Fact]
        public void FromASpotsDetailsLoadsItsWasteTypesGroupExpandedAndSharesWithTheSpot()
        {
            // OBRALOR_POSITION hands the app a "latitude,longitude" pair to use as the device
            // position.
            Environment.SetEnvironmentVariable("OBRALOR_POSITION", "39.4699,-0.3763");
            using var p = new HeadlessPlatform();
            StartOnMainView(p);
            p.Tap("UseCurrentLocationCommand");
            Assert.True(p.Loop.RunUntil(() => p.Find("Glass") != null, TimeSpan.FromSeconds(10)));
            p.Tap("Glass");
            var spot = "Contenedor de vidrio - Plaza del Ayuntamiento";
            // Both conditions are needed: the map page must be current and its pins must already
            // include the spot, since pins arrive after the page opens.
            Assert.True(p.Loop.RunUntil(() => p.CurrentPage is MapView && p.Find<Xamarin.Forms.GoogleMaps.Map>("synoRioMap").Pins.Any(pin => pin.Label == spot), TimeSpan.FromSeconds(10)));
            var map = p.Find<Xamarin.Forms.GoogleMaps.Map>("synoRioMap");
            // Simulates a tap on the spot's pin, which opens its details with their action
            // buttons.
            map.SendPinClicked(map.Pins.First(pin => pin.Label == spot));
            ImageButton calculator = null;
            // The calculator action is recognised by its CalculatorIcon image, and the loop waits
            // until that button is enabled, not merely present.
            Assert.True(p.Loop.RunUntil(() => (calculator = p.Tree().Select(x => x.Element).OfType<ImageButton>()
                .FirstOrDefault(b => (b.BindingContext as ImageActionButton)?.Image == SynoRioResources.CalculatorIcon && b.IsEnabled)) != null, TimeSpan.FromSeconds(10)));
            ((IButtonController)calculator).SendClicked();

            Assert.True(p.Loop.RunUntil(() => (p.CurrentPage.BindingContext as CO2CalculatorViewModel)?.CO2CalculatorGroups != null, TimeSpan.FromSeconds(10)));
            var viewModel = (CO2CalculatorViewModel)p.CurrentPage.BindingContext;
            // Opened from a spot, the calculator holds only that spot's waste type as a single
            // group, already expanded.
            Assert.Equal("Glass", Assert.Single(viewModel.CO2CalculatorGroups).Name);
            Assert.True(viewModel.IsExpanded);
            p.Tap("+");
            p.Tap("CalculateCommand");
            p.Tap("ShareCommand");
            Assert.True(p.Loop.RunUntil(() => console.ToString().Contains("[share]"), TimeSpan.FromSeconds(5)));
            // The spot share text joins ShareText2, filled with the lowercase waste type, and
            // ShareText3, filled with the spot's name.
            Assert.Contains(string.Format(AppResources.CO2CalculatorShareText2, "glass") + string.Format(AppResources.CO2CalculatorShareText3, spot), console.ToString());
            Close(p);
        }

        [Fact]
        public void AMissingConfigShowsTheLoadFailedAlert()
        {
            // The edits go to a copy of the store directory, so the shared store used by the other
            // tests stays intact.
            var stores = TestEnvironment.CopyOf(TestEnvironment.Stores, "stores-co2");
            var config = Path.Combine(stores, "firebase", "spots-realtime-db.example", "config.json");
            var json = JObject.Parse(File.ReadAllText(config));
            json.Remove("co2calculator");
            File.WriteAllText(config, json.ToString());
            Environment.SetEnvironmentVariable("OBRALOR_STORES", stores);
            try
            {
                using var p = new HeadlessPlatform();
                StartOnMainView(p);
                // Clearing the cached config makes the calculator read it again from the edited
                // copy instead of reusing a copy cached earlier.
                DIService.Instance.Get<ICacheService>().Clear("CO2CalculatorConfig");
                p.Tap("OpenCO2CalculatorCommand");

                Assert.True(p.Loop.RunUntil(() => p.Pending != null, TimeSpan.FromSeconds(10)));
                Assert.Equal(AppResources.Co2CalculatorLoadFailedDisplayAlertMessage, p.Pending.Message);
                // After the load fails, the groups stay null and the failure alert is the only
                // result.
                Assert.Null(((CO2CalculatorViewModel)p.CurrentPage.BindingContext).CO2CalculatorGroups);
                p.Answer(AppResources.Ok);
                Close(p);
            }
            finally
            {
                // Puts the default store directory back for later tests even when an assertion
                // above fails.
                Environment.SetEnvironmentVariable("OBRALOR_STORES", TestEnvironment.Stores);
            }
        }
    }
}
