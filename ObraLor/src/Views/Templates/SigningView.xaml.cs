/*
 * Loads the signing template's compiled XAML, then shows the Google button only when the app runs
 * on Android.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObraLor.Views.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SigningView : ContentView
    {
        public SigningView()
        {
            // This must run before the next line, because googleButton is assigned only when the
            // XAML loads.
            InitializeComponent();

            googleButton.IsVisible = Device.RuntimePlatform == Device.Android;
        }
    }
}
