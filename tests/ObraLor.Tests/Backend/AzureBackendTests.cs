/*
 * Tests BackendRepository<Spot> over an Azure Mobile Services client whose table data comes from a
 * JSON file in a temporary stores folder. The constructor points OBRALOR_STORES at a new folder
 * for each test instance. Dispose points it back at the shared test stores and deletes the folder.
 * The test seeds Spot.json, then checks predicate queries, top-N reads, insert, update and delete
 * against it.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.MobileServices;
using RenraLin.Backend.Azure;
using RenraLin.Backend.Azure.Models;
using RenraLin.DTOs;
using RenraLin.Helpers;
using Xunit;

namespace ObraLor.Tests.Backend
{
    public class AzureBackendTests : IDisposable
    {
        /// <summary>
        /// The Guid makes the folder unique per instance, so no test sees another's data.
        /// </summary>
        readonly string stores = Path.Combine(Path.GetTempPath(), "obralor-stores-" + Guid.NewGuid().ToString("N"));

        public AzureBackendTests() => Environment.SetEnvironmentVariable("OBRALOR_STORES", stores);

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("OBRALOR_STORES", ObraLor.Tests.Support.TestEnvironment.Stores);
            if (Directory.Exists(stores))
                Directory.Delete(stores, true);
        }

        /// <summary>
        /// Id comes from Entity. Tags is a comma-separated string and may be missing, as it is for
        /// "notags".
        /// </summary>
        public class Spot : Entity
        {
            public string Type { get; set; }
            public double Latitude { get; set; }
            public double Longitude { get; set; }
            public string Tags { get; set; }
        }

        [Fact]
        public async Task BackendRepository_BoundingBoxCountInsertAndUpdate()
        {
            Directory.CreateDirectory(Path.Combine(stores, "azure", "backend.example"));
            // "in" and "notags" are glass spots inside the box, "paper" is inside it but of
            // another type, and "far" lies outside it.
            File.WriteAllText(Path.Combine(stores, "azure", "backend.example", "Spot.json"),
                "[{\"Id\":\"in\",\"Type\":\"glass\",\"Latitude\":40.4,\"Longitude\":-3.7,\"Tags\":\"24h,free\"}," +
                "{\"Id\":\"notags\",\"Type\":\"glass\",\"Latitude\":40.41,\"Longitude\":-3.71}," +
                "{\"Id\":\"paper\",\"Type\":\"paper\",\"Latitude\":40.4,\"Longitude\":-3.7}," +
                "{\"Id\":\"far\",\"Type\":\"glass\",\"Latitude\":41.4,\"Longitude\":2.1}]");
            // The client is created lazily. Its host, backend.example, matches the folder the file
            // was written to.
            var repository = new BackendRepository<Spot>(new AsyncLazy<IMobileServiceClient>(() =>
                Task.FromResult<IMobileServiceClient>(new MobileServiceClient("https://backend.example", new HttpClientHandler()))));
            var box = new BoundingCoordinates { Top = 40.5, Bottom = 40.3, Left = -3.8, Right = -3.6 };
            string type = "glass", filter = "free";

            Assert.Equal(new[] { "in", "notags" }, (await repository.GetItemsByPredicate(i => i.Latitude <= box.Top && i.Latitude >= box.Bottom && i.Longitude >= box.Left && i.Longitude <= box.Right && i.Type == type)).Select(i => i.Id));
            // Adding the Tags filter drops "notags", whose Tags is null, and keeps "in", whose
            // "24h,free" contains "free".
            Assert.Equal(new[] { "in" }, (await repository.GetItemsByPredicate(i => i.Latitude <= box.Top && i.Latitude >= box.Bottom && i.Longitude >= box.Left && i.Longitude <= box.Right && i.Type == type && i.Tags.Contains(filter))).Select(i => i.Id));
            // Top-N follows file order: the first two seeded spots.
            Assert.Equal(new[] { "in", "notags" }, (await repository.GetTopItemsAsync(2)).Select(i => i.Id));
            Assert.Equal(new[] { "notags" }, (await repository.GetTopItemsByPredicate(1, i => i.Tags == null)).Select(i => i.Id));

            var added = new Spot { Type = "metal", Latitude = 1, Longitude = 2 };
            // An insert fills in the new spot's Id.
            await repository.AddOrUpdateItemAsync(added);
            Assert.False(string.IsNullOrEmpty(added.Id));
            added.Tags = "new";
            // The second call, now with an Id, updates the same spot instead of adding another.
            await repository.AddOrUpdateItemAsync(added);
            await repository.DeleteItemAsync(new Spot { Id = "far" });
            var all = (await repository.GetAllItemsAsync()).ToList();
            // "far" is gone, and the added spot comes last, carrying its updated Tags.
            Assert.Equal(new[] { "in", "notags", "paper", added.Id }, all.Select(i => i.Id));
            Assert.Equal("new", all.Last().Tags);
            // Updating an Id that is not in the store throws.
            await Assert.ThrowsAsync<InvalidOperationException>(() => repository.AddOrUpdateItemAsync(new Spot { Id = "gone" }));
        }
    }
}
