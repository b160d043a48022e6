/*
 * Page code that, whenever it appears, shows an alert if there is no network connection, and whose
 * button pops the top page off the main page's navigation stack.
 */
using System;
using ObraLor.Helpers;
using ObraLor.ViewModels;
using RenraLin.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObraLor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TutorialView : ContentPage
    {
        public TutorialView()
        {
            InitializeComponent();
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            TaskHelper.SafeFireAndForget(SkipHandler());
        }

        private async System.Threading.Tasks.Task SkipHandler()
        {
            // This uses the main page's navigation stack, not this page's own Navigation.
            await Application.Current.MainPage.Navigation.PopAsync();
        }

        protected override void OnAppearing()
        {
            // The connectivity check is not awaited, so base.OnAppearing runs before any alert can
            // show.
            TaskHelper.SafeFireAndForget(Init());
            base.OnAppearing();
        }

        private async System.Threading.Tasks.Task Init()
        {
            if (!ConnectivityHelper.IsConnected)
            {
                await Utils.DisplayAlert(this, "InternetConnectionRequired");
            }
        }
    }
}
