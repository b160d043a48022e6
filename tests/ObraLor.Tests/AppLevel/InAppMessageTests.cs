/*
 * Simulates OneSignal in-app message clicks and checks which screen opens and what state the map
 * view model holds afterwards. Click wraps a pipe-separated click name in an action, and each test
 * starts the app, clicks, then reads the map through p. The second test first edits the example
 * realtime-db config and writes two battery resource files into the test stores. Start runs after
 * those writes, so the app loads that custom data when it starts.
 */
using System;
using System.IO;
using Com.OneSignal;
using Com.OneSignal.Abstractions;
using Newtonsoft.Json.Linq;
using ObraLor.Tests.Support;
using ObraLor.ViewModels;
using Xunit;
using static ObraLor.Tests.AppLevel.AppLevel;

namespace ObraLor.Tests.AppLevel
{
    public class InAppMessageTests : AppTest
    {
        /// <summary>
        /// The click name reaches OneSignal.ClickInAppMessage unchanged, and the app splits its
        /// pipe-separated fields.
        /// </summary>
        static void Click(string clickName) => OneSignal.ClickInAppMessage(new OSInAppMessageAction { clickName = clickName });

        [Fact]
        public void InAppMessageClickOpensTheMapWithItsValues()
        {
            Start();

            // As the assertion below reads them, the fields are waste type 10, latitude 41.383,
            // longitude 2.164, distance 2 and filter "Aceite", followed by an empty trailing
            // field.
            Click("OpenMap|10|41.383|2.164|2|Aceite|");

            var map = p.Map();
            var context = map.SynoRioNavigationContext;
            Assert.Equal(("10", 41.383, 2.164, 2d, "Aceite"), (map.SelectedWasteType.Item.Id, context.Location.Latitude, context.Location.Longitude, context.DistanceFromCenter, map.FilterApplied));
            // Map items load asynchronously, so the loop runs until exactly one item appears or
            // ten seconds pass.
            Assert.True(p.Loop.RunUntil(() => map.MapItems?.Count == 1, TimeSpan.FromSeconds(10)));
        }

        [Fact]
        public void OnlyAFullOpenMapActionOpensTheMapAndItsEmptyValuesAreTheMapDefaults()
        {
            // A custom data of this run, with its own waste types, as the map loads them.
            var config = Path.Combine(TestEnvironment.Stores, "firebase", "spots-realtime-db.example", "config.json");
            var json = JObject.Parse(File.ReadAllText(config));
            // Adds a "batteries" custom data entry whose data and metadata sources point at the
            // test backend's resources. The file written next gives it one waste type: Id 50,
            // English name "Batteries".
            json["customdata"]["batteries"] = JObject.FromObject(new { id = "batteries", wastetypedatasource = BackendServer.Url + "resources/batteries.json", wastetypemetadatasource = BackendServer.Url + "resources/batteries.metadata.json" });
            File.WriteAllText(config, json.ToString());
            File.WriteAllText(Path.Combine(TestEnvironment.Stores, "resources", "batteries.json"), "[{\"Id\": \"50\", \"LocalizedNames\": {\"en\": \"Batteries\"}}]");
            File.WriteAllText(Path.Combine(TestEnvironment.Stores, "resources", "batteries.metadata.json"), "{\"downloadTokens\": \"1\"}");
            Start();

            // Neither this click (no trailing field) nor the OpenSpot click is expected to
            // navigate. The one-second run gives any navigation time to happen before the check.
            Click("OpenMap|10|41.383|2.164|2|Aceite");
            Click("OpenSpot|10|41.383|2.164|2|Aceite|");
            p.Loop.RunFor(TimeSpan.FromSeconds(1));
            Assert.IsType<MainViewModel>(p.CurrentPage.BindingContext);

            // With every field empty, the map falls back to LocalSettings.MAP_INITIAL_POSITION and
            // waste type 10, with no distance, no filter and no custom data config.
            Click("OpenMap||||||");
            var map = p.Map();
            var context = map.SynoRioNavigationContext;
            Assert.Equal(("10", LocalSettings.MAP_INITIAL_POSITION.Latitude, LocalSettings.MAP_INITIAL_POSITION.Longitude, (double?)null, (string)null, (object)null),
                (map.SelectedWasteType.Item.Id, context.Location.Latitude, context.Location.Longitude, context.DistanceFromCenter, map.FilterApplied, (object)context.CustomDataConfig));
            p.Home();

            // Distance and filter are empty here. The last field selects the "batteries" custom
            // data, so waste type 50 resolves to "Batteries".
            Click("OpenMap|50|40.4|-3.7|||batteries");
            Assert.Equal(("Batteries", "batteries"), (p.Map().SelectedWasteType.Item.LocalizedNames["en"], p.Map().SynoRioNavigationContext.CustomDataConfig.Id));
        }
    }
}
