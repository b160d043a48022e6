/*
 * Android renderer for the custom map. Once the Forms element is attached, it subscribes to
 * PinSelected and opens the info window of the marker for each selected pin, then unsubscribes on
 * dispose. It also keeps parent views from intercepting touches.
 */
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Views;
using Xamarin.Forms.Maps.Android;
using Xamarin.Forms.Platform.Android;
using XamarinGoogleMap = Xamarin.Forms.Maps.Map;

namespace RenraLin.CustomRenders.Map.Droid
{
    public class CustomMap : MapRenderer
    {
        private RenraLin.CustomRenders.Map.CustomMap _customMap;

        public CustomMap(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<XamarinGoogleMap> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null)
            {
                // This cast throws if the element is a plain Xamarin.Forms map, so the renderer
                // needs the custom map type.
                this._customMap = (RenraLin.CustomRenders.Map.CustomMap)e.NewElement;
                this._customMap.PinSelected += this.FormsMap_PinSelected;
                this.Control.GetMapAsync(this);

            }
        }

        private void FormsMap_PinSelected(object sender, Xamarin.Forms.Maps.Pin e)
        {
            // If no marker matches the pin, this yields null and the selection is ignored.
            this.GetMarkerForPin(e)?.ShowInfoWindow();
        }

        protected override void Dispose(bool disposing)
        {
            if (this._customMap != null)
            {
                this._customMap.PinSelected -= this.FormsMap_PinSelected;
            }

            base.Dispose(disposing);
        }

        public override bool DispatchTouchEvent(MotionEvent e)
        {
            // Without this, an enclosing scroll container could take drags meant for panning the
            // map.
            this.Parent.RequestDisallowInterceptTouchEvent(true);
            return base.DispatchTouchEvent(e);
        }
    }
}
