// Stands in for Xamarin.Forms.GoogleMaps' camera types: CameraPosition, CameraUpdate and
// CameraUpdateFactory (the updates the app asks for), AnimationStatus.
namespace Xamarin.Forms.GoogleMaps
{
    public sealed class CameraPosition
    {
        public CameraPosition(Position target, double zoom)
        {
            Target = target;
            Zoom = zoom;
        }

        public Position Target { get; }
        public double Zoom { get; }

        public override string ToString() => $"{Target} z{Zoom:0.##}";
    }

    public enum AnimationStatus { Canceled, Finished }

    internal enum CameraUpdateType { Position, PositionZoom, Bounds }

    public sealed class CameraUpdate
    {
        internal CameraUpdate(CameraUpdateType type, Position position = default, double zoom = 0, Bounds bounds = null, int padding = 0)
        {
            Type = type;
            Position = position;
            Zoom = zoom;
            Bounds = bounds;
            Padding = padding;
        }

        internal CameraUpdateType Type { get; }
        internal Position Position { get; }
        internal double Zoom { get; }
        internal Bounds Bounds { get; }
        internal int Padding { get; }
    }

    public static class CameraUpdateFactory
    {
        /// <summary>Moves the centre to the position, keeping the zoom.</summary>
        public static CameraUpdate NewPosition(Position position) => new CameraUpdate(CameraUpdateType.Position, position);

        public static CameraUpdate NewPositionZoom(Position position, double zoom) => new CameraUpdate(CameraUpdateType.PositionZoom, position, zoom);

        /// <summary>Centres the bounds at the greatest zoom that shows them, inset by padding pixels.</summary>
        public static CameraUpdate NewBounds(Bounds bounds, int padding) => new CameraUpdate(CameraUpdateType.Bounds, bounds: bounds, padding: padding);
    }
}
