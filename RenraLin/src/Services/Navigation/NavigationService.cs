/*
 * Navigates between pages by view-model type, using a caller-supplied map from each view-model
 * type to a page factory. Forward navigation builds the page and binds a view model that carries
 * the navigation context and this service. It then either replaces the application's main page
 * with a new navigation root or pushes the page onto the current stack. Backward navigation hands
 * the context to the previous page's view model before popping.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RenraLin.Services.Navigation.Abstractions;
using RenraLin.ViewModels.Abstractions;
using RenraLin.Views;
using Xamarin.Forms;

namespace RenraLin.Services.Navigation
{
    public class NavigationService : INavigationService
    {
        private readonly Dictionary<Type, Func<Page>> _mapping;

        public NavigationService(Dictionary<Type, Func<Page>> mapping)
        {
            if (mapping == null)
                throw new ArgumentNullException(nameof(mapping));

            _mapping = mapping;
        }

        public async Task NavigateToAsync<TDestinationViewModel>(object navigationContext = null, bool isRoot = false) where TDestinationViewModel : class, IBaseViewModel, new()
        {
            // The indexer throws KeyNotFoundException when the view-model type was never
            // registered, and the factory runs on every call, so each navigation builds a new
            // page.
            var newPage = _mapping[typeof(TDestinationViewModel)]();

            if (newPage == null)
                throw new InvalidOperationException($"The page for view model {typeof(TDestinationViewModel).FullName} is not valid");

            // A page that already created its own view model of the requested type (BaseView does
            // so in its constructor) keeps it, and otherwise a new one is built. Clearing
            // BindingContext first makes the reassignment below a real change, which happens after
            // NavigationContext and NavigationService are set.
            var viewModel = newPage.BindingContext as TDestinationViewModel;

            if (viewModel == null)
                viewModel = new TDestinationViewModel();
            else
                newPage.BindingContext = null;

            viewModel.NavigationContext = navigationContext;
            viewModel.NavigationService = this;

            newPage.BindingContext = viewModel;

            // With no main page yet, or when isRoot is true, the page becomes the root of a new
            // CustomNavigationPage and any existing stack is replaced; otherwise it is pushed onto
            // the current stack.
            if (Application.Current.MainPage == null || isRoot)
                Application.Current.MainPage = new CustomNavigationPage(newPage);
            else
                await Application.Current.MainPage.Navigation.PushAsync(newPage);
        }

        public async Task NavigateBackAsync(object navigationContext = null)
        {
            var length = Application.Current.MainPage.Navigation.NavigationStack.Count;

            // The previous page sits second from the top: with 3 pages on the stack it is at index
            // 1. With a single page only the pop runs.
            if (length > 1)
            {
                var previousPage = Application.Current.MainPage.Navigation.NavigationStack[length - 2];

                if (previousPage != null)
                {
                    var viewModel = previousPage.BindingContext as IBaseViewModel;

                    if (viewModel != null)
                        viewModel.NavigationContext = navigationContext;
                }
            }

            await Application.Current.MainPage.Navigation.PopAsync();
        }
    }
}
