/*
 * Starts the app through AppTest and checks the first screen's towns, that the waste types reach
 * the cache and that the banner fills. It then checks that sleep stops the banner's rotation and
 * resume restarts it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ObraLor.Models;
using ObraLor.Resources;
using ObraLor.Services;
using ObraLor.Tests.Support;
using ObraLor.ViewModels;
using RenraLin.Cache.Abstractions;
using Xunit;

namespace ObraLor.Tests.App
{
    public class StartTests : AppLevel.AppTest
    {
        [Fact]
        public void AppStartsToMainViewWithTownsAndWasteTypesLoadedAndBannerFollowsSleepAndResume()
        {
            Start();
            Assert.Equal(new[] { "Barcelona", "Madrid", "Sevilla", "Valencia", "Zaragoza" }, ((MainViewModel)p.CurrentPage.BindingContext).LocationList.Select(l => l.City));
            var cache = DIService.Instance.Get<ICacheService>();
            // The fallback factory gives null, so the check passes only once a list of 5 types is
            // found under that key.
            Assert.True(p.Loop.RunUntil(() => cache.GetAsync("WasteTypesConfig", () => Task.FromResult<List<WasteType>>(null)).Result?.Count == 5, TimeSpan.FromSeconds(10)));
            Assert.True(p.Loop.RunUntil(() => p.Find("banner") is Xamarin.Forms.StackLayout banner && banner.Children.Any(), TimeSpan.FromSeconds(10)));

            p.App.SendSleep();
            Assert.True(p.Loop.RunUntil(() => !SynoRioResources.Banner.IsRunning, TimeSpan.FromSeconds(5)));
            p.App.SendResume();
            Assert.True(p.Loop.RunUntil(() => SynoRioResources.Banner.IsRunning, TimeSpan.FromSeconds(10)));
        }
    }
}
