// Stands in for GeoJSON.Net's JSON handling: writes and reads the bare GeoJSON geometries
// LineString, Polygon and MultiPolygon ("type" and "coordinates"; other members such as bbox or crs
// are read past). Positions are [longitude, latitude] or [longitude, latitude, altitude].
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GeoJSON.Net.Geometry
{
    public class GeometryConverter : JsonConverter
    {
        /// <summary>
        /// Only LineString, Polygon and MultiPolygon are handled here. GeoJSON.Net's
        /// GeometryConverter also handles its other geometries, such as Point and MultiPoint.
        /// </summary>
        public override bool CanConvert(Type objectType) =>
            objectType == typeof(LineString) || objectType == typeof(Polygon) || objectType == typeof(MultiPolygon);

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }

            writer.WriteStartObject();
            writer.WritePropertyName("type");
            writer.WriteValue(value.GetType().Name);
            writer.WritePropertyName("coordinates");
            ToToken(value).WriteTo(writer);
            writer.WriteEndObject();
        }

        /// <summary>
        /// The "type" member is never read: objectType alone picks the shape, and any type other
        /// than LineString or Polygon is read as a MultiPolygon. GeoJSON.Net instead chooses the
        /// geometry from "type".
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;

            var obj = JObject.Load(reader);
            var coordinates = obj["coordinates"] as JArray
                ?? throw new JsonSerializationException($"A GeoJSON {objectType.Name} needs a \"coordinates\" array.");

            if (objectType == typeof(LineString)) return ReadLineString(coordinates);
            if (objectType == typeof(Polygon)) return ReadPolygon(coordinates);
            return new MultiPolygon(coordinates.Select(p => ReadPolygon(AsArray(p))));
        }

        static JToken ToToken(object geometry)
        {
            switch (geometry)
            {
                case LineString line:
                    return new JArray(line.Coordinates.Select(ToToken));
                case Polygon polygon:
                    return new JArray(polygon.Coordinates.Select(ToToken));
                case MultiPolygon multi:
                    return new JArray(multi.Coordinates.Select(ToToken));
                case IPosition position:
                    return position.Altitude == null
                        ? new JArray(position.Longitude, position.Latitude)
                        : new JArray(position.Longitude, position.Latitude, position.Altitude.Value);
                default:
                    throw new JsonSerializationException($"Not a GeoJSON geometry: {geometry.GetType()}.");
            }
        }

        static Polygon ReadPolygon(JArray rings) => new Polygon(rings.Select(r => ReadLineString(AsArray(r))));

        static LineString ReadLineString(JArray positions) => new LineString(positions.Select(ReadPosition));

        static IPosition ReadPosition(JToken token)
        {
            var numbers = AsArray(token);
            if (numbers.Count < 2 || numbers.Count > 3)
                throw new JsonSerializationException("A GeoJSON position needs 2 or 3 numbers.");

            return new Position(
                latitude: numbers[1].Value<double>(),
                longitude: numbers[0].Value<double>(),
                altitude: numbers.Count == 3 ? numbers[2].Value<double>() : (double?)null);
        }

        static JArray AsArray(JToken token) =>
            token as JArray ?? throw new JsonSerializationException($"Expected a JSON array at {token.Path}.");
    }
}
