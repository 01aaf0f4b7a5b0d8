/*
 * Builds one city's map fragment from JSON files under StreamingAssets/data, expressed as flat 2D
 * coordinates in metres around a fixed centre. Load picks the city. Guanajuato building footprints
 * and both cities' roads are converted from latitude/longitude with an equirectangular
 * approximation. Kharkiv building points are read as stored. Buildings are kept only when their
 * vertex average lies within 200 m of the origin, and roads are kept when any vertex does. Center
 * and Bounds are public geometry helpers over the same point lists.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Melredor.UnityXR
{
    public sealed class CivicFragment
    {
        public CityKey City;
        public string Label;
        public Color BuildingColor;
        public Color RoadColor;
        /// <summary>
        /// Each inner list is one building outline ring or one road polyline in local metres.
        /// </summary>
        public readonly List<List<Vector2>> Buildings = new List<List<Vector2>>();
        public readonly List<List<Vector2>> Roads = new List<List<Vector2>>();
    }

    public static class CivicFragmentData
    {
        const float RadiusMeters = 200f;
        static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

        public static CivicFragment Load(CityKey city)
        {
            // Any key other than Kharkiv loads Guanajuato.
            return city == CityKey.Kharkiv ? LoadKharkiv() : LoadGuanajuato();
        }

        static CivicFragment LoadKharkiv()
        {
            var fragment = new CivicFragment
            {
                City = CityKey.Kharkiv,
                Label = "Kharkiv / Constitution Square",
                BuildingColor = new Color(0.08f, 0.78f, 0.82f, 1f),
                RoadColor = new Color(0.16f, 0.29f, 0.36f, 1f),
            };
            var buildings = JObject.Parse(ReadData("kharkiv-buildings.json"));
            if (buildings["buildings"] is JArray rows)
            {
                foreach (var row in rows)
                {
                    if (row["polygons"] is JArray polys)
                    {
                        foreach (var poly in polys)
                        {
                            var ring = new List<Vector2>();
                            foreach (var pair in poly)
                            {
                                // Coordinates are taken without projection, so this file must
                                // already hold local metre offsets in the same frame as the
                                // projected roads.
                                ring.Add(new Vector2(pair[0].Value<float>(), pair[1].Value<float>()));
                            }
                            AddIfInside(fragment.Buildings, ring);
                        }
                    }
                }
            }
            // Centres are packed as (latitude, longitude) into x and y.
            LoadOsmRoads(fragment, "kharkiv-osm-roads.json", new Vector2(49.992317f, 36.231014f));
            return fragment;
        }

        static CivicFragment LoadGuanajuato()
        {
            var fragment = new CivicFragment
            {
                City = CityKey.Guanajuato,
                Label = "Guanajuato / Centro",
                BuildingColor = new Color(0.96f, 0.49f, 0.27f, 1f),
                RoadColor = new Color(0.16f, 0.29f, 0.36f, 1f),
            };
            var center = new Vector2(21.019f, -101.2574f);
            var data = JObject.Parse(ReadData("guanajuato-overture-buildings.geojson"));
            if (data["features"] is JArray features)
            {
                foreach (var feature in features)
                {
                    // Only single Polygon features are used, and only their outer ring; other
                    // geometry types and holes are skipped.
                    if (feature["geometry"]?["type"]?.Value<string>() != "Polygon") continue;
                    if (feature["geometry"]?["coordinates"]?[0] is not JArray ring) continue;
                    var points = new List<Vector2>();
                    foreach (var pair in ring)
                    {
                        // GeoJSON positions are [longitude, latitude], hence index 1 is passed as
                        // the latitude.
                        points.Add(EquirectangularDelta(pair[1].Value<float>(), pair[0].Value<float>(), center));
                    }
                    AddIfInside(fragment.Buildings, points);
                }
            }
            LoadOsmRoads(fragment, "guanajuato-osm.json", center);
            return fragment;
        }

        static void LoadOsmRoads(CivicFragment fragment, string fileName, Vector2 centerLatLon)
        {
            var root = JObject.Parse(ReadData(fileName));
            if (root["elements"] is not JArray elements) return;
            foreach (var element in elements)
            {
                // Only ways tagged as highways that carry inline geometry become roads.
                if (element["type"]?.Value<string>() != "way") continue;
                if (element["tags"]?["highway"] == null) continue;
                if (element["geometry"] is not JArray geometry) continue;
                var points = new List<Vector2>();
                foreach (var pair in geometry)
                {
                    points.Add(EquirectangularDelta(pair["lat"].Value<float>(), pair["lon"].Value<float>(), centerLatLon));
                }
                // A road is kept whole, including its far-away vertices, if even one vertex is
                // inside the radius; single-point lines are dropped.
                if (points.Count > 1 && AnyInside(points)) fragment.Roads.Add(points);
            }
        }

        static string ReadData(string fileName) => File.ReadAllText(Path.Combine(Application.streamingAssetsPath, "data", fileName));

        static Vector2 EquirectangularDelta(float lat, float lon, Vector2 centerLatLon)
        {
            // One degree of latitude is taken as 111320 m, and longitude is scaled by the cosine
            // of the centre latitude; at 21.019° that is about 103,900 m per degree, so 0.001°
            // east is about 104 m. Latitude is negated, so north maps to negative y.
            var lonScale = Mathf.Cos(centerLatLon.x * Mathf.Deg2Rad) * 111320f;
            return new Vector2((lon - centerLatLon.y) * lonScale, -(lat - centerLatLon.x) * 111320f);
        }

        static void AddIfInside(List<List<Vector2>> target, List<Vector2> ring)
        {
            // Rings of two or fewer points cannot enclose an area and are skipped.
            if (ring.Count <= 2) return;
            var center = Center(ring);
            // The test uses the plain vertex average, not an area centroid, so a duplicated
            // closing point pulls it slightly toward the start vertex.
            if (center.magnitude <= RadiusMeters) target.Add(ring);
        }

        static bool AnyInside(List<Vector2> line)
        {
            foreach (var p in line)
            {
                if (p.magnitude <= RadiusMeters) return true;
            }
            return false;
        }

        public static Vector2 Center(List<Vector2> points)
        {
            var total = Vector2.zero;
            foreach (var p in points) total += p;
            // An empty list returns zero instead of dividing by a zero count.
            return points.Count == 0 ? Vector2.zero : total / points.Count;
        }

        public static Rect Bounds(List<Vector2> points)
        {
            var minX = float.PositiveInfinity;
            var minY = float.PositiveInfinity;
            var maxX = float.NegativeInfinity;
            var maxY = float.NegativeInfinity;
            foreach (var p in points)
            {
                minX = Mathf.Min(minX, p.x);
                minY = Mathf.Min(minY, p.y);
                maxX = Mathf.Max(maxX, p.x);
                maxY = Mathf.Max(maxY, p.y);
            }
            // For an empty list the extremes stay infinite, so the resulting Rect is not a usable
            // box.
            return Rect.MinMaxRect(minX, minY, maxX, maxY);
        }
    }
}
