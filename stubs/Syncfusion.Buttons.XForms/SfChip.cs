// Stand-in for Syncfusion's SfChip and SfChipGroup controls (not served). The group is a row of chip
// buttons, one per item of ItemsSource showing its DisplayMemberPath; a tap selects the chip's item, and
// every change of SelectedItem raises SelectionChanged with the added and removed items, then the tap
// raises ChipClicked.
using System;
using System.Collections;
using Xamarin.Forms;

namespace Syncfusion.Buttons.XForms
{
    public class SfChip : Button
    {
        public class SelectionChangedEventArgs : EventArgs
        {
            public object AddedItem { get; set; }
            public object RemovedItem { get; set; }
        }
    }

    public class SfChipGroup : StackLayout
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfChipGroup), null,
            propertyChanged: (b, o, n) => BindableLayout.SetItemsSource(b, (IEnumerable)n));

        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfChipGroup), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SfChipGroup)b).SelectionChanged?.Invoke(b, new SfChip.SelectionChangedEventArgs { AddedItem = n, RemovedItem = o }));

        public SfChipGroup()
        {
            Orientation = StackOrientation.Horizontal;
            BindableLayout.SetItemTemplate(this, new DataTemplate(CreateChip));
        }

        public event EventHandler<SfChip.SelectionChangedEventArgs> SelectionChanged;
        public event EventHandler ChipClicked;

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public string DisplayMemberPath { get; set; }

        object CreateChip()
        {
            var chip = new SfChip();
            chip.SetBinding(Button.TextProperty, DisplayMemberPath ?? ".");
            chip.Clicked += (s, e) =>
            {
                SelectedItem = chip.BindingContext;
                ChipClicked?.Invoke(chip, e);
            };
            return chip;
        }
    }
}
