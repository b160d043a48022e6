/*
 * Checks that selecting a pin on a CustomMap reaches the Android renderer registered for it, which
 * prints a "[map] info window" line for that pin to the console. The test builds the renderer with
 * a fresh context and gives its view a parent before sending events.
 */
using System;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Views;
using ObraLor.Host;
using ObraLor.Tests.Support;
using RenraLin.CustomRenders.Map;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace ObraLor.Tests.CustomRenders
{
    public class CustomMapRendererTests
    {
        [Fact]
        public void PinSelected_ReachesDroidRenderer_WhichShowsThatPinsInfoWindow()
        {
            using var p = new HeadlessPlatform();
            // What Forms.Init does on a phone: register the head's ExportRenderer attributes.
            Registrar.RegisterRenderers(typeof(RenraLin.CustomRenders.Map.Droid.CustomMap).Assembly.GetCustomAttributes<ExportRendererAttribute>().ToArray());
            var map = new CustomMap();
            var pin = new Pin { Label = "Glass bank" };
            map.Pins.Add(pin);
            var renderer = Platform.CreateRendererWithContext(map, new Context());
            Assert.IsType<RenraLin.CustomRenders.Map.Droid.CustomMap>(renderer);
            new ViewGroup().AddView(renderer.View);

            using var output = new ConsoleOutput();
            // Only this selection should print. Selecting a pin that is not on the map, a touch
            // event, and a selection after Dispose must all leave the output unchanged, which the
            // single expected line checks.
            map.SendPinSelectedEvent(pin);
            map.SendPinSelectedEvent(new Pin { Label = "not on the map" });
            renderer.View.DispatchTouchEvent(new MotionEvent());
            renderer.Dispose();
            map.SendPinSelectedEvent(pin);
            Assert.Equal("[map] info window: Glass bank" + Environment.NewLine, output.ToString());
        }
    }
}
