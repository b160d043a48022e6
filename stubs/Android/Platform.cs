// Stand-in for Xamarin.Forms' Android platform (Xamarin.Forms.Platform.Android) and its maps
// renderer (Xamarin.Forms.Maps.Android): renderers are registered with ExportRenderer, created for an
// element through Xamarin.Forms' Registrar, and the map renderer gives a marker for each pin of its map.
using System;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }

        public TElement NewElement { get; }
    }

    public interface IVisualElementRenderer : IRegisterable, IDisposable
    {
        global::Android.Views.View View { get; }

        void SetElement(VisualElement element);
    }

    public static class Platform
    {
        /// <summary>Creates the renderer registered (ExportRenderer, through Registrar) for the element's type, or null.</summary>
        public static IVisualElementRenderer CreateRendererWithContext(VisualElement element, Context context)
        {
            var renderer = Registrar.Registered.GetHandlerForObject<IVisualElementRenderer>(element, context);
            renderer?.SetElement(element);
            return renderer;
        }
    }
}

namespace Xamarin.Forms.Maps.Android
{
    public class MapRenderer : global::Android.Views.ViewGroup, IVisualElementRenderer, IOnMapReadyCallback
    {
        GoogleMap _map;

        public MapRenderer(Context context)
        {
        }

        public MapView Control { get; private set; }

        public Map Element { get; private set; }

        global::Android.Views.View IVisualElementRenderer.View => this;

        public void SetElement(VisualElement element)
        {
            var oldElement = Element;
            Element = (Map)element;
            OnElementChanged(new ElementChangedEventArgs<Map>(oldElement, Element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<Map> e)
        {
            if (e.NewElement != null && Control == null)
            {
                Control = new MapView();
                AddView(Control);
                Control.GetMapAsync(this);
            }
        }

        void IOnMapReadyCallback.OnMapReady(GoogleMap googleMap) => _map = googleMap;

        /// <summary>The marker of a pin on this map once the map is ready, else null.</summary>
        protected virtual Marker GetMarkerForPin(Pin pin) =>
            _map != null && Element?.Pins.Contains(pin) == true ? new Marker { Title = pin.Label } : null;

        protected override void Dispose(bool disposing)
        {
            Element = null;
            Control = null;
            base.Dispose(disposing);
        }
    }
}
