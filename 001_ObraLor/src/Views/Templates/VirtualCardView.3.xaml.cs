using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObraLor.Views.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VirtualCardView : ContentView
    {
        /// <summary>
        /// Layout comes from the companion XAML, compiled ahead of time by XamlCompilation.
        /// </summary>
        public VirtualCardView()
        {
            // Must run first; named elements stay null until it completes.
            InitializeComponent();
        }
    }
}
