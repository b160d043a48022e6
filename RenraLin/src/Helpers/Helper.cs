/*
 * Xamarin.Forms extension helpers: finding an element's page, timing synchronous or async work
 * with a Stopwatch, turning exceptions into a default value, and classifying the main display as
 * small.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RenraLin.Helpers
{
    public static class Helper
    {
        private const int smallWightResolution = 768;
        private const int smallHeightResolution = 1280;

        /// <summary>
        /// Walks Parent links upward, starting at the element's parent, so a Page passed in is
        /// never returned itself; a null element or no Page ancestor gives null.
        /// </summary>
        public static Page GetParentPage(this VisualElement element)
        {
            if (element != null)
            {
                Element parent = element.Parent;
                while (parent != null)
                {
                    if (parent is Page)
                    {
                        return parent as Page;
                    }

                    parent = parent.Parent;
                }
            }

            return null;
        }

        /// <summary>
        /// An exception from action propagates, and no time is returned.
        /// </summary>
        public static TimeSpan MeasureTime(this Action action, string actionName = null)
        {
            var stopWatch = new Stopwatch();

            stopWatch.Start();
            action();
            stopWatch.Stop();

            return stopWatch.Elapsed;
        }

        public static async Task<TimeSpan> MeasureTimeAsync(this Func<Task> asyncAction, string actionName = null)
        {
            var sw = new Stopwatch();
            sw.Start();
            await asyncAction();
            sw.Stop();

            return sw.Elapsed;
        }

        public static T ReturnDefaultOnException<T>(this Func<T> action, T defaultValue = default(T))
        {
            try
            {
                return action();
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// The await is inside the try block, so a faulted task is caught as well as a synchronous
        /// throw from action.
        /// </summary>
        public static async Task<T> ReturnDefaultOnExceptionAsync<T>(this Func<Task<T>> action, T defaultValue = default(T))
        {
            try
            {
                return await action();
            }
            catch
            {
                return defaultValue;
            }
        }
        
        /// <summary>
        /// Both pixel dimensions must fit within 768 by 1280: 720x1280 counts as small, 1080x1920
        /// does not.
        /// </summary>
        public static bool IsASmallDevice()
        {
            var mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
            return mainDisplayInfo.Width <= smallWightResolution && mainDisplayInfo.Height <= smallHeightResolution;
        }
    }
}
