// Stand-in for the Xamanimation package (not served): the animations the app declares, run with
// Xamarin.Forms' own ViewExtensions animations (FadeTo, TranslateTo, ScaleTo) on the element.
// Duration and Delay are in milliseconds.
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Xamanimation
{
    public abstract class AnimationBase : BindableObject
    {
        public VisualElement Target { get; set; }

        public string Duration { get; set; }

        public int Delay { get; set; }

        internal uint Length => Convert.ToUInt32(Duration);

        internal abstract Task Run(VisualElement element);
    }

    public class FadeToAnimation : AnimationBase
    {
        public double Opacity { get; set; }

        internal override Task Run(VisualElement element) => element.FadeTo(Opacity, Length);
    }

    public class TranslateToAnimation : AnimationBase
    {
        public double TranslateX { get; set; }

        public double TranslateY { get; set; }

        internal override Task Run(VisualElement element) => element.TranslateTo(TranslateX, TranslateY, Length);
    }

    public class ScaleToAnimation : AnimationBase
    {
        public double Scale { get; set; }

        internal override Task Run(VisualElement element) => element.ScaleTo(Scale, Length);
    }

    // Grows the element from nothing to its size with a bounce.
    public class BounceInAnimation : AnimationBase
    {
        internal override Task Run(VisualElement element)
        {
            element.Scale = 0;
            return element.ScaleTo(1, Length, Easing.BounceOut);
        }
    }

    // Moves the element left and right a few times, less each time, and back to its place.
    public class ShakeAnimation : AnimationBase
    {
        internal override async Task Run(VisualElement element)
        {
            foreach (var x in new double[] { -15, 15, -10, 10, -5, 5, 0 })
                await element.TranslateTo(x, element.TranslationY, Length / 7);
        }
    }

    public static class AnimationExtensions
    {
        // Completes with true once the animation has run to its end.
        public static async Task<bool> Animate(this VisualElement element, AnimationBase animation)
        {
            if (animation.Delay > 0)
                await Task.Delay(animation.Delay);
            await animation.Run(element);
            return true;
        }
    }

    // Starts Animation on its Target, or on the element the trigger fired for.
    public class BeginAnimation : TriggerAction<VisualElement>
    {
        public AnimationBase Animation { get; set; }

        protected override void Invoke(VisualElement sender)
        {
            _ = (Animation.Target ?? sender).Animate(Animation);
        }
    }

    // Starts Animation on its Target, or on the element it is attached to, when it is attached.
    public class BeginAnimationBehavior : Behavior<VisualElement>
    {
        public AnimationBase Animation { get; set; }

        protected override void OnAttachedTo(VisualElement bindable)
        {
            base.OnAttachedTo(bindable);
            _ = (Animation.Target ?? bindable).Animate(Animation);
        }
    }
}
