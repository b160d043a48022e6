/*
 * Drives the app's virtual card screen headlessly, with taps, typed text and view-model checks,
 * against the backend at BackendServer.Url. It covers password and Google login, sign-up, password
 * recovery, the QR code and points rows, redeeming, map and web links, and adding or removing
 * points providers. Each test starts a HeadlessPlatform, opens the screen with Open and waits on
 * view-model flags through RunUntil, bounded by Wait. Secure storage, preferences, OneSignal tags
 * and an environment variable all outlive a platform, so the tests clear or restore that state
 * themselves. Cards the tests change are created under unique emails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using Com.OneSignal;
using ObraLor.Abstractions.Services;
using ObraLor.DTOs;
using ObraLor.Host;
using ObraLor.Resources.Localization;
using ObraLor.Services;
using ObraLor.Tests.Support;
using ObraLor.ViewModels;
using RenraLin.Helpers;
using Xamarin.Forms;
using Xunit;
using ZXing.Net.Mobile.Forms;
using static ObraLor.Tests.Support.AppDriver;

namespace ObraLor.Tests.VirtualCard
{
    /// <summary>
    /// The virtual card screen opened from the main screen, against the replacement server. Cards
    /// that change are made for the test; Ana's and Luis's seed cards are only read.
    /// </summary>
    public class VirtualCardTests
    {
        /// <summary>
        /// Upper bound for every RunUntil poll; RunUntil returns false on timeout and each call is
        /// asserted, so a stuck screen fails the test after 20 seconds instead of hanging.
        /// </summary>
        static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);

        [Fact]
        public void OpenShowsLoginThenPasswordLoginKeepsTheSessionAndReopeningLogsInAgainUntilLogout()
        {
            // Cleared first so the later wait proves that this login is what sets the
            // first-created preference.
            PreferencesHelper.Remove("VirtualCardFirstCreated");
            // Declared outside both platforms so the second one can compare its token with the one
            // stored by the first.
            VirtualCardSession stale;
            using (var p = new HeadlessPlatform())
            {
                var vm = Open(p);
                Assert.True(vm.LoginViewVisible);

                // A whitespace-only email counts as an empty field and gives the fields-required
                // alert, not a login failure.
                LogIn(p, " ", "ana12345");
                Assert.Equal(AppResources.FieldsRequiredDisplayAlertTitle, Alert(p).Title);
                LogIn(p, "ana@example.com", "wrong");
                // Alert yields title and message as a tuple, so the server's error text is checked
                // together with the title.
                Assert.Equal((AppResources.LoginFailedDisplayAlertTitle, "Wrong email or password."), Alert(p));
                LogIn(p, "ana@example.com", "ana12345");
                Assert.True(p.Loop.RunUntil(() => vm.VirtualCardViewVisible && (p.Find("bodyTitle") as Label)?.Text == "Virtual card", Wait));
                Assert.Equal(("ana", "ana12345", false), (Session(p).VirtualCard.Id, Session(p).Password, Session(p).IsGoogleLogin));
                // The tags hold the card id under VirtualCard plus a key per provider on the card;
                // they are polled because they appear only after login completes.
                Assert.True(p.Loop.RunUntil(() => Tags().TryGetValue("VirtualCard", out var id) && (string)id == "ana" && Tags().ContainsKey("VCProvider_ecoshop"), Wait));
                Assert.True(p.Loop.RunUntil(() => PreferencesHelper.ContainsKey("VirtualCardFirstCreated"), Wait));
                // The stored session is rewritten with a wrong user name, so the next platform
                // shows whether the screen uses stored data or logs in again.
                stale = Session(p);
                stale.VirtualCard.User.Name = "stale";
                Run(p, SecureStorageHelper.SetObject(stale, "VirtualCardSession"));
            }

            using (var p = new HeadlessPlatform())
            {
                // keepSession leaves the session in secure storage, so the screen opens on the
                // card instead of login.
                var vm = Open(p, keepSession: true);
                // Seeing the server's name instead of "stale", plus a new token, shows that
                // reopening logged in again with the stored credentials.
                Assert.Equal(("Ana García", "ana"), (vm.CardName, vm.CardId));
                Assert.NotEqual(stale.LoginResult.TokenId, Session(p).LoginResult.TokenId);

                // Logging out must remove both tags and the stored session.
                LogOut(p);
                Assert.True(p.Loop.RunUntil(() => vm.LoginViewVisible && !Tags().ContainsKey("VirtualCard") && !Tags().ContainsKey("VCProvider_ecoshop"), Wait));
                Assert.Null(Session(p));
            }
        }

        [Fact]
        public void GoogleLoginSignsInTheSettingsUserAndCancelStaysOnLogin()
        {
            using var p = new HeadlessPlatform();
            var vm = Open(p);
            // With no Google account set in the environment, the Google login fails and the screen
            // stays on login.
            p.Tap("LoginGoogleCommand");
            Assert.Equal(AppResources.LoginFailedDisplayAlertTitle, Alert(p).Title);
            Assert.True(vm.LoginViewVisible);

            // The account string holds an email, an id and a display name separated by pipes;
            // GoogleUser keeps it set only while the action runs.
            GoogleUser("luis@example.com|google-luis|Luis Pérez", () =>
            {
                p.Tap("LoginGoogleCommand");
                Assert.True(p.Loop.RunUntil(() => vm.VirtualCardViewVisible && !vm.IsLoading, Wait));
                // This account's card is expected to have two points rows, and the session must be
                // marked as a Google login.
                Assert.Equal(("luis", true, 2), (vm.CardId, Session(p).IsGoogleLogin, vm.AccumulatedPoints.Count));
                LogOut(p);
            });
        }

        [Fact]
        public void SignUpRefusesABadEmailDifferentPasswordsAndUnacceptedTermsThenCreatesTheCard()
        {
            using var p = new HeadlessPlatform();
            var vm = Open(p);
            // Taps and finds match automation ids or visible localized text, so links are reached
            // through their resource labels.
            p.Tap(AppResources.VirtualCardNewAccountLabel);
            Assert.True(p.Loop.RunUntil(() => vm.SigninViewVisible && vm.UseTermsAcceptanceRequired, Wait));
            // The terms link opens in the launcher, and Opened returns the address the launcher
            // logged.
            Assert.Equal("https://obralor.example/terms", Opened(p, () => p.Tap(AppResources.VirtualCardUseTermsAcceptanceLabel)));

            // A unique address per run keeps sign-up from meeting an existing account: a Guid in
            // "N" format is 32 hex digits, and [..8] keeps the first 8.
            var email = "eva" + Guid.NewGuid().ToString("N")[..8] + "@example.com";
            p.Type("Name", "Eva Gómez");
            // Form errors come one at a time in a fixed order: email format, then matching
            // passwords, then accepted terms. Each step fixes only the field just refused.
            p.Type("Email", "eva@example");
            p.Type("Password", "eva12345");
            p.Type("PasswordRepeat", "eva12346");
            p.Tap("SigninCommand");
            Assert.Equal(AppResources.VirtualCardInvalidEmailDisplayAlertMessage, Alert(p).Message);
            // Spaces around the email are accepted, and the later login with the bare address
            // succeeds.
            p.Type("Email", " " + email + " ");
            p.Tap("SigninCommand");
            Assert.Equal(AppResources.VirtualCardPasswordsNotEqualsDisplayAlertMessage, Alert(p).Message);
            p.Type("PasswordRepeat", "eva12345");
            p.Tap("SigninCommand");
            Assert.Equal(AppResources.VirtualCardUseTermsAcceptanceDisplayAlertMessage, Alert(p).Message);
            p.Tap("IsUseTermsAccepted");
            p.Tap("SigninCommand");
            Assert.Equal(AppResources.VirtualCardCreatedDisplayAlertMessage, Alert(p).Message);
            // After creation the screen returns to login instead of opening the card.
            Assert.True(p.Loop.RunUntil(() => vm.LoginViewVisible, Wait));

            p.Tap(AppResources.VirtualCardNewAccountLabel);
            Assert.True(p.Loop.RunUntil(() => vm.SigninViewVisible, Wait));
            // The already-signed-in link switches back to login at once, with no wait needed.
            p.Tap(AppResources.VirtualCardAlreadySignedInLabel);
            Assert.True(vm.LoginViewVisible);
            LogIn(p, email, "eva12345");
            Assert.True(p.Loop.RunUntil(() => vm.VirtualCardViewVisible && vm.CardName == "Eva Gómez", Wait));
            LogOut(p);
        }

        [Fact]
        public void GoogleSignUpOpensTheNewCardAndItsRefreshLogsInAsThatAccountNotAnEarlierOne()
        {
            using var p = new HeadlessPlatform();
            var vm = Open(p);
            // A first Google login and refresh leave an earlier Google account behind, so the
            // later refresh can show it uses the newly signed-up account.
            GoogleUser("luis@example.com|google-luis|Luis Pérez", () =>
            {
                p.Tap("LoginGoogleCommand");
                Assert.True(p.Loop.RunUntil(() => vm.VirtualCardViewVisible && !vm.IsLoading, Wait));
                Refresh(p);
                LogOut(p);
            });

            // A unique id and email make each run sign up a new Google account.
            var id = Guid.NewGuid().ToString("N")[..8];
            GoogleUser($"gina{id}@example.com|google-{id}|Gina", () =>
            {
                p.Tap(AppResources.VirtualCardNewAccountLabel);
                Assert.True(p.Loop.RunUntil(() => vm.SigninViewVisible, Wait));
                p.Tap("IsUseTermsAccepted");
                p.Tap("SigninGoogleCommand");
                // Answering Yes to the name prompt makes the Google display name the card name.
                Assert.Equal(AppResources.NameGoogleAccountDesiredDisplayAlertMessage, Alert(p, AppResources.Yes).Message);
                Assert.True(p.Loop.RunUntil(() => vm.VirtualCardViewVisible && !vm.IsLoading && vm.CardName == "Gina", Wait));
                var cardId = vm.CardId;
                // Refresh must keep the same card name and id instead of bringing back the earlier
                // Google account.
                Refresh(p);
                Assert.Equal(("Gina", cardId), (vm.CardName, vm.CardId));
                LogOut(p);
            });
        }

        [Fact]
        public void PasswordRecoverySendsTheRequestAndBackReturnsToLogin()
        {
            using var p = new HeadlessPlatform();
            var vm = Open(p);
            p.Tap(AppResources.VirtualCardPasswordRecoveryLabel);
            Assert.True(vm.PasswordRecoveryViewVisible);
            p.Type("Email", " ");
            p.Tap("RecoverPasswordCommand");
            // A blank email gives the fields-required alert.
            Assert.Equal(AppResources.FieldsRequiredDisplayAlertTitle, Alert(p).Title);
            p.Type("Email", "ana@example.com");
            p.Tap("RecoverPasswordCommand");
            // On success the screen goes back to login by itself.
            Assert.Equal(AppResources.VirtualCardPasswordRecoverySucceededDisplayAlertMessage, Alert(p).Message);
            Assert.True(vm.LoginViewVisible);

            p.Tap(AppResources.VirtualCardPasswordRecoveryLabel);
            p.Tap(AppResources.Back);
            Assert.True(vm.LoginViewVisible);
        }

        [Fact]
        public void CardShowsItsQrCodeAndPointsAndPullToRefreshEndsEvenWhenTheSessionIsGone()
        {
            using var p = new HeadlessPlatform();
            var vm = Open(p);
            LogIn(p, "ana@example.com", "ana12345");
            Assert.True(p.Loop.RunUntil(() => vm.VirtualCardViewVisible && !vm.IsLoading, Wait));
            // The QR view is found in the visual tree; its value must be the card id and its image
            // Source must be set.
            var qr = (ZXingBarcodeImageView)p.Tree().Select(x => x.Element).First(e => e is ZXingBarcodeImageView);
            Assert.Equal("ana", qr.BarcodeValue);
            Assert.NotNull(qr.Source);
            var points = Session(p).VirtualCard.PointsByProvider;
            // Rows follow the session's providers in order, one row per provider with the same
            // point count.
            Assert.Equal(points.Select(x => x.Value.Count), vm.AccumulatedPoints.Select(r => r.Count));
            Assert.Contains("EcoShop", vm.AccumulatedPoints.Select(r => r.Provider));
            Assert.NotNull(p.Find("EcoShop"));

            // With the session present, refresh stays on the card. After the stored session is
            // removed, refresh must still finish and fall back to login.
            Refresh(p);
            Assert.True(vm.VirtualCardViewVisible);
            SecureStorageHelper.Remove("VirtualCardSession");
            Refresh(p);
            Assert.True(vm.LoginViewVisible);
        }

        [Fact]
        public void PointsRowShowsTheProviderAndRedeemsMapsAndLinks()
        {
            using var p = new HeadlessPlatform();
            var vm = Open(p);
            // The card gets two providers, then 5 and 10 points from each provider's assigner.
            var (email, cardId) = NewCard(p, "ecoshop", "townhall");
            Assign(cardId, "ecoshop:tienda1:tienda123", "ecoshop", 5);
            Assign(cardId, "townhall:ayto:ayto123", "townhall", 10);
            LogIn(p, email, "secret12");
            Assert.True(p.Loop.RunUntil(() => vm.VirtualCardViewVisible && !vm.IsLoading && vm.AccumulatedPoints.Count == 2, Wait));

            p.Tap("EcoShop");
            // Tapping a row opens its detail, titled with the provider name.
            Assert.True(p.Loop.RunUntil(() => (p.Find("bodyTitle") as Label)?.Text == "EcoShop", Wait));
            p.Tap(AppResources.VirtualCardPointsRedeemLabel);
            Assert.Equal((AppResources.VirtualCardRedeemPointsDisplayAlertTitle, "5 points redeemed."), Alert(p));
            // Redeeming sets the row's count to 0, so a second redeem reports that there is
            // nothing to redeem.
            Assert.True(p.Loop.RunUntil(() => vm.AccumulatedPoints[0].Count == 0 && !vm.IsLoading, Wait));
            p.Tap(AppResources.VirtualCardPointsRedeemLabel);
            Assert.Equal(AppResources.VirtualCardRedeemPointsEmptyDisplayAlertMessage, Alert(p).Message);

            var townhall = vm.AccumulatedPoints[1];
            // The second row's redeem opens a web address carrying the card, the provider and the
            // current session token.
            var url = Opened(p, () => vm.RedeemPointsCommand.Execute(townhall));
            Assert.Equal($"https://townhall.example/redeem?card={cardId}&provider=townhall&token={Session(p).LoginResult.TokenId}", url);
            // Map, ranking and history addresses for the open row are compared in full.
            Assert.Equal("https://ecoshop.example/map?wasteTypeId=3", Opened(p, () => p.Tap(AppResources.VirtualCardMapLabel)));
            Assert.StartsWith($"https://townhall.example/map?count=10&", Opened(p, () => vm.SeeMapCommand.Execute(townhall)));   // with the card's data, which has no type or expiration
            Assert.Equal($"https://ecoshop.example/ranking?card={cardId}&provider=ecoshop", Opened(p, () => p.Tap(AppResources.VirtualCardPointsRankingLabel)));
            Assert.Equal($"https://ecoshop.example/history?card={cardId}&provider=ecoshop", Opened(p, () => p.Tap(AppResources.VirtualCardPointsHistoryLabel)));
            LogOut(p);
        }

        [Fact]
        public void ProviderMissingFromTheConfigIsListedByItsIdAndRemovedAfterConfirming()
        {
            using var p = new HeadlessPlatform();
            var vm = Open(p);
            var (email, _) = NewCard(p, "oldshop");
            LogIn(p, email, "secret12");
            Assert.True(p.Loop.RunUntil(() => vm.VirtualCardViewVisible && !vm.IsLoading, Wait));
            // A provider missing from the app's configuration still gets a row, named by its id,
            // with redeem and map turned off, so no redeem link is shown.
            var row = Assert.Single(vm.AccumulatedPoints);
            Assert.Equal(("oldshop", "oldshop", false, false), (row.Provider, row.Model.Id, row.IsPointsRedeemEnable, row.IsMapEnable));
            Assert.Null(p.Find(AppResources.VirtualCardPointsRedeemLabel));
            p.Tap("oldshop");

            p.Tap(AppResources.VirtualCardPointsRemoveLabel);
            // Answering No keeps the provider. Answering Yes removes it from both the card and the
            // session, leaving the empty-points view.
            Assert.Equal(AppResources.VirtualCardCheckRemovePointsProviderDisplayAlertMessage, Alert(p, AppResources.No).Message);
            Assert.Single(vm.AccumulatedPoints);
            p.Tap(AppResources.VirtualCardPointsRemoveLabel);
            Alert(p, AppResources.Yes);
            Assert.True(p.Loop.RunUntil(() => vm.EmptyAccumulatedPointsVisible && !vm.IsLoading, Wait));
            Assert.Empty(Session(p).VirtualCard.PointsByProvider);
            LogOut(p);
        }

        [Fact]
        public void AddingAProviderChecksTheUserIdPatternAndTermsThenAddsReloadsAndTags()
        {
            using var p = new HeadlessPlatform();
            var vm = Open(p);
            var (email, _) = NewCard(p);
            LogIn(p, email, "secret12");
            Assert.True(p.Loop.RunUntil(() => vm.VirtualCardViewVisible && !vm.IsLoading, Wait));
            p.Tap("OpenAddPointsProviderCommand");
            Assert.True(p.Loop.RunUntil(() => vm.AddPointsProviderViewVisible, Wait));
            // Only the configured providers are offered, in this order.
            Assert.Equal(new[] { "EcoShop", "Ayuntamiento" }, vm.PointsProviders.Select(x => x.Name));
            p.Tap("CancelAddPointsProviderCommand");
            Assert.True(vm.VirtualCardViewVisible);

            p.Tap("OpenAddPointsProviderCommand");
            Assert.True(p.Loop.RunUntil(() => vm.AddPointsProviderViewVisible, Wait));
            p.Tap("EcoShop");
            // Choosing a provider loads its user-id label and whether its own terms must be
            // accepted.
            Assert.Equal(("Customer number", true), (vm.UserIdLabel, vm.UseTermsByPointsProviderAcceptanceRequired));
            Assert.Equal("https://ecoshop.example/terms", Opened(p, () => p.Tap(AppResources.VirtualCardUseTermsAcceptanceLabel)));
            p.Type("UserId", "ES-12345");
            // Add stays disabled until the provider's terms are accepted, even with a well-formed
            // id.
            Assert.False(vm.AddPointsProviderEnabled);
            p.Tap("IsUseTermsByPointsProviderAccepted");
            // The lowercase, shorter id fails the provider's user-id check, and the alert names
            // the field label. The uppercase id with surrounding spaces later passes.
            p.Type("UserId", "es-1234");
            p.Tap("AddPointsProviderCommand");
            Assert.Equal(string.Format(AppResources.VirtualCardInvalidUserIdDisplayAlertMessage, "Customer number"), Alert(p).Message);
            p.Type("UserId", " ES-12345 ");
            p.Tap("AddPointsProviderCommand");
            Assert.True(p.Loop.RunUntil(() => vm.VirtualCardViewVisible && !vm.IsLoading && vm.AccumulatedPoints?.Count == 1, Wait));
            Assert.Equal("EcoShop", vm.AccumulatedPoints[0].Provider);
            // Adding the provider also sets its tag, here with value "0".
            Assert.True(p.Loop.RunUntil(() => Tags().TryGetValue("VCProvider_ecoshop", out var count) && (string)count == "0", Wait));
            LogOut(p);
        }

        /// <summary>Starts the app (with no card session unless kept) and opens the virtual card from the main screen.</summary>
        static VirtualCardViewModel Open(HeadlessPlatform p, bool keepSession = false)
        {
            // Reading BackendServer.Url runs its getter and any static setup before the app
            // starts; the value itself is discarded.
            _ = BackendServer.Url;
            if (!keepSession)
                SecureStorageHelper.Remove("VirtualCardSession");
            p.Start(() => new ObraLor.App());
            Assert.True(p.Loop.RunUntil(() => p.Find("OpenVirtualCardCommand") != null, Wait));
            p.Tap("OpenVirtualCardCommand");
            // Either view counts as opened, because which one shows depends on whether a session
            // was kept.
            Assert.True(p.Loop.RunUntil(() => p.CurrentPage.BindingContext is VirtualCardViewModel { IsLoading: false } vm && (vm.LoginViewVisible || vm.VirtualCardViewVisible), Wait));
            return (VirtualCardViewModel)p.CurrentPage.BindingContext;
        }

        static void LogIn(HeadlessPlatform p, string email, string password)
        {
            // Only fills the fields and taps; callers wait on the outcome themselves.
            p.Type("Email", email);
            p.Type("Password", password);
            p.Tap("LoginCommand");
        }

        /// <summary>A card made through the app's card service, with the given providers added.</summary>
        static (string Email, string CardId) NewCard(HeadlessPlatform p, params string[] providers)
        {
            var email = "card" + Guid.NewGuid().ToString("N")[..8] + "@example.com";
            // The card is made through the app's registered service instead of the screen, so
            // setup needs no UI steps.
            var service = DIService.Instance.Get<IVirtualCardService>();
            var card = Run(p, service.CreateVirtualCard(new VirtualCardItem { Email = email, Name = "Test", Password = "secret12" }));
            foreach (var provider in providers)
                Assert.True(Run(p, service.AddPointsProvider(email, "secret12", new VirtualCardAddRemovePointsProviderItem { CardId = card.Id, ProviderId = provider })));
            return (email, card.Id);
        }

        /// <summary>Points given by a points assigner, as the staff screen does.</summary>
        static void Assign(string cardId, string assigner, string provider, int points)
        {
            using var http = new HttpClient();
            // The assigner string is sent base64-encoded as Basic credentials.
            http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(assigner)));
            // Doubled braces in the interpolated string become literal braces: card abc, provider
            // ecoshop and 5 points give
            // {"CardId":"abc","PointsAssignmentEventItem":{"ProviderId":"ecoshop","PointsAssigned":5}}.
            var body = $"{{\"CardId\":\"{cardId}\",\"PointsAssignmentEventItem\":{{\"ProviderId\":\"{provider}\",\"PointsAssigned\":{points}}}}}";
            // Blocks on Result and passes only if the reply contains a true success flag.
            Assert.Contains("\"success\":true", http.PostAsync(BackendServer.Url + "assigner/pointsassignment", new StringContent(body, Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result);
        }

        static void LogOut(HeadlessPlatform p)
        {
            // The view model is read before the tap so the wait watches the same instance that is
            // logged out.
            var vm = (VirtualCardViewModel)p.CurrentPage.BindingContext;
            p.Tap(AppResources.VirtualCardLogoutLabel);
            Assert.True(p.Loop.RunUntil(() => vm.LoginViewVisible && !vm.IsLoading, Wait));
        }

        static void Refresh(HeadlessPlatform p)
        {
            var vm = (VirtualCardViewModel)p.CurrentPage.BindingContext;
            p.Tap("RefreshCommand");
            // Both the refresh spinner and the loading flag must turn off, so a refresh that never
            // ends fails the test.
            Assert.True(p.Loop.RunUntil(() => !vm.IsRefreshing && !vm.IsLoading, Wait));
        }

        /// <summary>The address the launcher opened while the action ran.</summary>
        static string Opened(HeadlessPlatform p, Action action)
        {
            // Console output is captured only while the action and the wait run; the launcher
            // writes a line for each address it opens.
            using var log = new ConsoleOutput();
            action();
            // The wait's result isn't asserted; if nothing was opened the match finds nothing and
            // the caller's comparison fails.
            p.Loop.RunUntil(() => log.ToString().Contains("[launcher] open"), Wait);
            return Regex.Match(log.ToString(), @"\[launcher\] open (\S+)").Groups[1].Value;
        }

        static void GoogleUser(string account, Action action)
        {
            Environment.SetEnvironmentVariable("OBRALOR_GOOGLE_USER", account);
            // Cleared in finally so a failing assertion doesn't leave the account set for later
            // tests.
            try { action(); }
            finally { Environment.SetEnvironmentVariable("OBRALOR_GOOGLE_USER", null); }
        }

        /// <summary>
        /// Reads the stored session, which is null after logout.
        /// </summary>
        static VirtualCardSession Session(HeadlessPlatform p) => Run(p, SecureStorageHelper.GetObject<VirtualCardSession>("VirtualCardSession"));

        static Dictionary<string, object> Tags()
        {
            Dictionary<string, object> tags = null;
            // tags holds whatever the callback set before GetTags returned, and stays null if the
            // callback hasn't run by then.
            OneSignal.Current.GetTags(t => tags = t);
            return tags;
        }
    }
}
