// Stands in for GeoJSON.Net's geometries (namespace GeoJSON.Net.Geometry): Position, LineString,
// Polygon and MultiPolygon, immutable, checked on construction as RFC 7946 asks, and read and written
// as GeoJSON by Newtonsoft.Json through GeometryConverter: {"type":"Polygon","coordinates":[[[lon,lat],...]]}.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json;

namespace GeoJSON.Net.Geometry
{
    public interface IPosition
    {
        double? Altitude { get; }
        double Latitude { get; }
        double Longitude { get; }
    }

    public class Position : IPosition, IEquatable<Position>
    {
        public Position(double latitude, double longitude, double? altitude = null)
        {
            Latitude = latitude;
            Longitude = longitude;
            Altitude = altitude;
        }

        public double? Altitude { get; }
        public double Latitude { get; }
        public double Longitude { get; }

        public bool Equals(Position other) =>
            other != null && Latitude == other.Latitude && Longitude == other.Longitude && Altitude == other.Altitude;

        public override bool Equals(object obj) => Equals(obj as Position);
        public override int GetHashCode() => (Latitude.GetHashCode() * 397 ^ Longitude.GetHashCode()) * 397 ^ Altitude.GetHashCode();
        public override string ToString() => Altitude == null ? $"[{Longitude}, {Latitude}]" : $"[{Longitude}, {Latitude}, {Altitude}]";
    }

    /// <summary>
    /// Unlike GeoJSON.Net, whose geometries derive from GeoJSONObject and also carry Type,
    /// BoundingBoxes and CRS, the LineString, Polygon and MultiPolygon of this stub carry only
    /// Coordinates.
    /// </summary>
    [JsonConverter(typeof(GeometryConverter))]
    public class LineString
    {
        public LineString(IEnumerable<IPosition> coordinates)
        {
            Coordinates = new ReadOnlyCollection<IPosition>(coordinates?.ToList() ?? throw new ArgumentNullException(nameof(coordinates)));
            if (Coordinates.Count < 2)
                throw new ArgumentOutOfRangeException(nameof(coordinates), "A LineString needs at least 2 positions.");
        }

        public ReadOnlyCollection<IPosition> Coordinates { get; }

        /// <summary>First and last positions are the same.</summary>
        public bool IsClosed()
        {
            IPosition first = Coordinates[0], last = Coordinates[Coordinates.Count - 1];
            return first.Latitude == last.Latitude && first.Longitude == last.Longitude && first.Altitude == last.Altitude;
        }

        /// <summary>A closed LineString of at least 4 positions, the ring of a polygon.</summary>
        public bool IsLinearRing() => Coordinates.Count >= 4 && IsClosed();
    }

    [JsonConverter(typeof(GeometryConverter))]
    public class Polygon
    {
        public Polygon(IEnumerable<LineString> coordinates)
        {
            Coordinates = new ReadOnlyCollection<LineString>(coordinates?.ToList() ?? throw new ArgumentNullException(nameof(coordinates)));
            if (Coordinates.Any(ring => !ring.IsLinearRing()))
                throw new ArgumentException("Every ring of a Polygon must be closed and have at least 4 positions.", nameof(coordinates));
        }

        public ReadOnlyCollection<LineString> Coordinates { get; }
    }

    [JsonConverter(typeof(GeometryConverter))]
    public class MultiPolygon
    {
        public MultiPolygon(IEnumerable<Polygon> polygons)
        {
            Coordinates = new ReadOnlyCollection<Polygon>(polygons?.ToList() ?? throw new ArgumentNullException(nameof(polygons)));
        }

        public ReadOnlyCollection<Polygon> Coordinates { get; }
    }
}
