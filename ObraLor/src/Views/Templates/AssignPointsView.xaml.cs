/*
 * Runs point assignment on the bound AssignPointsViewModel from a button click, then clears the
 * shown groups and has the view model rebuild them.
 */
using ObraLor.ViewModels;
using RenraLin.Helpers;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObraLor.Views.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssignPointsView : ContentView
    {
        public AssignPointsView()
        {
            InitializeComponent();
        }

        void Button_Clicked(System.Object sender, System.EventArgs e)
        {
            // The click handler returns void, so the assignment task is handed to
            // SafeFireAndForget instead of being awaited.
            TaskHelper.SafeFireAndForget(AssignPointsHandler());
        }


        async System.Threading.Tasks.Task AssignPointsHandler()
        {
            var vm = BindingContext as AssignPointsViewModel;
            // Clicks while the view is hidden or an assignment is already running do nothing.
            if (vm.AssignPointsViewVisible && !vm.IsAssigningPoints)
            {
                // A false result leaves the current group list untouched.
                if (await vm.ExecuteAssignPointsCommand())
                {
                    pointsAssignmentGroups.Items.Clear();
                    vm.RefreshPointsAssignmentGroups();
                }
            }
        }
    }
}
