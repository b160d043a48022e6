/*
 * Drives the main screen through AppDriver.Start on a headless platform: the town search and its
 * filter, use my location, the Next button, favourites, the info dialog, debug mode, buttons that
 * config can disable, and the waste types screen they lead to. Until waits on the platform loop
 * for a condition, AnswerOnly deals with an alert carrying the given message, and Context reads
 * the selection the app passes on to the next screen. The position and store environment
 * variables, the favourites in Preferences, and static or singleton fields are shared by the whole
 * process, so the tests that change them put them back afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ObraLor.Abstractions.Repositories;
using ObraLor.Models;
using ObraLor.Repositories;
using ObraLor.Resources;
using ObraLor.Resources.Localization;
using ObraLor.Services;
using ObraLor.Tests.Support;
using ObraLor.ViewModels;
using ObraLor.Views;
using RenraLin.Cache.Abstractions;
using RenraLin.Services.Diagnostics;
using RenraLin.Services.Diagnostics.Abstraction;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using static ObraLor.Tests.Support.AppDriver;

namespace ObraLor.Tests.MainScreen
{
    public class MainScreenTests
    {
        [Fact]
        public void TownSearchPicksTheFirstMatchGeocodesFreeTextAndAlertsOnAnUnknownPlace()
        {
            using var app = Start(out var main);
            var p = app.Platform;

            // Three letters already narrow the list, and the first matching town, Zaragoza,
            // becomes the selection.
            p.Type("autocomplete", "zar");
            Assert.Equal("Zaragoza", main.SelectedLocation?.City);

            // Text matching no town is geocoded as an address; the wait is needed because
            // geocoding is asynchronous. City then holds the whole formatted address.
            p.Type("autocomplete", "Plaza Nueva");
            Until(p, () => main.SelectedLocation?.IsAddress == true);
            Assert.Equal("Plaza Nueva, 41001 Sevilla, España", main.SelectedLocation.City);

            // A place that can be neither matched nor geocoded raises the wrong address alert and
            // clears the selection.
            p.Type("autocomplete", "Xyzzy");
            AnswerOnly(p, AppResources.WrongAddressMessage);
            Assert.Null(main.SelectedLocation);
        }

        [Fact]
        public void TheFilterNeedsThreeLettersMatchesWordStartsIgnoresDiacriticsAndMatchesAnywhereAfterASeparator()
        {
            using var app = Start(out _);
            var p = app.Platform;
            var filter = (MainView)p.CurrentPage;
            var town = new SynoRioLocation { City = "San Sebastián de los Reyes" };

            // Two letters are too few.
            Assert.False(filter.MyFilter("Sa", town));
            // Three spaces are rejected as well, even though they are three characters long.
            Assert.False(filter.MyFilter("   ", town));
            // Matches the start of "Reyes" whatever the letter case.
            Assert.True(filter.MyFilter("reY", town));
            // "bas" sits inside "Sebastián" and not at the start of a word, so it does not match.
            Assert.False(filter.MyFilter("bas", town));
            // The accent in "Sebastián" is ignored.
            Assert.True(filter.MyFilter("sebastian", town));
            // The space in "n seb" is a separator, and after it the query may match anywhere, here
            // across "San Sebastián".
            Assert.True(filter.MyFilter("n seb", town));
        }

        [Fact]
        public void UseMyLocationPicksTheNearestTownAndOpensItsWasteTypesOrAlertsWithoutAPosition()
        {
            using var app = Start(out var main);
            var p = app.Platform;
            try
            {
                // With no position set, the GPS failure alert is shown and the app stays on the
                // main view.
                Environment.SetEnvironmentVariable("OBRALOR_POSITION", null);
                p.Tap("UseCurrentLocationCommand");
                AnswerOnly(p, AppResources.GpsFailedDisplayAlertMessage);
                Assert.IsType<MainView>(p.CurrentPage);

                // This position lies nearest to Zaragoza, so that town is picked and its waste
                // types open.
                Environment.SetEnvironmentVariable("OBRALOR_POSITION", "41.60,-0.95");
                p.Tap("UseCurrentLocationCommand");
                Until(p, () => p.CurrentPage is WasteTypesView);
                Assert.Equal("Zaragoza", main.SelectedLocation.City);
                // The location passed on keeps the device position's latitude of 41.60, not the
                // town's own coordinates.
                Assert.Equal(41.60, Context(p).Location.Latitude);
            }
            finally
            {
                Environment.SetEnvironmentVariable("OBRALOR_POSITION", null);
            }
        }

        [Fact]
        public void WithNoTownListUseMyLocationGeocodesThePositionToItsTown()
        {
            // An empty town list under new download tokens, so the app downloads it again.
            var towns = Path.Combine(TestEnvironment.Stores, "resources", "citypositions.json");
            // The download tokens live in a metadata file next to the town list.
            var tokens = Path.ChangeExtension(towns, "metadata.json");
            var (seed, seedTokens) = (File.ReadAllText(towns), File.ReadAllText(tokens));
            File.WriteAllText(towns, "[]");
            File.WriteAllText(tokens, "{\"downloadTokens\": \"empty\"}");
            Environment.SetEnvironmentVariable("OBRALOR_POSITION", "40.4155,-3.7074");
            // The app loads the town list once a process (one repository for all): this app's is loaded anew.
            var repository = DIService.Instance.Get<IJsonArrayResourceRepository<SynoRioLocation>>();
            // The shared repository keeps its loaded list in the private _items field of its
            // generic base. That value is saved here and replaced with the field value of a newly
            // built repository, then put back in the finally block.
            var items = typeof(JsonResourceRepository<IEnumerable<SynoRioLocation>>).GetField("_items", BindingFlags.NonPublic | BindingFlags.Instance);
            var loaded = items.GetValue(repository);
            items.SetValue(repository, items.GetValue(new JsonArrayResourceRepository<SynoRioLocation>("CityPositions",
                LocalSettings.CITYPOSITIONS_DATASOURCE, LocalSettings.CITYPOSITIONS_METADATASOURCE, DIService.Instance.Get<ICacheService>(), isSingleInstance: true)));
            try
            {
                using var app = Start(out _, towns: 0);
                var p = app.Platform;

                p.Tap("UseCurrentLocationCommand");
                Until(p, () => p.CurrentPage is WasteTypesView);
                p.Back();
                // Back on the main view, the address entry shows the town that the position was
                // geocoded to.
                Until(p, () => (p.Find("Type an address") as Entry)?.Text == "Madrid");
            }
            finally
            {
                File.WriteAllText(towns, seed);
                File.WriteAllText(tokens, seedTokens);
                items.SetValue(repository, loaded);
                Environment.SetEnvironmentVariable("OBRALOR_POSITION", null);
            }
        }

        [Fact]
        public void NextIsEnabledOnlyWhileATownIsChosenAndOpensItsWasteTypes()
        {
            using var app = Start(out var main);
            var p = app.Platform;
            // Next starts disabled because no town is chosen.
            Assert.False(main.NextCommand.CanExecute(null));

            p.Type("autocomplete", "Valencia");
            Assert.True(main.NextCommand.CanExecute(null));
            // Editing the text to a partial name drops the selection, and Next is disabled again.
            p.Find<Entry>("Type your town or address").Text = "Vale";
            Assert.False(main.NextCommand.CanExecute(null));

            p.Type("autocomplete", "Valencia");
            p.Tap("nextButton");
            Until(p, () => p.CurrentPage is WasteTypesView);
            // The app hands region, province and city on to the waste types screen.
            Assert.Equal(("Comunidad Valenciana", "Valencia", "Valencia"), (Context(p).Region, Context(p).Province, Context(p).City));
        }

        [Fact]
        public void FavouritesAskForPermissionsFirstOpenTheirWasteTypesDeleteAndSurviveARestart()
        {
            // Starts from no favourites, and resets them again in the finally block so that later
            // tests do not inherit them.
            ResetFavourites();
            try
            {
                using (var app = Start(out var main))
                {
                    var p = app.Platform;
                    p.Type("autocomplete", "Sevilla");
                    p.Tap("AddFavCommand");
                    // The first favourite asks for permissions with an alert; the second add,
                    // below, must not show one.
                    AnswerOnly(p, AppResources.FavPermissionsRequestedDisplayAlertMessage);
                    p.Type("autocomplete", "Madrid");
                    p.Tap("AddFavCommand");
                    Until(p, () => main.FavItems.Count == 2);
                    Assert.Null(p.Pending);

                    p.Tap("Sevilla");
                    Until(p, () => p.CurrentPage is WasteTypesView);
                    Assert.Equal("Sevilla", Context(p).City);
                    p.Back();
                    Until(p, () => p.CurrentPage is MainView);

                    // Deleting the Sevilla favourite also has to remove it from the "Favs"
                    // preference, which the wait checks.
                    p.Tap("Delete.png");
                    Until(p, () => main.FavItems.Count == 1 && !Preferences.Get("Favs", "").Contains("Sevilla"));
                }
                // A fresh start reads the favourites back from Preferences, proving the deletion
                // was saved.
                using (var app = Start(out var main))
                    Assert.Equal(new[] { "Madrid" }, main.FavItems.Select(f => f.Item.City));
            }
            finally
            {
                ResetFavourites();
            }
        }

        [Fact]
        public void TheFirstTimeFavouritesDialogsOwnLocationButtonAddsTheNearestTownAndCloses()
        {
            ResetFavourites();
            Environment.SetEnvironmentVariable("OBRALOR_POSITION", "41.60,-0.95");
            try
            {
                using var app = Start(out var main);
                var p = app.Platform;
                Until(p, () => p.Find("Location.png #2") != null);   // the main screen's own is the first
                p.Tap("Location.png #2");
                // Adding the nearest town also closes the dialog, so its location button
                // disappears.
                Until(p, () => main.FavItems.Count == 1 && p.Find("Location.png #2") == null);
                Assert.Equal("Zaragoza", main.FavItems[0].Item.City);
            }
            finally
            {
                Environment.SetEnvironmentVariable("OBRALOR_POSITION", null);
                ResetFavourites();
            }
        }

        [Fact]
        public void FavouritesPastTheMaximumAreRefused()
        {
            ResetFavourites();
            try
            {
                using var app = Start(out var main);
                var p = app.Platform;
                // Run pumps the loop until the task returns. Adding every town in the list must
                // succeed, and the count of five afterwards shows the list holds five towns.
                foreach (var town in main.LocationList.ToList())
                    Assert.True(Run(p, main.AddFav(town)));

                // Once full, even an address is refused with the maximum favourites alert, and the
                // count stays at five.
                Assert.False(Run(p, main.AddFav(new SynoRioLocation { City = "Calle Larios", IsAddress = true })));
                AnswerOnly(p, AppResources.MaxFavsReachedDisplayAlertMessage);
                Assert.Equal(5, main.FavItems.Count);
            }
            finally
            {
                ResetFavourites();
            }
        }

        [Fact]
        public void InfoDialogMailsSharesOpensTheTutorialAndTheAssignPointsScreen()
        {
            using var app = Start(out var main);
            var p = app.Platform;
            using (var output = new ConsoleOutput())
            {
                // The info dialog holds the email, share, help and QR code buttons tapped below.
                main.InfoCommand.Execute(null);
                Until(p, () => p.Find("Email.png") != null);
                p.Tap("Email.png");
                p.Tap("Share.png");
                Until(p, () => output.ToString().Contains("[share] I recycle with ObraLor"));
                // Email and share are observed as console lines captured by ConsoleOutput.
                Assert.Contains("[email] to info@support.example", output.ToString());
            }

            p.Tap("Help.png");
            Until(p, () => p.CurrentPage is TutorialView);
            p.Back();
            Until(p, () => p.CurrentPage is MainView);
            p.Tap("QRCode.png");
            Until(p, () => p.CurrentPage is AssignPointsParentView);
        }

        [Fact]
        public void SixLogoTapsTurnOnDebugModeWhoseMenuRunsTheBannerActions()
        {
            // The logo tap counter is a private static field, so it is zeroed before and after the
            // test, keeping taps from other tests from counting.
            var count = typeof(DebugService).GetField("_count", BindingFlags.NonPublic | BindingFlags.Static);
            count.SetValue(null, 0);
            try
            {
                using var app = Start(out _);
                var p = app.Platform;
                // Five taps leave debug mode off; the sixth switches it on and shows the "Debug
                // mode" alert.
                for (var i = 0; i < 5; i++)
                    p.Tap("synoRioAlpha.png");
                Assert.False(DIService.Instance.Get<IDebugService>().IsDebugOn);
                p.Tap("synoRioAlpha.png");
                Until(p, () => p.Pending?.Title == "Debug mode");
                p.Answer("Ok");

                // With debug mode on, a further logo tap opens the debug menu holding the banner
                // actions.
                p.Tap("synoRioAlpha.png");
                Until(p, () => p.Find("Stop banner") != null);
                p.Tap("Stop banner");
                Until(p, () => !SynoRioResources.Banner.IsRunning);
                p.Tap("Start banner");
                // The menu actions stop and start the app's shared banner, observed through
                // IsRunning.
                Until(p, () => SynoRioResources.Banner.IsRunning);
            }
            finally
            {
                count.SetValue(null, 0);
            }
        }

        [Fact]
        public void CalculatorAndVirtualCardOpenTheirScreensOrAlertWhenConfigDisablesThemAsItDoesTheQRButton()
        {
            using (var app = Start(out _))
            {
                var p = app.Platform;
                p.Tap("OpenCO2CalculatorCommand");
                Until(p, () => p.CurrentPage is CO2CalculatorView);
                p.Back();
                Until(p, () => p.CurrentPage is MainView);
                p.Tap("OpenVirtualCardCommand");
                Until(p, () => p.CurrentPage is VirtualCardParentView);
            }

            // Both features are disabled for this block only; the two names passed along match the
            // names under which the app caches these configs.
            using (Config(c => { c["co2calculator"]["Default"]["isdisable"] = true; c["virtualcard"]["isdisable"] = true; }, "CO2CalculatorConfig", "GetVirtualCardConfigAsync"))
            using (var app = Start(out var main))
            {
                var p = app.Platform;
                p.Tap("OpenCO2CalculatorCommand");
                AnswerOnly(p, AppResources.Co2CalculatorNotAvailableDisplayAlertMessage);
                p.Tap("OpenVirtualCardCommand");
                AnswerOnly(p, AppResources.ServiceNotAvailableDisplayAlertMessage);
                main.InfoCommand.Execute(null);
                Until(p, () => p.Find("QRCode.png") != null);
                // With the virtual card disabled, the info dialog's QR code button is shown
                // disabled.
                Assert.False(p.Find<ImageButton>("QRCode.png").IsEnabled);
            }
        }

        [Fact]
        public void WasteTypesOfTheTownLoadTheirInfoButtonsOpenDialogsAndATapOpensTheMap()
        {
            using var app = Start(out _);
            var p = app.Platform;
            p.Type("autocomplete", "Sevilla");
            p.Tap("nextButton");
            // Sevilla's config yields five waste types.
            Until(p, () => p.CurrentPage.BindingContext is WasteTypesViewModel { Items.Count: 5 });

            // Each waste type's info button opens a dialog titled with that type's name; the
            // "Info" button opens the general waste types dialog.
            p.Tap("Info.png");
            Until(p, () => p.Find("bodyTitle") is Label { Text: "Glass" });
            p.Tap("dialogCloseImage");
            Until(p, () => p.Find("bodyTitle") == null);
            p.Tap("Info");
            Until(p, () => p.Find("bodyTitle") is Label { Text: "Waste types" });
            p.Tap("dialogCloseImage");
            Until(p, () => p.Find("bodyTitle") == null);

            p.Tap("Paper and cardboard");
            Until(p, () => p.CurrentPage is MapView);
            // Tapping a waste type opens the map, with that type's id and the chosen city passed
            // on.
            Assert.Equal(("2", "Sevilla"), (Context(p).WasteType.Id, Context(p).City));
        }
    }
}
