/*
 * A resource dictionary whose entries come from its compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenraLin.Resources
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BaseResourceDictionary : ResourceDictionary
    {
        public BaseResourceDictionary()
        {
            // Loads the XAML-defined resources; the dictionary stays empty without this call.
            InitializeComponent();
        }
    }
}
