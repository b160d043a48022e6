/*
 * Shows one banner item at a time and rotates through a source list. On each turn it slides the
 * view out, swaps the single entry in Items, slides it back in and waits for the item's Interval.
 * Init must supply the cache before Start, because RSS items are read through it; image items are
 * prepared directly on the item. Start and Stop share the cancellation token source and the
 * running flag. ItemCommand acts on whatever item Items holds at the moment. Display and click
 * notifications go out through the two bindable commands.
 */
using RenraLin.Banner.Models;
using RenraLin.Banner.Services;
using MvvmHelpers.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

using RenraLin.Cache.Abstractions;
using RenraLin.Logging.Abstractions;

namespace RenraLin.Banner.Control
{
    public partial class Banner : ContentView
    {
        private const string RSSSOURCEURL_LOGGINGPARAM = "RSSSourceUrl";
        private static readonly TimeSpan RSS_DAYSCACHED_DEFAULT = TimeSpan.FromDays(1);
        private const double DEFAULT_IMAGEWIDTH = 100;
        private const int DEFAULT_MAXLINES = 2;

        /// <summary>
        /// Picks one entry from an RSS item's cached feed list each time that item comes up.
        /// </summary>
        private Random _random = new Random();
        private ICommand _itemCommand;
        /// <summary>
        /// Token source of the newest loop started by Start. Stop cancels it, and Start compares it
        /// with its own captured copy to learn whether it is still the latest loop.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        private ICacheService _cache;
        /// <summary>
        /// Set by Start and cleared when the latest loop ends. Together with the token's
        /// cancellation state, it decides whether a new Start call may begin.
        /// </summary>
        private bool _isRunning = false;
        private ILoggingService _loggingService;
        private bool _isChanging;
        /// <summary>
        /// Holds at most one item, the one on screen, which is replaced in place at index 0 on each
        /// rotation.
        /// </summary>
        private ObservableCollection<BannerItem> _items;

        public static readonly BindableProperty BannerItemDisplayedCommandProperty = BindableProperty.Create(nameof(BannerItemDisplayedCommand), typeof(ICommand), typeof(Banner), null, propertyChanged: null);
        public static readonly BindableProperty BannerItemClickedCommandProperty = BindableProperty.Create(nameof(BannerItemClickedCommand), typeof(ICommand), typeof(Banner), null, propertyChanged: null);
        /// <summary>
        /// The width, line limits and colours are plain two-way bindable values with no change
        /// handlers. The width defaults to 100 and each line limit to 2.
        /// </summary>
        public static readonly BindableProperty RSSThumbnailWidthProperty = BindableProperty.Create(nameof(RSSThumbnailWidth), typeof(double), typeof(Banner), DEFAULT_IMAGEWIDTH, BindingMode.TwoWay);
        public static readonly BindableProperty RSSTitleMaxLinesProperty = BindableProperty.Create(nameof(RSSTitleMaxLines), typeof(int), typeof(Banner), DEFAULT_MAXLINES, BindingMode.TwoWay);
        public static readonly BindableProperty RSSDescriptionMaxLinesProperty = BindableProperty.Create(nameof(RSSDescriptionMaxLines), typeof(int), typeof(Banner), DEFAULT_MAXLINES, BindingMode.TwoWay);
        public static readonly BindableProperty RSSTitleColorProperty = BindableProperty.Create(nameof(RSSTitleColor), typeof(Color), typeof(Banner), Color.Default, BindingMode.TwoWay);
        public static readonly BindableProperty RSSDescriptionColorProperty = BindableProperty.Create(nameof(RSSDescriptionColor), typeof(Color), typeof(Banner), Color.Default, BindingMode.TwoWay);
        public static readonly BindableProperty RSSAuthorColorProperty = BindableProperty.Create(nameof(RSSAuthorColor), typeof(Color), typeof(Banner), Color.Default, BindingMode.TwoWay);
        /// <summary>
        /// Read once when Start begins, because Start sorts it into its own list, so changing it
        /// later does not affect a loop already running.
        /// </summary>
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(IEnumerable<BannerItem>), typeof(Banner), null, propertyChanged: null);
        public static readonly BindableProperty RSSImageUrlErrorProperty = BindableProperty.Create(nameof(RSSImageUrlError), typeof(ImageSource), typeof(Banner), default, BindingMode.TwoWay, propertyChanged: null);
        public static readonly BindableProperty RSSImageUrlLoadingProperty = BindableProperty.Create(nameof(RSSImageUrlLoading), typeof(ImageSource), typeof(Banner), default, BindingMode.TwoWay, propertyChanged: null);

