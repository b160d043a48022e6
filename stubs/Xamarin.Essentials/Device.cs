// Stand-in for Xamarin.Essentials' device facts and threading: fixed DeviceInfo, DeviceDisplay and
// VersionTracking values, and MainThread running on Xamarin.Forms' UI loop (the host's).
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    public static class DeviceInfo
    {
        /// <summary>
        /// A fixed 11.0 in this stub, unlike Xamarin.Essentials, which reports the running device's
        /// operating system version.
        /// </summary>
        public static Version Version { get; } = new Version(11, 0);
    }

    public enum DisplayOrientation
    {
        Portrait = 1
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density, DisplayOrientation orientation)
        {
            Width = width;
            Height = height;
            Density = density;
            Orientation = orientation;
        }

        public double Width { get; }
        public double Height { get; }
        public double Density { get; }
        public DisplayOrientation Orientation { get; }
    }

    public static class DeviceDisplay
    {
        /// <summary>
        /// Always the same portrait display here, whereas Xamarin.Essentials reports the real
        /// screen's size, density and orientation.
        /// </summary>
        public static DisplayInfo MainDisplayInfo => new DisplayInfo(1080, 1920, 2.625, DisplayOrientation.Portrait);
    }

    public static class VersionTracking
    {
        public static string CurrentVersion => "1.0";
    }

    public static class MainThread
    {
        // On the UI thread the action runs at once; from any other thread it is posted to the loop.
        public static void BeginInvokeOnMainThread(Action action)
        {
            if (Device.IsInvokeRequired)
                Device.BeginInvokeOnMainThread(action);
            else
                action();
        }

        public static Task InvokeOnMainThreadAsync(Action action) => InvokeOnMainThreadAsync(() =>
        {
            action();
            return Task.CompletedTask;
        });

        public static Task InvokeOnMainThreadAsync(Func<Task> funcTask)
        {
            var done = new TaskCompletionSource<object>();
            BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    await funcTask();
                    done.SetResult(null);
                }
                catch (Exception ex)
                {
                    done.SetException(ex);
                }
            });
            return done.Task;
        }
    }
}
