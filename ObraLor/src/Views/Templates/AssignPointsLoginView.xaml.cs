/*
 * Code-behind for a reusable Xamarin.Forms content view whose layout comes from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObraLor.Views.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssignPointsLoginView : ContentView
    {
        public AssignPointsLoginView()
        {
            // Builds the XAML-declared child elements; without this call the view shows nothing.
            InitializeComponent();
        }
    }
}
