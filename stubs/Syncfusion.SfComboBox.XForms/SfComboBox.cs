// Stand-in for Syncfusion's SfComboBox control (not served). It shows the selected item's
// DisplayMemberPath text and the drop-down button's view in a row, over a list of DataSource drawn with
// ItemTemplate; picking a row of the list sets SelectedItem (two-way), and tapping the row above shows
// or hides the list. The look properties are kept as values.
using System.Collections;
using Xamarin.Forms;

namespace Syncfusion.XForms.ComboBox
{
    public class SfComboBox : ContentView
    {
        public static readonly BindableProperty DataSourceProperty = BindableProperty.Create(nameof(DataSource), typeof(IEnumerable), typeof(SfComboBox));

        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfComboBox), null, BindingMode.TwoWay);

        readonly Label _text = new Label();
        readonly StackLayout _row = new StackLayout { Orientation = StackOrientation.Horizontal };
        /// <summary>
        /// The list starts visible and stays open after a pick until the row is tapped, whereas
        /// SfComboBox keeps its drop-down closed until it is opened and closes it on selection.
        /// </summary>
        readonly CollectionView _list = new CollectionView { SelectionMode = SelectionMode.Single };
        string _displayMemberPath;
        DropDownButtonSettings _dropDownButtonSettings;

        public SfComboBox()
        {
            _row.Children.Add(_text);
            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) => _list.IsVisible = !_list.IsVisible;
            _row.GestureRecognizers.Add(tap);
            _list.SetBinding(ItemsView.ItemsSourceProperty, new Binding(nameof(DataSource), source: this));
            _list.SetBinding(SelectableItemsView.SelectedItemProperty, new Binding(nameof(SelectedItem), BindingMode.TwoWay, source: this));
            Content = new StackLayout { Children = { _row, _list } };
        }

        public IEnumerable DataSource { get => (IEnumerable)GetValue(DataSourceProperty); set => SetValue(DataSourceProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public DataTemplate ItemTemplate { get => _list.ItemTemplate; set => _list.ItemTemplate = value; }

        public string DisplayMemberPath
        {
            get => _displayMemberPath;
            set
            {
                _displayMemberPath = value;
                _text.SetBinding(Label.TextProperty, new Binding(nameof(SelectedItem) + "." + value, source: this));
            }
        }

        public DropDownButtonSettings DropDownButtonSettings
        {
            get => _dropDownButtonSettings;
            set
            {
                _dropDownButtonSettings = value;
                if (value?.View != null) _row.Children.Add(value.View);
            }
        }

        /// <summary>
        /// AllowFiltering, IsEditableMode and MultiSelectMode change nothing here: the row is a
        /// label, so nothing can be typed or filtered, and the list selects one item.
        /// </summary>
        public bool AllowFiltering { get; set; }
        public bool IgnoreDiacritic { get; set; }
        public bool IsEditableMode { get; set; }
        public bool ShowBorder { get; set; }
        public bool ShowSuggestionsOnFocus { get; set; }
        public Color BorderColor { get; set; }
        public Color ClearButtonColor { get; set; }
        public Color DropDownBorderColor { get; set; }
        public Color SelectedDropDownItemColor { get; set; }
        public double DropDownCornerRadius { get; set; }
        public FontAttributes FontAttributes { get; set; }
        public double MaximumDropDownHeight { get; set; }
        public double TextSize { get; set; }
        public MultiSelectMode MultiSelectMode { get; set; }
        public SuggestionMode SuggestionMode { get; set; }
    }

    public class DropDownButtonSettings
    {
        public double Width { get; set; }
        public double Height { get; set; }
        public View View { get; set; }
    }

    public enum MultiSelectMode { Delimiter }

    public enum SuggestionMode { Contains }
}
