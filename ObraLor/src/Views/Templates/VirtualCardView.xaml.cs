using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObraLor.Views.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VirtualCardView : ContentView
    {
        /// <summary>
        /// Layout is built in code by InitializeComponent; constructor only loads it.
        /// </summary>
        public VirtualCardView()
        {
            InitializeComponent();
        }
    }
}
