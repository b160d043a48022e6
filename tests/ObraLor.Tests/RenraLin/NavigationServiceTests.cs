/*
 * Drives NavigationService through a round trip. The service gets a map from view-model type to
 * page factory. The first navigation makes a CustomNavigationPage the main page, the next pushes
 * the detail page, and going back pops it. Each step hands a context to the view model that ends
 * up shown. The test also checks that the popped page's connectivity subscription is gone, how the
 * root back button behaves, and what happens with an unmapped view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ObraLor.Host;
using RenraLin.Helpers;
using RenraLin.Services.Navigation;
using RenraLin.ViewModels;
using RenraLin.Views;
using Xamarin.Forms;
using Xunit;

namespace ObraLor.Tests.RenraLinCore
{
    public class NavigationServiceTests
    {
        /// <summary>
        /// Empty view models that serve only as keys of the page map.
        /// </summary>
        class HomeViewModel : BaseViewModel { }
        class DetailViewModel : BaseViewModel { }

        [Fact]
        public void NavigatesToThePageOfAViewModelAndBackWithAContext()
        {
            using var platform = new HeadlessPlatform();
            // CustomNavigationPage's XAML takes its bar colours from the app's resources.
            platform.Start(() => new Application { Resources = { ["AccentColor"] = Color.Green, ["WhiteColor"] = Color.White } });
            var detailViewModel = new DetailViewModel();
            BaseView<DetailViewModel> detail = null;
            var navigation = new NavigationService(new Dictionary<Type, Func<Page>>
            {
                [typeof(HomeViewModel)] = () => new ContentPage { Title = "Home" },
                [typeof(DetailViewModel)] = () => detail = new BaseView<DetailViewModel> { Title = "Detail", BindingContext = detailViewModel },
            });

            // Checked without pumping the loop, so the root page and its context are in place when
            // the call returns.
            _ = navigation.NavigateToAsync<HomeViewModel>("start");
            Assert.IsType<CustomNavigationPage>(Application.Current.MainPage);
            // The ContentPage was built without a binding context; the assertion expects a
            // HomeViewModel carrying "start" to have been set on it.
            var home = (HomeViewModel)platform.CurrentPage.BindingContext;
            Assert.Equal("start", home.NavigationContext);

            _ = navigation.NavigateToAsync<DetailViewModel>(42);
            // The push finishes on the loop, so the loop is pumped until the detail title shows.
            Assert.True(platform.Loop.RunUntil(() => platform.CurrentPage.Title == "Detail", TimeSpan.FromSeconds(5)));
            Assert.Same(detailViewModel, platform.CurrentPage.BindingContext);   // the page's own view model is kept
            Assert.Equal(42, detailViewModel.NavigationContext);
            Assert.Same(navigation, detailViewModel.NavigationService);

            _ = navigation.NavigateBackAsync("back");
            Assert.True(platform.Loop.RunUntil(() => platform.CurrentPage.Title == "Home", TimeSpan.FromSeconds(5)));
            Assert.Equal("back", home.NavigationContext);
            // The popped page no longer hears connectivity changes.
            var connectivityChanged = (Delegate)typeof(ConnectivityHelper).GetField(nameof(ConnectivityHelper.ConnectivityChanged), BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Assert.DoesNotContain(detail, connectivityChanged?.GetInvocationList().Select(d => d.Target) ?? new object[0]);
            // Back on the root, a page that is no base view, leaves it.
            Assert.False(Application.Current.MainPage.SendBackButtonPressed());
            // BaseViewModel has no factory in the map; GetResult rethrows KeyNotFoundException
            // itself, not wrapped in an AggregateException.
            Assert.Throws<KeyNotFoundException>(() => navigation.NavigateToAsync<BaseViewModel>().GetAwaiter().GetResult());
        }
    }
}
