/*
 * Search box with a drop-down of matching suggestions. Setting Source or SourceDisplayMember turns
 * each item into a SourceItem that pairs display text with the item, kept in _sourceItemList. The
 * text-changed and search-button handlers filter that list and show the matches in
 * autocompleteFrame, whose height comes from a row height measured once from entry. Picking a
 * suggestion hands the underlying item to SearchResultCommand and writes its text into the search
 * bar. PositionType moves the suggestion frame above or below the bar inside the Grid content.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenraLin.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchPicker : ContentView
    {
        /// <summary>
        /// Where the suggestion frame sits: Top puts it in grid row 0, Bottom in row 2 (see
        /// SetPositionAutocomplete).
        /// </summary>
        public enum Position
        {
            Bottom = 0,
            Top = 1
        }

        public Position PositionType
        {
            get { return (Position)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

        public string Placeholder
        {
            get => (string)GetValue(PlaceholderProperty);
            set => SetValue(PlaceholderProperty, value);
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public FontAttributes FontAttributes
        {
            get => (FontAttributes)GetValue(FontAttributesProperty);
            set => SetValue(FontAttributesProperty, value);
        }

        public string FontFamily
        {
            get => (string)GetValue(FontFamilyProperty);
            set => SetValue(FontFamilyProperty, value);
        }

        [TypeConverter(typeof(FontSizeConverter))]
        public double FontSize
        {
            get => (double)GetValue(FontSizeProperty);
            set => SetValue(FontSizeProperty, value);
        }

        public TextAlignment HorizontalTextAlignment
        {
            get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty);
            set => SetValue(HorizontalTextAlignmentProperty, value);
        }

        public Color PlaceholderColor
        {
            get => (Color)GetValue(PlaceholderColorProperty);
            set => SetValue(PlaceholderColorProperty, value);
        }

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        public Color CancelButtonColor
        {
            get => (Color)GetValue(CancelButtonColorProperty);
            set => SetValue(CancelButtonColorProperty, value);
        }

        public ICommand SearchResultCommand
        {
            get => (ICommand)GetValue(SearchResultCommandProperty);
            set => SetValue(SearchResultCommandProperty, value);
        }

        public int Threshold
        {
            get => (int)GetValue(ThresholdProperty);
            set => SetValue(ThresholdProperty, value);
        }

        public double SelectionHeight
        {
            get => (double)GetValue(SelectionHeightProperty);
            set => SetValue(SelectionHeightProperty, value);
        }

        public IEnumerable Source
        {
            get => (IEnumerable)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public string SourceDisplayMember
        {
            get => (string)GetValue(SourceDisplayMemberProperty);
            set => SetValue(SourceDisplayMemberProperty, value);
        }

        public Color SelectionColor
        {
            get => (Color)GetValue(SelectionColorProperty);
            set => SetValue(SelectionColorProperty, value);
        }

        public Color SelectionTextColor
        {
            get => (Color)GetValue(SelectionTextColorProperty);
            set => SetValue(SelectionTextColorProperty, value);
        }

        public Color SelectionBorderColor
        {
            get => (Color)GetValue(SelectionBorderColorProperty);
            set => SetValue(SelectionBorderColorProperty, value);
        }

        [TypeConverter(typeof(FontSizeConverter))]
        public double SelectionFontSize
        {
            get => (double)GetValue(SelectionFontSizeProperty);
            set => SetValue(SelectionFontSizeProperty, value);
        }

        public double SearchBarHeight
        {
            get => (double)GetValue(SearchBarHeightProperty);
            set => SetValue(SearchBarHeightProperty, value);
        }

        /// <summary>
        /// The frame is moved only in this callback, which runs when the value changes; the default
        /// Bottom never triggers it, so the starting placement is whatever the layout gives
        /// autocompleteFrame.
        /// </summary>
        public static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(PositionType), typeof(Position), typeof(SearchPicker), Position.Bottom, BindingMode.OneWay, null, (b, o, n) =>
        {
            var self = (SearchPicker)b;
            var value = (Position)n;
            SetPositionAutocomplete(self, value);
        });

        public static readonly BindableProperty SearchResultCommandProperty = BindableProperty.Create(nameof(SearchResultCommand), typeof(ICommand), typeof(SearchPicker), null, BindingMode.OneWay, propertyChanged: null);
        public static readonly BindableProperty SearchBarHeightProperty = BindableProperty.Create(nameof(SearchBarHeight), typeof(double), typeof(RichDialog), -1d, BindingMode.TwoWay, propertyChanged: null);
        public static readonly BindableProperty CancelButtonColorProperty = BindableProperty.Create(nameof(CancelButtonColor), typeof(Color), typeof(SearchPicker), default(Color), BindingMode.OneWay, propertyChanged: null);
        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(SearchPicker), null, BindingMode.OneWay, propertyChanged: null);
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(SearchPicker), null, BindingMode.OneWay, propertyChanged: null);
        public static readonly BindableProperty PlaceholderColorProperty = BindableProperty.Create(nameof(PlaceholderColor), typeof(Color), typeof(SearchPicker), default(Color), BindingMode.OneWay, propertyChanged: null);
        public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create(nameof(FontFamily), typeof(string), typeof(SearchPicker), null, BindingMode.OneWay, propertyChanged: null);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(SearchPicker), -1d, BindingMode.OneWay, propertyChanged: null);
        public static readonly BindableProperty FontAttributesProperty = BindableProperty.Create(nameof(FontAttributes), typeof(FontAttributes), typeof(SearchPicker), FontAttributes.None, BindingMode.OneWay, propertyChanged: null);
        public static readonly BindableProperty HorizontalTextAlignmentProperty = BindableProperty.Create(nameof(HorizontalTextAlignment), typeof(TextAlignment), typeof(SearchPicker), TextAlignment.Start, BindingMode.OneWay, propertyChanged: null);
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(SearchPicker), default(Color), BindingMode.OneWay, propertyChanged: null);
        /// <summary>
        /// Minimum typed length before TextChanged filters; with the default 3, "ca" shows nothing
        /// and "caf" searches. The search button ignores it.
        /// </summary>
        public static readonly BindableProperty ThresholdProperty = BindableProperty.Create(nameof(Threshold), typeof(int), typeof(SearchPicker), DEFAULT_THRESHOLD, BindingMode.TwoWay, propertyChanged: null);

        public static readonly BindableProperty SelectionColorProperty =
            BindableProperty.Create(nameof(SelectionColor), typeof(Color), typeof(SearchPicker), Color.Default, BindingMode.TwoWay, propertyChanged: default);

        public static readonly BindableProperty SelectionTextColorProperty =
            BindableProperty.Create(nameof(SelectionTextColor), typeof(Color), typeof(SearchPicker), Color.Default, BindingMode.TwoWay, propertyChanged: default);

        public static readonly BindableProperty SelectionBorderColorProperty =
            BindableProperty.Create(nameof(SelectionBorderColor), typeof(Color), typeof(SearchPicker), Color.Default, BindingMode.TwoWay, propertyChanged: default);

        public static readonly BindableProperty SelectionFontSizeProperty =
            BindableProperty.Create(nameof(SelectionFontSize), typeof(double), typeof(SearchPicker), -1d, propertyChanged: default);

        /// <summary>
        /// Upper limit on the suggestion frame's height; SetVisibleAutocomplete uses the smaller of
        /// this and the row count times the measured row height.
        /// </summary>
        public static readonly BindableProperty SelectionHeightProperty = BindableProperty.Create(nameof(SelectionHeight),
            typeof(double),
            typeof(SearchPicker),
            DEFAULT_AUTOCOMPLETEHEIGHT,
            BindingMode.TwoWay,
            propertyChanged: default);

        /// <summary>
        /// The new value is taken as a sequence of objects, so a list of value types works too.
        /// </summary>
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(IEnumerable), typeof(SearchPicker), null, BindingMode.OneWay, propertyChanged: (b, o, n) =>
        {
            var self = (SearchPicker)b;
            // The Cast is lazy, so _source still wraps the bound collection and is enumerated
            // again on every rebuild; a null value stays null and empties the suggestions.
            self._source = ((IEnumerable)n)?.Cast<object>();

            ResetSource(self, self._source);
        });

        public static readonly BindableProperty SourceDisplayMemberProperty = BindableProperty.Create(nameof(SourceDisplayMember), typeof(string), typeof(SearchPicker), null, BindingMode.OneWay, propertyChanged: (b, o, n) =>
        {
            var self = (SearchPicker)b;

            // Rebuilds from the stored sequence so display texts follow the new member name; if
            // Source has not been set yet, the list just stays null.
            ResetSource(self, self._source);
        });

        private const int DEFAULT_THRESHOLD = 3;
        private const double DEFAULT_AUTOCOMPLETEHEIGHT = 100;

        /// <summary>
        /// Snapshot of display-text and item pairs built by ResetSource and searched by both filter
        /// handlers; null when the source is null, empty or starts with null.
        /// </summary>
        private List<SourceItem> _sourceItemList;
        private IEnumerable<object> _source;
        /// <summary>
        /// Height of one suggestion row including margins, measured once in entry_SizeChanged;
        /// until then it is 0 and the frame height works out to 0.
        /// </summary>
        private double _entryHeight;

        public SearchPicker()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Filters on every text change, but only once the text reaches Threshold; shorter or blank
        /// text hides the suggestions.
        /// </summary>
        private void searchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Stays 0 on the clearing branches; SetVisibleAutocomplete ignores it when nothing is
            // shown.
            var count = 0;

            if (string.IsNullOrWhiteSpace(searchBar.Text))
            {
                autocompleteList.ItemsSource = null;
            }
            else if (searchBar.Text.Length >= Threshold)
            {
                // Culture-invariant substring match that ignores case and diacritics, so "cafe"
                // matches "Café". A null _sourceItemList gives a null result and no suggestions;
                // an item with no display text never matches.
                var resultList = _sourceItemList?.Where(i => i.DisplayMember != null && CultureInfo.InvariantCulture.CompareInfo.IndexOf(i.DisplayMember, searchBar.Text, CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace) >= 0).ToList();

                // An empty match list becomes null so the frame is hidden rather than shown empty.
                autocompleteList.ItemsSource = (resultList != null && resultList.Any()) ? resultList : null;
                count = resultList?.Count() ?? 0;
            }
            else
            {
                autocompleteList.ItemsSource = null;
            }

            SetVisibleAutocomplete(autocompleteList.ItemsSource != null, count);
        }

        /// <summary>
        /// Same filter as TextChanged without the Threshold check, so pressing search with a single
        /// character still lists matches.
        /// </summary>
        private void searchBar_SearchButtonPressed(object sender, EventArgs e)
        {
            var count = 0;

            if (string.IsNullOrWhiteSpace(searchBar.Text))
            {
                autocompleteList.ItemsSource = null;
            }
            else
            {
                var resultList = _sourceItemList?.Where(i => i.DisplayMember != null && CultureInfo.InvariantCulture.CompareInfo.IndexOf(i.DisplayMember, searchBar.Text, CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace) >= 0).ToList();

                autocompleteList.ItemsSource = (resultList != null && resultList.Any()) ? resultList : null;
                count = resultList?.Count() ?? 0;
            }

            SetVisibleAutocomplete(autocompleteList.ItemsSource != null, count);
        }

        private void CollectionView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing SelectedItem below raises this handler again with an empty selection; the
            // null check makes that second call do nothing.
            var item = e.CurrentSelection?.FirstOrDefault() as SourceItem;
            if (item != null)
            {
                // The command receives the original source object, not the SourceItem wrapper; a
                // null command or a false CanExecute skips it.
                if (SearchResultCommand?.CanExecute(item.Item) ?? false)
                    SearchResultCommand.Execute(item.Item);

                // Deselecting lets the same suggestion be picked again later.
                autocompleteList.SelectedItem = null;
                searchBar.Text = item.DisplayMember;
            }
        }

        /// <summary>
        /// Builds _sourceItemList from source. The first element decides how display text is read:
        /// with SourceDisplayMember set, that property is looked up on the first element's type and
        /// read by reflection from every item, so all items must have that type and the property
        /// must be a string, or the GetValue call or the cast fails; otherwise ToString is used.
        /// </summary>
        private static void ResetSource(SearchPicker self, IEnumerable<object> source)
        {
            // A null or empty source, or one whose first element is null, leaves no suggestions.
            var first = source?.FirstOrDefault();
            if (first != null)
            {
                Func<object, string> getDisplayMember;

                if (!string.IsNullOrEmpty(self.SourceDisplayMember))
                {
                    // Throws when the first element's type has no public property of that name,
                    // e.g. SourceDisplayMember "Name" on a list of strings.
                    var pi = first.GetType().GetProperty(self.SourceDisplayMember) ?? throw new ArgumentException("DisplayMember doesn't exist into Source");
                    getDisplayMember = (o) => (string)pi.GetValue(o);
                }
                else
                {
                    // Without a member name an item's ToString is its text; null items get null
                    // text and never match.
                    getDisplayMember = (o) =>
                    {
                        if (o == null) return null;
                        return o.ToString();
                    };
                }

                // ToList enumerates the source now, so later changes to the collection are not
                // seen until Source or SourceDisplayMember is set again.
                self._sourceItemList = source.Select(i => new SourceItem
                {
                    DisplayMember = getDisplayMember.Invoke(i),
                    Item = i
                }).ToList();
            }
            else
            {
                self._sourceItemList = null;
            }
        }

        /// <summary>
        /// Shows or hides the frame; when shown, its height is count rows of _entryHeight capped at
        /// SelectionHeight. With 30-unit rows, 2 matches give 60, while 5 give 150, which is capped
        /// to the default 100. Hiding leaves HeightRequest unchanged.
        /// </summary>
        private void SetVisibleAutocomplete(bool value, int count)
        {
            autocompleteFrame.IsVisible = value;

            if (value)
            {
                var desiredHeight = count * _entryHeight;
                autocompleteFrame.HeightRequest = desiredHeight < SelectionHeight ? desiredHeight : SelectionHeight;
            }
        }

        /// <summary>
        /// Requires Content to be a Grid. The frame is removed first so it is never added twice,
        /// then re-added at column 0, row 0 for Top or row 2 for Bottom.
        /// </summary>
        private static void SetPositionAutocomplete(SearchPicker self, Position positionType)
        {
            var grid = (Grid)self.Content;

            grid.Children.Remove(self.autocompleteFrame);

            if (positionType == Position.Top)
            {
                grid.Children.Add(self.autocompleteFrame, 0, 0);
            }
            else
            {
                grid.Children.Add(self.autocompleteFrame, 0, 2);
            }
        }

        /// <summary>
        /// In this class entry is only used to measure one row: on its first size change while
        /// visible, its height plus its top and bottom margins is stored, then it is hidden so
        /// later size changes are skipped.
        /// </summary>
        private void entry_SizeChanged(object sender, EventArgs e)
        {
            if (entry.IsVisible)
            {
                _entryHeight = entry.Height + entry.Margin.Bottom + entry.Margin.Top;

                entry.IsVisible = false;
            }
        }
    }

    /// <summary>
    /// Pairs the text matched and shown in the suggestion list with the source object handed to
    /// SearchResultCommand.
    /// </summary>
    public class SourceItem
    {
        public string DisplayMember { get; set; }

        public object Item { get; set; }
    }
}