        public IEnumerable<BannerItem> Source
        {
            get => (IEnumerable<BannerItem>)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public double RSSThumbnailWidth
        {
            get => (double)GetValue(RSSThumbnailWidthProperty);
            set => SetValue(RSSThumbnailWidthProperty, value);
        }
        
        public int RSSTitleMaxLines
        {
            get => (int)GetValue(RSSTitleMaxLinesProperty);
            set => SetValue(RSSTitleMaxLinesProperty, value);
        }

        public int RSSDescriptionMaxLines
        {
            get => (int)GetValue(RSSDescriptionMaxLinesProperty);
            set => SetValue(RSSDescriptionMaxLinesProperty, value);
        }

        public Color RSSTitleColor
        {
            get => (Color)GetValue(RSSTitleColorProperty);
            set => SetValue(RSSTitleColorProperty, value);
        }

        public Color RSSDescriptionColor
        {
            get => (Color)GetValue(RSSDescriptionColorProperty);
            set => SetValue(RSSDescriptionColorProperty, value);
        }

        public Color RSSAuthorColor
        {
            get => (Color)GetValue(RSSAuthorColorProperty);
            set => SetValue(RSSAuthorColorProperty, value);
        }

        public ICommand BannerItemDisplayedCommand
        {
            get => (ICommand)GetValue(BannerItemDisplayedCommandProperty);
            set => SetValue(BannerItemDisplayedCommandProperty, value);
        }

        public ICommand BannerItemClickedCommand
        {
            get => (ICommand)GetValue(BannerItemClickedCommandProperty);
            set => SetValue(BannerItemClickedCommandProperty, value);
        }

        public ImageSource RSSImageUrlError
        {
            get => (ImageSource)GetValue(RSSImageUrlErrorProperty);
            set => SetValue(RSSImageUrlErrorProperty, value);
        }

        public ImageSource RSSImageUrlLoading
        {
            get => (ImageSource)GetValue(RSSImageUrlLoadingProperty);
            set => SetValue(RSSImageUrlLoadingProperty, value);
        }

        /// <summary>
        /// Tapping acts on the item on screen, always at index 0, and is blocked while IsChanging
        /// is true. Before any item is shown a tap does nothing.
        /// </summary>
        public ICommand ItemCommand => _itemCommand = _itemCommand ?? new AsyncCommand(() => Items?.Any() == true ? ExecuteItemCommand(Items[0]) : Task.CompletedTask, _ => !IsChanging);

        public bool IsChanging
        {
            get => _isChanging;
            set
            {
                _isChanging = value;
                OnPropertyChanged(nameof(IsChanging));
            }
        }

        /// <summary>
        /// The setter raises a change notification so the bound view picks up the new collection.
        /// Start assigns a fresh collection on each run, and null when the source is empty.
        /// </summary>
        public ObservableCollection<BannerItem> Items
        {
            get => _items;
            set
            {
                _items = value;
                OnPropertyChanged(nameof(Items));
            }
        }

        public Banner()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The cache is required because RSS items are read through it. Logging is optional, and
        /// when it is null, feed failures go unlogged. Must run before Start or ClearCache use the
        /// cache.
        /// </summary>
        public void Init(IEnumerable<BannerItem> source, ICacheService cache, ILoggingService loggingService = null)
        {
            Source = source;
            _cache = cache ?? throw new ArgumentNullException(nameof(cache));
            _loggingService = loggingService;
        }

        /// <summary>
        /// Loops over the source by descending priority until Stop is called; a second call while
        /// running returns at once. After Stop a call starts a new loop even while the old one
        /// is still ending; each loop runs on its own token.
        /// </summary>
        public async Task Start(BannerItem startItem = null)
        {
            // Stop cancels the token, so this check passes again even before the old loop's
            // finally block has reset the flag.
            if (_isRunning && _cancellationTokenSource?.IsCancellationRequested != true)
            {
                return;
            }

            _isRunning = true;
            // The local copy lets the finally block tell whether this call still owns the shared
            // source. When Source is empty, it stays the previous source.
            var cancellationTokenSource = _cancellationTokenSource;
            try
            {
                if (Source?.Any() == true)
                {
                    // Cancels the previous loop's token, so an earlier loop stops at its next
                    // delay or loop check.
                    _cancellationTokenSource?.Cancel();
                    cancellationTokenSource = _cancellationTokenSource = new CancellationTokenSource();

                    // Higher Priority comes first, and a missing priority counts as 0. The sort is
                    // stable, so equal priorities keep source order. For example, priorities 5,
                    // null, 10 give the order 10, 5, null.
                    var items = Source.OrderByDescending(i => i.Priority ?? 0).ToList();
                    // IndexOf uses BannerItem.Equals, so the start item is matched by Id. An
                    // absent or unknown start item falls back to index 0 with nothing preloaded.
                    var index = startItem == null ? -1 : items.IndexOf(startItem);
                    BannerItem itemToDisplay;
                    if (index < 0)
                    {
                        index = 0;
                        itemToDisplay = null;
                    }
                    else
                    {
                        // The start item is loaded before Items is reset, so the first pass shows
                        // it without loading it again.
                        itemToDisplay = await GetBannerItemToDisplay(items[index]);
                    }
     
                    Items = new ObservableCollection<BannerItem>();
                    while (!cancellationTokenSource.Token.IsCancellationRequested)
                    {
                        var item = items[index];
                        // Uses the preloaded start item on the first pass and otherwise loads the
                        // current item. For RSS items this draws a new random feed entry each
                        // time.
                        itemToDisplay = itemToDisplay ?? await GetBannerItemToDisplay(item);
                        // Slides the view down by its own height over 250 ms so the swap happens
                        // off screen. This runs even when nothing will be shown.
                        await banner.TranslateTo(0, Height, 250);
                        if (itemToDisplay != null)
                        {
                            // Items keeps a single element: it is added on the first display and
                            // then replaced at index 0, which raises a replace notification
                            // instead of rebuilding the list.
                            if (Items.Count == 0)
                            {
                                Items.Add(itemToDisplay);
                            }
                            else
                            {
                                Items[0] = itemToDisplay;
                            }

                            // The display command receives the prepared item. A null command or a
                            // false CanExecute skips it.
                            if (BannerItemDisplayedCommand?.CanExecute(itemToDisplay) ?? false)
                            {
                                BannerItemDisplayedCommand?.Execute(itemToDisplay);
                            }
                            await banner.TranslateTo(0, 0, 250);
                            // Waits Interval seconds on this loop's own token. Stop ends the wait
                            // at once by throwing OperationCanceledException, which is caught
                            // below. An Interval of 0 moves on right after the slide-in.
                            await Task.Delay(TimeSpan.FromSeconds(item.Interval), cancellationTokenSource.Token);
                            // Cleared so the next pass loads the next item instead of reusing this
                            // one.
                            itemToDisplay = null;
                        }
                        // Wraps around, so with 3 items, index 2 becomes 0. An item that yields
                        // nothing, such as an unknown type or an empty feed, is passed over
                        // without a delay.
                        index = (index + 1) % items.Count;
                    }
                }
                else
                {
                    // A null or empty source clears the view and returns without creating a token
                    // source.
                    Items = null;
                }
            }
            catch (OperationCanceledException) { }
            finally
            {
                // Cleared even on cancellation or error so Start can be called again, unless a
                // newer loop has started meanwhile.
                if (cancellationTokenSource == _cancellationTokenSource)
                {
                    _isRunning = false;
                }
            }
        }

        /// <summary>
        /// Fills the display data onto the given item and returns that same instance, so Items
        /// holds the source objects themselves. Returns null for an unknown type.
        /// </summary>
        async Task<BannerItem> GetBannerItemToDisplay(BannerItem source)
        {
            switch (source.Type)
            {
                case BannerItem.BannerItemType.Image:
                    return source.LoadImageBannerItem();

                case BannerItem.BannerItemType.RSS:
                    return await LoadRSSDataBannerItem(source);

                default:
                    return null;
            }
        }

        async Task<BannerItem> LoadRSSDataBannerItem(BannerItem item)
        {
            // Feed entries are cached under the item's Id, and the factory downloads and converts
            // the feed. Expiry is DaysCached days, fractions allowed (0.5 gives 12 hours), or one
            // day when unset.
            var values = await _cache.GetAsync(item.Id, async () =>
            {
                try
                {
                    var feeds = await RSSParserService.Parse(item.SourceUrl, item.SourceEncoding);
                    // Thumbnails are forced to https when the source URL starts with "https"
                    // (case-sensitive). A missing DisableThumbnail means thumbnails are kept.
                    return feeds.Select(r => new RSSDataBannerItem(r, item.SourceUrl.StartsWith("https"), item.DisableThumbnail ?? false, item.ThumbnailBaseUrl)).ToList();
                }
                catch (Exception ex)
                {
                    // A failed download or parse is logged with the source URL and turned into an
                    // empty list. The item is then passed over instead of ending the loop.
                    _loggingService?.LogException(ex, new Dictionary<string, string> { [RSSSOURCEURL_LOGGINGPARAM] = item.SourceUrl });
                    return new List<RSSDataBannerItem> { };
                }
            }, false, item.DaysCached.HasValue ? TimeSpan.FromDays(item.DaysCached.Value) : RSS_DAYSCACHED_DEFAULT);
            if (values.Any())
            {
                // The upper bound is exclusive, so with 4 entries the index is 0 to 3, each
                // equally likely.
                var index = _random.Next(0, values.Count);
                // Writes the chosen entry and its link onto the configured item and returns it.
                return item.LoadRSSDataBannerItem(values[index]);
            }

            return null;
        }

        public bool IsRunning => _isRunning;

        public void Stop()
        {
            // Only signals cancellation; the loop ends on its own at its next check or delay. Does
            // nothing if Start never created a token source.
            _cancellationTokenSource?.Cancel(true);
        }

        public void ClearCache()
        {
            // Needs Init to have run first, because the cache is set only there.
            _cache.ClearAll();
        }

        async Task ExecuteItemCommand(BannerItem item)
        {
            try
            {
                // A bound click command takes precedence. Only when there is none is the item's
                // LinkUrl opened; for RSS items that is the feed entry's link.
                if (BannerItemClickedCommand != null)
                {
                    if (BannerItemClickedCommand.CanExecute(item))
                    {
                        BannerItemClickedCommand.Execute(item);
                    }
                }
                else
                {
                    if (item.LinkUrl != null)
                    {
                        // An invalid URL makes the Uri constructor throw, and that exception is
                        // swallowed together with any other failure below.
                        await Launcher.OpenAsync(new Uri(item.LinkUrl));
                    }
                }
            }
            catch (Exception) { }
        }

        private void CachedImage_Error(object sender, FFImageLoading.Forms.CachedImageEvents.ErrorEventArgs e)
        {
        }
    }
}
