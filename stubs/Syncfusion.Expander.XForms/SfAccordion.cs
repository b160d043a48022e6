// Stand-in for Syncfusion's SfAccordion and AccordionItem controls (not served). The accordion is a
// StackLayout of items, so BindableLayout fills it; each item shows its Header and, while IsExpanded, its
// Content, and a tap on the header expands or collapses it on its own (MultipleOrNone). The look
// properties are kept as values.
using System.Collections.Generic;
using Xamarin.Forms;

namespace Syncfusion.XForms.Accordion
{
    public class SfAccordion : StackLayout
    {
        public static readonly BindableProperty ExpandModeProperty = BindableProperty.Create(nameof(ExpandMode), typeof(ExpandMode), typeof(SfAccordion), ExpandMode.MultipleOrNone);

        public ExpandMode ExpandMode { get => (ExpandMode)GetValue(ExpandModeProperty); set => SetValue(ExpandModeProperty, value); }
        public AutoScrollPosition AutoScrollPosition { get; set; }
        public IList<View> Items => Children;
    }

    [ContentProperty("Content")]
    public class AccordionItem : StackLayout
    {
        public static readonly BindableProperty IsExpandedProperty = BindableProperty.Create(nameof(IsExpanded), typeof(bool), typeof(AccordionItem), false,
            propertyChanged: (b, o, n) => ((AccordionItem)b).ShowContent());

        View _header, _content;

        public bool IsExpanded { get => (bool)GetValue(IsExpandedProperty); set => SetValue(IsExpandedProperty, value); }
        public Color HeaderBackgroundColor { get; set; }
        public Color IconColor { get; set; }

        public View Header
        {
            get => _header;
            set
            {
                _header = value;
                Children.Insert(0, value);
                var tap = new TapGestureRecognizer();
                // As the platform control does: the tap changes the value without dropping its binding.
                tap.Tapped += (s, e) => SetValueFromRenderer(IsExpandedProperty, !IsExpanded);
                value.GestureRecognizers.Add(tap);
            }
        }

        public View Content
        {
            get => _content;
            set
            {
                _content = value;
                Children.Add(value);
                ShowContent();
            }
        }

        void ShowContent()
        {
            if (_content != null) _content.IsVisible = IsExpanded;
        }
    }

    public enum ExpandMode { MultipleOrNone }

    public enum AutoScrollPosition { Top }
}
