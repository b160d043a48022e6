// Stand-in for the Android SDK and Google Play services maps members that RenraLin.CustomRenders' Droid renderer
// calls: there is no screen, so views only keep their parent and a marker's info window is written
// to the console.
using System;

namespace Android.Content
{
    public class Context
    {
    }
}

namespace Android.Views
{
    public class MotionEvent
    {
    }

    public interface IViewParent
    {
        void RequestDisallowInterceptTouchEvent(bool disallowIntercept);
    }

    public class View : IDisposable
    {
        public IViewParent Parent { get; internal set; }

        // Nothing on this machine consumes touches.
        public virtual bool DispatchTouchEvent(MotionEvent e) => false;

        public void Dispose() => Dispose(true);

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public class ViewGroup : View, IViewParent
    {
        public void AddView(View child) => child.Parent = this;

        // No parent here intercepts touches, so there is nothing to stop.
        public virtual void RequestDisallowInterceptTouchEvent(bool disallowIntercept)
        {
        }
    }
}

namespace Android.Gms.Maps
{
    public interface IOnMapReadyCallback
    {
        void OnMapReady(GoogleMap googleMap);
    }

    public class GoogleMap
    {
    }

    public class MapView : Android.Views.View
    {
        // The map is ready at once: nothing is downloaded.
        public void GetMapAsync(IOnMapReadyCallback callback) => callback.OnMapReady(new GoogleMap());
    }
}

namespace Android.Gms.Maps.Model
{
    public class Marker
    {
        public string Title { get; set; }

        public void ShowInfoWindow() => Console.WriteLine($"[map] info window: {Title}");
    }
}
