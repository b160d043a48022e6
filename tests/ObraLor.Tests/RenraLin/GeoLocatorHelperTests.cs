/*
 * Tests GeoLocatorHelper and the bounding-coordinates extension on MapSpan. In the headless
 * platform the position comes from OBRALOR_POSITION, which is set for each case and restored in
 * finally. The rest are plain calculations: coordinate validity, haversine distance, and bounding
 * boxes, including the wrap across the ±180° meridian.
 */
using System;
using ObraLor.Host;
using RenraLin.Helpers;
using Xamarin.Forms.Maps;
using Xunit;

namespace ObraLor.Tests.RenraLinCore
{
    public class GeoLocatorHelperTests
    {
        [Fact]
        public void PositionChecksDistanceAndBoundingCoordinates()
        {
            using var platform = new HeadlessPlatform();
            var previous = Environment.GetEnvironmentVariable("OBRALOR_POSITION");
            try
            {
                var failed = 0;
                Environment.SetEnvironmentVariable("OBRALOR_POSITION", "40.4,-3.7");
                // "40.4,-3.7" is read as latitude then longitude, and the failure action is not
                // called.
                var located = GeoLocatorHelper.GetPositionAsync(gpsFailedAction: () => failed++);
                Assert.True(platform.Loop.RunUntil(() => located.IsCompleted, TimeSpan.FromSeconds(5)));
                Assert.Equal(40.4, located.Result.Latitude);
                Assert.Equal(-3.7, located.Result.Longitude);

                // Without the variable there is no position: the result is null and the failure
                // action runs once, so failed ends at 1.
                Environment.SetEnvironmentVariable("OBRALOR_POSITION", null);
                var none = GeoLocatorHelper.GetPositionAsync(gpsFailedAction: () => failed++);
                Assert.True(platform.Loop.RunUntil(() => none.IsCompleted, TimeSpan.FromSeconds(5)));
                Assert.Null(none.Result);
                Assert.Equal(1, failed);
            }
            finally
            {
                Environment.SetEnvironmentVariable("OBRALOR_POSITION", previous);
            }

            // (0, 0) counts as invalid, while (0, 1) is valid.
            Assert.False(GeoLocatorHelper.CheckIsValidGeoPosition(0, 0));
            Assert.True(GeoLocatorHelper.CheckIsValidGeoPosition(0, 1));
            // One degree of latitude on a 6371 km sphere: 6 371 000 × π/180 ≈ 111 195 m.
            Assert.InRange(GeoLocatorHelper.GetHaversineDistance(40, -3, 41, -3), 111190, 111200);

            // Centre (10, 20) with 2° of latitude and 4° of longitude: top is 10 + 1 = 11 and
            // bottom is 9. The offset widens the width, (4 + 2) / 2 = 3, so left is 17 and right
            // is 23.
            var box = new MapSpan(new Position(10, 20), 2, 4).CalculateBoundingCoordinates(longitudeDegreesOffset: 2);
            Assert.Equal((11, 9, 17, 23), (box.Top, box.Bottom, box.Left, box.Right));
            Assert.Equal((10, 20), (box.CenterLat, box.CenterLong));

            // Centre 179 with 4° of width: left is 177, and right, 181, wraps to -179.
            var wrapped = new MapSpan(new Position(10, 179), 2, 4).CalculateBoundingCoordinates();
            Assert.Equal((177, -179), (wrapped.Left, wrapped.Right));

            var region = MapSpan.FromCenterAndRadius(new Position(40, -3), Distance.FromKilometers(10)).CalculateBoundingCoordinates();
            // A 10 km radius spans 20 km of latitude, and 20 / 111.2 ≈ 0.18°.
            Assert.Equal(region.Top - region.Bottom, region.Height);
            Assert.InRange(region.Height, 0.17, 0.19);   // 2 x 10 km of latitude
        }
    }
}
