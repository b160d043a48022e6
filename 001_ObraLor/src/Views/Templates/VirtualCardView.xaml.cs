using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObraLor.Views.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VirtualCardView : ContentView
    {
        /// <summary>
        /// Layout comes from compiled XAML; constructor only loads it.
        /// </summary>
        public VirtualCardView()
        {
            // Must run first; named XAML elements stay null until it runs.
            InitializeComponent();
        }
    }
}
