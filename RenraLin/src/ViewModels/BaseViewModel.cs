using RenraLin.DTOs;
using RenraLin.Helpers;
using RenraLin.Logging;
using RenraLin.Logging.Abstractions;
using RenraLin.Services.Navigation.Abstractions;
using RenraLin.ViewModels.Abstractions;
using MvvmHelpers;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace RenraLin.ViewModels
{
    public class BaseViewModel : INotifyPropertyChanged, IBaseViewModel
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Cleared by BaseView after the first InitializeAsync finishes.
        /// </summary>
        public bool IsFirstInitializing { get; set; } = true;

        public BaseViewModel()
        {
        }

        /// <summary>
        /// Set by NavigationService before the page appears; read it in InitializeAsync.
        /// </summary>
        public object NavigationContext { get; set; }

        /// <summary>
        /// Use ONLY when need to Initialize/Finalize/Navigate from ViewModel.
        /// </summary>
        public INavigationService NavigationService { get; set; }

        bool _isLoading;
        /// <summary>
        /// Defines the Loading Dialog
        /// </summary>
        public virtual bool IsLoading
        {
            get => _isLoading;
            set
            {
                // Notifies the view only on a real change, so repeating a value never shows or
                // hides the dialog twice.
                if (_isLoading != value)
                    SendMessageToView(new ViewModelToViewMessage() { MessageType = Constants.VIEWMODELTOVIEW_MESSAGE_TYPE_LOADINGRICHDIALOG, Content = value });

                _isLoading = value;

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Use with ActivityIndicator to show a loading state when the app is initializing
        /// </summary>
        public bool IsInitializing { get; set; }

        /// <summary>
        /// Defines the Loading Finalize
        /// </summary>
        public bool IsFinalizing { get; set; }

        /// <summary>
        /// Initialize view model data - async version
        /// </summary>
        public virtual Task InitializeAsync()
        {
            // Default does nothing; returning a completed Task<bool> satisfies the Task return
            // type.
            return Task.FromResult(false);
        }

        /// <summary>
        /// Finalize view model data - async version
        /// </summary>
        public virtual Task FinalizeAsync()
        {
            return Task.FromResult(false);
        }

        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Sends a message from this view model to a View
        /// </summary>
        public void SendMessageToView(ViewModelToViewMessage message)
        {
            // Sent as BaseViewModel so BaseView subscriptions keyed on that sender type receive it
            // from any subclass.
            MessagingCenter.Send<BaseViewModel, ViewModelToViewMessage>(this, Constants.VIEWMODELTOVIEW_MESSAGE_TOPIC, message);
        }

        /// <summary>
        /// With Accept null the alert shows only Cancel, and AcceptAction is never run.
        /// </summary>
        public void SendDisplayAlertMessage(DisplayAlertMessage displayAlertMessage)
        {
            var message = new ViewModelToViewMessage() { MessageType = Constants.VIEWMODELTOVIEW_MESSAGE_TYPE_DISPLAYALERT, Content = displayAlertMessage };

            SendMessageToView(message);
        }
    }
}
