using System;
using System.Collections.Generic;
using ObraLor.Host;
using RenraLin.Services.Navigation;
using RenraLin.ViewModels;
using RenraLin.Views;
using Xamarin.Forms;
using Xunit;

namespace ObraLor.Tests.RenraLinCore
{
    public class NavigationServiceTests
    {
        class HomeViewModel : BaseViewModel { }
        class DetailViewModel : BaseViewModel { }

        [Fact]
        public void NavigatesToThePageOfAViewModelAndBackWithAContext()
        {
            using var platform = new HeadlessPlatform();
            // CustomNavigationPage's XAML takes its bar colours from the app's resources.
            platform.Start(() => new Application { Resources = { ["AccentColor"] = Color.Green, ["WhiteColor"] = Color.White } });
            var detailViewModel = new DetailViewModel();
            var navigation = new NavigationService(new Dictionary<Type, Func<Page>>
            {
                [typeof(HomeViewModel)] = () => new ContentPage { Title = "Home" },
                [typeof(DetailViewModel)] = () => new ContentPage { Title = "Detail", BindingContext = detailViewModel },
            });

            _ = navigation.NavigateToAsync<HomeViewModel>("start");
            Assert.IsType<CustomNavigationPage>(Application.Current.MainPage);
            var home = (HomeViewModel)platform.CurrentPage.BindingContext;
            Assert.Equal("start", home.NavigationContext);

            _ = navigation.NavigateToAsync<DetailViewModel>(42);
            Assert.True(platform.Loop.RunUntil(() => platform.CurrentPage.Title == "Detail", TimeSpan.FromSeconds(5)));
            Assert.Same(detailViewModel, platform.CurrentPage.BindingContext);   // the page's own view model is kept
            Assert.Equal(42, detailViewModel.NavigationContext);
            Assert.Same(navigation, detailViewModel.NavigationService);

            _ = navigation.NavigateBackAsync("back");
            Assert.True(platform.Loop.RunUntil(() => platform.CurrentPage.Title == "Home", TimeSpan.FromSeconds(5)));
            Assert.Equal("back", home.NavigationContext);
            Assert.Throws<KeyNotFoundException>(() => navigation.NavigateToAsync<BaseViewModel>().GetAwaiter().GetResult());
        }
    }
}
