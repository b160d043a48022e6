/*
 * Navigation page that forwards stack events to pages implementing IBaseView. Pushes call
 * InvokePushed, pops call InvokePopped, and hardware back presses go first to the current page's
 * handlers. Both constructors wire the same handlers.
 */
using RenraLin.Extensions;
using RenraLin.Views.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenraLin.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomNavigationPage : NavigationPage
    {
        public CustomNavigationPage()
        {
            InitializeComponent();

            Popped += CustomNavigationPage_Popped;
            Pushed += CustomNavigationPage_Pushed;
        }

        private void CustomNavigationPage_Pushed(object sender, NavigationEventArgs e)
        {
            (e.Page as IBaseView)?.InvokePushed();
        }

        private void CustomNavigationPage_Popped(object sender, NavigationEventArgs e)
        {
            (e.Page as IBaseView)?.InvokePopped();
        }

        /// <summary>
        /// The root page gets InvokePushed here, matching what the Pushed handler does for pages
        /// pushed later.
        /// </summary>
        public CustomNavigationPage(Page root) : base(root)
        {
            InitializeComponent();

            Popped += CustomNavigationPage_Popped;
            Pushed += CustomNavigationPage_Pushed;

            (root as IBaseView)?.InvokePushed();
        }

        protected override bool OnBackButtonPressed()
        {
            // A back press counts as handled when the current page's BackButtonPressed handlers
            // ran or the base navigation page handled it.
            var intercepted = ((CurrentPage as IBaseView)?.InvokeBackButtonPressed() == true) || base.OnBackButtonPressed();

            // When nothing handles back on the root page, the root is treated as popped so that it
            // drops its message and connectivity subscriptions.
            if (!intercepted && CurrentPage == RootPage)
                (RootPage as IBaseView)?.InvokePopped();

            return intercepted;
        }
    }
}
