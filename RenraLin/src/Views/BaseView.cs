/*
 * Base content page, generic over its view model, that creates and binds the view model on
 * construction and runs its initialize and finalize hooks as the page appears and disappears. It
 * listens on the shared messaging topic for alert and loading-dialog requests from any
 * BaseViewModel, acting only while it is the page currently shown. It reacts to the busy state by
 * swapping the title and disabling toolbar and back navigation. It reloads when connectivity
 * returns and drops its subscriptions when a navigation page reports it popped.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using RenraLin.Controls;
using RenraLin.DTOs;
using RenraLin.Helpers;
using RenraLin.Logging.Abstractions;
using RenraLin.Resources;
using RenraLin.Services.Navigation.Abstractions;
using RenraLin.ViewModels;
using RenraLin.Views.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RenraLin.Views
{
    public class BaseView<TViewModel> : ContentPage, IBaseView where TViewModel : BaseViewModel, new()
    {
        /// <summary>
        /// Text shown as the page title while IsBusy is true; when it is empty, the busy handling
        /// in OnPropertyChanged is skipped entirely.
        /// </summary>
        public static readonly BindableProperty BusyTextProperty = BindableProperty.Create(
            nameof(BusyText), typeof(string), typeof(BaseView<TViewModel>));

        /// <summary>
        /// When true, appearing and disappearing skip the view model's InitializeAsync and
        /// FinalizeAsync, and so does the reload after connectivity returns, since that also goes
        /// through InitializeViewModel.
        /// </summary>
        public static readonly BindableProperty IgnoreAppearingDisappearingProperty = BindableProperty.Create(
            nameof(IgnoreAppearingDisappearing), typeof(bool), typeof(BaseView<TViewModel>), false);

        /// <summary>
        /// Dialog shown and hidden in response to loading messages; when it is unset, those
        /// messages still count as handled but do nothing.
        /// </summary>
        public static readonly BindableProperty LoadingDialogProperty = BindableProperty.Create(
            nameof(LoadingDialog), typeof(RichDialog), typeof(BaseView<TViewModel>));

        /// <summary>
        /// Handlers attached here take over hardware back presses that reach the page through
        /// InvokeBackButtonPressed.
        /// </summary>
        public event EventHandler BackButtonPressed;

        protected ILoggingService _baseLoggingService;

        /// <summary>
        /// Title saved when busy starts, so it can be restored when busy ends.
        /// </summary>
        string _previousTitle;

        public BaseView(ILoggingService baseLoggingService = null)
        {
            // The view model is created here, so NavigationService finds it in BindingContext and
            // reuses it instead of building another.
            BindingContext = new TViewModel();

            ConnectivityHelper.ConnectivityChanged += ConnectivityHelper_ConnectivityChanged;

            // Every BaseViewModel sends on this one topic, so this page receives messages from all
            // view models, and ProcessMessageFromViewModel filters them by whether this page is
            // current. The handler starts processing without awaiting it.
            MessagingCenter.Subscribe<BaseViewModel, ViewModelToViewMessage>(this, Constants.VIEWMODELTOVIEW_MESSAGE_TOPIC, (sender, args) =>
            {
                TaskHelper.SafeFireAndForget(ProcessMessageFromViewModel(args));
            });

            _baseLoggingService = baseLoggingService;
        }

        /// <summary>
        /// Throws when BindingContext has been replaced by anything that is not a TViewModel,
        /// including null.
        /// </summary>
        protected TViewModel ViewModel
        {
            get
            {
                if (BindingContext is TViewModel viewModel)
                    return viewModel;
                else
                    throw new ArgumentNullException("View has no view model bound");
            }
        }

        public string BusyText
        {
            get => (string)GetValue(BusyTextProperty);
            set => SetValue(BusyTextProperty, value);
        }

        public bool IgnoreAppearingDisappearing

        {
            get => (bool)GetValue(IgnoreAppearingDisappearingProperty);
            set => SetValue(IgnoreAppearingDisappearingProperty, value);
        }

        public RichDialog LoadingDialog

        {
            get => (RichDialog)GetValue(LoadingDialogProperty);
            set => SetValue(LoadingDialogProperty, value);
        }

        /// <summary>
        /// Busy handling runs only for IsBusy changes and only when BusyText is set. For example,
        /// with Title "Orders" and BusyText "Saving", busy true saves "Orders" and shows "Saving",
        /// and busy false restores "Orders". Toolbar items, the navigation back button and any
        /// Shell back-button behaviour are disabled while busy and re-enabled afterwards.
        /// </summary>
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (propertyName == nameof(IsBusy) && !string.IsNullOrEmpty(BusyText))
            {
                if (IsBusy)
                {
                    _previousTitle = Title;
                    Title = BusyText;
                }
                else if (_previousTitle != null)
                {
                    Title = _previousTitle;
                }

                foreach (var toolbarItem in ToolbarItems)
                    toolbarItem.IsEnabled = !IsBusy;

                NavigationPage.SetHasBackButton(this, !IsBusy);

                var backButtonBehavior = Shell.GetBackButtonBehavior(this);

                if (backButtonBehavior != null)
                {
                    backButtonBehavior.IsEnabled = !IsBusy;
                    Shell.SetBackButtonBehavior(this, backButtonBehavior);
                }
            }

            base.OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Returns false only for a message of an unrecognized type that arrives while this page is
        /// current. A null message, or any message while another page is shown, counts as handled
        /// and is ignored.
        /// </summary>
        public virtual async Task<bool> ProcessMessageFromViewModel(ViewModelToViewMessage message)
        {
            bool success = false;

            if (message != null && CurrentPage == this)
            {
                switch (message.MessageType)
                {
                    case Constants.VIEWMODELTOVIEW_MESSAGE_TYPE_DISPLAYALERT:
                        
                        if (message.Content is DisplayAlertMessage content)
                        {
                            // With an Accept label the alert has two buttons, and AcceptAction
                            // runs only when the user accepts; a null AcceptAction yields a
                            // completed task. Without Accept, a single-button alert uses Cancel as
                            // its label.
                            if (content.Accept != null)
                            {
                                await MainThread.InvokeOnMainThreadAsync(async () =>
                                {
                                    if (await DisplayAlert(content.Title, content.Message, content.Accept, content.Cancel))
                                        await (content.AcceptAction?.Invoke() ?? Task.CompletedTask);
                                });
                            }
                            else
                            {
                                await MainThread.InvokeOnMainThreadAsync(async () =>
                                {
                                    await DisplayAlert(content.Title, content.Message, content.Cancel);
                                });
                            }
                        }

                        // Content that is not a DisplayAlertMessage also counts as success.
                        success = true;

                        break;

                    case Constants.VIEWMODELTOVIEW_MESSAGE_TYPE_LOADINGRICHDIALOG:
                        
                        // Content carries the new IsLoading value sent by BaseViewModel: true
                        // shows the dialog with AvoidHide set and the logging service passed in,
                        // and false hides it.
                        if (message.Content is bool show)
                        {
                            if (LoadingDialog != null)
                            {
                                if (show)
                                {
                                    await LoadingDialog.ShowDialog(this, () => Task.FromResult(new RichDialogParameter()
                                    {
                                        AvoidHide = true
                                    }), false, _baseLoggingService);
                                }
                                else
                                {
                                    await LoadingDialog.HideDialog(true);
                                }
                            }
                        }

                        success = true;

                        break;
                }

            }
            else
            {
                success = true;
            }

            return success;
        }

        /// <summary>
        /// Looks first at the top page of a NavigationPage main page. When the main page is not a
        /// NavigationPage, it falls back to the Shell's current content page, then to the last page
        /// on the Shell navigation stack.
        /// </summary>
        Page CurrentPage
        {
            get
            {
                Page currentPage = ((Application.Current.MainPage as NavigationPage)?.CurrentPage);

                if (currentPage == null)
                    currentPage = Shell.Current.CurrentItem?.CurrentItem?.CurrentItem?.Content as Page ?? Shell.Current.Navigation.NavigationStack.LastOrDefault();

                return currentPage;
            }
        }

        /// <summary>
        /// Starts the view model's initialization without awaiting it, so OnAppearing returns at
        /// once.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            TaskHelper.SafeFireAndForget(InitializeViewModel());
        }

        private async Task InitializeViewModel()
        {
            // IsInitializing is true only while InitializeAsync runs. IsFirstInitializing turns
            // false after the first completed initialization and stays false.
            if (!IgnoreAppearingDisappearing)
            {
                ViewModel.IsInitializing = true;

                await ViewModel.InitializeAsync();

                ViewModel.IsInitializing = false;

                if (ViewModel.IsFirstInitializing)
                    ViewModel.IsFirstInitializing = false;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            TaskHelper.SafeFireAndForget(FinalizeViewModel());
        }

        /// <summary>
        /// Mirrors initialization: IsFinalizing is true only while FinalizeAsync runs.
        /// </summary>
        private async Task FinalizeViewModel()
        {
            if (!IgnoreAppearingDisappearing)
            {
                ViewModel.IsFinalizing = true;

                await ViewModel.FinalizeAsync();

                ViewModel.IsFinalizing = false;
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // we disable back button on device to avoid possible errors
            if (IsBusy)
                return true;

            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Returns true only when at least one handler is attached; CustomNavigationPage then
        /// treats the back press as consumed.
        /// </summary>
        public bool InvokeBackButtonPressed()
        {
            bool processed = false;

            if (BackButtonPressed?.GetInvocationList()?.Any() == true)
            {
                BackButtonPressed?.Invoke(this, new EventArgs());
                processed = true;
            }

            return processed;
        }

        /// <summary>
        /// Setting IsLoading on the view model sends a loading message when the value changes, and
        /// the current page handles that message through the messaging topic.
        /// </summary>
        public void SetLoading(bool value)
        {
            ViewModel.IsLoading = value;
        }

        public virtual void InvokePopped()
        {
            // Ends message delivery and connectivity reloads once popped; InvokePushed does not
            // resubscribe, so a popped page stays deaf.
            MessagingCenter.Unsubscribe<BaseViewModel, ViewModelToViewMessage>(this, Constants.VIEWMODELTOVIEW_MESSAGE_TOPIC);
            ConnectivityHelper.ConnectivityChanged -= ConnectivityHelper_ConnectivityChanged;
        }

        public virtual void InvokePushed()
        {

        }

        /// <summary>
        /// Reloads only on reconnection and only for the page being shown, so hidden pages skip it.
        /// </summary>
        private void ConnectivityHelper_ConnectivityChanged(object sender, EventArgs e)
        {
            if (ConnectivityHelper.IsConnected && CurrentPage == this)
                TaskHelper.SafeFireAndForget(InitializeAfterRecoveringConnection());
        }

        /// <summary>
        /// Override to change what runs after connectivity returns; by default it repeats the
        /// appearing initialization, subject to IgnoreAppearingDisappearing.
        /// </summary>
        protected virtual Task InitializeAfterRecoveringConnection()
        {
            return InitializeViewModel();
        }
    }
}
