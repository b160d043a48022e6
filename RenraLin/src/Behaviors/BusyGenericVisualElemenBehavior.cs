/*
 * While IsBusy is true, this behavior disables the attached element and can swap in another
 * background color and opacity. When IsBusy clears, it restores the color and opacity read at
 * attach time. On attach it stores the element and those two values, then follows the element's
 * BindingContextChanged so the behavior's own bindings resolve against the element's context. Only
 * IsBusy changes made while an element is attached have any effect. A value already true at attach
 * is not applied until it changes. Detaching clears the stored element, resets the saved values
 * and unsubscribes.
 */
using System;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace RenraLin.Behaviors
{
	public class BusyGenericVisualElemenBehavior<T> : Behavior<T> where T : VisualElement
	{
		public static readonly BindableProperty IsBusyProperty = BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(BusyGenericVisualElemenBehavior<T>), false);
		/// <summary>
		/// Nullable, so leaving it unset means the initial color stays while busy. Opacity works
		/// the same way.
		/// </summary>
		public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color?), typeof(BusyGenericVisualElemenBehavior<T>));
		public static readonly BindableProperty OpacityProperty = BindableProperty.Create(nameof(Opacity), typeof(double?), typeof(BusyGenericVisualElemenBehavior<T>));

		protected T _visualElement;
		protected Color _initialBackgroundColor;
		protected double _initialOpacity;

		public bool IsBusy
		{
			get => (bool)GetValue(IsBusyProperty);
			set => SetValue(IsBusyProperty, value);
		}

		public Color? BackgroundColor
		{
			get => (Color?)GetValue(BackgroundColorProperty);
			set => SetValue(BackgroundColorProperty, value);
		}

		public double? Opacity
		{
			get => (double?)GetValue(OpacityProperty);
			set => SetValue(OpacityProperty, value);
		}

		protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			if (propertyName == nameof(IsBusy) && _visualElement != null)
			{
				// IsEnabled is set from IsBusy alone, so an element that was disabled before
				// becomes enabled once IsBusy turns false.
				_visualElement.IsEnabled = !IsBusy;
				_visualElement.BackgroundColor = IsBusy && BackgroundColor != null ? BackgroundColor.Value : _initialBackgroundColor;
				// Example: the initial opacity is 1 and Opacity is 0.5. The element shows 0.5
				// while busy and 1 afterwards. If Opacity is null, it stays at 1 throughout.
				_visualElement.Opacity = IsBusy && Opacity != null ? Opacity.Value : _initialOpacity;
			}

			base.OnPropertyChanged(propertyName);
		}

		protected override void OnAttachedTo(T bindable)
		{
			_visualElement = bindable;
			_initialBackgroundColor = bindable.BackgroundColor;
			_initialOpacity = bindable.Opacity;
			bindable.BindingContextChanged += Bindable_BindingContextChanged;
			base.OnAttachedTo(bindable);
		}
        
        private void Bindable_BindingContextChanged(object sender, EventArgs e)
		{
			// Only context changes that happen after attaching are copied. The context at attach
			// time is not copied here.
			BindingContext = ((T)sender).BindingContext;
		}

		protected override void OnDetachingFrom(T bindable)
		{
			_visualElement = null;
			_initialBackgroundColor = Color.Default;
			_initialOpacity = 1;
			bindable.BindingContextChanged -= Bindable_BindingContextChanged;
			base.OnDetachingFrom(bindable);
		}
	}
}
