/*
 * Builds the XAML-defined view and shows its Google button only on Android.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObraLor.Views.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginView : ContentView
    {
        public LoginView()
        {
            InitializeComponent();

            // Must follow InitializeComponent, which creates googleButton.
            googleButton.IsVisible = Device.RuntimePlatform == Device.Android;
        }
    }
}
