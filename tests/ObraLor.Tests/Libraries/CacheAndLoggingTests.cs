/*
 * Tests CacheService, which fetches on a miss and caches with an expiry per key, and
 * BaseLoggingService, which forwards calls to an inner ILoggingService.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RenraLin.Cache;
using RenraLin.Logging;
using RenraLin.Logging.Abstractions;
using Xunit;

namespace ObraLor.Tests.Libraries
{
    public class CacheAndLoggingTests
    {
        [Fact]
        public async Task Cache_AddsGetsExpiresAndClears()
        {
            var cache = new CacheService("ObraLor.Tests." + Guid.NewGuid().ToString("N"), TimeSpan.FromMinutes(5));
            var fetches = 0;
            // The fetch counter is written into each result, so the second element shows which
            // fetch produced the value that came back.
            Func<Task<List<string>>> fetch = () => { fetches++; return Task.FromResult(new List<string> { "a", fetches.ToString() }); };

            Assert.Equal("1", (await cache.GetAsync("k", fetch))[1]);
            // Still "1": the second get is served from the cache without fetching.
            Assert.Equal("1", (await cache.GetAsync("k", fetch))[1]);
            // forceRefresh runs the fetch again even though the entry has not expired.
            Assert.Equal("2", (await cache.GetAsync("k", fetch, forceRefresh: true))[1]);

            // An expiry of one millisecond followed by a 20 ms delay makes the entry certain to be
            // expired.
            await cache.GetAsync("short", fetch, expireIn: TimeSpan.FromMilliseconds(1));
            await Task.Delay(20);
            Assert.True(cache.IsExpired("short"));

            cache.Clear("k");
            Assert.True(cache.IsExpired("k"));
            await cache.GetAsync("k", fetch);
            cache.ClearAll();
            Assert.True(cache.IsExpired("k"));
            // With the entry cleared and no fetch delegate supplied, the get throws
            // InvalidOperationException instead of returning a default.
            await Assert.ThrowsAsync<InvalidOperationException>(() => cache.GetAsync<List<string>>("k"));
        }

        /// <summary>
        /// Records each call as a string; the three-string overload records only "pair", so the
        /// expected list proves BaseLoggingService turns it into the dictionary overload.
        /// </summary>
        class Recorder : ILoggingService
        {
            public List<string> Calls { get; } = new List<string>();
            public void LogException(Exception exception, IDictionary<string, string> properties = null) => Calls.Add("ex:" + exception.Message);
            public void LogEvent(string name, IDictionary<string, string> properties = null) => Calls.Add(name + ":" + string.Join(",", properties ?? new Dictionary<string, string>()));
            public void LogEvent(string name, string param, string value) => Calls.Add("pair");
        }

        [Fact]
        public void BaseLoggingService_ForwardsAndDropsNullException()
        {
            var inner = new Recorder();
            var service = new BaseLoggingService(inner);
            service.LogEvent("Opened", "Id", "7");
            service.LogException(null);
            service.LogException(new Exception("boom"));
            // "[Id, 7]" is how a KeyValuePair prints, and the null exception left no entry.
            Assert.Equal(new[] { "Opened:[Id, 7]", "ex:boom" }, inner.Calls);
        }
    }
}
