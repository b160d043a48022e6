/*
 * Tests the Firebase repositories against data kept in a temporary stores folder. OBRALOR_STORES
 * is pointed at a new folder per test instance and restored on Dispose. The realtime database test
 * seeds config.json and reads objects, keyed maps, lists and filtered lists from it. It also
 * saves, streams and deletes items. The Firestore test writes three items and checks that each
 * filter type selects the right documents, with ordering and deletes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using RenraLin.Backend.Firebase;
using RenraLin.Backend.Firebase.Firestore;
using RenraLin.Backend.Firebase.Firestore.Filters;
using Xunit;

namespace ObraLor.Tests.Backend
{
    public class FirebaseBackendTests : IDisposable
    {
        readonly string stores = Path.Combine(Path.GetTempPath(), "obralor-stores-" + Guid.NewGuid().ToString("N"));

        public FirebaseBackendTests() => Environment.SetEnvironmentVariable("OBRALOR_STORES", stores);

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("OBRALOR_STORES", ObraLor.Tests.Support.TestEnvironment.Stores);
            if (Directory.Exists(stores))
                Directory.Delete(stores, true);
        }

        public class Item
        {
            public string Title { get; set; }
            public string Lang { get; set; }
            public int Score { get; set; }
            public List<string> Tags { get; set; }
            public DateTime When { get; set; }
        }

        [Fact]
        public async Task DatabaseRepository_GetsListsSavesStreamsAndDeletes()
        {
            Directory.CreateDirectory(Path.Combine(stores, "firebase", "db.example"));
            // Seeds a single object at "general", a map keyed b1 and b2 at "banners", and an array
            // at "list".
            File.WriteAllText(Path.Combine(stores, "firebase", "db.example", "config.json"),
                "{\"general\":{\"Title\":\"G\"},\"banners\":{\"b1\":{\"Title\":\"x\",\"Lang\":\"es\"},\"b2\":{\"Title\":\"y\",\"Lang\":\"en\"}},\"list\":[{\"Title\":\"z\"}]}");
            // The url's host and path name the seeded file. A key is passed here but not to the
            // reader made below.
            var repository = new DatabaseRepository("https://db.example/config", "key");

            Assert.Equal("G", (await repository.GetItemAsync<Item>("general")).Title);
            Assert.Equal("x", (await repository.GetItemAsync<Item>("banners", "b1")).Title);
            // A missing key gives null rather than an error.
            Assert.Null(await repository.GetItemAsync<Item>("banners", "none"));
            Assert.Equal(new[] { "x", "y" }, (await repository.GetItemsAsync<Item>("banners")).Select(i => i.Title));
            // Keeps only the banners whose Lang field equals "en".
            Assert.Equal(new[] { "y" }, (await repository.GetItemsAsync<Item>("banners", "Lang", "en")).Select(i => i.Title));
            Assert.Equal(new[] { "z" }, (await repository.GetItemsAsync<Item>("list")).Select(i => i.Title));

            var seen = new List<string>();
            // The subscription records each title pushed for "banners/b3": null first, since b3
            // does not exist yet, then "new" on save, then null on delete.
            using (repository.StreamItemAsync<Item>("banners/b3").Subscribe(i => seen.Add(i?.Title)))
            {
                Assert.True(await repository.SaveItemAsync("banners", "b3", new Item { Title = "new" }));
                // A second repository reading the joined path sees what the first one saved.
                Assert.Equal("new", (await new DatabaseRepository("https://db.example/config").GetItemAsync<Item>("banners/b3")).Title);
                // A blank key returns false instead of deleting.
                Assert.False(await repository.DeleteItemAsync("banners", " "));
                Assert.True(await repository.DeleteItemAsync("banners", "b3"));
            }
            await repository.SaveItemAsync("banners", "b3", new Item { Title = "unseen" });
            // The save after the subscription is disposed is not seen, so "unseen" never appears.
            Assert.Equal(new[] { null, "new", null }, seen);
            // A blank collection name makes the save return false.
            Assert.False(await repository.SaveItemAsync(" ", "k", new Item()));
        }

        [Fact]
        public async Task FirestoreRepository_FiltersSelectTheirDocuments()
        {
            var repository = new FirestoreRepository("credentials.json", "project");
            var when = new DateTime(2024, 5, 1, 0, 0, 0, DateTimeKind.Utc);
            await repository.UpsertItemAsync("spots", "a", new Item { Title = "a", Score = 1, Tags = new List<string> { "glass" }, When = when });
            await repository.UpsertItemAsync("spots", "b", new Item { Title = "b", Score = 2, Tags = new List<string> { "paper", "glass" } });
            // AddItemAsync returns the stored item, so its fields can be checked.
            var added = await repository.AddItemAsync("spots", new Item { Title = "c", Score = 3, Tags = new List<string>() });
            Assert.Equal("c", added.Title);
            Assert.Equal(when, (await repository.GetItemAsync<Item>("spots", "a")).When);
            Assert.Null(await repository.GetItemAsync<Item>("spots", "none"));

            // Titles are concatenated in result order: "cba" means c, then b, then a. A null
            // filter means no filter at all.
            async Task<string> Titles(BaseFilter filter, string orderBy = null, bool descending = false) =>
                string.Concat((await repository.GetItemsAsync<Item>("spots", filter == null ? null : new[] { filter }, orderBy, descending)).Select(i => i.Title));
            // Ordering by Score descending gives scores 3, 2, 1.
            Assert.Equal("cba", await Titles(null, "Score", true));
            Assert.Equal("b", await Titles(new WhereEqualToFilter { FieldPath = "Score", Value = 2 }));
            Assert.Equal("ac", await Titles(new WhereNotEqualToFilter { FieldPath = "Score", Value = 2 }, "Score"));
            Assert.Equal("a", await Titles(new WhereLessThanFilter { FieldPath = "Score", Value = 2 }));
            Assert.Equal("ab", await Titles(new WhereLessThanOrEqualToFilter { FieldPath = "Score", Value = 2 }, "Title"));
            // A double value of 2.5 compares with the integer scores and selects only Score 3.
            Assert.Equal("c", await Titles(new WhereGreaterThanFilter { FieldPath = "Score", Value = 2.5 }));
            Assert.Equal("bc", await Titles(new WhereGreaterThanOrEqualToFilter { FieldPath = "Score", Value = 2 }, "Title"));
            Assert.Equal("ab", await Titles(new WhereArrayContainsFilter { FieldPath = "Tags", Value = "glass" }, "Title"));
            // Matches items holding any of the listed values. Only "b" has "paper", and none has
            // "metal".
            Assert.Equal("b", await Titles(new WhereArrayContainsAnyFilter { FieldPath = "Tags", Values = new[] { "paper", "metal" } }));
            Assert.Equal("ac", await Titles(new WhereInFilter { FieldPath = "Title", Values = new[] { "a", "c" } }, "Title"));
            Assert.Equal("b", await Titles(new WhereNotInFilter { FieldPath = "Title", Values = new[] { "a", "c" } }));
            // A plain BaseFilter is none of the specific kinds, so the query throws
            // ArgumentException.
            await Assert.ThrowsAsync<ArgumentException>(() => Titles(new BaseFilter { FieldPath = "Score" }));

            Assert.True(await repository.DeleteItemAsync("spots", "b"));
            // An empty filter list deletes nothing and returns false.
            Assert.False(await repository.DeleteItemsAsync("spots", new BaseFilter[0]));
            // With "b" already deleted, only "a" still has "glass", so "c" is the one item left.
            Assert.True(await repository.DeleteItemsAsync("spots", new[] { new WhereArrayContainsFilter { FieldPath = "Tags", Value = "glass" } }));
            Assert.Equal("c", await Titles(null));
        }
    }
}
