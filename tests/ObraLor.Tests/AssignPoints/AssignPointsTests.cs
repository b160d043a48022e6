/*
 * Drives the points-assignment screen through its view model in a headless app, against the test
 * backend and the file stores. The tests cover login, assigning item points to typed or scanned
 * cards, verification, a stored session, a disabling config, logout and provider custom data. Each
 * test calls Start, which boots the app and opens the screen from the main view model. Login,
 * Quantities, Assigned and Alert then act on vm, and Points reads a card's count straight from
 * virtualcards.json so tests can compare before and after. Config edits are written back from the
 * seed text in finally blocks. Dispose clears the stored session and OBRALOR_SCAN, so no state
 * reaches the next test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using MvvmHelpers.Commands;
using Newtonsoft.Json.Linq;
using ObraLor.Abstractions.Repositories;
using ObraLor.DTOs;
using ObraLor.Helpers;
using ObraLor.Host;
using ObraLor.Models;
using ObraLor.Resources;
using ObraLor.Services;
using ObraLor.Tests.Support;
using ObraLor.ViewModels;
using ObraLor.Views;
using RenraLin.Helpers;
using RenraLin.Services.Navigation.Abstractions;
using Xunit;
using static ObraLor.Tests.Support.AppDriver;

namespace ObraLor.Tests.AssignPoints
{
    public class AssignPointsTests : IDisposable
    {
        /// <summary>
        /// The secure storage key of the assigner session. Tests read it to check logins and remove
        /// it on dispose.
        /// </summary>
        const string Session = "VirtualCardPointsAssignerSession";
        /// <summary>
        /// The same config file the app loads. Tests edit it in place and always write the seed
        /// text back.
        /// </summary>
        static readonly string Config = Path.Combine(TestEnvironment.Stores, "firebase", "spots-realtime-db.example", "config.json");
        HeadlessPlatform p;
        /// <summary>
        /// Set by Start and replaced whenever Open reopens the screen.
        /// </summary>
        AssignPointsViewModel vm;

        [Fact]
        public void OpensTheLoginWithoutASessionAndTheLoginCommandIsEnabledOnlyWithItsFields()
        {
            Start();

            Assert.True(vm.AssignPointsLoginViewVisible);
            Assert.Equal(new[] { "EcoShop", "Ayuntamiento" }, vm.PointsProviders.Select(i => i.Name));
            vm.Username = "tienda1";
            vm.Password = "wrong";
            // Username and password are set, but the command stays disabled until a provider is
            // selected.
            Assert.False(vm.LoginCommand.CanExecute(null));
            vm.SelectedPointsProvider = vm.PointsProviders[0];
            Assert.True(vm.LoginCommand.CanExecute(null));

            Assert.Equal("Error: Wrong user name or password for this provider.", Alert(() => vm.LoginCommand.Execute(null)));
            vm.Username = "";
            Assert.Equal("Required fields: Please fill in all the fields.", Alert(() => vm.LoginCommand.Execute(null)));
            // Neither failed login stored a session.
            Assert.Null(Run(p, SecureStorageHelper.GetObject<VirtualCardPointsAssignerSession>(Session)));

            Login("tienda1", "tienda123", "EcoShop");
            Assert.Equal("tienda1", Run(p, SecureStorageHelper.GetObject<VirtualCardPointsAssignerSession>(Session)).VirtualCardPointsAssigner.UserName);
            Assert.Equal("Tienda Uno - EcoShop", vm.AssignerTitle);
            Assert.Equal(new[] { "Plastic bottle", "Can" }, vm.PointsAssignmentGroups.Single().PointsAssignmentItems.Select(i => i.Name));
        }

        [Fact]
        public void AssignsTheItemsPointsToATypedOrScannedCardAndShowsTheFailure()
        {
            Start();
            Login("tienda1", "tienda123", "EcoShop");
            var ana = Points("ana", "ecoshop");

            Quantities(3, 1);   // 3 x 1 + 1 x 0.5, rounded up
            vm.CardId = "ana";
            // Assigned(true) asserts the command returned true. Following the comment above, ana's
            // count rises by 3 x 1 + 1 x 0.5 = 3.5, rounded up to 4.
            Assert.Equal("The points were assigned.: The points were assigned.", Alert(() => Assigned(true)));
            Assert.Equal(ana + 4, Points("ana", "ecoshop"));

            var luis = Points("luis", "ecoshop");
            // With OBRALOR_SCAN set, the scanned card "luis" receives the 2 x 1 points.
            Environment.SetEnvironmentVariable("OBRALOR_SCAN", "luis");
            Quantities(2, 0);
            Assert.Equal("The points were assigned.: The points were assigned.", Alert(() => Assigned(true)));
            Assert.Equal(luis + 2, Points("luis", "ecoshop"));

            // With the variable cleared, the scan reads nothing and the command returns false with
            // the QR error.
            Environment.SetEnvironmentVariable("OBRALOR_SCAN", null);
            Quantities(1, 0);
            Assert.Equal("Error: The QR code could not be read or is empty.", Alert(() => Assigned(false)));
            vm.CardId = "nobody";
            Assert.Equal("Error: There is no card nobody.", Alert(() => Assigned(false)));
        }

        [Fact]
        public void NoPointsAndAChangedProviderVersionAreNotAssigned()
        {
            Start();
            Login("tienda1", "tienda123", "EcoShop");
            vm.CardId = "ana";
            var ana = Points("ana", "ecoshop");

            // Zero quantities assign nothing and raise the enter-points alert.
            Quantities(0, 0);
            Assert.Equal("Assign points: Enter the points to assign.", Alert(() => Assigned(false)));

            var seed = File.ReadAllText(Config);
            var changed = JObject.Parse(seed);
            // Raising ecoshop's versionnumber to 2 after login makes the session's provider
            // version differ. The assignment is refused with a log-in-again alert, and ana's count
            // is unchanged.
            changed["virtualcard"]["pointsproviders"]["ecoshop"]["versionnumber"] = 2;
            File.WriteAllText(Config, changed.ToString());
            try
            {
                Quantities(1, 0);
                Assert.Equal("Assign points: The points configuration has changed. Please log in again.", Alert(() => Assigned(false)));
                Assert.Equal(ana, Points("ana", "ecoshop"));
            }
            finally { File.WriteAllText(Config, seed); }
        }

        [Fact]
        public void ASingleFixedQuantityItemIsAssignedWithoutAsking()
        {
            Start();
            var luis = Points("luis", "townhall");
            Environment.SetEnvironmentVariable("OBRALOR_SCAN", "luis");
            // Townhall offers a single fixed-quantity item, so the login itself assigns 10 points
            // to the scanned card. That is why Alert wraps Login here.
            Assert.Equal("The points were assigned.: The points were assigned.", Alert(() => Login("ayto", "ayto123", "Ayuntamiento")));
            Assert.Equal(luis + 10, Points("luis", "townhall"));
            Assert.Equal(1, vm.PointsAssignmentGroups.Single().PointsAssignmentItems.Single().Quantity);
        }

        [Fact]
        public void TheVerificationPathSendsToTheVerificationEndpoint()
        {
            Start();
            Environment.SetEnvironmentVariable("OBRALOR_SCAN", "luis");
            Assert.Equal("The points were assigned.: The points were assigned.", Alert(() => Login("ayto", "ayto123", "Ayuntamiento")));
            // Fetches the "townhallvisit" verification config, which the navigation context below
            // carries.
            var config = Run(p, DIService.Instance.Get<ISynoRioConfigRepository>().GetVerificationSystemConfigAsync("townhallvisit"));
            var luis = Points("luis", "townhall");

            // as MapViewModel.InvokeVerificationSystem hands a verification to the screen
            var context = new VerificationSystemNavigationContext { VerificationSystemConfig = config, VerificationSystemItem = new VerificationSystemItem { VerificationSystemId = "townhallvisit", SynoRioId = "mad-5", IsSynoRio = true } };
            // Opening the screen with a verification context assigns at once, under the
            // "Verification" title.
            Assert.Equal("Verification: The points were assigned.", Alert(() => DIService.Instance.Get<INavigationService>().NavigateToAsync<AssignPointsViewModel>(context)));
            Assert.Equal(luis + 10, Points("luis", "townhall"));
            // The backend appends each verification to verifications.json, and the last entry
            // holds the spot id and the scanned card.
            var sent = JArray.Parse(File.ReadAllText(Path.Combine(TestEnvironment.Root, "backend", "verifications.json"))).Last;
            Assert.Equal("mad-5", (string)sent["SynoRioId"]);
            Assert.Equal("luis", (string)sent["VirtualCardPointsAssignmentItem"]["CardId"]);
        }

        [Fact]
        public void OpensTheGroupsWithAStoredSessionAndADisablingConfigGivesItsAlert()
        {
            Start();
            Login("tienda1", "tienda123", "EcoShop");
            // After Back, reopening the screen with the stored session skips the login view and
            // loads the groups directly.
            p.Back();
            vm = Open();
            Assert.True(p.Loop.RunUntil(() => Settled() && vm.PointsAssignmentGroups?.Single().Name == "Packaging", TimeSpan.FromSeconds(10)));
            Assert.False(vm.AssignPointsLoginViewVisible);
            p.Back();

            var seed = File.ReadAllText(Config);
            var disabled = JObject.Parse(seed);
            // Sets pointsassignmentisdisable in the config so the screen must refuse service.
            disabled["virtualcard"]["pointsassignmentisdisable"] = true;
            File.WriteAllText(Config, disabled.ToString());
            var repository = DIService.Instance.Get<ISynoRioConfigRepository>();
            try
            {
                // The call with true must already see the edited flag before the screen is opened.
                Assert.True(Run(p, repository.GetVirtualCardConfigAsync(true)).PointsAssignmentIsDisable);
                Assert.Equal("Not available: This service is not available at the moment.", Alert(() => Open()));
                // The screen still opens, but its assign view stays hidden.
                Assert.False(((AssignPointsViewModel)p.CurrentPage.BindingContext).AssignPointsViewVisible);
            }
            finally { File.WriteAllText(Config, seed); }
            // Once the seed is restored, the flag is absent, so it reads null.
            Assert.Null(Run(p, repository.GetVirtualCardConfigAsync(true)).PointsAssignmentIsDisable);
        }

        [Fact]
        public void LogoutClearsTheSessionAndInfoShowsItsDialog()
        {
            Start();
            Login("tienda1", "tienda123", "EcoShop");

            vm.InfoCommand.Execute(null);
            var dialog = (RenraLin.Controls.RichDialog)p.CurrentPage.FindByName("infoDialog");
            // The dialog's body text is filled in asynchronously, so the loop waits for both the
            // visibility and the text.
            Assert.True(p.Loop.RunUntil(() => dialog.IsVisible && HeadlessPlatform.TextOf(p.Find("bodyLabel")) != null, TimeSpan.FromSeconds(5)));
            Assert.Equal("Scan the customer's card and enter what they brought.", HeadlessPlatform.TextOf(p.Find("bodyLabel")));
            p.Tap("dialogCloseImage");

            vm.LogoutCommand.Execute(null);
            // Logout returns to the login view and reloads both providers, and the stored session
            // is gone.
            Assert.True(p.Loop.RunUntil(() => vm.AssignPointsLoginViewVisible && vm.PointsProviders?.Count == 2, TimeSpan.FromSeconds(10)));
            Assert.False(vm.AssignPointsViewVisible);
            Assert.Null(Run(p, SecureStorageHelper.GetObject<VirtualCardPointsAssignerSession>(Session)));
        }

        [Fact]
        public void TheProviderCustomDataServesOnlyWhileTheAssignerIsNotDisabled()
        {
            // DispatchProxy gives an ISynoRioConfigRepository whose every call lands in
            // ConfigAnswers.Invoke. Each call is answered by method name.
            var repository = DispatchProxy.Create<ISynoRioConfigRepository, ConfigAnswers>();
            // Any other method gets the default branch: a dictionary whose "Global" entry has Id
            // "region".
            ConfigAnswers.Answer = name => name switch
            {
                "GetVirtualCardPointsProviderConfigAsync" => Task.FromResult(new VirtualCardPointsProvider { Id = "ecoshop", CustomDataId = "shop" }),
                "GetCustomDataConfigsAsync" => Task.FromResult(new Dictionary<string, CustomDataConfig> { ["shop"] = new CustomDataConfig { Id = "shop" } }),
                _ => Task.FromResult(new Dictionary<string, CustomDataConfig> { ["Global"] = new CustomDataConfig { Id = "region" } }),
            };
            // Cases: not disabled and checked gives the provider's "shop"; disabled and checked
            // gives "region"; disabled but unchecked still gives "shop".
            foreach (var (isDisable, checkIsDisable, expected) in new[] { (false, true, "shop"), (true, true, "region"), (true, false, "shop") })
            {
                // Wait stores the session before GetCustomDataConfig reads it.
                SecureStorageHelper.SetObject(new VirtualCardPointsAssignerSession { VirtualCardPointsAssigner = new VirtualCardPointsAssigner { ProviderId = "ecoshop", IsDisable = isDisable } }, Session).Wait();
                Assert.Equal(expected, Utils.GetCustomDataConfig(repository, checkIsDisable).Result.Id);
            }
            SecureStorageHelper.Remove(Session);
            // Without a session, the result comes from the default answer, "region".
            Assert.Equal("region", Utils.GetCustomDataConfig(repository).Result.Id);
        }

        public class ConfigAnswers : DispatchProxy
        {
            /// <summary>
            /// Static, so it is shared by every proxy and must be set before the first call.
            /// </summary>
            public static Func<string, object> Answer;

            protected override object Invoke(MethodInfo method, object[] args) => Answer(method.Name);
        }

        /// <summary>The app on the assign points screen, as the main screen's info dialog opens it.</summary>
        void Start()
        {
            // BackendServer.Url is read and discarded so that any setup behind it runs before the
            // app starts.
            _ = BackendServer.Url;
            p = new HeadlessPlatform();
            p.Start(() => new ObraLor.App());
            vm = Open();
            // The screen loads its providers asynchronously, so the loop waits up to ten seconds.
            Assert.True(p.Loop.RunUntil(() => vm.PointsProviders?.Any() == true, TimeSpan.FromSeconds(10)));
        }

        /// <summary>The app goes to sleep as the phone closes it (the shared banner stops on this loop); no session or scanned card stays for the next test.</summary>
        public void Dispose()
        {
            p?.App.SendSleep();
            // Waits at most one second for the shared banner to stop before disposing the
            // platform.
            p?.Loop.RunUntil(() => !SynoRioResources.Banner.IsRunning, TimeSpan.FromSeconds(1));
            p?.Dispose();
            SecureStorageHelper.Remove(Session);
            Environment.SetEnvironmentVariable("OBRALOR_SCAN", null);
        }

        AssignPointsViewModel Open()
        {
            // Waits for the main screen, starts ShowPointsAssigmentPage without awaiting its task,
            // then waits for AssignPointsParentView and returns its view model.
            Assert.True(p.Loop.RunUntil(() => p.CurrentPage.BindingContext is MainViewModel, TimeSpan.FromSeconds(20)));
            _ = ((MainViewModel)p.CurrentPage.BindingContext).ShowPointsAssigmentPage();
            Assert.True(p.Loop.RunUntil(() => p.CurrentPage is AssignPointsParentView, TimeSpan.FromSeconds(10)));
            return (AssignPointsViewModel)p.CurrentPage.BindingContext;
        }

        void Login(string user, string password, string provider)
        {
            vm.Username = user;
            vm.Password = password;
            // Single throws if no provider has that name.
            vm.SelectedPointsProvider = vm.PointsProviders.Single(i => i.Name == provider);
            vm.LoginCommand.Execute(null);
            // Waits until the loading dialog is hidden, the assign view is visible and the groups
            // are loaded.
            Assert.True(p.Loop.RunUntil(() => Settled() && vm.AssignPointsViewVisible && vm.PointsAssignmentGroups != null, TimeSpan.FromSeconds(10)));
        }

        /// <summary>The loading dialog is gone: the page takes the back button again.</summary>
        bool Settled() => !((RenraLin.Controls.RichDialog)p.CurrentPage.FindByName("loadingDialog")).IsVisible;

        void Quantities(params int[] quantities)
        {
            // Items from all groups are flattened in order. Quantities go to the first items, and
            // any later items keep their values.
            var items = vm.PointsAssignmentGroups.SelectMany(g => g.PointsAssignmentItems).ToList();
            for (var i = 0; i < quantities.Length; i++) items[i].Quantity = quantities[i];
        }

        /// <summary>
        /// Run drives the loop until the command's task ends, and the bool it returns is compared
        /// with the expected one.
        /// </summary>
        void Assigned(bool expected) => Assert.Equal(expected, Run(p, vm.ExecuteAssignPointsCommand()));

        /// <summary>Runs the action and answers the alert it brings: "title: message".</summary>
        string Alert(Action action)
        {
            action();
            var (title, message) = AppDriver.Alert(p);
            return $"{title}: {message}";
        }

        static int Points(string card, string provider) =>
            (int?)JObject.Parse(File.ReadAllText(Path.Combine(TestEnvironment.Stores, "firebase", "spots-realtime-db.example", "virtualcards.json")))[card]["pointsbyprovider"][provider]?["count"] ?? 0;
    }
}
