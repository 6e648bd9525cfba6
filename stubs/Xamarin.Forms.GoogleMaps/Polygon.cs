// Stands in for Xamarin.Forms.GoogleMaps' Polygon: an outline drawn on the map, clickable when
// IsClickable is set (the map raises Clicked for a tap inside it, see Map.SendMapClicked).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Xamarin.Forms.GoogleMaps
{
    public sealed class Polygon : BindableObject
    {
        public static readonly BindableProperty FillColorProperty = BindableProperty.Create(nameof(FillColor), typeof(Color), typeof(Polygon), Color.Blue);
        public static readonly BindableProperty StrokeColorProperty = BindableProperty.Create(nameof(StrokeColor), typeof(Color), typeof(Polygon), Color.Blue);
        public static readonly BindableProperty IsClickableProperty = BindableProperty.Create(nameof(IsClickable), typeof(bool), typeof(Polygon), false);

        public Color FillColor
        {
            get => (Color)GetValue(FillColorProperty);
            set => SetValue(FillColorProperty, value);
        }

        public Color StrokeColor
        {
            get => (Color)GetValue(StrokeColorProperty);
            set => SetValue(StrokeColorProperty, value);
        }

        public bool IsClickable
        {
            get => (bool)GetValue(IsClickableProperty);
            set => SetValue(IsClickableProperty, value);
        }

        public IList<Position> Positions { get; } = new ObservableCollection<Position>();

        public object Tag { get; set; }

        public event EventHandler Clicked;

        internal void SendTap() => Clicked?.Invoke(this, EventArgs.Empty);

        /// <summary>Whether the point lies inside the outline (ray casting on latitude/longitude).</summary>
        internal bool Contains(Position point)
        {
            bool inside = false;
            for (int i = 0, j = Positions.Count - 1; i < Positions.Count; j = i++)
            {
                Position a = Positions[i], b = Positions[j];
                if ((a.Latitude > point.Latitude) != (b.Latitude > point.Latitude) &&
                    point.Longitude < (b.Longitude - a.Longitude) * (point.Latitude - a.Latitude) / (b.Latitude - a.Latitude) + a.Longitude)
                    inside = !inside;
            }
            return inside;
        }
    }
}
