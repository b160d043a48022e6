/*
 * Drives the banner strip through the running app. One test follows the rotation from its first
 * item and checks that a link item opens through the launcher and a map item opens the map screen.
 * It then unlocks the debug menu and stops, starts, clears and reloads the banner from it. The
 * other test sets the device position and the favourite towns and checks the order of the banner's
 * items for each case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ObraLor.Models;
using ObraLor.Resources;
using ObraLor.Services;
using RenraLin.Cache.Abstractions;
using RenraLin.Helpers;
using RenraLin.Services.Favourites.Abstractions;
using RenraLin.Services.Favourites.Model;
using Xunit;
using static ObraLor.Tests.Support.AppDriver;

namespace ObraLor.Tests.AppLevel
{
    public class BannerStripTests : AppTest
    {
        [Fact]
        public void BannerRotatesItsItemsATapOpensTheLinkOrTheMapAndTheDebugMenuActsOnIt()
        {
            Start(() => PreferencesHelper.Remove("BannerLastItem"));   // from the first item, as on a new device
            var banner = SynoRioResources.Banner;   // the strip every page shows

            Assert.True(p.Loop.RunUntil(() => banner.Items?.FirstOrDefault()?.Id == "welcome", TimeSpan.FromSeconds(10)));
            Assert.Contains("[launcher] open https://obralor.example/card", Printed(() => { banner.ItemCommand.Execute(null); p.Loop.RunFor(TimeSpan.FromSeconds(0.5)); }));
            Assert.True(p.Loop.RunUntil(() => banner.Items[0].Id == "glassmap", TimeSpan.FromSeconds(10)));
            banner.ItemCommand.Execute(null);
            var map = p.Map();
            // Tapping the glassmap item opens the map on waste type 1, centred on 40.4168, -3.7038
            // with a distance of 1.
            Assert.Equal(("1", 40.4168, -3.7038, 1d), (map.SelectedWasteType.Item.Id, map.SynoRioNavigationContext.Location.Latitude, map.SynoRioNavigationContext.Location.Longitude, map.SynoRioNavigationContext.DistanceFromCenter));
            p.Home();

            if (p.Find("CloseDialog.png") != null) p.Tap("CloseDialog.png");
            // Up to 7 taps on the logo, stopping once the debug menu's Reload banner entry is
            // shown; AppTest resets DebugService's count to 0 for each test.
            for (var taps = 0; taps < 7 && p.Find("Reload banner") == null; taps++)
            {
                p.Tap("synoRioAlpha.png");
                if (p.Pending != null) p.Answer("Ok");   // "Debug mode on"
                p.Loop.RunFor(TimeSpan.FromSeconds(0.3));
            }
            p.Tap("Stop banner");
            Assert.True(p.Loop.RunUntil(() => !banner.IsRunning, TimeSpan.FromSeconds(5)));
            p.Tap("Start banner");
            Assert.True(p.Loop.RunUntil(() => banner.IsRunning, TimeSpan.FromSeconds(5)));
            var cache = DIService.Instance.Get<ICacheService>();
            p.Tap("Clear banner cache");
            // Clearing the banner cache also drops the waste types entry, so the lookup gives its
            // fallback's null.
            Assert.Null(Run(p, cache.GetAsync("WasteTypesConfig", () => Task.FromResult<List<WasteType>>(null))));
            // Emptying Source first means the wait below passes only once Reload banner has filled
            // it again and restarted the rotation.
            banner.Source = null;
            p.Tap("Reload banner");
            Assert.True(p.Loop.RunUntil(() => banner.Source?.Any() == true && banner.IsRunning, TimeSpan.FromSeconds(10)));
        }

        [Fact]
        public void ItemsComeFromTheFavouritesAllTheNearestTownThenTheirPosition()
        {
            Start();
            var favs = DIService.Instance.Get<IFavsService<SynoRioLocation>>();
            var towns = Run(p, DIService.Instance.Get<Abstractions.Repositories.IJsonArrayResourceRepository<SynoRioLocation>>().GetAllItemsAsync()).ToList();
            // Sets the position the app reads, makes the named towns the only favourites, restarts
            // the banner and returns its item ids in order.
            string[] Items(string position, params string[] favourites)
            {
                Environment.SetEnvironmentVariable("OBRALOR_POSITION", position);
                Run(p, favs.RemoveAllFavs());
                foreach (var town in towns.Where(t => favourites.Contains(t.City))) Run(p, favs.AddFav(new FavItem<SynoRioLocation>(town, town.Id)));
                Run(p, BannerService.Instance.StartBanner(true));
                return SynoRioResources.Banner.Source.Select(i => i.Id).ToArray();
            }
            try
            {
                // From Madrid's position with Barcelona as a favourite: the favourite's item, the
                // three general items, then the item of the nearest town.
                Assert.Equal(new[] { "barcelonaoli", "welcome", "glassmap", "news", "madridpuntolimpio" }, Items("40.42,-3.70", "Barcelona"));
                Assert.Equal(new[] { "welcome", "glassmap", "news", "zaragoza" }, Items("41.65,-0.88"));
                // With no position, only the general items remain.
                Assert.Equal(new[] { "welcome", "glassmap", "news" }, Items(null));
            }
            finally
            {
                // Restored even on failure, so later tests see no position and no favourites.
                Environment.SetEnvironmentVariable("OBRALOR_POSITION", null);
                Run(p, favs.RemoveAllFavs());
            }
        }
    }
}
