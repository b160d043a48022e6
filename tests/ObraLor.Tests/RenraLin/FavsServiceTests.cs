/*
 * Checks FavsService<string> against a throwaway data folder. OBRALOR_DATA points at a new temp
 * folder for the test; in finally it is put back and the folder deleted. The service's calls
 * return tasks, so each result is read through Run, which pumps the headless loop until the task
 * completes.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ObraLor.Host;
using RenraLin.Services.Favourites;
using RenraLin.Services.Favourites.Model;
using Xunit;

namespace ObraLor.Tests.RenraLinCore
{
    public class FavsServiceTests
    {
        static T Run<T>(HeadlessPlatform platform, Task<T> task)
        {
            // The loop is pumped until the task completes, for up to five seconds; Result is read
            // only after the assertion has passed.
            Assert.True(platform.Loop.RunUntil(() => task.IsCompleted, TimeSpan.FromSeconds(5)));
            return task.Result;
        }

        [Fact]
        public void AddsRefusesRemovesAndKeepsTheListAcrossInstances()
        {
            // The Guid keeps this folder apart from those of other runs.
            var folder = Path.Combine(Path.GetTempPath(), "obralor-favs-" + Guid.NewGuid().ToString("N"));
            var previous = Environment.GetEnvironmentVariable("OBRALOR_DATA");
            Environment.SetEnvironmentVariable("OBRALOR_DATA", folder);
            try
            {
                using var platform = new HeadlessPlatform();
                var favs = new FavsService<string>(null, "favs");

                Assert.True(Run(platform, favs.AddFav(new FavItem<string>("Madrid", "28"))));
                Assert.True(Run(platform, favs.AddFav(new FavItem<string>("Madrid again", "28"))));   // same id replaces
                Assert.True(Run(platform, favs.AddFav(new FavItem<string>("Toledo", "45"))));
                // A null item is refused, and removing an id that is not stored ("99") gives
                // false.
                Assert.False(Run(platform, favs.AddFav(null)));
                Assert.False(Run(platform, favs.RemoveFav("99")));
                Assert.True(Run(platform, favs.RemoveFav("45")));

                // A second instance reads what the first stored: "Madrid" was replaced by "Madrid
                // again" under id 28, and 45 was removed.
                var again = new FavsService<string>(null, "favs");
                var stored = Run(platform, again.GetFavs());
                Assert.Equal(new[] { "Madrid again" }, stored.Select(f => f.Item));
                Assert.True(stored[0].IsFav);
                Assert.True(File.Exists(Path.Combine(folder, "preferences.json")));

                Assert.True(Run(platform, again.RemoveAllFavs()));
                // Clearing through one instance is seen by the other, so the list is read from
                // storage, not held per instance.
                Assert.Empty(Run(platform, favs.GetFavs()));
            }
            finally
            {
                Environment.SetEnvironmentVariable("OBRALOR_DATA", previous);
                if (Directory.Exists(folder)) Directory.Delete(folder, true);
            }
        }
    }
}
