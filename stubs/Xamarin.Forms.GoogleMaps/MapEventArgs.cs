// Stands in for the event argument types of Xamarin.Forms.GoogleMaps' Map events.
using System;

namespace Xamarin.Forms.GoogleMaps
{
    public sealed class PinClickedEventArgs : EventArgs
    {
        public PinClickedEventArgs(Pin pin) { Pin = pin; }
        public Pin Pin { get; }
    }

    public sealed class PinDragEventArgs : EventArgs
    {
        public PinDragEventArgs(Pin pin) { Pin = pin; }
        public Pin Pin { get; }
    }

    public sealed class MapClickedEventArgs : EventArgs
    {
        public MapClickedEventArgs(Position point) { Point = point; }
        public Position Point { get; }
    }

    public sealed class CameraMoveStartedEventArgs : EventArgs
    {
        public CameraMoveStartedEventArgs(bool isGesture) { IsGesture = isGesture; }
        public bool IsGesture { get; }
    }

    public sealed class CameraMovingEventArgs : EventArgs
    {
        public CameraMovingEventArgs(CameraPosition position) { Position = position; }
        public CameraPosition Position { get; }
    }

    public sealed class CameraIdledEventArgs : EventArgs
    {
        public CameraIdledEventArgs(CameraPosition position) { Position = position; }
        public CameraPosition Position { get; }
    }
}
