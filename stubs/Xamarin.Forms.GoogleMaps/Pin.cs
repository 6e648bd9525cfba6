// Stands in for Xamarin.Forms.GoogleMaps' Pin (a marker; two pins with the same Label and Position are
// equal, as in the package) and its icons, BitmapDescriptor and BitmapDescriptorFactory.
namespace Xamarin.Forms.GoogleMaps
{
    public class Pin : BindableObject
    {
        public static readonly BindableProperty LabelProperty = BindableProperty.Create(nameof(Label), typeof(string), typeof(Pin), default(string));
        public static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(Position), typeof(Position), typeof(Pin), default(Position));
        public static readonly BindableProperty IconProperty = BindableProperty.Create(nameof(Icon), typeof(BitmapDescriptor), typeof(Pin), default(BitmapDescriptor));
        public static readonly BindableProperty IsDraggableProperty = BindableProperty.Create(nameof(IsDraggable), typeof(bool), typeof(Pin), false);

        public string Label
        {
            get => (string)GetValue(LabelProperty);
            set => SetValue(LabelProperty, value);
        }

        public Position Position
        {
            get => (Position)GetValue(PositionProperty);
            set => SetValue(PositionProperty, value);
        }

        public BitmapDescriptor Icon
        {
            get => (BitmapDescriptor)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        public bool IsDraggable
        {
            get => (bool)GetValue(IsDraggableProperty);
            set => SetValue(IsDraggableProperty, value);
        }

        public object Tag { get; set; }

        public override bool Equals(object obj) =>
            obj is Pin other && (ReferenceEquals(this, other) || (Label == other.Label && Position == other.Position));

        public override int GetHashCode() => (Label?.GetHashCode() ?? 0) * 397 ^ Position.GetHashCode();

        public static bool operator ==(Pin left, Pin right) => left is null ? right is null : left.Equals(right);
        public static bool operator !=(Pin left, Pin right) => !(left == right);
    }

    public enum BitmapDescriptorType { Default, Bundle }

    /// <summary>What a pin's icon is: the default marker in a colour, or an image file from the app bundle.</summary>
    public sealed class BitmapDescriptor
    {
        internal BitmapDescriptor(BitmapDescriptorType type, Color color, string bundleName)
        {
            Type = type;
            Color = color;
            BundleName = bundleName;
        }

        public BitmapDescriptorType Type { get; }
        public Color Color { get; }
        public string BundleName { get; }
    }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor DefaultMarker(Color color) => new BitmapDescriptor(BitmapDescriptorType.Default, color, null);

        public static BitmapDescriptor FromBundle(string bundleName) => new BitmapDescriptor(BitmapDescriptorType.Bundle, Color.Default, bundleName);
    }
}
