/*
 * Code-behind for a XAML-defined content view whose constructor builds the view's compiled markup.
 */
using MvvmHelpers.Commands;
using ObraLor.Resources.Localization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ObraLor.ViewModels;

namespace ObraLor.Views.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddPointsProviderView : ContentView
    {
        public AddPointsProviderView()
        {
            // Builds the XAML-declared elements; named controls stay null until this call runs.
            InitializeComponent();
        }
    }
}
