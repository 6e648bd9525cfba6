// Stands in for Xamarin.Forms.GoogleMaps' Map: a View that keeps its pins and polygons and a camera.
// There is no native map behind it, so camera updates complete here: MoveCamera/AnimateCamera set
// CameraPosition at once (a bounds update gets the zoom that fits the bounds into the laid-out map,
// as the native map computes it) and then raise CameraMoveStarted, CameraMoving and CameraIdled on
// the main thread; the returned task completes after CameraIdled. InitialCameraUpdate is applied
// when the map is first laid out.
//
// Touches come from the device through these public methods:
//   SendPinClicked(Pin)               a tap on a pin: raises PinClicked.
//   SendMapClicked(Position)          a tap on the map: raises Clicked on the topmost clickable polygon
//                                     holding the point, otherwise MapClicked.
//   SendPinDragEnd(Pin, Position)     a draggable pin dropped at a new position: moves it, raises PinDragEnd.
//   SendCameraMovedByUser(Position, double zoom)
//                                     a pan/zoom gesture: moves the camera and raises the camera events
//                                     (IsGesture = true).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms.GoogleMaps
{
    public enum MapType { Street, Satellite, Hybrid, Terrain, None }

    public sealed class UiSettings : BindableObject
    {
        public bool ZoomControlsEnabled { get; set; } = true;
        public bool MyLocationButtonEnabled { get; set; }
    }

    public class Map : View
    {
        const double MinZoom = 2, MaxZoom = 21;   // the native map's limits
        const double TileSize = 256;              // width of the world at zoom 0, in dp

        public static readonly BindableProperty MapTypeProperty = BindableProperty.Create(nameof(MapType), typeof(MapType), typeof(Map), MapType.Street);
        public static readonly BindableProperty MyLocationEnabledProperty = BindableProperty.Create(nameof(MyLocationEnabled), typeof(bool), typeof(Map), false);

        readonly CheckedCollection<Pin> _pins = new CheckedCollection<Pin>(pin =>
        {
            if (pin.Label == null) throw new ArgumentException("Pin must have a Label to be added to a map.");
        });
        readonly CheckedCollection<Polygon> _polygons = new CheckedCollection<Polygon>(polygon =>
        {
            if (polygon.Positions.Count < 3) throw new ArgumentException("Polygon must have at least 3 positions to be added to a map.");
        });

        CameraUpdate _initialCameraUpdate = CameraUpdateFactory.NewPositionZoom(new Position(41.89, 12.49), 10);
        bool _shown;

        public Map()
        {
            CameraPosition = new CameraPosition(_initialCameraUpdate.Position, 10);
        }

        public MapType MapType
        {
            get => (MapType)GetValue(MapTypeProperty);
            set => SetValue(MapTypeProperty, value);
        }

        public bool MyLocationEnabled
        {
            get => (bool)GetValue(MyLocationEnabledProperty);
            set => SetValue(MyLocationEnabledProperty, value);
        }

        public UiSettings UiSettings { get; } = new UiSettings();

        public IList<Pin> Pins => _pins;

        public IList<Polygon> Polygons => _polygons;

        /// <summary>The camera the map opens on; setting it once the map is shown has no effect.</summary>
        public CameraUpdate InitialCameraUpdate
        {
            get => _initialCameraUpdate;
            set
            {
                _initialCameraUpdate = value;
                if (!_shown)
                    CameraPosition = Resolve(value);
            }
        }

        public CameraPosition CameraPosition { get; private set; }

        public event EventHandler<PinClickedEventArgs> PinClicked;
        public event EventHandler<PinDragEventArgs> PinDragEnd;
        public event EventHandler<MapClickedEventArgs> MapClicked;
        public event EventHandler<CameraMoveStartedEventArgs> CameraMoveStarted;
        public event EventHandler<CameraMovingEventArgs> CameraMoving;
        public event EventHandler<CameraIdledEventArgs> CameraIdled;

        public Task<AnimationStatus> MoveCamera(CameraUpdate cameraUpdate) => Move(Resolve(cameraUpdate), false);

        public Task<AnimationStatus> AnimateCamera(CameraUpdate cameraUpdate, TimeSpan? duration = null) => Move(Resolve(cameraUpdate), false);

        public void SendPinClicked(Pin pin) => PinClicked?.Invoke(this, new PinClickedEventArgs(pin));

        public void SendMapClicked(Position point)
        {
            var polygon = Polygons.LastOrDefault(p => p.IsClickable && p.Contains(point));
            if (polygon != null)
                polygon.SendTap();
            else
                MapClicked?.Invoke(this, new MapClickedEventArgs(point));
        }

        public void SendPinDragEnd(Pin pin, Position position)
        {
            if (!pin.IsDraggable)
                throw new InvalidOperationException("The pin is not draggable.");
            pin.Position = position;
            PinDragEnd?.Invoke(this, new PinDragEventArgs(pin));
        }

        public Task<AnimationStatus> SendCameraMovedByUser(Position target, double zoom) =>
            Move(new CameraPosition(target, Math.Min(Math.Max(zoom, MinZoom), MaxZoom)), true);

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            if (!_shown && width > 0 && height > 0)
            {
                _shown = true;
                Move(Resolve(_initialCameraUpdate), false);
            }
        }

        Task<AnimationStatus> Move(CameraPosition position, bool isGesture)
        {
            CameraPosition = position;
            var done = new TaskCompletionSource<AnimationStatus>();
            Device.BeginInvokeOnMainThread(() =>
            {
                CameraMoveStarted?.Invoke(this, new CameraMoveStartedEventArgs(isGesture));
                CameraMoving?.Invoke(this, new CameraMovingEventArgs(position));
                CameraIdled?.Invoke(this, new CameraIdledEventArgs(position));
                done.SetResult(AnimationStatus.Finished);
            });
            return done.Task;
        }

        CameraPosition Resolve(CameraUpdate update)
        {
            switch (update.Type)
            {
                case CameraUpdateType.Position:
                    return new CameraPosition(update.Position, CameraPosition.Zoom);
                case CameraUpdateType.PositionZoom:
                    return new CameraPosition(update.Position, Math.Min(Math.Max(update.Zoom, MinZoom), MaxZoom));
                default:
                    return Fit(update.Bounds, update.Padding);
            }
        }

        /// <summary>
        /// Centre and zoom that show the bounds in the map's size less the padding (pixels) on each side,
        /// in the Web Mercator projection. Before the map is laid out its size is unknown: the zoom is
        /// kept, and the fitted camera comes when InitialCameraUpdate is applied on layout.
        /// </summary>
        CameraPosition Fit(Bounds bounds, int padding)
        {
            double west = bounds.SouthWest.Longitude, east = bounds.NorthEast.Longitude;
            double north = MercatorY(bounds.NorthEast.Latitude), south = MercatorY(bounds.SouthWest.Latitude);
            var centre = new Position(Latitude((north + south) / 2), (west + east) / 2);

            if (Width <= 0 || Height <= 0)
                return new CameraPosition(centre, CameraPosition.Zoom);

            double pad = padding / Device.Info.ScalingFactor;
            double width = Math.Max(Width - 2 * pad, 1), height = Math.Max(Height - 2 * pad, 1);
            double spanX = (east - west) / 360, spanY = Math.Abs(south - north);

            double zoom = MaxZoom;
            if (spanX > 0) zoom = Math.Min(zoom, Math.Log(width / TileSize / spanX, 2));
            if (spanY > 0) zoom = Math.Min(zoom, Math.Log(height / TileSize / spanY, 2));
            return new CameraPosition(centre, Math.Max(zoom, MinZoom));
        }

        // Latitude to the Mercator y of the unit world square (0 at the top) and back.
        static double MercatorY(double latitude)
        {
            double sin = Math.Sin(Math.Min(Math.Max(latitude, -85.05112878), 85.05112878) * Math.PI / 180);
            return 0.5 - Math.Log((1 + sin) / (1 - sin)) / (4 * Math.PI);
        }

        static double Latitude(double mercatorY) =>
            90 - 360 * Math.Atan(Math.Exp((mercatorY - 0.5) * 2 * Math.PI)) / Math.PI;

        sealed class CheckedCollection<T> : ObservableCollection<T>
        {
            readonly Action<T> _check;

            public CheckedCollection(Action<T> check) { _check = check; }

            protected override void InsertItem(int index, T item)
            {
                _check(item);
                base.InsertItem(index, item);
            }

            protected override void SetItem(int index, T item)
            {
                _check(item);
                base.SetItem(index, item);
            }
        }
    }
}
