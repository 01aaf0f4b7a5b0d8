using System;
using System.IO;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Melredor.UnityXR.Tests
{
    public class CivicFragmentDataTests
    {
        [Fact]
        public void LoadKeepsTheBuildingsAndRoadsInsideTheRadius()
        {
            CivicFragment kharkiv = CivicFragmentData.Load(CityKey.Kharkiv);
            Assert.Equal(CityKey.Kharkiv, kharkiv.City);
            Assert.Equal("Kharkiv / Constitution Square", kharkiv.Label);
            Assert.Equal(new Color(0.08f, 0.78f, 0.82f, 1f), kharkiv.BuildingColor);
            Assert.Equal(new Color(0.16f, 0.29f, 0.36f, 1f), kharkiv.RoadColor);
            // 12 of 13 rings, one of them the second polygon of a row; the ring 238 m out is left.
            Assert.Equal(12, kharkiv.Buildings.Count);
            Assert.Equal(new Vector2(-10f, -10f), kharkiv.Buildings[0][0]);
            // Five highway ways; the node and the way with no highway tag are skipped.
            Assert.Equal(5, kharkiv.Roads.Count);
            AssertNear(new Vector2(-190f, -25f), kharkiv.Roads[0][0], 1f);

            CivicFragment guanajuato = CivicFragmentData.Load(CityKey.Guanajuato);
            Assert.Equal(CityKey.Guanajuato, guanajuato.City);
            Assert.Equal("Guanajuato / Centro", guanajuato.Label);
            Assert.Equal(new Color(0.96f, 0.49f, 0.27f, 1f), guanajuato.BuildingColor);
            // The MultiPolygon and the building 260 m out are left out.
            Assert.Equal(11, guanajuato.Buildings.Count);
            Assert.Equal(5, guanajuato.Roads.Count);
            foreach (var ring in guanajuato.Buildings)
            {
                Assert.True(CivicFragmentData.Center(ring).magnitude <= 200f);
            }

            // The first ring, read as [lon, lat], projects to about 60 m east and 30 m north.
            string path = Path.Combine(Application.streamingAssetsPath, "data", "guanajuato-overture-buildings.geojson");
            var first = (JArray)JObject.Parse(File.ReadAllText(path))["features"][0]["geometry"]["coordinates"][0];
            double lon = 0, lat = 0;
            foreach (var pair in first)
            {
                lon += (double)pair[0] / first.Count;
                lat += (double)pair[1] / first.Count;
            }
            double lonScale = Math.Cos(21.019 * Math.PI / 180.0) * 111320.0;
            var expected = new Vector2((float)((lon + 101.2574) * lonScale), (float)(-(lat - 21.019) * 111320.0));
            AssertNear(expected, CivicFragmentData.Center(guanajuato.Buildings[0]), 1.5f);

            // Any key other than Kharkiv loads Guanajuato.
            Assert.Equal(CityKey.Guanajuato, CivicFragmentData.Load((CityKey)7).City);
        }

        internal static void AssertNear(Vector2 expected, Vector2 actual, float tolerance)
        {
            Assert.True(Vector2.Distance(expected, actual) <= tolerance, $"expected ({expected.x}, {expected.y}), got ({actual.x}, {actual.y})");
        }
    }
}
