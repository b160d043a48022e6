/*
 * Declares a calculator page typed to CO2CalculatorViewModel through its generic base, with XAML
 * compiled at build time.
 */
using ObraLor.ViewModels;
using ObraLor.Views.Base;
using Xamarin.Forms.Xaml;

namespace ObraLor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CO2CalculatorView : SynoRioBaseView<CO2CalculatorViewModel>
    {
        public CO2CalculatorView()
        {
            // Builds the XAML-declared controls; named elements are null until this runs.
            InitializeComponent();
        }
    }
}
