/*
 * Carries a JSON geometry type name plus Polygon and MultiPolygon constants.
 */
namespace _jalroVo.EntityExtra
{
	public class JsonGeometryType
	{
		public string type { get; set; }

		public const string MultiPolygon = @"MultiPolygon";
		public const string Polygon = @"Polygon";
	}
}
