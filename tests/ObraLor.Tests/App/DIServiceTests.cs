/*
 * Starts the headless app with no network access. It then checks that DIService's Unity container
 * resolves each closed registration, named ones included, and that navigating to each view model
 * type in NavigationService's mapping ends on a page bound to that type. The container and the
 * mapping are private fields read by reflection, so this test depends on their names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ObraLor.Host;
using ObraLor.Services;
using RenraLin.Services.Navigation;
using RenraLin.Services.Navigation.Abstractions;
using Unity;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace ObraLor.Tests.App
{
    public class DIServiceTests
    {
        [Fact]
        public void ResolvesEveryRegistrationAndCreatesEveryPageWithItsViewModel()
        {
            Connectivity.SetNetworkAccess(NetworkAccess.None);
            {
                using var platform = new HeadlessPlatform();
                platform.Start(() => new ObraLor.App());
                var instance = DIService.Instance;
                var container = (IUnityContainer)typeof(DIService).GetField("_container", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                // The container's own registration is left out, and so are open generic types,
                // which cannot be resolved without type arguments.
                var registrations = container.Registrations.Where(r => r.RegisteredType != typeof(IUnityContainer) && !r.RegisteredType.ContainsGenericParameters).ToList();
                // Guards that named registrations are among those checked, since each is resolved
                // by its name below.
                Assert.Contains(registrations, r => r.Name == "WrongAddress");
                foreach (var registration in registrations)
                    Assert.NotNull(container.Resolve(registration.RegisteredType, registration.Name));

                var navigation = (NavigationService)instance.Get<INavigationService>();
                var mapping = (Dictionary<Type, Func<Page>>)typeof(NavigationService).GetField("_mapping", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(navigation);
                foreach (var viewModelType in mapping.Keys)
                {
                    // NavigateToAsync is generic in the view model, so it is closed over each key
                    // at run time; its task is dropped and the loop below drives it.
                    _ = (System.Threading.Tasks.Task)typeof(NavigationService).GetMethod(nameof(NavigationService.NavigateToAsync))
                        .MakeGenericMethod(viewModelType).Invoke(navigation, new object[] { null, false });
                    Assert.True(platform.Loop.RunUntil(() => platform.CurrentPage.BindingContext?.GetType() == viewModelType, TimeSpan.FromSeconds(5)), viewModelType.Name);
                }
                Connectivity.SetNetworkAccess(NetworkAccess.Internet);
            }
        }
    }
}
