// Stand-in for Xamarin.Forms.GoogleMaps' Map and Pin: the models only, with no drawing. Moving the
// map sets VisibleRegion at once (as a renderer would report it), pins are made from ItemsSource
// with ItemTemplate, each bound to its item (in the Maps stand-in's Pins.cs, linked here), and the
// Send* methods let the host raise the taps a renderer would report.
using System;
using System.ComponentModel;

namespace Xamarin.Forms.GoogleMaps
{
    public partial class Map
    {
        public UiSettings UiSettings { get; } = new UiSettings();

        public bool MyLocationEnabled { get; set; }

        public event EventHandler<PinClickedEventArgs> PinClicked;

        public event EventHandler<InfoWindowClickedEventArgs> InfoWindowClicked;

        public event EventHandler<MapClickedEventArgs> MapClicked;

        public void MoveToRegion(MapSpan mapSpan, bool animate = true) => VisibleRegion = mapSpan ?? throw new ArgumentNullException(nameof(mapSpan));

        [EditorBrowsable(EditorBrowsableState.Never)]
        public void SendPinClicked(Pin pin) => PinClicked?.Invoke(this, new PinClickedEventArgs(pin));

        [EditorBrowsable(EditorBrowsableState.Never)]
        public void SendInfoWindowClicked(Pin pin) => InfoWindowClicked?.Invoke(this, new InfoWindowClickedEventArgs(pin));

        [EditorBrowsable(EditorBrowsableState.Never)]
        public void SendMapClicked(Position point) => MapClicked?.Invoke(this, new MapClickedEventArgs(point));
    }

    public sealed class UiSettings
    {
        public bool ZoomControlsEnabled { get; set; } = true;
    }

    public partial class Pin : BindableObject
    {
        public static readonly BindableProperty IconProperty =
            BindableProperty.Create(nameof(Icon), typeof(BitmapDescriptor), typeof(Pin), null);

        public BitmapDescriptor Icon
        {
            get => (BitmapDescriptor)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }
    }

    public class PinClickedEventArgs : EventArgs
    {
        public PinClickedEventArgs(Pin pin) => Pin = pin;

        public Pin Pin { get; }
    }

    public class InfoWindowClickedEventArgs : EventArgs
    {
        public InfoWindowClickedEventArgs(Pin pin) => Pin = pin;

        public Pin Pin { get; }
    }

    public class MapClickedEventArgs : EventArgs
    {
        public MapClickedEventArgs(Position point) => Point = point;

        public Position Point { get; }
    }
}
