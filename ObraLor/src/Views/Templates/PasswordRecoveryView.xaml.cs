/*
 * Code-behind for a content view whose layout is defined in compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObraLor.Views.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PasswordRecoveryView : ContentView
    {
        public PasswordRecoveryView()
        {
            // Creates the XAML-declared children, which don't exist before this call.
            InitializeComponent();
        }
    }
}
