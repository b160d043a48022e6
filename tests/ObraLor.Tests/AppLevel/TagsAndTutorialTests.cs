/*
 * Checks that the OneSignal tags kept by the notification service follow the user's favourites and
 * the stored virtual card session, and that help opens the tutorial. Tags reads the current tags
 * through GetTags' callback and renders them sorted by key, so each assertion compares a single
 * string. The first test hands Start an action that clears favourites and stores a session for
 * card "ana" with 40 ecoshop points. It then seeds stale tags, runs Init and watches the tags
 * change as a favourite is added and removed and the session is dropped. A finally block removes
 * the session either way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Com.OneSignal;
using ObraLor.Abstractions.Services;
using ObraLor.DTOs;
using ObraLor.Models;
using ObraLor.Resources.Localization;
using ObraLor.Services;
using ObraLor.ViewModels;
using ObraLor.Views;
using RenraLin.Helpers;
using RenraLin.Services.Favourites.Abstractions;
using Xunit;
using static ObraLor.Tests.AppLevel.AppLevel;
using static ObraLor.Tests.Support.AppDriver;

namespace ObraLor.Tests.AppLevel
{
    public class TagsAndTutorialTests : AppTest
    {
        /// <summary>
        /// Relies on the callback having set tags before the join runs. Sorting by key makes the
        /// output stable, e.g. "VCProvider_ecoshop=40, VirtualCard=ana".
        /// </summary>
        string Tags()
        {
            Dictionary<string, object> tags = null;
            OneSignal.Current.GetTags(t => tags = t);
            return string.Join(", ", tags.OrderBy(t => t.Key).Select(t => $"{t.Key}={t.Value}"));
        }

        [Fact]
        public void PushTagsFollowTheFavouritesAndTheCardSession()
        {
            Start(() =>
            {
                Run(p, DIService.Instance.Get<IFavsService<SynoRioLocation>>().RemoveAllFavs());
                Run(p, SecureStorageHelper.SetObject(new VirtualCardSession { VirtualCard = new Models.VirtualCard { Id = "ana", PointsByProvider = new Dictionary<string, Points> { ["ecoshop"] = new Points { Count = 40 } } } }, nameof(VirtualCardSession)));
            });
            var vm = (MainViewModel)p.CurrentPage.BindingContext;
            var notifications = DIService.Instance.Get<INotificationService>();
            try
            {
                // What the push service still held from an earlier session on this device.
                OneSignal.Current.SendTags(new Dictionary<string, string> { ["Fav_Old"] = "TRUE", ["VirtualCard"] = "marta", ["VCProvider_townhall"] = "5" });
                notifications.Init();
                Assert.True(p.Loop.RunUntil(() => Tags() == "VCProvider_ecoshop=40, VirtualCard=ana", TimeSpan.FromSeconds(5)), Tags());

                Assert.True(Run(p, vm.AddFav(vm.LocationList.Single(l => l.City == "Sevilla"))));
                // The Sevilla favourite adds three Fav_ tags, one for each pipe-joined level of
                // its place. Only the prefix is checked, because the VCProvider and VirtualCard
                // tags sort after them.
                Assert.True(p.Loop.RunUntil(() => Tags().StartsWith("Fav_Andalucía=TRUE, Fav_Andalucía|Sevilla=TRUE, Fav_Andalucía|Sevilla|Sevilla=TRUE, VCProvider"), TimeSpan.FromSeconds(5)), Tags());
                // Removing the only favourite brings the tags back to exactly the session's two.
                vm.DeleteFavCommand.Execute(vm.FavItems.Single());
                Assert.True(p.Loop.RunUntil(() => Tags() == "VCProvider_ecoshop=40, VirtualCard=ana", TimeSpan.FromSeconds(5)), Tags());

                SecureStorageHelper.Remove(nameof(VirtualCardSession));
                // With no session stored, Init leaves no tags at all, which is the empty string.
                notifications.Init();
                Assert.True(p.Loop.RunUntil(() => Tags() == "", TimeSpan.FromSeconds(5)), Tags());
            }
            finally
            {
                // Removes the session even when an assertion fails, so it cannot reach later
                // tests.
                SecureStorageHelper.Remove(nameof(VirtualCardSession));
            }
        }

        [Fact]
        public void HelpOpensTheTutorialAndSkipReturnsToTheMainScreen()
        {
            Start();
            // The favourites dialog may or may not show, so it is closed only if found.
            if (p.Find("CloseDialog.png") != null) p.Tap("CloseDialog.png");   // the first-time favourites dialog
            // The Info toolbar item becomes enabled only after loading, so the tap waits for it.
            Assert.True(p.Loop.RunUntil(() => p.Find<Xamarin.Forms.ToolbarItem>("Info").IsEnabled, TimeSpan.FromSeconds(5)));

            p.Tap("Info");
            Assert.True(p.Loop.RunUntil(() => p.Find("Help.png") != null, TimeSpan.FromSeconds(5)));
            p.Tap("Help.png");
            Assert.True(p.Loop.RunUntil(() => p.CurrentPage is TutorialView, TimeSpan.FromSeconds(5)));
            // The first five labels in the tutorial's tree must be the five tutorial item texts,
            // in this order.
            Assert.Equal(new[] { AppResources.Main1TutorialItem, AppResources.Main2TutorialItem, AppResources.MapTutorialItem, AppResources.CalculatorTutorialItem, AppResources.VirtualCardTutorialItem },
                p.Tree().Select(x => x.Element).OfType<Xamarin.Forms.Label>().Select(l => l.Text).Take(5));

            p.Tap(AppResources.SkipButton);
            Assert.True(p.Loop.RunUntil(() => p.CurrentPage is MainView, TimeSpan.FromSeconds(5)));
        }
    }
}
