/*
 * Checks the two GeoJSON extension methods against each other. A list of positions becomes a
 * closed Polygon ring, Polygon or MultiPolygon text becomes one tagged map polygon per part, and
 * any other geometry type throws.
 */
using System.Collections.Generic;
using System.Linq;
using _jalroVo;
using Newtonsoft.Json.Linq;
using Xamarin.Forms.GoogleMaps;
using Xunit;

namespace jalroVo.Tests
{
    // The vineyard geometry travels as GeoJSON: the app writes it with ToPoligonoJson and draws
    // it with ToPoligoniMaps.
    public class GeoJsonTests
    {
        [Fact]
        public void PolygonRoundTripsThroughGeoJson()
        {
            var vertici = new List<Position> { new Position(45.1, 7.1), new Position(45.2, 7.1), new Position(45.2, 7.3) };

            var json = vertici.ToPoligonoJson();

            // The outer ring is the first array under coordinates. Each point is written longitude
            // first, so Position(45.1, 7.1) comes out as [7.1, 45.1], and the first point is
            // repeated at the end, giving 4 entries for 3 vertices.
            var anello = (JArray)JObject.Parse(json)["coordinates"][0];
            Assert.Equal("Polygon", (string)JObject.Parse(json)["type"]);
            Assert.Equal(4, anello.Count);
            Assert.Equal(new[] { 7.1, 45.1 }, anello[0].Select(x => (double)x));
            Assert.Equal(anello[0].ToString(), anello[3].ToString());

            var poligoni = json.ToPoligoniMaps("vigneto");
            var poligono = Assert.Single(poligoni);
            // Reading back drops the closing point, so the three original vertices return
            // unchanged.
            Assert.Equal(vertici, poligono.Positions);
            Assert.Equal("vigneto", poligono.Tag);
        }

        [Fact]
        public void MultiPolygonGivesOneMapPolygonPerPart()
        {
            var json = "{\"type\":\"MultiPolygon\",\"coordinates\":[" +
                "[[[7.0,45.0],[7.1,45.0],[7.1,45.1],[7.0,45.0]]]," +
                "[[[8.0,46.0],[8.1,46.0],[8.1,46.1],[8.0,46.1],[8.0,46.0]]]]}";

            var poligoni = json.ToPoligoniMaps(1);

            // Closed rings of 4 and 5 points give 3 and 4 positions, and [8.0,46.0] comes back as
            // latitude 46, longitude 8.
            Assert.Equal(new[] { 3, 4 }, poligoni.Select(x => x.Positions.Count));
            Assert.Equal(new Position(46.0, 8.0), poligoni[1].Positions[0]);
        }

        [Fact]
        public void OtherGeometryTypesAreRefused()
        {
            Assert.ThrowsAny<System.Exception>(() => "{\"type\":\"Point\",\"coordinates\":[7.0,45.0]}".ToPoligoniMaps(null));
        }
    }
}
