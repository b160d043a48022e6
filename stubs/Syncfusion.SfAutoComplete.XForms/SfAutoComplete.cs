// Stand-in for Syncfusion's SfAutoComplete control (not served): an Entry over a drop-down list of
// suggestions. Each text change refilters DataSource into FilteredItems (through Filter, else the
// display text containing the search), opens the list when there are suggestions and raises
// ValueChanged; submitting the entry raises Completed. Picking a suggestion sets SelectedItem (written
// back through its binding), and a SelectedItem shows its DisplayMemberPath text and closes the list.
// The look properties are kept as values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfAutoComplete.XForms
{
    public class SfAutoComplete : ContentView
    {
        public static readonly BindableProperty DataSourceProperty = BindableProperty.Create(nameof(DataSource), typeof(IEnumerable), typeof(SfAutoComplete), null,
            propertyChanged: (b, o, n) => ((SfAutoComplete)b).Refilter());

        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfAutoComplete), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SfAutoComplete)b).Show(n));

        public static readonly BindableProperty WatermarkProperty = BindableProperty.Create(nameof(Watermark), typeof(string), typeof(SfAutoComplete), null,
            propertyChanged: (b, o, n) => ((SfAutoComplete)b)._entry.Placeholder = (string)n);

        readonly Entry _entry = new Entry();
        readonly CollectionView _list = new CollectionView { SelectionMode = SelectionMode.Single, IsVisible = false };

        public SfAutoComplete()
        {
            _entry.TextChanged += (s, e) =>
            {
                Refilter();
                IsDropDownOpen = FilteredItems.Cast<object>().Any();
                ValueChanged?.Invoke(this, new ValueChangedEventArgs());
            };
            _entry.Completed += (s, e) => Completed?.Invoke(this, e);
            _list.ItemTemplate = new DataTemplate(() =>
            {
                var label = new Label();
                label.SetBinding(Label.TextProperty, DisplayMemberPath ?? ".");
                return label;
            });
            _list.SetBinding(SelectableItemsView.SelectedItemProperty, new Binding(nameof(SelectedItem), BindingMode.TwoWay, source: this));
            Content = new StackLayout { Children = { _entry, _list } };
        }

        public event EventHandler Completed;
        public event EventHandler<ValueChangedEventArgs> ValueChanged;

        public string Text { get => _entry.Text; set => _entry.Text = value; }
        public bool IsDropDownOpen { get => _list.IsVisible; set => _list.IsVisible = value; }
        public IEnumerable DataSource { get => (IEnumerable)GetValue(DataSourceProperty); set => SetValue(DataSourceProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public string Watermark { get => (string)GetValue(WatermarkProperty); set => SetValue(WatermarkProperty, value); }
        public string DisplayMemberPath { get; set; }
        public Func<string, object, bool> Filter { get; set; }
        public IEnumerable FilteredItems { get; private set; } = new List<object>();

        public Color ClearButtonColor { get; set; }
        public Color DropDownBorderColor { get; set; }
        public Color HighlightedTextColor { get; set; }
        public double DropDownItemHeight { get; set; }
        public double DropDownTextSize { get; set; }
        public double TextSize { get; set; }
        public double MaximumDropDownHeight { get; set; }
        public FontAttributes HighlightedTextFontAttributes { get; set; }
        /// <summary>
        /// IgnoreDiacritic is kept but never read, so the default filter treats accented letters as
        /// distinct, unlike Syncfusion, which matches them to their plain letters when it is true.
        /// </summary>
        public bool IgnoreDiacritic { get; set; }
        public bool ShowClearButton { get; set; }
        public SuggestionBoxPlacement SuggestionBoxPlacement { get; set; }
        public SuggestionMode SuggestionMode { get; set; }
        public OccurrenceMode TextHighlightMode { get; set; }

        void Refilter()
        {
            var keep = Filter ?? ((search, item) => DisplayOf(item).IndexOf(search ?? "", StringComparison.CurrentCultureIgnoreCase) >= 0);
            FilteredItems = DataSource?.Cast<object>().Where(item => keep(Text, item)).ToList() ?? new List<object>();
            _list.ItemsSource = FilteredItems;
        }

        void Show(object item)
        {
            if (item == null) return;
            Text = DisplayOf(item);
            IsDropDownOpen = false;
        }

        string DisplayOf(object item) =>
            (DisplayMemberPath == null ? item : item.GetType().GetProperty(DisplayMemberPath)?.GetValue(item))?.ToString() ?? "";
    }

    /// <summary>
    /// Carries no data in this stub, whereas Syncfusion's ValueChangedEventArgs gives the new text
    /// as Value.
    /// </summary>
    public class ValueChangedEventArgs : EventArgs
    {
    }

    public enum SuggestionBoxPlacement { Auto }

    public enum SuggestionMode { Contains }

    public enum OccurrenceMode { MultipleOccurrence }

    // MapView.3 names this type in a `using static`; nothing of it is used.
    public static class AutoComplete
    {
    }
}
