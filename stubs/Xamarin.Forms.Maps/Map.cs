// Stand-in for Xamarin.Forms.Maps' Map and Pin: the models only, with no drawing. Moving the map
// sets VisibleRegion at once (as a renderer would report it), and pins are made from ItemsSource
// with ItemTemplate, each bound to its item (in Pins.cs, which the GoogleMaps stand-in shares).
using System;
using System.ComponentModel;

namespace Xamarin.Forms.Maps
{
    public enum MapType
    {
        Street
    }

    public partial class Map
    {
        public static readonly BindableProperty MapTypeProperty =
            BindableProperty.Create(nameof(MapType), typeof(MapType), typeof(Map), default(MapType));

        public static readonly BindableProperty IsShowingUserProperty =
            BindableProperty.Create(nameof(IsShowingUser), typeof(bool), typeof(Map), false);

        public MapType MapType
        {
            get => (MapType)GetValue(MapTypeProperty);
            set => SetValue(MapTypeProperty, value);
        }

        public bool IsShowingUser
        {
            get => (bool)GetValue(IsShowingUserProperty);
            set => SetValue(IsShowingUserProperty, value);
        }

        public void MoveToRegion(MapSpan mapSpan) => VisibleRegion = mapSpan ?? throw new ArgumentNullException(nameof(mapSpan));
    }

    public class PinClickedEventArgs : EventArgs
    {
        public bool HideInfoWindow { get; set; }
    }

    public partial class Pin : Element
    {
        public event EventHandler<PinClickedEventArgs> MarkerClicked;

        // What a renderer calls when the pin's marker is tapped; true when a handler asked to
        // keep the info window closed.
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool SendMarkerClick()
        {
            var args = new PinClickedEventArgs();
            MarkerClicked?.Invoke(this, args);
            return args.HideInfoWindow;
        }
    }
}
