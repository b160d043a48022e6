/*
 * Shows a dialog as an overlay on top of a page and restores the page's chrome when it closes.
 * ShowDialog awaits a RichDialogParameter factory, copies its values into bindable properties and
 * collections, and shows or hides each section to match. PopUpDialog saves the page's toolbar,
 * back-button, Shell bar and navigation bar state, hides or disables them, and fades the overlay
 * in. HideDialog fades the overlay out and puts that saved state back, so it depends on
 * PopUpDialog having run first. The two methods share _params, _currentPage, the logging service
 * and the saved-state fields, and every ShowDialog call resets them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using RenraLin.Helpers;
using RenraLin.Logging.Abstractions;
using RenraLin.Views.Abstractions;
using MvvmHelpers.Commands;
using Xamarin.Essentials;
using Xamanimation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenraLin.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RichDialog : ContentView
    {
        /// <summary>
        /// Kept as text because FadeToAnimation takes its Duration as a string; used for the
        /// overlay fade in and fade out.
        /// </summary>
        const string DEFAULT_DURATION = "1000";
        const double DEFAULT_IMAGEWIDTH = 128;
        const double DEFAULT_IMAGEHEIGHT = 100;
        static readonly Thickness DEFAULT_DIALOGMARGIN = new Thickness(50);
        /// <summary>
        /// These static colors are read once, the first time the class is used, so
        /// Application.Current and its resources must exist by then. A missing key falls back to a
        /// built-in color.
        /// </summary>
        static readonly Color DEFAULT_BODYBACKGROUNDCOLOR = Application.Current.Resources.ContainsKey("AppBackground") ? (Color)Application.Current.Resources["AppBackground"] : Color.White;
        static readonly Color DEFAULT_ACCENTCOLOR = Application.Current.Resources.ContainsKey("AccentColor") ? (Color)Application.Current.Resources["AccentColor"] : Color.Accent;
        static readonly Color DEFAULT_BACKGROUNDCOLOR = Application.Current.Resources.ContainsKey("AccentBackgroundColor") ? (Color)Application.Current.Resources["AccentBackgroundColor"] : Color.LightGray;
        /// <summary>
        /// Every bindable property defaults to TwoWay binding, so edits made through bindings flow
        /// back into the control.
        /// </summary>
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(RichDialog), string.Empty, BindingMode.TwoWay);
        public static readonly BindableProperty TitleAlignmentProperty = BindableProperty.Create(nameof(TitleAlignment), typeof(TextAlignment), typeof(RichDialog), TextAlignment.Start, BindingMode.TwoWay);
        public static readonly BindableProperty BodyTitleProperty = BindableProperty.Create(nameof(BodyTitle), typeof(string), typeof(RichDialog), null, BindingMode.TwoWay);
        /// <summary>
        /// The default is computed once from the platform's default Label size.
        /// </summary>
        public static readonly BindableProperty BodyTitleFontSizeProperty = BindableProperty.Create(nameof(BodyTitleFontSize), typeof(double), typeof(RichDialog), Device.GetNamedSize(NamedSize.Default, typeof(Label)), BindingMode.TwoWay);
        public static readonly BindableProperty BodyProperty = BindableProperty.Create(nameof(Body), typeof(FormattedString), typeof(RichDialog), null, BindingMode.TwoWay);
        public static readonly BindableProperty BodyHtmlProperty = BindableProperty.Create(nameof(BodyHtml), typeof(string), typeof(RichDialog), null, BindingMode.TwoWay);
        /// <summary>
        /// Null means the span font sizes are left alone. When a value is set, ShowDialog writes it
        /// into every non-null span of the Body it shows.
        /// </summary>
        public static readonly BindableProperty BodyFontSizeProperty = BindableProperty.Create(nameof(BodyFontSize), typeof(double?), typeof(RichDialog), null, BindingMode.TwoWay);
        public static readonly BindableProperty BodyAlignmentProperty = BindableProperty.Create(nameof(BodyAlignment), typeof(TextAlignment), typeof(RichDialog), TextAlignment.Start, BindingMode.TwoWay);
        public static readonly BindableProperty ImageUrlProperty = BindableProperty.Create(nameof(ImageUrl), typeof(string), typeof(RichDialog), null, BindingMode.TwoWay);
        public static readonly BindableProperty ImageUrlErrorProperty = BindableProperty.Create(nameof(ImageUrlError), typeof(ImageSource), typeof(RichDialog), null, BindingMode.TwoWay);
        public static readonly BindableProperty ImageUrlLoadingProperty = BindableProperty.Create(nameof(ImageUrlLoading), typeof(ImageSource), typeof(RichDialog), null, BindingMode.TwoWay);
        /// <summary>
        /// Shared by PopUpDialog and HideDialog, while the image viewer fades always use a fixed
        /// "100".
        /// </summary>
        public static readonly BindableProperty DurationProperty = BindableProperty.Create(nameof(Duration), typeof(string), typeof(RichDialog), DEFAULT_DURATION, BindingMode.TwoWay);
        /// <summary>
        /// Also read by ResizeDialog, which caps the dialog height using half of Top plus Bottom.
        /// </summary>
        public static readonly BindableProperty DialogMarginProperty = BindableProperty.Create(nameof(DialogMargin), typeof(Thickness), typeof(RichDialog), DEFAULT_DIALOGMARGIN, BindingMode.TwoWay);
        public static readonly BindableProperty LinkTextProperty = BindableProperty.Create(nameof(LinkText), typeof(string), typeof(RichDialog), string.Empty, BindingMode.TwoWay);
        public static readonly BindableProperty LinkUriProperty = BindableProperty.Create(nameof(LinkUri), typeof(Uri), typeof(RichDialog), null, BindingMode.TwoWay);
        public static readonly BindableProperty ImageLinkUriProperty = BindableProperty.Create(nameof(ImageLinkUri), typeof(Uri), typeof(RichDialog), null, BindingMode.TwoWay);
        public static readonly BindableProperty ImageWidthProperty = BindableProperty.Create(nameof(ImageWidth), typeof(double), typeof(RichDialog), DEFAULT_IMAGEWIDTH, BindingMode.TwoWay);
        public static readonly BindableProperty ImageHeightProperty = BindableProperty.Create(nameof(ImageHeight), typeof(double), typeof(RichDialog), DEFAULT_IMAGEHEIGHT, BindingMode.TwoWay);
        public static readonly BindableProperty BodyBackgroundColorProperty = BindableProperty.Create(nameof(BodyBackgroundColor), typeof(Color), typeof(RichDialog), DEFAULT_BODYBACKGROUNDCOLOR, BindingMode.TwoWay);

        /// <summary>
        /// This code-behind never reads these. The constructor sets BindingContext to the control
        /// itself, so the markup can bind to them.
        /// </summary>
        public static readonly BindableProperty DialogImageLoadingProperty = BindableProperty.Create(nameof(DialogImageLoading), typeof(ImageSource), typeof(RichDialog), null, BindingMode.TwoWay);
        public static readonly BindableProperty DialogImageLoadingErrorProperty = BindableProperty.Create(nameof(DialogImageLoadingError), typeof(ImageSource), typeof(RichDialog), null, BindingMode.TwoWay);
        public static readonly BindableProperty DialogCloseImageProperty = BindableProperty.Create(nameof(DialogCloseImage), typeof(ImageSource), typeof(RichDialog), null, BindingMode.TwoWay);
        public static readonly BindableProperty AccentColorProperty = BindableProperty.Create(nameof(AccentColor), typeof(Color), typeof(RichDialog), DEFAULT_ACCENTCOLOR, BindingMode.TwoWay);
        public static readonly BindableProperty EditorEntryBackgroundColorProperty = BindableProperty.Create(nameof(EditorEntryBackgroundColor), typeof(Color), typeof(RichDialog), DEFAULT_BACKGROUNDCOLOR, BindingMode.TwoWay);
        public static readonly BindableProperty ActionListSelectedBackgroundColorProperty = BindableProperty.Create(nameof(ActionListSelectedBackgroundColor), typeof(Color), typeof(RichDialog), DEFAULT_BACKGROUNDCOLOR, BindingMode.TwoWay);

        /// <summary>
        /// A plain CLR property that raises PropertyChanged. ShowDialog replaces it on every call
        /// with a fresh copy of the parameter's options, or with null.
        /// </summary>
        private ObservableCollection<Option> _options;
        public ObservableCollection<Option> Options
        {
            get { return _options; }
            set
            {
                _options = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Same pattern as Options, set per showing from the parameter's image action buttons.
        /// </summary>
        private ObservableCollection<ActionLauncher> _imageActionButtons;
        public ObservableCollection<ActionLauncher> ImageActionButtons
        {
            get { return _imageActionButtons; }
            set
            {
                _imageActionButtons = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Same pattern as Options, set per showing from the parameter's text action buttons.
        /// </summary>
        private ObservableCollection<TextActionButton> _textActionButtons;
        public ObservableCollection<TextActionButton> TextActionButtons
        {
            get { return _textActionButtons; }
            set
            {
                _textActionButtons = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Same pattern as Options, set per showing from the parameter's action list.
        /// </summary>
        private ObservableCollection<ActionListItem> _actionsList;
        public ObservableCollection<ActionListItem> ActionsList
        {
            get { return _actionsList; }
            set
            {
                _actionsList = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// ShowDialog resets this to null on each call, so text typed during an earlier showing
        /// does not carry over.
        /// </summary>
        private string _editorEntry;
        public string EditorEntry
        {
            get { return _editorEntry; }
            set
            {
                _editorEntry = value;
                OnPropertyChanged();
            }
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public TextAlignment TitleAlignment
        {
            get { return (TextAlignment)GetValue(TitleAlignmentProperty); }
            set { SetValue(TitleAlignmentProperty, value); }
        }

        public string BodyTitle
        {
            get { return (string)GetValue(BodyTitleProperty); }
            set { SetValue(BodyTitleProperty, value); }
        }

        public double BodyTitleFontSize
        {
            get { return (double)GetValue(BodyTitleFontSizeProperty); }
            set { SetValue(BodyTitleFontSizeProperty, value); }
        }

        public FormattedString Body
        {
            get { return (FormattedString)GetValue(BodyProperty); }
            set { SetValue(BodyProperty, value); }
        }

        public FormattedString BodyHtml
        {
            get { return (string)GetValue(BodyHtmlProperty); }
            set { SetValue(BodyHtmlProperty, (string)value); }
        }

        public double? BodyFontSize
        {
            get { return (double?)GetValue(BodyFontSizeProperty); }
            set { SetValue(BodyFontSizeProperty, value); }
        }

        public TextAlignment BodyAlignment
        {
            get { return (TextAlignment)GetValue(BodyAlignmentProperty); }
            set { SetValue(BodyAlignmentProperty, value); }
        }


        public string ImageUrl
        {
            get { return (string)GetValue(ImageUrlProperty); }
            set { SetValue(ImageUrlProperty, value); }
        }

        public string Duration
        {
            get { return (string)GetValue(DurationProperty); }
            set { SetValue(DurationProperty, value); }
        }

        public Thickness DialogMargin
        {
            get { return (Thickness)GetValue(DialogMarginProperty); }
            set { SetValue(DialogMarginProperty, value); }
        }

        public string LinkText
        {
            get { return (string)GetValue(LinkTextProperty); }
            set { SetValue(LinkTextProperty, value); }
        }

        public Uri LinkUri
        {
            get { return (Uri)GetValue(LinkUriProperty); }
            set { SetValue(LinkUriProperty, value); }
        }

        public Uri ImageLinkUri
        {
            get { return (Uri)GetValue(ImageLinkUriProperty); }
            set { SetValue(ImageLinkUriProperty, value); }
        }

        public double ImageWidth
        {
            get { return (double)GetValue(ImageWidthProperty); }
            set { SetValue(ImageWidthProperty, value); }
        }

        public double ImageHeight
        {
            get { return (double)GetValue(ImageHeightProperty); }
            set { SetValue(ImageHeightProperty, value); }
        }

        public Color BodyBackgroundColor
        {
            get { return (Color)GetValue(BodyBackgroundColorProperty); }
            set { SetValue(BodyBackgroundColorProperty, value); }
        }

        public Color AccentColor
        {
            get { return (Color)GetValue(AccentColorProperty); }
            set { SetValue(AccentColorProperty, value); }
        }

        public Color EditorEntryBackgroundColor
        {
            get { return (Color)GetValue(EditorEntryBackgroundColorProperty); }
            set { SetValue(EditorEntryBackgroundColorProperty, value); }
        }

        public Color ActionListSelectedBackgroundColor
        {
            get { return (Color)GetValue(ActionListSelectedBackgroundColorProperty); }
            set { SetValue(ActionListSelectedBackgroundColorProperty, value); }
        }

        public ImageSource DialogImageLoading
        {
            get{ return (ImageSource)GetValue(DialogImageLoadingProperty); }
            set { SetValue(DialogImageLoadingProperty, value); }
        }

        public ImageSource DialogImageLoadingError
        {
            get { return (ImageSource)GetValue(DialogImageLoadingErrorProperty); }
            set { SetValue(DialogImageLoadingErrorProperty, value); }
        }

        public ImageSource DialogCloseImage
        {
            get { return (ImageSource)GetValue(DialogCloseImageProperty); }
            set { SetValue(DialogCloseImageProperty, value); }
        }

        public ImageSource ImageUrlError
        {
            get { return (ImageSource)GetValue(ImageUrlErrorProperty); }
            set { SetValue(ImageUrlErrorProperty, value); }
        }

        public ImageSource ImageUrlLoading
        {
            get { return (ImageSource)GetValue(ImageUrlLoadingProperty); }
            set { SetValue(ImageUrlLoadingProperty, value); }
        }

        /// <summary>
        /// Copied from the parameter on each ShowDialog. The hyperlink tap uses them only when
        /// LinkUri is null.
        /// </summary>
        private Action LinkAction { get; set; }
        private Func<Task> LinkActionAsync { get; set; }

        /// <summary>
        /// Holds each toolbar item's IsEnabled value from before the dialog disabled it.
        /// PopUpDialog fills it and HideDialog reads it back.
        /// </summary>
        private Dictionary<ToolbarItem, bool> _previousToolbarItemsIsEnabled = new Dictionary<ToolbarItem, bool>();

        /// <summary>
        /// Wires the tap gestures, makes the control its own binding source, and starts it hidden.
        /// </summary>
        public RichDialog()
        {
            InitializeComponent();

            // Tapping the dim backdrop asks HideDialog to close. HideDialog refuses when the
            // parameter sets AvoidHide.
            backgroundLayout.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new AsyncCommand(() => HideDialog())
            });

            dialogCloseImage.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new AsyncCommand(() => HideDialog())
            });

            // The lambda reads LinkUri and the link actions at tap time, so it always uses the
            // values from the latest ShowDialog.
            hyperLinkLabel.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new AsyncCommand(() => ExecuteLinkTapCommand(LinkUri, LinkAction, LinkActionAsync))
            });

            // canExecute blocks image taps while the image is still loading.
            dialogImage.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new AsyncCommand(ExecuteImageTapCommand, canExecute: (_) => dialogImage.IsLoading == false)
            });

            // The viewer's close image runs the same toggle command, so tapping it while the
            // viewer is shown fades the viewer out.
            imageViewerCloseImage.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new AsyncCommand(ExecuteImageTapCommand, canExecute: (_) => dialogImage.IsLoading == false)
            });

            dialogImage.Error += DialogImage_Error;

            BindingContext = this;

            // Opacity 0 and IsVisible false are the start state that PopUpDialog checks and that
            // its fade-in animates away from.
            Opacity = 0;
            IsVisible = false;
        }

        private async Task ExecuteLinkTapCommand(Uri uri, Action linkAction, Func<Task> linkActionAsync)
        {
            await OpenLink(uri, linkAction, linkActionAsync);
        }

        /// <summary>
        /// A URI takes precedence. Without one, the sync action runs first and the async action is
        /// then started fire-and-forget, so the tap command does not wait for it. Exceptions are
        /// logged only if ShowDialog received a logging service; otherwise they are dropped.
        /// </summary>
        private async Task OpenLink(Uri uri, Action linkAction = null, Func<Task> linkActionAsync = null)
        {
            try
            {
                if (uri != null)
                {
                    await Launcher.OpenAsync(uri);
                }
                else
                {
                    linkAction?.Invoke();
                    var linkTask = linkActionAsync?.Invoke();
                    if (linkTask != null) TaskHelper.SafeFireAndForget(linkTask);
                }
            }
            catch (Exception ex)
            {
                _loggingService?.LogException(ex);
            }
        }

        private async Task ExecuteImageTapCommand()
        {
            // An image link wins over the viewer. For example, with ImageLinkUri set and
            // ImageViewerEnabled true, a tap opens the link. With no link and the viewer enabled,
            // each tap toggles the viewer with a 100 fade.
            if (ImageLinkUri == null && _params.ImageViewerEnabled)
            {
                if (imageViewer.IsVisible)
                {
                    await imageViewer.Animate(new FadeToAnimation { Duration = "100", Opacity = 0 });
                    imageViewer.IsVisible = false;
                }
                else
                {
                    imageViewer.IsVisible = true;
                    await imageViewer.Animate(new FadeToAnimation { Duration = "100", Opacity = 1 });
                }
            }
            else if (ImageLinkUri != null)
            {
                await OpenLink(ImageLinkUri);
            }
        }

        /// <summary>
        /// Image load failures do not change the UI. They are only passed to the logging service,
        /// if one was given.
        /// </summary>
        private void DialogImage_Error(object sender, FFImageLoading.Forms.CachedImageEvents.ErrorEventArgs e)
        {
            _loggingService?.LogException(e.Exception);
        }

        /// <summary>
        /// With animation true, the overlay pops up first with only the loading panel showing, then
        /// awaits the parameters and swaps to the content. With animation false, it fills
        /// everything first and then pops up. isLoading alone shows the loading panel, and nothing
        /// here swaps it back. The return value is PopUpDialog's result, or false if an exception
        /// happens before the popup.
        /// </summary>
        public async Task<bool> ShowDialog(Page currentPage, Func<Task<RichDialogParameter>> parameter, bool animation = false, ILoggingService loggingService = null, Func<Task> preShowAction = null, Func<Task> postHideAction = null, bool isLoading = false)
        {
            var showDialog = false;
            // These are replaced on every call, so a later call without them clears the logger and
            // callbacks passed earlier.
            _loggingService = loggingService;
            _preShowAction = preShowAction;
            _postHideAction = postHideAction;

            try
            {
                if (animation || isLoading)
                {
                    dialogContent.IsVisible = false;
                    dialogError.IsVisible = false;
                    dialogLoading.IsVisible = true;
                }
                else
                {
                    dialogContent.IsVisible = true;
                    dialogError.IsVisible = false;
                    dialogLoading.IsVisible = false;
                }

                if (animation)
                {
                    showDialog = await PopUpDialog(currentPage);
                }

                // Every section below is driven by this parameter object. ExecuteImageTapCommand
                // and HideDialog read it later through _params.
                _params = await parameter();

                Title = _params.Title;
                titleLabel.IsVisible = _params.Title != null;
                if (_params.TitleAlignment.HasValue)
                    TitleAlignment = _params.TitleAlignment.Value;

                // AvoidHide removes the close image, and HideDialog ignores non-forced requests
                // while it is set.
                dialogCloseImage.IsVisible = !_params.AvoidHide;

                // The title centers only when there is no close image beside it.
                titleLabel.HorizontalOptions = dialogCloseImage.IsVisible ? LayoutOptions.StartAndExpand : LayoutOptions.CenterAndExpand;

                bodyTitle.IsVisible = _params.BodyTitle != null;
                BodyTitle = _params.BodyTitle;

                if (_params.Body != null)
                {
                    // This changes the font size on the caller's own Span objects, not on copies.
                    if (BodyFontSize != null)
                        _params.Body.Spans?.ToList()?.ForEach(s => { if (s != null) s.FontSize = BodyFontSize.Value; });
                    // Each branch clears the other text property, so content from a previous
                    // showing does not linger in the label.
                    bodyLabel.TextType = TextType.Text;
                    bodyLabel.Text = null;
                    bodyLabel.FormattedText = _params.Body;
                    bodyScroll.IsVisible = true;
                }
                else if (_params.BodyHtml != null)
                {
                    bodyLabel.TextType = TextType.Html;
                    bodyLabel.Text = _params.BodyHtml;
                    bodyLabel.FormattedText = null;
                    bodyScroll.IsVisible = true;
                }
                else
                {
                    // With neither Body nor BodyHtml given, the whole scroll area is hidden.
                    bodyScroll.IsVisible = false;
                }

                if (_params.BodyAlignment.HasValue)
                    BodyAlignment = _params.BodyAlignment.Value;

                // The image is shown only when a source URL is given. ImageLinkUri then decides
                // what a tap does.
                dialogImage.IsVisible = _params.ImageSourceUrl != null;
                ImageUrl = _params.ImageSourceUrl;
                ImageLinkUri = _params.ImageLink;

                hyperLinkLabel.IsVisible = _params.LinkText != null;
                LinkText = _params.LinkText;
                LinkUri = _params.Link;
                LinkAction = _params.LinkAction;
                LinkActionAsync = _params.LinkActionAsync;

                editorEntry.IsVisible = _params.HasEditorEntry;
                EditorEntry = null;

                // Each list is copied into a new ObservableCollection, so later changes to the
                // parameter's list are not reflected. A null list hides its section.
                if (_params.Options != null)
                {
                    optionCheckBoxes.IsVisible = true;
                    Options = new ObservableCollection<Option>(_params.Options);
                }
                else
                {
                    optionCheckBoxes.IsVisible = false;
                    Options = null;
                }

                if (_params.ImageActionButtons != null)
                {
                    imageActionButtons.IsVisible = true;
                    ImageActionButtons = new ObservableCollection<ActionLauncher>(_params.ImageActionButtons);
                }
                else
                {
                    imageActionButtons.IsVisible = false;
                    ImageActionButtons = null;
                }

                if (_params.TextActionButtons != null)
                {
                    textActionButtons.IsVisible = true;
                    TextActionButtons = new ObservableCollection<TextActionButton>(_params.TextActionButtons);
                }
                else
                {
                    textActionButtons.IsVisible = false;
                    TextActionButtons = null;
                }

                if (_params.ActionsList != null)
                {
                    actionsList.IsVisible = true;
                    ActionsList = new ObservableCollection<ActionListItem>(_params.ActionsList);
                }
                else
                {
                    actionsList.IsVisible = false;
                    ActionsList = null;
                }

                // Without animation the popup happens only now, after the content is filled, so
                // the first frame already shows the final content.
                if (animation == false)
                {
                    showDialog = await PopUpDialog(currentPage);
                }

                // This runs after the dialog is filled and made visible, because it compares the
                // measured heights of the dialog and this control.
                ResizeDialog();

                if (animation)
                {
                    dialogLoading.IsVisible = false;
                    dialogContent.IsVisible = true;
                }

            }
            catch (Exception ex)
            {
                // Only the animated path shows the error panel, since the overlay is already up
                // there. On the other path an early exception leaves the dialog hidden.
                if (animation)
                {
                    dialogLoading.IsVisible = false;
                    dialogError.IsVisible = true;
                }
                _loggingService?.LogException(ex);
            }

            return showDialog;
        }

        /// <summary>
        /// The sender is a templated view, and its BindingContext is the ActionLauncher it was
        /// created for.
        /// </summary>
        private void ActionLauncher_Clicked(object sender, EventArgs e)
        {
            var actionLauncher = (sender as BindableObject).BindingContext as ActionLauncher;
            LaunchAction(actionLauncher);
        }

        /// <summary>
        /// The row flashes its SelectedBackgroundColor for 100 ms and then gets its prior color
        /// back before the action launches. The Parent cast assumes the sender sits directly inside
        /// the row element.
        /// </summary>
        private async void ActionList_Tapped(object sender, EventArgs e)
        {
            var actionListItem = (sender as BindableObject).BindingContext as ActionListItem;
            var row = (VisualElement)(sender as VisualElement).Parent;
            var previousColor = row.BackgroundColor;
            row.BackgroundColor = actionListItem.SelectedBackgroundColor;
            await Task.Delay(100);
            row.BackgroundColor = previousColor;
            LaunchAction(actionListItem);
        }

        /// <summary>
        /// Shared by image buttons, text buttons and the action list. The sync Action runs first,
        /// then ActionAsync is started without awaiting. Null launchers or actions are skipped.
        /// </summary>
        void LaunchAction(ActionLauncher actionLauncher)
        {
            try
            {
                actionLauncher?.Action?.Invoke();
                var actionTask = actionLauncher?.ActionAsync?.Invoke();
                if (actionTask != null) TaskHelper.SafeFireAndForget(actionTask);
            }
            catch (Exception ex)
            {
                _loggingService?.LogException(ex);
            }
        }

        /// <summary>
        /// Only shrinks the dialog, never enlarges it. Example: a margin of 50 on each side gives
        /// (50+50)/2 = 50. With a control height of 700 and a dialog height of 680, 730 &gt; 700,
        /// so HeightRequest becomes 650.
        /// </summary>
        void ResizeDialog()
        {
            var verticalMargin = (DialogMargin.Top + DialogMargin.Bottom) / 2;
            if (dialog.Height + verticalMargin > this.Height)
                dialog.HeightRequest = this.Height - verticalMargin;
        }

        /// <summary>
        /// Set per showing by ShowDialog and PopUpDialog, and read back by HideDialog and the event
        /// handlers.
        /// </summary>
        ILoggingService _loggingService;
        Page _currentPage;
        IBaseView _currentView;
        RichDialogParameter _params;

        /// <summary>
        /// The page chrome state captured by PopUpDialog before it changes it, so HideDialog can
        /// restore it.
        /// </summary>
        bool _previousNavBarIsVisible, _previousTabBarIsVisible, _previousHasBackButton;
        Color _previousBarTextColor;
        double _previousTitleViewOpacity;

        Func<Task> _preShowAction, _postHideAction;

        /// <summary>
        /// Returns true without saving anything if the overlay is already visible. Saving again
        /// would record the already disabled toolbar and hidden bars as the state to restore.
        /// Otherwise it returns the fade-in's result.
        /// </summary>
        async Task<bool> PopUpDialog(Page currentPage)
        {
            var result = false;

            _currentView = currentPage as IBaseView;
            _currentPage = currentPage;

            if (this.IsVisible)
            {
                result = true;
            }
            else
            {
                // Cleared first so entries from an earlier page or showing are not kept.
                _previousToolbarItemsIsEnabled.Clear();
                foreach (var toolbarItem in _currentPage.ToolbarItems)
                {
                    _previousToolbarItemsIsEnabled[toolbarItem] = toolbarItem.IsEnabled;
                    toolbarItem.IsEnabled = false;
                }
                _previousHasBackButton = NavigationPage.GetHasBackButton(_currentPage);
                NavigationPage.SetHasBackButton(_currentPage, false);
                // On a NavigationPage, the title view, or the bar text if there is no title view,
                // is faded to the backdrop's opacity. For example, a backdrop opacity of 0.5 gives
                // a title view opacity of 0.5, or bar text with alpha 0.5.
                var navPage = Application.Current.MainPage as NavigationPage;
                if (navPage != null)
                {
                    _previousBarTextColor = navPage.BarTextColor;
                    var titleView = NavigationPage.GetTitleView(_currentPage);
                    if (titleView != null)
                    {
                        _previousTitleViewOpacity = titleView.Opacity;
                        titleView.Opacity = backgroundLayout.Opacity;
                    }
                    else
                    {
                        navPage.BarTextColor = Color.FromRgba(_previousBarTextColor.R, _previousBarTextColor.G, _previousBarTextColor.B, backgroundLayout.Opacity);
                    }
                }
                // Shell bars are hidden through attached properties, which do nothing visible when
                // the page is not hosted in a Shell.
                _previousNavBarIsVisible = Shell.GetNavBarIsVisible(_currentPage);
                _previousTabBarIsVisible = Shell.GetTabBarIsVisible(_currentPage);
                Shell.SetNavBarIsVisible(_currentPage, false);
                Shell.SetTabBarIsVisible(_currentPage, false);
                // The hardware back button is routed to the dialog only when the page implements
                // IBaseView. HideDialog removes this handler again.
                if (_currentView != null)
                {
                    _currentView.BackButtonPressed += CurrentPage_BackButtonPressed;
                }

                // Jumps the body back to the top without animation, so a new showing does not open
                // scrolled partway down.
                await bodyScroll.ScrollToAsync(bodyLabel, ScrollToPosition.Start, false);

                // Awaited before the overlay becomes visible, so its work is done before the
                // fade-in starts.
                if (_preShowAction != null)
                    await _preShowAction();

                this.IsVisible = true;

                result = await this.Animate(new FadeToAnimation { Duration = Duration, Opacity = 1 });
            }

            return result;
        }

        /// <summary>
        /// force bypasses AvoidHide. A null _params, meaning the dialog was never shown, counts as
        /// hideable. Refused requests return false. The order is fade out, hide, restore the page
        /// chrome, then await postHideAction, so the callback sees the page as it was before.
        /// </summary>
        public async Task<bool> HideDialog(bool force = false)
        {
            if (force || _params?.AvoidHide != true)
            {
                var result = await this.Animate(new FadeToAnimation { Duration = Duration, Opacity = 0 });

                this.IsVisible = false;

                if (_currentView != null)
                {
                    _currentView.BackButtonPressed -= CurrentPage_BackButtonPressed;
                }
                Shell.SetNavBarIsVisible(_currentPage, _previousNavBarIsVisible);
                Shell.SetTabBarIsVisible(_currentPage, _previousTabBarIsVisible);
                NavigationPage.SetHasBackButton(_currentPage, _previousHasBackButton);
                var navPage = Application.Current.MainPage as NavigationPage;
                if (navPage != null)
                {
                    var titleView = NavigationPage.GetTitleView(_currentPage);
                    if (titleView != null)
                    {
                        titleView.Opacity = _previousTitleViewOpacity;
                    }
                    else
                    {
                        navPage.BarTextColor = _previousBarTextColor;
                    }
                }
                // Each current toolbar item is looked up in the entries that PopUpDialog recorded.
                foreach (var toolbarItem in _currentPage.ToolbarItems)
                {
                    toolbarItem.IsEnabled = _previousToolbarItemsIsEnabled[toolbarItem];
                }

                if (_postHideAction != null)
                    await _postHideAction();

                return result;
            }

            return false;
        }

        /// <summary>
        /// Back closes the image viewer first if it is open. Otherwise it requests a normal hide,
        /// which AvoidHide can refuse. Because this is an event handler, HideDialog is fired
        /// without awaiting.
        /// </summary>
        private async void CurrentPage_BackButtonPressed(object sender, EventArgs e)
        {
            if (imageViewer.IsVisible)
            {
                await imageViewer.Animate(new FadeToAnimation { Duration = "100", Opacity = 0 });
                imageViewer.IsVisible = false;
            }
            else
            {
                TaskHelper.SafeFireAndForget(HideDialog());
            }
        }

        /// <summary>
        /// With no options this returns an empty sequence. Otherwise it lazily casts each checked
        /// option's Value to T, so a Value that is not a T throws InvalidCastException only when
        /// the result is enumerated.
        /// </summary>
        public IEnumerable<T> GetCheckedOptions<T>()
        {
            if (Options is null)
                return Enumerable.Empty<T>();
            return Options.Where(o => o.IsChecked).Select(o => (T)o.Value);
        }
    }
}
