// Stand-in for Syncfusion's SfNumericUpDown control (not served): a row of a "-" button, the value and
// a "+" button. Value is kept between Minimum and Maximum (also when they change), the buttons step it by
// one, and a two-way binding writes it back. The look properties are kept as values.
using Xamarin.Forms;

namespace Syncfusion.SfNumericUpDown.XForms
{
    public class SfNumericUpDown : ContentView
    {
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(double), typeof(SfNumericUpDown), 0d, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SfNumericUpDown)b)._value.Text = n.ToString(),
            coerceValue: (b, v) => ((SfNumericUpDown)b).Clamp((double)v));

        public static readonly BindableProperty MinimumProperty = BindableProperty.Create(nameof(Minimum), typeof(double), typeof(SfNumericUpDown), double.MinValue,
            propertyChanged: Reclamp);

        public static readonly BindableProperty MaximumProperty = BindableProperty.Create(nameof(Maximum), typeof(double), typeof(SfNumericUpDown), double.MaxValue,
            propertyChanged: Reclamp);

        readonly Label _value = new Label { Text = "0" };

        public SfNumericUpDown()
        {
            var down = new Button { Text = "-" };
            down.Clicked += (s, e) => Value--;
            var up = new Button { Text = "+" };
            up.Clicked += (s, e) => Value++;
            Content = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { down, _value, up } };
        }

        public double Value { get => (double)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public double Minimum { get => (double)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }
        public double Maximum { get => (double)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }

        public int MaximumDecimalDigits { get; set; }
        public bool IsEditable { get; set; }
        public SpinButtonAlignment SpinButtonAlignment { get; set; }
        public TextAlignment TextAlignment { get; set; }
        public double FontSize { get; set; }
        public UpDownButtonSettings IncrementButtonSettings { get; set; }
        public UpDownButtonSettings DecrementButtonSettings { get; set; }

        // Setting the value again passes it through Clamp against the new bound.
        static void Reclamp(BindableObject b, object o, object n) => ((SfNumericUpDown)b).Value = ((SfNumericUpDown)b).Value;

        double Clamp(double value) => value < Minimum ? Minimum : value > Maximum ? Maximum : value;
    }

    public class UpDownButtonSettings
    {
        public Color ButtonFontColor { get; set; }
    }

    public enum SpinButtonAlignment { Both }
}
