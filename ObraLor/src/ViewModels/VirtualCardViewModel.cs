/*
 * Runs a points-card screen built from five panels: sign-up, login, password recovery, card and
 * add-provider. Each SetViewsVisible call clears every form field and shows at most one of them.
 * Sign-up and login use either email and password or a Google account, and a successful login
 * stores a VirtualCardSession (card, login result, password, Google flag) in secure storage under
 * the "VirtualCardSession" key, which Logout removes. Card actions run through
 * ExecuteOnVirtualCard, which reads that session, can log in again and refetch the card first, and
 * logs the user out when that fails. Alerts reach the view through
 * Utils.SendDisplayAlertMessageToView keys or SendDisplayAlertMessage, and provider settings are
 * mostly read from the repository as actions run.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using ObraLor.Abstractions.Repositories;
using ObraLor.Abstractions.Services;
using ObraLor.DTOs;
using ObraLor.Helpers;
using ObraLor.Models;
using ObraLor.Resources.Localization;
using ObraLor.Services;
using RenraLin.DTOs;
using RenraLin.Helpers;
using RenraLin.Login.Models;
using RenraLin.Services.Diagnostics.Abstraction;
using RenraLin.ViewModels;
using MvvmHelpers.Commands;
using Plugin.GoogleClient;
using Plugin.GoogleClient.Shared;
using Xamarin.Essentials;

namespace ObraLor.ViewModels
{
    public class VirtualCardViewModel : BaseViewModel
    {
        private readonly ISynoRioConfigRepository _synoRioConfigRepository;
        private readonly ILoggingService _loggingService;
        private readonly ILoginService _loginService;
        private readonly IVirtualCardService _virtualCardService;
        private readonly INotificationService _notificationService;
        private readonly IDebugService _debugService;
        private readonly IGoogleClientManager _googleClientManager;

        /// <summary>
        /// Email format check used by sign-up, login and recovery on the trimmed input: a local
        /// part, an @, one or more labels each ending in a dot, and a final label of two to four
        /// characters. A value whose last label is six letters long, such as one ending in .travel,
        /// fails, while one ending in .com passes.
        /// </summary>
        private static Regex _emailRegex = new Regex("^[\\w-\\.]+@([\\w-]+\\.)+[\\w-]{2,4}$");

        /// <summary>
        /// Parameterless form for creating the view model without injection: it resolves the six
        /// services from the DIService singleton and chains to the main constructor, so the same
        /// null checks apply.
        /// </summary>
        public VirtualCardViewModel()
            : this(
                DIService.Instance.Get<ISynoRioConfigRepository>(),
                DIService.Instance.Get<ILoginService>(),
                DIService.Instance.Get<IVirtualCardService>(),
                DIService.Instance.Get<INotificationService>(),
                DIService.Instance.Get<IDebugService>(),
                DIService.Instance.Get<ILoggingService>())
        {
        }

        /// <summary>
        /// The repository, login, card and notification services are required and throw
        /// ArgumentNullException when null. The debug and logging services are stored as given and
        /// may be null.
        /// </summary>
        public VirtualCardViewModel(
            ISynoRioConfigRepository synoRioConfigRepository,
            ILoginService loginService,
            IVirtualCardService virtualCardService,
            INotificationService notificationService,
            IDebugService debugService,
            ILoggingService loggingService)
        {
            _synoRioConfigRepository = synoRioConfigRepository ??
                                         throw new ArgumentNullException(nameof(synoRioConfigRepository));
            _loginService = loginService ?? throw new ArgumentNullException(nameof(loginService));
            _virtualCardService = virtualCardService ?? throw new ArgumentNullException(nameof(virtualCardService));
            _notificationService = notificationService ?? throw new ArgumentNullException(nameof(notificationService));
            _debugService = debugService;
            _loggingService = loggingService;

            // Every Google sign-in, silent token refresh and logout in this class goes through
            // this one shared client instance. Its IdToken property is what the requests carry.
            _googleClientManager = CrossGoogleClient.Current;
        }

        /// <summary>
        /// Guards InitializeAsync so the forced card reload runs only on its first call for this
        /// instance.
        /// </summary>
        private bool _virtualCardInitialized;

        #region Sign vars

        private string _name;

        public string Name
        {
            get => _name;
            set
            {
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged(nameof(Name));
                    OnPropertyChanged(nameof(SigninEnabled));
                }
            }
        }

        private string _email;

        /// <summary>
        /// Email feeds the enabled state of the login, sign-up and recovery buttons, so its setter
        /// raises all three derived properties.
        /// </summary>
        public string Email
        {
            get => _email;
            set
            {
                if (_email != value)
                {
                    _email = value;
                    OnPropertyChanged(nameof(Email));
                    OnPropertyChanged(nameof(LoginEnabled));
                    OnPropertyChanged(nameof(SigninEnabled));
                    OnPropertyChanged(nameof(PasswordRecoveryEnabled));
                }
            }
        }

        private string _password;

        public string Password
        {
            get => _password;
            set
            {
                if (_password != value)
                {
                    _password = value;
                    OnPropertyChanged(nameof(Password));
                    OnPropertyChanged(nameof(LoginEnabled));
                    OnPropertyChanged(nameof(SigninEnabled));
                }
            }
        }

        private string _passwordRepeat;

        public string PasswordRepeat
        {
            get => _passwordRepeat;
            set
            {
                if (_passwordRepeat != value)
                {
                    _passwordRepeat = value;
                    OnPropertyChanged(nameof(PasswordRepeat));
                    OnPropertyChanged(nameof(SigninEnabled));
                }
            }
        }

        private bool _useTermsAcceptanceRequired;

        /// <summary>
        /// Copied from the card config when the sign-up panel opens. SetViewsVisible does not reset
        /// it, so it keeps the value set just before the panel switch.
        /// </summary>
        public bool UseTermsAcceptanceRequired
        {
            get => _useTermsAcceptanceRequired;
            set
            {
                if (_useTermsAcceptanceRequired != value)
                {
                    _useTermsAcceptanceRequired = value;
                    OnPropertyChanged(nameof(UseTermsAcceptanceRequired));
                    OnPropertyChanged(nameof(SigninEnabled));
                }
            }
        }
        
        private bool _isUseTermsAccepted;

        public bool IsUseTermsAccepted
        {
            get => _isUseTermsAccepted;
            set
            {
                if (_isUseTermsAccepted != value)
                {
                    _isUseTermsAccepted = value;
                    OnPropertyChanged(nameof(IsUseTermsAccepted));
                    OnPropertyChanged(nameof(SigninEnabled));
                }
            }
        }

        private bool _signingViewVisible;

        /// <summary>
        /// The backing field is _signingViewVisible. The setter raises SigninEnabled because that
        /// property starts with this flag.
        /// </summary>
        public bool SigninViewVisible
        {
            get => _signingViewVisible;
            set
            {
                if (_signingViewVisible != value)
                {
                    _signingViewVisible = value;
                    OnPropertyChanged(nameof(SigninViewVisible));
                    OnPropertyChanged(nameof(SigninEnabled));
                }
            }
        }

        /// <summary>
        /// Only checks for non-empty text, so whitespace-only names pass here and are rejected
        /// later by ExecuteSigninCommand. Terms acceptance is not part of this test; it is checked
        /// only when the command runs.
        /// </summary>
        public bool SigninEnabled =>
            SigninViewVisible && !string.IsNullOrEmpty(Name) && !string.IsNullOrEmpty(Email) &&
            !string.IsNullOrEmpty(Password) && !string.IsNullOrEmpty(PasswordRepeat);

        private ICommand _signingCommand;

        /// <summary>
        /// Created on first access and cached in the field. Its can-execute test reads
        /// SigninEnabled at call time, and any exception from the sign-up flow goes to the logging
        /// service instead of the caller.
        /// </summary>
        public ICommand SigninCommand =>
            _signingCommand ?? (_signingCommand = new AsyncCommand(
                ExecuteSigninCommand,
                _ => SigninEnabled,
                ex =>
                {
                    _loggingService?.LogException(ex);
                }));

        private ICommand _signingGoogleCommand;

        /// <summary>
        /// Has no can-execute test, so Google sign-up stays available whatever the form contains.
        /// The service and terms checks happen inside ExecuteSigninGoogleCommand.
        /// </summary>
        public ICommand SigninGoogleCommand =>
            _signingGoogleCommand ?? (_signingGoogleCommand = new AsyncCommand(
                ExecuteSigninGoogleCommand,
                onException: ex =>
                {
                    _loggingService?.LogException(ex);
                }));

        private ICommand _alreadySignedInCommand;

        /// <summary>
        /// Switching to the login panel through SetViewsVisible also discards any sign-up fields
        /// typed so far.
        /// </summary>
        public ICommand AlreadySignedInCommand => _alreadySignedInCommand ??
                                                  (_alreadySignedInCommand = new Command(
                                                      () => { SetViewsVisible(loginVewVisible: true); },
                                                      () => SigninViewVisible));

        private ICommand _seeUseTermsAcceptanceCommand;

        public ICommand SeeUseTermsAcceptanceCommand =>
            _seeUseTermsAcceptanceCommand ?? (_seeUseTermsAcceptanceCommand = new AsyncCommand(
                ExecuteSeeUseTermsAcceptanceCommand,
                _ => SigninViewVisible,
                ex => { _loggingService.LogException(ex); }));
        
        /// <summary>
        /// Reads the card config again on each press. When acceptance is not required or the URL is
        /// blank, nothing happens and no alert is shown. A URL the Uri constructor rejects throws,
        /// and the command's handler logs it.
        /// </summary>
        private async Task ExecuteSeeUseTermsAcceptanceCommand()
        {
            var virtualCardConfig = await _synoRioConfigRepository.GetVirtualCardConfigAsync();
            if (virtualCardConfig.UseTermsAcceptanceRequired == true &&
                !string.IsNullOrWhiteSpace(virtualCardConfig.UseTermsAcceptanceUrl))
            {
                await Launcher.OpenAsync(new Uri(virtualCardConfig.UseTermsAcceptanceUrl));
            }
        }

        /// <summary>
        /// Set after the first prompt about using the Google account name. Nothing resets it, so
        /// the prompt appears at most once per view-model instance.
        /// </summary>
        private bool _nameForGoogleDesiredExecuted;

        /// <summary>
        /// Validates the sign-up form step by step, stopping at the first failing rule with that
        /// rule's alert key, then creates the card with the password. The new account is not logged
        /// in: on success the user is sent to the login panel with empty fields.
        /// </summary>
        private async Task ExecuteSigninCommand()
        {
            try
            {
                IsLoading = true;

                // The card service is asked first, so a disabled service blocks sign-up before any
                // field is validated.
                if (await _virtualCardService.IsVirtualCardServiceDisable())
                {
#pragma warning disable 4014
                    Utils.SendDisplayAlertMessageToView(this, "ServiceNotAvailable");
#pragma warning restore 4014

                    return;
                }
                
                // Name and email use the whitespace test here, unlike SigninEnabled. For example,
                // a Name of "   " enables the button yet stops here with FieldsRequired. Passwords
                // only need to be non-empty, so a space-only password passes.
                if (string.IsNullOrWhiteSpace(Name) || string.IsNullOrWhiteSpace(Email) ||
                    string.IsNullOrEmpty(Password) || string.IsNullOrEmpty(PasswordRepeat))
                {
#pragma warning disable 4014
                    Utils.SendDisplayAlertMessageToView(this, "FieldsRequired");
#pragma warning restore 4014

                    return;
                }

                // Trimming first means surrounding spaces do not fail the pattern. The trimmed
                // value is also the one sent to the service.
                if (!_emailRegex.IsMatch(Email.Trim()))
                {
#pragma warning disable 4014
                    Utils.SendDisplayAlertMessageToView(this, "VirtualCardInvalidEmail");
#pragma warning restore 4014

                    return;
                }

                // Passwords are compared untrimmed and case-sensitively, so "abc" and "abc " count
                // as different.
                if (Password != PasswordRepeat)
                {
#pragma warning disable 4014
                    Utils.SendDisplayAlertMessageToView(this, "VirtualCardPasswordsNotEquals");
#pragma warning restore 4014

                    return;
                }

                // UseTermsAcceptanceRequired was copied from the config when the panel opened, so
                // a config change after that is not seen here.
                if (UseTermsAcceptanceRequired && !IsUseTermsAccepted)
                {
#pragma warning disable 4014
                    Utils.SendDisplayAlertMessageToView(this, "VirtualCardUseTermsAcceptance");
#pragma warning restore 4014

                    return;
                }

                // Name and email are trimmed; the password is sent as typed. A null result means
                // the card was not created, and any alert comes from the callbacks set up in
                // CreateVirtualCard.
                var virtualCard =
                    await CreateVirtualCard(Email.Trim(), Name.Trim(), Password);
                if (virtualCard != null)
                {
#pragma warning disable 4014
                    Utils.SendDisplayAlertMessageToView(this, "VirtualCardCreated");
#pragma warning restore 4014
                    // The created-card alert is followed by the switch to the login panel, which
                    // clears every field, including the password just entered.
                    SetViewsVisible(loginVewVisible: true);
                    _loggingService.LogVirtualCardCreatedEvent(virtualCard.Id);
                }
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Google sign-up runs in this order: service check, an optional one-time name prompt,
        /// terms acceptance, the interactive Google login, then card creation with the Google ID
        /// token instead of a password. On success the session is stored and the card shown at
        /// once, unlike password sign-up.
        /// </summary>
        private async Task ExecuteSigninGoogleCommand()
        {
            try
            {
                IsLoading = true;

                if (await _virtualCardService.IsVirtualCardServiceDisable())
                {
#pragma warning disable 4014
                    Utils.SendDisplayAlertMessageToView(this, "ServiceNotAvailable");
#pragma warning restore 4014

                    return;
                }
                
                // With no name typed, the first press shows a yes/no alert whose accept action
                // runs this method again. The flag is set before that rerun, so the second pass
                // skips the prompt and continues. Answering no simply ends this press, and the
                // next press goes on without the prompt.
                if (!_nameForGoogleDesiredExecuted && string.IsNullOrWhiteSpace(Name))
                {
                    var displayAlert = new DisplayAlertMessage
                    {
                        Title = AppResources.NameGoogleAccountDesiredDisplayAlertTitle,
                        Message = AppResources.NameGoogleAccountDesiredDisplayAlertMessage,
                        Accept = AppResources.Yes,
                        Cancel = AppResources.No,
                        AcceptAction = ExecuteSigninGoogleCommand
                    };
                    SendDisplayAlertMessage(displayAlert);
                    _nameForGoogleDesiredExecuted = true;

                    return;
                }

                if (UseTermsAcceptanceRequired && !IsUseTermsAccepted)
                {
#pragma warning disable 4014
                    Utils.SendDisplayAlertMessageToView(this, "VirtualCardUseTermsAcceptance");
#pragma warning restore 4014
                    
                    return;
                }
                
                // A null user means the Google login did not produce an account. When LoginGoogle
                // caught an exception it has already shown the LoginFailed alert.
                var googleUser = await LoginGoogle();
                if (googleUser == null) return;
                
                // The typed name wins when present, trimmed; otherwise the Google account name is
                // used. The email always comes from the Google account, not the form.
                var virtualCard =
                    await CreateVirtualCard(googleUser.Email,  string.IsNullOrWhiteSpace(Name) ? googleUser.Name : Name.Trim(), googleIdToken: _googleClientManager.IdToken);
                if (virtualCard != null)
                {
                    // No LoginResult or password is stored for this session, so later forced
                    // refreshes in ExecuteOnVirtualCard rely on the Google ID token.
                    await LoadVirtualCardSession(virtualCard, isGoogleLogin: true);
                    _loggingService.LogVirtualCardCreatedEvent(virtualCard.Id);
                }
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Builds the request from whichever credential is given: a password for email sign-up or
        /// an ID token for Google. It returns the service's task directly without awaiting it.
        /// </summary>
        private Task<VirtualCard> CreateVirtualCard(string email, string name, string password = null,
            string googleIdToken = null)
        {
            var createVirtualCardItem = new VirtualCardItem
            {
                Email = email, Name = name, Password = password, GoogleIdToken = googleIdToken
            };
            // Three callbacks turn service outcomes into alerts: service unavailable, a failure
            // carrying a server message shown verbatim in a titled alert, and a generic failure.
            // RedeemPoints below names the same three roles explicitly.
            return _virtualCardService.CreateVirtualCard(createVirtualCardItem,
                () => { Utils.SendDisplayAlertMessageToView(this, "ServiceNotAvailable"); }, error =>
                {
                    var displayAlert = new DisplayAlertMessage
                    {
                        Title = AppResources.ServiceFailedDisplayAlertTitle, Message = error, Cancel = AppResources.Ok
                    };
                    SendDisplayAlertMessage(displayAlert);
                }, () => { Utils.SendDisplayAlertMessageToView(this, "ServiceFailed"); });
        }

        #endregion

        #region Password recovery vars

        private bool _passwordRecoveryViewVisible;

        public bool PasswordRecoveryViewVisible
        {
            get => _passwordRecoveryViewVisible;
            set
            {
                if (_passwordRecoveryViewVisible != value)
                {
                    _passwordRecoveryViewVisible = value;
                    OnPropertyChanged(nameof(PasswordRecoveryViewVisible));
                }
            }
        }

        /// <summary>
        /// Derived from the recovery panel flag and the email. It is raised when Email changes.
        /// </summary>
        public bool PasswordRecoveryEnabled => PasswordRecoveryViewVisible && !string.IsNullOrEmpty(Email);

        private ICommand _recoverPasswordCommand;

        /// <summary>
        /// Enabled whenever the recovery panel is visible, even with an empty email;
        /// ExecuteRecoverPasswordCommand reports missing fields itself.
        /// </summary>
        public ICommand RecoverPasswordCommand =>
            _recoverPasswordCommand ?? (_recoverPasswordCommand = new AsyncCommand(
                ExecuteRecoverPasswordCommand,
                _ => PasswordRecoveryViewVisible,
                ex =>
                {
                    _loggingService?.LogException(ex);
                }));

        private ICommand _passwordRecoveryBackCommand;

        public ICommand PasswordRecoveryBackCommand => _passwordRecoveryBackCommand ??
                                                       (_passwordRecoveryBackCommand = new Command(
                                                           () =>
                                                           {
                                                               SetViewsVisible(loginVewVisible: true);
                                                           },
                                                           () => PasswordRecoveryViewVisible));

        /// <summary>
        /// Sends a recovery request through the login endpoint with only the trimmed email and the
        /// PasswordRecovery flag. It does not ask the card service whether it is disabled; it only
        /// requires a configured backend endpoint.
        /// </summary>
        private async Task ExecuteRecoverPasswordCommand()
        {
            try
            {
                IsLoading = true;

                if (string.IsNullOrWhiteSpace(Email))
                {
#pragma warning disable 4014
                    Utils.SendDisplayAlertMessageToView(this, "FieldsRequired");
#pragma warning restore 4014

                    return;
                }

                if (!_emailRegex.IsMatch(Email.Trim()))
                {
#pragma warning disable 4014
                    Utils.SendDisplayAlertMessageToView(this, "VirtualCardInvalidEmail");
#pragma warning restore 4014

                    return;
                }

                // A null login config and a null BackendEndpoint both stop here with
                // ServiceNotAvailable.
                var loginConfig = await _synoRioConfigRepository.GetLoginConfigAsync();
                var endpoint = loginConfig?.BackendEndpoint;
                if (endpoint == null)
                {
#pragma warning disable 4014
                    Utils.SendDisplayAlertMessageToView(this, "ServiceNotAvailable");
#pragma warning restore 4014
                    return;
                }

                // The returned LoginResult is not read. The success alert and the switch to the
                // login panel follow whenever this call completes without throwing, and a thrown
                // exception goes to the command's logger.
                await _loginService.Login(endpoint,
                    new LoginItem {Email = Email.Trim(), PasswordRecovery = true});
#pragma warning disable 4014
                Utils.SendDisplayAlertMessageToView(this, "VirtualCardPasswordRecoverySucceeded");
#pragma warning restore 4014
                SetViewsVisible(loginVewVisible: true);
            }
            finally
            {
                IsLoading = false;
            }
        }

        #endregion

        #region Login vars

        private bool _loginViewVisible;

        public bool LoginViewVisible
        {
            get => _loginViewVisible;
            set
            {
                if (_loginViewVisible != value)
                {
                    _loginViewVisible = value;
                    OnPropertyChanged(nameof(LoginViewVisible));
                    OnPropertyChanged(nameof(LoginEnabled));
                }
            }
        }

        /// <summary>
        /// Non-empty checks only. ExecuteLoginCommand repeats them with a whitespace test for the
        /// email and adds the format check.
        /// </summary>
        public bool LoginEnabled => LoginViewVisible && !string.IsNullOrEmpty(Email) && !string.IsNullOrEmpty(Password);

        private ICommand _loginCommand;

        public ICommand LoginCommand => _loginCommand ?? (_loginCommand = new AsyncCommand(
                                            ExecuteLoginCommand,
                                            _ => LoginEnabled,
                                            ex =>
                                            {
                                                _loggingService?.LogException(ex);
                                            }));

        private ICommand _passwordRecoveryCommand;

        /// <summary>
        /// Opening the recovery panel also clears the email typed on the login panel, so the user
        /// enters it again there.
        /// </summary>
        public ICommand PasswordRecoveryCommand => _passwordRecoveryCommand ??
                                                   (_passwordRecoveryCommand = new Command(
                                                       () =>
                                                       {
                                                           SetViewsVisible(passwordRecoveryViewVisible: true);
                                                       },
                                                       () => LoginViewVisible));

        private ICommand _newAccountCommand;

        public ICommand NewAccountCommand => _newAccountCommand ?? (_newAccountCommand = new AsyncCommand(
                                                 ExecuteNewAccountCommand,
                                                 _ => LoginViewVisible,
                                                 ex =>
                                                 {
                                                     _loggingService.LogException(ex);
                                                 }));

        private ICommand _loginGoogleCommand;

        public ICommand LoginGoogleCommand => _loginGoogleCommand ?? (_loginGoogleCommand =
                                                  new AsyncCommand(ExecuteLoginGoogleCommand,
                                                      onException: ex =>
                                                      {
                                                          _loggingService?.LogException(ex);
                                                      }));

        /// <summary>
        /// The terms requirement is read before switching panels because SetViewsVisible leaves
        /// UseTermsAcceptanceRequired untouched but resets IsUseTermsAccepted to false. A null
        /// config throws here, and the command's handler logs it.
        /// </summary>
        private async Task ExecuteNewAccountCommand()
        {
            var virtualCardConfig = await _synoRioConfigRepository.GetVirtualCardConfigAsync();
            UseTermsAcceptanceRequired = virtualCardConfig.UseTermsAcceptanceRequired == true;
            
            SetViewsVisible(signinViewVisible: true);
        }

        /// <summary>
        /// Email-and-password login validates the form, logs in against the backend, fetches the
        /// card with the returned user and token ids, and stores the session with the typed
        /// password. That password is later reused by forced refreshes and by provider and redeem
        /// requests.
        /// </summary>
        private async Task ExecuteLoginCommand()
        {
            try
            {
                IsLoading = true;
                
                if (await _virtualCardService.IsVirtualCardServiceDisable())
                {
#pragma warning disable 4014
                    Utils.SendDisplayAlertMessageToView(this, "ServiceNotAvailable");
#pragma warning restore 4014

                    return;
                }

                if (string.IsNullOrWhiteSpace(Email) || string.IsNullOrEmpty(Password))
                {
#pragma warning disable 4014
                    Utils.SendDisplayAlertMessageToView(this, "FieldsRequired");
#pragma warning restore 4014

                    return;
                }

                if (!_emailRegex.IsMatch(Email.Trim()))
                {
#pragma warning disable 4014
                    Utils.SendDisplayAlertMessageToView(this, "VirtualCardInvalidEmail");
#pragma warning restore 4014

                    return;
                }
                
                // forceRefresh makes Login call the login service directly rather than its cached
                // variant. A failed result has already raised its alert inside Login, so the
                // method simply returns.
                var loginResult = await Login(Email.Trim(), Password, forceRefresh: true);
                if (loginResult?.Success != true) return;

                // A null card stops the flow here without storing a session. Unlike the Google
                // path, no not-registered alert is shown.
                var virtualCard = await _virtualCardService.GetVirtualCard(loginResult.UserId,
                    loginResult.TokenId,
                    () => { Utils.SendDisplayAlertMessageToView(this, "ServiceFailed"); });
                if (virtualCard != null)
                {
                    // Password is read when the arguments are evaluated, before
                    // LoadVirtualCardSession switches panels and clears the fields.
                    await LoadVirtualCardSession(virtualCard, loginResult, Password);
                }
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Google login runs the interactive Google sign-in, then logs in to the backend with the
        /// resulting ID token and fetches the card. A Google account with no card gets the
        /// VirtualCardNotRegistered alert instead of a new card, because sign-up is a separate
        /// command.
        /// </summary>
        private async Task ExecuteLoginGoogleCommand()
        {
            try
            {
                IsLoading = true;
                
                if (await _virtualCardService.IsVirtualCardServiceDisable())
                {
#pragma warning disable 4014
                    Utils.SendDisplayAlertMessageToView(this, "ServiceNotAvailable");
#pragma warning restore 4014

                    return;
                }

                var googleUser = await LoginGoogle();
                if (googleUser == null) return;

                // IdToken is read from the shared client after LoginGoogle finishes, not from the
                // returned user.
                var loginResult = await Login(googleIdToken: _googleClientManager.IdToken, forceRefresh: true);
                if (loginResult?.Success != true) return;

                var virtualCard = await _virtualCardService.GetVirtualCard(loginResult.UserId,
                    loginResult.TokenId,
                    () => { Utils.SendDisplayAlertMessageToView(this, "ServiceFailed"); });
                if (virtualCard != null)
                {
                    await LoadVirtualCardSession(virtualCard, loginResult, isGoogleLogin: true);
                }
                else
                {
#pragma warning disable 4014
                    Utils.SendDisplayAlertMessageToView(this, "VirtualCardNotRegistered");
#pragma warning restore 4014
                }
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Persists the session, then shows it. LoadVirtualCard reads the session back from storage
        /// rather than using these arguments, so the storage write has to finish first.
        /// Notification subscriptions are started without awaiting.
        /// </summary>
        private async Task LoadVirtualCardSession(VirtualCard virtualCard, LoginResult loginResult = null,
            string password = null, bool isGoogleLogin = false)
        {
            await SecureStorageHelper.SetObject(
                new VirtualCardSession
                {
                    VirtualCard = virtualCard,
                    LoginResult = loginResult,
                    Password = password,
                    IsGoogleLogin = isGoogleLogin
                }, "VirtualCardSession");
            // Called without forceRefresh, so ExecuteOnVirtualCard skips the re-login and renders
            // the card just stored. Its finally block also clears IsLoading for the enclosing
            // command.
            await LoadVirtualCard();

            // Handed to SafeFireAndForget so the card screen does not wait for the subscription
            // updates.
            TaskHelper.SafeFireAndForget(_notificationService.AddVirtualCardSubscription(virtualCard.Id));
            TaskHelper.SafeFireAndForget(
                _notificationService.RefreshVirtualCardPointsProviderSubscriptions(virtualCard.PointsByProvider));

            // The preference key acts as a once-only flag: it is written after the info dialog
            // opens, so only the first session load on a device without the key shows the dialog.
            // IsLoading is cleared first, matching InfoCommand's can-execute test of !IsLoading.
            if (!PreferencesHelper.ContainsKey("VirtualCardFirstCreated"))
            {
                IsLoading = false;
                await Task.Delay(500);  // Delay necesario para evitar que cuando se muestre el rich dialog se vea doble popup 
                InfoCommand.Execute(null);
                PreferencesHelper.SetObject("TRUE", "VirtualCardFirstCreated");
            }
        }

        /// <summary>
        /// Wraps the event-based Google sign-in in an awaitable call. A one-shot OnLogin handler
        /// completes a TaskCompletionSource with the user, or with null when the event carries no
        /// data. Any exception, including a user cancel, shows LoginFailed and yields null; only
        /// non-cancel exceptions are logged.
        /// </summary>
        private async Task<GoogleUser> LoginGoogle()
        {
            try
            {
                // Signing out first means LoginAsync always starts from a signed-out client.
                if (_googleClientManager.IsLoggedIn)
                {
                    _googleClientManager.Logout();
                }

                // RunContinuationsAsynchronously keeps the code after await tcs.Task from running
                // inline inside the library's event callback.
                var tcs = new TaskCompletionSource<GoogleUser>(TaskCreationOptions.RunContinuationsAsynchronously);
                // Declared as null first so the lambda can refer to itself when it unsubscribes.
                EventHandler<GoogleClientResultEventArgs<GoogleUser>> onLoginHandler = null;
                onLoginHandler = (sender, loginEventArgs) =>
                {
                    if (loginEventArgs.Data != null)
                    {
                        tcs.SetResult(loginEventArgs.Data);
                    }
                    else
                    {
                        tcs.SetResult(null);
                    }

                    // Unsubscribing inside the handler limits it to one completion per call.
                    // Without it, a later login event would call SetResult on an already completed
                    // source, and that throws.
                    _googleClientManager.OnLogin -= onLoginHandler;
                };

                _googleClientManager.OnLogin += onLoginHandler;
                // LoginAsync's own result is ignored; the user comes from the OnLogin event, which
                // must fire for tcs.Task to complete.
                await _googleClientManager.LoginAsync();

                return await tcs.Task;
            }
            catch (Exception ex)
            {
                Utils.SendDisplayAlertMessageToView(this, "LoginFailed");
                // In both branches the LoginFailed alert has already been sent above.
                if (ex is GoogleClientSignInCanceledErrorException)
                {
                    // CANCELED: No se lanza la excepción dado que es el comportamiento normal y esperado cuando el usuario no quiere seleccionar una cuenta 
                }
                else
                {
                    _loggingService?.LogException(ex);
                }

                return null;
            }
        }

        /// <summary>
        /// Logs in against the configured backend with whichever credentials are passed, choosing
        /// Login or CachedLogin by forceRefresh. Every failure becomes one alert, and the result is
        /// returned unchanged, so callers must still test Success. A missing endpoint returns null.
        /// </summary>
        private async Task<LoginResult> Login(string email = null, string password = null,
            string googleIdToken = null, bool forceRefresh = false)
        {
            var loginConfig = await _synoRioConfigRepository.GetLoginConfigAsync();
            var endpoint = loginConfig?.BackendEndpoint;
            if (endpoint == null)
            {
#pragma warning disable 4014
                Utils.SendDisplayAlertMessageToView(this, "ServiceNotAvailable");
#pragma warning restore 4014
                return null;
            }

            var loginItem = new LoginItem
            {
                Email = email, Password = password, GoogleIdToken = googleIdToken, Provider = loginConfig.Provider
            };
            LoginResult loginResult;
            // Only the login commands pass forceRefresh; ExecuteOnVirtualCard's re-login uses the
            // cached variant.
            if (forceRefresh)
            {
                loginResult = await _loginService.Login(endpoint, loginItem);
            }
            else
            {
                loginResult = await _loginService.CachedLogin(endpoint, loginItem);
            }

            // Failures are sorted in this order: unverified email, then an error text, then no
            // result or no error at all, each with its own alert.
            if (loginResult?.Success != true)
            {
                if (loginResult?.IsEmailNotVerified == true)
                {
                    // Accepting resends the login with SendEmailVerification set, using this
                    // attempt's email and password. The ID token is not included, so for a Google
                    // attempt the resend carries a null email and password.
                    var displayAlert = new DisplayAlertMessage
                    {
                        Title = AppResources.LoginEmailNotVerifiedDisplayAlertTitle,
                        Message = AppResources.LoginEmailNotVerifiedDisplayAlertMessage,
                        Accept = AppResources.LoginEmailNotVerifiedDisplayAlertAcceptText,
                        Cancel = AppResources.Ok,
                        AcceptAction = () => _loginService.Login(endpoint,
                            new LoginItem
                            {
                                Email = email, Password = password, Provider = loginConfig.Provider,
                                SendEmailVerification = true
                            })
                    };
                    SendDisplayAlertMessage(displayAlert);
                }
                else if (loginResult?.Error != null)
                {
                    // A custom error holds a localizable text that is shown to the user. Any other
                    // error string is wrapped in an InvalidOperationException only to send it to
                    // the logger, and the user sees the generic LoginFailed alert.
                    if (loginResult.IsCustomError == true)
                    {
                        var displayAlert = new DisplayAlertMessage
                        {
                            Title = AppResources.LoginFailedDisplayAlertTitle,
                            Message = LocalizationHelper.GetLocalizedText(loginResult.Error),
                            Cancel = AppResources.Ok
                        };
                        SendDisplayAlertMessage(displayAlert);
                    }
                    else
                    {
#pragma warning disable 4014
                        Utils.SendDisplayAlertMessageToView(this, "LoginFailed");
#pragma warning restore 4014
                        _loggingService?.LogException(new InvalidOperationException(loginResult.Error));
                    }
                }
                else
                {
#pragma warning disable 4014
                    Utils.SendDisplayAlertMessageToView(this, "LoginFailed");
#pragma warning restore 4014
                }
            }

            return loginResult;
        }

        #endregion

        #region Virtual card vars

        private string _cardName;

        public string CardName
        {
            get => _cardName;
            set
            {
                if (_cardName != value)
                {
                    _cardName = value;
                    OnPropertyChanged(nameof(CardName));
                }
            }
        }

        private string _cardId;

        public string CardId
        {
            get => _cardId;
            set
            {
                if (_cardId != value)
                {
                    _cardId = value;
                    OnPropertyChanged(nameof(CardId));
                }
            }
        }

        private string _barcodeValue;

        public string BarcodeValue
        {
            get => _barcodeValue;
            set
            {
                if (_barcodeValue != value)
                {
                    _barcodeValue = value;
                    OnPropertyChanged(nameof(BarcodeValue));
                }
            }
        }

        private bool _virtualCardViewVisible;

        public bool VirtualCardViewVisible
        {
            get => _virtualCardViewVisible;
            set
            {
                if (_virtualCardViewVisible != value)
                {
                    _virtualCardViewVisible = value;
                    OnPropertyChanged(nameof(VirtualCardViewVisible));
                }
            }
        }

        private ObservableCollection<AccumulatedPointsGroup> _accumulatedPointsGroups;

        /// <summary>
        /// LoadVirtualCard assigns a new collection here each time. The setter has no equality
        /// check, so every assignment raises the change.
        /// </summary>
        public ObservableCollection<AccumulatedPointsGroup> AccumulatedPointsGroups
        {
            get => _accumulatedPointsGroups;
            set
            {
                _accumulatedPointsGroups = value;
                OnPropertyChanged(nameof(AccumulatedPointsGroups));
            }
        }

        private ObservableCollection<VirtualCardPointsProviderViewModel> _accumulatedPoints;

        /// <summary>
        /// The setter also raises EmptyAccumulatedPointsVisible, since that flag is derived from
        /// this collection.
        /// </summary>
        public ObservableCollection<VirtualCardPointsProviderViewModel> AccumulatedPoints
        {
            get => _accumulatedPoints;
            set
            {
                _accumulatedPoints = value;
                OnPropertyChanged(nameof(AccumulatedPoints));
                OnPropertyChanged(nameof(EmptyAccumulatedPointsVisible));
            }
        }

        /// <summary>
        /// True for a null or empty collection. Calling Remove on the collection bypasses the
        /// setter, so ExecuteRemovePointsProviderCommand raises this change itself.
        /// </summary>
        public bool EmptyAccumulatedPointsVisible => AccumulatedPoints?.Any() != true;

        private bool _isRefreshing;

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set
            {
                if (_isRefreshing != value)
                {
                    _isRefreshing = value;
                    OnPropertyChanged(nameof(IsRefreshing));
                }
            }
        }

        private ICommand _logoutCommand;

        /// <summary>
        /// Like the other card commands, enabled only while the card panel is visible.
        /// </summary>
        public ICommand LogoutCommand => _logoutCommand ?? (_logoutCommand = new AsyncCommand(
                                             ExecuteLogoutCommand,
                                             _ => VirtualCardViewVisible,
                                             ex =>
                                             {
                                                 _loggingService.LogException(ex);
                                             }));

        private ICommand _refreshCommand;

        public ICommand RefreshCommand => _refreshCommand ?? (_refreshCommand = new AsyncCommand(
                                              ExecuteRefreshCommand,
                                              _ => VirtualCardViewVisible,
                                              ex =>
                                              {
                                                  _loggingService.LogException(ex);
                                              }));

        private ICommand _openAddPointsProviderCommand;

        public ICommand OpenAddPointsProviderCommand => _openAddPointsProviderCommand ??
                                                        (_openAddPointsProviderCommand = new AsyncCommand(
                                                            ExecuteOpenAddPointsProviderCommand,
                                                            _ => VirtualCardViewVisible,
                                                            ex =>
                                                            {
                                                                _loggingService.LogException(ex);
                                                            }));

        private ICommand _redeemPointsCommand;

        /// <summary>
        /// The generic command receives the provider row as its parameter; the can-execute test
        /// ignores it.
        /// </summary>
        public ICommand RedeemPointsCommand => _redeemPointsCommand ?? (_redeemPointsCommand =
                                                   new AsyncCommand<VirtualCardPointsProviderViewModel>(
                                                       ExecuteRedeemPointsCommand,
                                                       _ => VirtualCardViewVisible,
                                                       ex =>
                                                       {
                                                           _loggingService.LogException(ex);
                                                       }));

        private ICommand _seePointsRankingCommand;

        public ICommand SeePointsRankingCommand => _seePointsRankingCommand ?? (_seePointsRankingCommand =
                                                       new AsyncCommand<VirtualCardPointsProviderViewModel>(
                                                           ExecuteSeePointsRankingCommand,
                                                           _ => VirtualCardViewVisible,
                                                           ex =>
                                                           {
                                                               _loggingService.LogException(ex);
                                                           }));

        private ICommand _seePointsHistoryCommand;

        public ICommand SeePointsHistoryCommand => _seePointsHistoryCommand ?? (_seePointsHistoryCommand =
                                                       new AsyncCommand<VirtualCardPointsProviderViewModel>(
                                                           ExecuteSeePointsHistoryCommand,
                                                           _ => VirtualCardViewVisible,
                                                           ex =>
                                                           {
                                                               _loggingService.LogException(ex);
                                                           }));

        private ICommand _removePointsProviderCommand;

        /// <summary>
        /// A plain synchronous command: it only opens the confirmation alert, and the removal
        /// itself runs from the alert's accept action.
        /// </summary>
        public ICommand RemovePointsProviderCommand => _removePointsProviderCommand ??
                                                       (_removePointsProviderCommand = new Command<VirtualCardPointsProviderViewModel>(
                                                           ExecuteRemovePointsProviderCommand,
                                                           _ => VirtualCardViewVisible));

        private ICommand _openVirtualCardPointsProviderInfoCommand;

        public ICommand OpenVirtualCardPointsProviderInfoCommand => _openVirtualCardPointsProviderInfoCommand ??
                                                                    (_openVirtualCardPointsProviderInfoCommand =
                                                                        new Command<VirtualCardPointsProviderViewModel>(
                                                                            ExecuteOpenVirtualCardPointsProviderInfoCommand,
                                                                            _ => VirtualCardViewVisible));

        private ICommand _seeMapCommand;

        public ICommand SeeMapCommand => _seeMapCommand ?? (_seeMapCommand =
                                             new AsyncCommand
                                                 <VirtualCardPointsProviderViewModel>(
                                                     ExecuteSeeMapCommand,
                                                     _ => VirtualCardViewVisible,
                                                     ex =>
                                                     {
                                                         _loggingService.LogException(ex);
                                                     }));

        /// <summary>
        /// Shows the provider's rich dialog only when its Description has entries; otherwise the
        /// tap does nothing.
        /// </summary>
        private void ExecuteOpenVirtualCardPointsProviderInfoCommand(
            VirtualCardPointsProviderViewModel virtualCardPointsProviderViewModel)
        {
            if (virtualCardPointsProviderViewModel.Model.Description?.Any() == true)
            {
                // All texts go through LocalizationHelper. Each link becomes a Uri only when its
                // text is non-empty, and a non-empty value the Uri constructor rejects throws out
                // of this plain command.
                SendMessageToView(new ViewModelToViewMessage
                {
                    MessageType = "RichDialog",
                    Content = new RichDialogDto
                    {
                        Title = virtualCardPointsProviderViewModel.Model.Name,
                        Body = LocalizationHelper.GetLocalizedText(virtualCardPointsProviderViewModel.Model
                            .Description),
                        LinkText =
                            LocalizationHelper.GetLocalizedText(virtualCardPointsProviderViewModel.Model.LinkText),
                        LinkUri = !string.IsNullOrEmpty(
                            LocalizationHelper.GetLocalizedText(virtualCardPointsProviderViewModel.Model.LinkUrl))
                            ? new Uri(
                                LocalizationHelper.GetLocalizedText(virtualCardPointsProviderViewModel.Model.LinkUrl))
                            : null,
                        ImageUrl = virtualCardPointsProviderViewModel.Model.Image,
                        ImageLinkUri = !string.IsNullOrEmpty(virtualCardPointsProviderViewModel.Model.ImageLinkUrl)
                            ? new Uri(virtualCardPointsProviderViewModel.Model.ImageLinkUrl)
                            : null
                    }
                });
            }
        }

        /// <summary>
        /// Skips both the refresh and the card-service check, so logout works from a stored session
        /// even while the service reports itself disabled. With no stored session,
        /// ExecuteOnVirtualCard shows the login panel instead.
        /// </summary>
        private Task ExecuteLogoutCommand() => ExecuteOnVirtualCard(
            async virtualCardSession =>
            {
                await Task
                    .Delay(500); // Delay necesario para evitar que cuando se muestre la confirmación se vea doble pop-up
                Logout(virtualCardSession);
            }, false, false);

        /// <summary>
        /// Removes the stored session first, so later reads in ExecuteOnVirtualCard and
        /// GetGoogleIdToken find none. It then signs out of Google, drops notification
        /// subscriptions in the background and returns to the login panel.
        /// </summary>
        private void Logout(VirtualCardSession virtualCardSession)
        {
            SecureStorageHelper.Remove("VirtualCardSession");

            if (_googleClientManager.IsLoggedIn)
            {
                _googleClientManager.Logout();
            }

            TaskHelper.SafeFireAndForget(_notificationService.RemoveVirtualCardSubscription());
            // The provider ids are the keys of the session card's points map. When there is no
            // map, the list is null and that null is passed on.
            var virtualCardPointsProvidersIds =
                virtualCardSession.VirtualCard.PointsByProvider?.Select(p => p.Key).ToList();
            TaskHelper.SafeFireAndForget(
                _notificationService.RemoveVirtualCardPointsProviderSubscriptions(virtualCardPointsProvidersIds));

            SetViewsVisible(loginVewVisible: true);
        }

        /// <summary>
        /// Fills the provider picker before showing the add panel. The picker keeps this list until
        /// the next open, and the add and terms commands validate against these same objects.
        /// </summary>
        private async Task ExecuteOpenAddPointsProviderCommand()
        {
            var virtualCardPointsProviders =
                await _synoRioConfigRepository.GetVirtualCardPointsProvidersConfigAsync();
            var virtualCardConfig = await _synoRioConfigRepository.GetVirtualCardConfigAsync();
            // Test providers appear only when both switches are on. For example, a provider with
            // IsTest set is left out when the debug service is on but DebugModeOn is false in
            // config. A null config makes this line throw, and the command logs it.
            var isDebug = _debugService?.IsDebugOn == true && virtualCardConfig.DebugModeOn == true;
            // Disabled and hidden providers are always left out. A null provider config gives an
            // empty list rather than null.
            PointsProviders = virtualCardPointsProviders?.Select(i => i.Value)
                .Where(i => i.IsDisable != true && i.IsHidden != true && (i.IsTest != true || isDebug)).ToList() ??
                              new List<VirtualCardPointsProvider>();

            SetViewsVisible(addPointsProviderViewVisible: true);
        }

        /// <summary>
        /// IsRefreshing is cleared at the end to stop the pull-to-refresh spinner. LoadVirtualCard
        /// returns null when the refresh fails, and then no subscriptions are refreshed.
        /// </summary>
        private async Task ExecuteRefreshCommand()
        {
            // forceRefresh makes ExecuteOnVirtualCard log in again and refetch the card, and a
            // failed login there logs the user out.
            var virtualCard = await LoadVirtualCard(forceRefresh: true);
            TaskHelper.SafeFireAndForget(
                _notificationService.RefreshVirtualCardPointsProviderSubscriptions(virtualCard?.PointsByProvider));

            IsRefreshing = false;
        }

        /// <summary>
        /// Runs with forceRefresh true, so the card is refetched and LoginResult renewed before
        /// redeeming. The empty-points check still uses the row's Count as it was displayed.
        /// </summary>
        private Task ExecuteRedeemPointsCommand(
            VirtualCardPointsProviderViewModel virtualCardPointsProviderViewModel) => ExecuteOnVirtualCard(
            async virtualCardSession =>
            {
                // A zero balance stops here, before any config or service call.
                if (virtualCardPointsProviderViewModel.Count == 0)
                {
#pragma warning disable 4014
                    Utils.SendDisplayAlertMessageToView(this, "VirtualCardRedeemPointsEmpty");
#pragma warning restore 4014

                    return;
                }

                var virtualCardPointsProviders =
                    await _synoRioConfigRepository.GetVirtualCardPointsProvidersConfigAsync();
                // A provider missing from the current config is treated as service unavailable, as
                // is one that does not allow redeeming or has no redeem URL. A null provider
                // config throws here, and ExecuteOnVirtualCard shows ServiceFailed.
                if (virtualCardPointsProviders.TryGetValue(virtualCardPointsProviderViewModel.Model.Id,
                    out var virtualCardPointsProvider))
                {
                    if (virtualCardPointsProvider.IsDisable == true)
                    {
#pragma warning disable 4014
                        Utils.SendDisplayAlertMessageToView(this, "VirtualCardPointsProviderDisabled");
#pragma warning restore 4014

                        return;
                    }

                    if (virtualCardPointsProvider.IsPointsRedeemEnable == true &&
                        !string.IsNullOrWhiteSpace(virtualCardPointsProvider.PointsRedeemRequestUrl))
                    {
                        if (virtualCardPointsProvider.IsPointsRedeemRequestUrlWebsite == true)
                        {
                            // Website mode opens the template in the browser, with {0} as the card
                            // id, {1} as the provider id and {2} as the login token id. A null
                            // token formats as an empty string.
                            await Launcher.OpenAsync(new Uri(string.Format(
                                virtualCardPointsProvider.PointsRedeemRequestUrl,
                                virtualCardSession.VirtualCard.Id, virtualCardPointsProvider.Id,
                                virtualCardSession.LoginResult?.TokenId)));
                        }
                        else
                        {
                            // Request mode sends through the card service with the session email
                            // and stored password. For a Google session the password is null, and
                            // the ID token fetched here is sent instead.
                            var virtualCardRedeemPointsItem = new VirtualCardRedeemPointsItem
                            {
                                CardId = virtualCardSession.VirtualCard.Id,
                                ProviderId = virtualCardPointsProvider.Id,
                                GoogleIdToken = await GetGoogleIdToken()
                            };
                            var virtualCardServiceResult = await _virtualCardService.RedeemPoints(
                                virtualCardPointsProvider.PointsRedeemRequestUrl,
                                virtualCardSession.VirtualCard.User.Email,
                                virtualCardSession.Password, virtualCardRedeemPointsItem,
                                serviceNotAvailableAction: () => { Utils.SendDisplayAlertMessageToView(this, "ServiceNotAvailable"); },
                                serviceFailedCustomErrorAction: error =>
                                {
                                    var displayAlert = new DisplayAlertMessage
                                    {
                                        Title = AppResources.ServiceFailedDisplayAlertTitle,
                                        Message = error,
                                        Cancel = AppResources.Ok
                                    };
                                    SendDisplayAlertMessage(displayAlert);
                                },
                                serviceFailed: () => { Utils.SendDisplayAlertMessageToView(this, "ServiceFailed"); });
                            // On success the card is reloaded only when the service asks for it,
                            // which runs another forced login inside the nested
                            // ExecuteOnVirtualCard. A service message, when present, is shown
                            // after that.
                            if (virtualCardServiceResult?.Success == true)
                            {
                                if (virtualCardServiceResult.IsRefreshNeeded)
                                {
                                    await LoadVirtualCard(forceRefresh: true);
                                }

                                if (virtualCardServiceResult?.Message != null)
                                {
                                    var displayAlert = new DisplayAlertMessage
                                    {
                                        Title = AppResources.VirtualCardRedeemPointsDisplayAlertTitle,
                                        Message = virtualCardServiceResult.Message,
                                        Cancel = AppResources.Ok
                                    };
                                    SendDisplayAlertMessage(displayAlert);
                                }

                                // The event is logged only on success.
                                _loggingService.LogRedeemPointsSucceededEvent(virtualCardRedeemPointsItem);
                            }
                        }
                    }
                    else
                    {
#pragma warning disable 4014
                        Utils.SendDisplayAlertMessageToView(this, "ServiceNotAvailable");
#pragma warning restore 4014
                    }
                }
                else
                {
#pragma warning disable 4014
                    Utils.SendDisplayAlertMessageToView(this, "ServiceNotAvailable");
#pragma warning restore 4014
                }
            }, true);

        /// <summary>
        /// Opens the provider's ranking page with {0} as the card id, {1} as the provider id and
        /// {2} as the row's point count. Missing, disabled, switched-off or URL-less providers get
        /// their alerts instead, and no forced refresh runs.
        /// </summary>
        private Task ExecuteSeePointsRankingCommand(
            VirtualCardPointsProviderViewModel virtualCardPointsProviderViewModel) => ExecuteOnVirtualCard(
            async virtualCardSession =>
            {
                var virtualCardPointsProviders =
                    await _synoRioConfigRepository.GetVirtualCardPointsProvidersConfigAsync();
                if (virtualCardPointsProviders.TryGetValue(virtualCardPointsProviderViewModel.Model.Id,
                    out var virtualCardPointsProvider))
                {
                    if (virtualCardPointsProvider.IsDisable == true)
                    {
#pragma warning disable 4014
                        Utils.SendDisplayAlertMessageToView(this, "VirtualCardPointsProviderDisabled");
#pragma warning restore 4014

                        return;
                    }

                    if (virtualCardPointsProvider.IsPointsRankingEnable != true ||
                        string.IsNullOrWhiteSpace(virtualCardPointsProvider.PointsRankingUrl))
                    {
#pragma warning disable 4014
                        Utils.SendDisplayAlertMessageToView(this, "ServiceNotAvailable");
#pragma warning restore 4014

                        return;
                    }

                    await Launcher.OpenAsync(new Uri(
                        string.Format(virtualCardPointsProvider.PointsRankingUrl, virtualCardSession.VirtualCard.Id,
                            virtualCardPointsProvider.Id, virtualCardPointsProviderViewModel.Count)));
                    _loggingService.LogPointsRankingVisitUrlEvent(virtualCardSession.VirtualCard.Id,
                        virtualCardPointsProvider.Id);
                }
                else
                {
#pragma warning disable 4014
                    Utils.SendDisplayAlertMessageToView(this, "ServiceNotAvailable");
#pragma warning restore 4014
                }
            }, false, true);

        /// <summary>
        /// Same flow as the ranking command, but for the history page, whose template takes only
        /// {0} for the card id and {1} for the provider id.
        /// </summary>
        private Task ExecuteSeePointsHistoryCommand(
            VirtualCardPointsProviderViewModel virtualCardPointsProviderViewModel) => ExecuteOnVirtualCard(
            async virtualCardSession =>
            {
                var virtualCardPointsProviders =
                    await _synoRioConfigRepository.GetVirtualCardPointsProvidersConfigAsync();
                if (virtualCardPointsProviders.TryGetValue(virtualCardPointsProviderViewModel.Model.Id,
                    out var virtualCardPointsProvider))
                {
                    if (virtualCardPointsProvider.IsDisable == true)
                    {
#pragma warning disable 4014
                        Utils.SendDisplayAlertMessageToView(this, "VirtualCardPointsProviderDisabled");
#pragma warning restore 4014

                        return;
                    }

                    if (virtualCardPointsProvider.IsPointsHistoryEnable != true ||
                        string.IsNullOrWhiteSpace(virtualCardPointsProvider.PointsHistoryUrl))
                    {
#pragma warning disable 4014
                        Utils.SendDisplayAlertMessageToView(this, "ServiceNotAvailable");
#pragma warning restore 4014

                        return;
                    }

                    await Launcher.OpenAsync(new Uri(
                        string.Format(virtualCardPointsProvider.PointsHistoryUrl, virtualCardSession.VirtualCard.Id,
                            virtualCardPointsProvider.Id)));
                    _loggingService.LogPointsHistoryVisitUrlEvent(virtualCardSession.VirtualCard.Id,
                        virtualCardPointsProvider.Id);
                }
                else
                {
#pragma warning disable 4014
                    Utils.SendDisplayAlertMessageToView(this, "ServiceNotAvailable");
#pragma warning restore 4014
                }
            }, false, true);

        /// <summary>
        /// Runs with the default arguments: no forced refresh, but with the service check. When
        /// MapVirtualCardDataEnabled is set, the map also receives card data and any configured
        /// custom properties; otherwise it gets only the URL and the initial waste type.
        /// </summary>
        private Task ExecuteSeeMapCommand(VirtualCardPointsProviderViewModel virtualCardPointsProviderViewModel) =>
            ExecuteOnVirtualCard(async virtualCardSession =>
            {
                var virtualCardPointsProviders =
                    await _synoRioConfigRepository.GetVirtualCardPointsProvidersConfigAsync();
                if (virtualCardPointsProviders.TryGetValue(virtualCardPointsProviderViewModel.Model.Id,
                    out var virtualCardPointsProvider))
                {
                    if (virtualCardPointsProvider.IsDisable == true)
                    {
#pragma warning disable 4014
                        Utils.SendDisplayAlertMessageToView(this, "VirtualCardPointsProviderDisabled");
#pragma warning restore 4014

                        return;
                    }

                    if (virtualCardPointsProvider.IsMapEnable != true ||
                        string.IsNullOrWhiteSpace(virtualCardPointsProvider.MapUrl))
                    {
#pragma warning disable 4014
                        Utils.SendDisplayAlertMessageToView(this, "ServiceNotAvailable");
#pragma warning restore 4014

                        return;
                    }

                    var wasteTypes = await _synoRioConfigRepository.GetWasteTypesAsync();
                    // FirstOrDefault yields null when no waste type has the configured initial id,
                    // and that null is passed to OpenMap.
                    var wasteType = wasteTypes.FirstOrDefault(w =>
                        w.Id == virtualCardPointsProvider.MapInitialWasteTypeId);
                    var customData = await _synoRioConfigRepository.GetCustomDataConfig();
                    // The indexer throws when the stored card has no entry for this provider;
                    // ExecuteOnVirtualCard catches that and shows ServiceFailed.
                    var points = virtualCardSession.VirtualCard.PointsByProvider[virtualCardPointsProviderViewModel.Model.Id];
                    if (virtualCardPointsProvider.MapVirtualCardDataEnabled == true)
                    {
                        var virtualCardPropertiesList = new List<KeyValuePair<string, string>>
                        {
                            new KeyValuePair<string, string>("count", points.Count.ToString()),
                            new KeyValuePair<string, string>("wasteType", points.Type.ToString()),
                            new KeyValuePair<string, string>("expiration", points.Expiration.ToString()),
                            new KeyValuePair<string, string>("expirationCount", points.ExpirationCount.ToString()),
                            new KeyValuePair<string, string>("cardId", virtualCardSession.VirtualCard.Id),
                            new KeyValuePair<string, string>("barcode", virtualCardSession.VirtualCard.Barcode)
                        };
                        if (customData?.CustomPropertiesKeys?.Any() == true)
                        {
                            // Only keys present in both the config list and the card's custom data
                            // are added, each prefixed with "custom". For example, config key
                            // "zone" with card value "north" becomes "customzone" = "north". A key
                            // listed twice in the config produces a duplicate, and ToDictionary
                            // then throws.
                            foreach (var customPropertyKey in customData.CustomPropertiesKeys)
                            {
                                if (virtualCardSession.VirtualCard.CustomData?.Any(d => d.Id == customPropertyKey) ==
                                    true)
                                {
                                    var customProperty = virtualCardSession.VirtualCard.CustomData
                                        .FirstOrDefault(d => d.Id == customPropertyKey);
                                    virtualCardPropertiesList.Add(
                                        new KeyValuePair<string, string>("custom" + customPropertyKey,
                                            customProperty.Value));
                                }
                            }
                        }

                        // Exceptions raised inside OpenMap are handed back through the callback to
                        // the logger.
                        await MapHelper.OpenMap(virtualCardPointsProvider.MapUrl, wasteType,
                            virtualCardPropertiesList.ToDictionary(k => k.Key, k => k.Value),
                            ex => _loggingService.LogException(ex));
                    }
                    else
                    {
                        await MapHelper.OpenMap(virtualCardPointsProvider.MapUrl, wasteType,
                            null,
                            ex => _loggingService.LogException(ex));
                    }

                    // Logged after OpenMap returns in either branch.
                    _loggingService.LogSeeMapEvent(virtualCardSession.VirtualCard.Id, virtualCardPointsProvider.Id);
                }
                else
                {
#pragma warning disable 4014
                    Utils.SendDisplayAlertMessageToView(this, "ServiceNotAvailable");
#pragma warning restore 4014
                }
            });

        /// <summary>
        /// Asks for confirmation first. The accept action runs the removal through
        /// ExecuteOnVirtualCard without a refresh, sending card, provider and any Google ID token
        /// along with the stored credentials.
        /// </summary>
        private void ExecuteRemovePointsProviderCommand(VirtualCardPointsProviderViewModel virtualCardPointsProviderViewModel)
        {
            var displayAlert = new DisplayAlertMessage
            {
                Title = AppResources.VirtualCardCheckRemovePointsProviderDisplayAlertTitle,
                Message = AppResources.VirtualCardCheckRemovePointsProviderDisplayAlertMessage,
                Accept = AppResources.Yes,
                Cancel = AppResources.No,
                AcceptAction = () =>
                    ExecuteOnVirtualCard(async virtualCardSession =>
                    {
                        var virtualCardAddRemovePointsProviderItem = new VirtualCardAddRemovePointsProviderItem
                        {
                            CardId = virtualCardSession.VirtualCard.Id,
                            ProviderId = virtualCardPointsProviderViewModel.Model.Id,
                            GoogleIdToken = await GetGoogleIdToken()
                        };

                        if (await _virtualCardService.RemovePointsProvider(virtualCardSession.VirtualCard.User.Email,
                            virtualCardSession.Password, virtualCardAddRemovePointsProviderItem,
                            () => { Utils.SendDisplayAlertMessageToView(this, "ServiceNotAvailable"); },
                            error =>
                            {
                                var failureAlert = new DisplayAlertMessage
                                {
                                    Title = AppResources.ServiceFailedDisplayAlertTitle,
                                    Message = error,
                                    Cancel = AppResources.Ok
                                };
                                SendDisplayAlertMessage(failureAlert);
                            }, () => { Utils.SendDisplayAlertMessageToView(this, "ServiceFailed"); }))
                        {
                            // Success updates the screen and the stored session in place instead
                            // of reloading the card. The row leaves the list, the empty-state flag
                            // is raised by hand, the provider leaves the session's points map and
                            // the session is written back.
                            AccumulatedPoints.Remove(virtualCardPointsProviderViewModel);
                            OnPropertyChanged(nameof(EmptyAccumulatedPointsVisible));
                            // This is the map of the session object just read, so after the write
                            // below, the next read of the stored session no longer contains this
                            // provider.
                            virtualCardSession.VirtualCard.PointsByProvider.Remove(
                                virtualCardAddRemovePointsProviderItem.ProviderId);
                            await SecureStorageHelper.SetObject(virtualCardSession, "VirtualCardSession");
                            TaskHelper.SafeFireAndForget(
                                _notificationService.RemoveVirtualCardPointsProviderSubscription(
                                    virtualCardAddRemovePointsProviderItem.ProviderId));
                            _loggingService.LogPointsProviderRemovedEvent(virtualCardAddRemovePointsProviderItem);
                        }
                    }, false, true)
            };
            SendDisplayAlertMessage(displayAlert);
        }

        #endregion

        #region Add points provider vars

        private bool _addPointsProviderViewVisible;

        public bool AddPointsProviderViewVisible
        {
            get => _addPointsProviderViewVisible;
            set
            {
                if (_addPointsProviderViewVisible != value)
                {
                    _addPointsProviderViewVisible = value;
                    OnPropertyChanged(nameof(AddPointsProviderViewVisible));
                    OnPropertyChanged(nameof(AddPointsProviderEnabled));
                }
            }
        }

        private string _userId;

        /// <summary>
        /// Entered on the add panel; it is trimmed and upper-cased when sent.
        /// </summary>
        public string UserId
        {
            get => _userId;
            set
            {
                if (_userId != value)
                {
                    _userId = value;
                    OnPropertyChanged(nameof(UserId));
                    OnPropertyChanged(nameof(AddPointsProviderEnabled));
                }
            }
        }

        private List<VirtualCardPointsProvider> _pointsProviders;

        public List<VirtualCardPointsProvider> PointsProviders
        {
            get => _pointsProviders;
            set
            {
                _pointsProviders = value;
                OnPropertyChanged(nameof(PointsProviders));
            }
        }

        private VirtualCardPointsProvider _selectedPointsProvider;

        /// <summary>
        /// No equality check; each assignment raises every property derived from the selection, so
        /// the label, placeholder and both requirement flags follow the picker.
        /// </summary>
        public VirtualCardPointsProvider SelectedPointsProvider
        {
            get => _selectedPointsProvider;
            set
            {
                _selectedPointsProvider = value;
                OnPropertyChanged(nameof(SelectedPointsProvider));
                OnPropertyChanged(nameof(AddPointsProviderEnabled));
                OnPropertyChanged(nameof(UserIdRequired));
                OnPropertyChanged(nameof(UserIdLabel));
                OnPropertyChanged(nameof(UserIdPlaceholder));
                OnPropertyChanged(nameof(UseTermsByPointsProviderAcceptanceRequired));
            }
        }
        
        private bool _isUseTermsByPointsProviderAccepted;

        public bool IsUseTermsByPointsProviderAccepted
        {
            get => _isUseTermsByPointsProviderAccepted;
            set
            {
                if (_isUseTermsByPointsProviderAccepted != value)
                {
                    _isUseTermsByPointsProviderAccepted = value;
                    OnPropertyChanged(nameof(IsUseTermsByPointsProviderAccepted));
                    OnPropertyChanged(nameof(AddPointsProviderEnabled));
                }
            }
        }

        public bool UserIdRequired => SelectedPointsProvider?.UserIdRequired == true;

        /// <summary>
        /// Falls back to the generic resource label when no provider is selected or the provider
        /// has no label of its own.
        /// </summary>
        public string UserIdLabel => SelectedPointsProvider?.UserIdLabel ?? AppResources.VirtualCardUserIdLabel;

        public string UserIdPlaceholder => SelectedPointsProvider?.UserIdPlaceholder;
        
        public bool UseTermsByPointsProviderAcceptanceRequired => SelectedPointsProvider?.UseTermsAcceptanceRequired == true;

        /// <summary>
        /// For example, a provider that needs a user id but no terms gives false with UserId "  "
        /// because of the whitespace test, and true once "A1" is typed.
        /// </summary>
        public bool AddPointsProviderEnabled =>
            AddPointsProviderViewVisible && SelectedPointsProvider != null &&
            (SelectedPointsProvider.UserIdRequired != true || !string.IsNullOrWhiteSpace(UserId)) &&
            (SelectedPointsProvider.UseTermsAcceptanceRequired != true || IsUseTermsByPointsProviderAccepted);
        
        private ICommand _seeUseTermsByPointsProviderAcceptanceCommand;

        public ICommand SeeUseTermsByPointsProviderAcceptanceCommand =>
            _seeUseTermsByPointsProviderAcceptanceCommand ?? (_seeUseTermsByPointsProviderAcceptanceCommand = new AsyncCommand(
                ExecuteSeeUseTermsByPointsProviderAcceptanceCommand,
                _ => AddPointsProviderViewVisible,
                ex => { _loggingService.LogException(ex); }));

        /// <summary>
        /// Opens the provider terms only when UseTermsAcceptanceRequired is set and a URL
        /// exists. A null or disabled selection shows the disabled alert instead.
        /// </summary>
        private async Task ExecuteSeeUseTermsByPointsProviderAcceptanceCommand()
        {
            // The selection is an object from PointsProviders, loaded when the add panel opened,
            // so these flags reflect the config at that moment.
            if (SelectedPointsProvider?.Id != null && SelectedPointsProvider.IsDisable != true)
            {
                if (SelectedPointsProvider.UseTermsAcceptanceRequired == true &&
                    !string.IsNullOrWhiteSpace(SelectedPointsProvider.UseTermsAcceptanceUrl))
                {
                    await Launcher.OpenAsync(new Uri(SelectedPointsProvider.UseTermsAcceptanceUrl));
                }
            }
            else
            {
#pragma warning disable 4014
                Utils.SendDisplayAlertMessageToView(this, "VirtualCardPointsProviderDisabled");
#pragma warning restore 4014
            }
        }

        private ICommand _addPointsProviderCommand;

        public ICommand AddPointsProviderCommand => _addPointsProviderCommand ??
                                                    (_addPointsProviderCommand = new AsyncCommand(
                                                        ExecuteAddPointsProviderCommand,
                                                        _ => AddPointsProviderEnabled,
                                                        ex =>
                                                        {
                                                            _loggingService.LogException(ex);
                                                        }));

        private ICommand _cancelAddPointsProviderCommand;

        /// <summary>
        /// Going back shows the card panel without reloading it, and clears the picker selection
        /// and the user id.
        /// </summary>
        public ICommand CancelAddPointsProviderCommand => _cancelAddPointsProviderCommand ??
                                                          (_cancelAddPointsProviderCommand = new Command(
                                                              () =>
                                                              {
                                                                  SetViewsVisible(virtualCardViewVisible: true);
                                                              },
                                                              () => AddPointsProviderViewVisible));

        /// <summary>
        /// Adds the selected provider after the service check but without a refresh. It repeats
        /// AddPointsProviderEnabled's rules and adds the provider's own UserIdRegex check. On
        /// success the card is reloaded with a forced refresh so the new provider row appears, and
        /// its notification subscription starts in the background.
        /// </summary>
        private Task ExecuteAddPointsProviderCommand() => ExecuteOnVirtualCard(
            async virtualCardSession =>
            {
                if (SelectedPointsProvider?.Id == null || SelectedPointsProvider.IsDisable == true)
                {
#pragma warning disable 4014
                    Utils.SendDisplayAlertMessageToView(this, "VirtualCardPointsProviderDisabled");
#pragma warning restore 4014

                    return;
                }

                if (SelectedPointsProvider.UserIdRequired == true)
                {
                    // The regex is tested on the trimmed value in the case it was typed, and is
                    // skipped when the provider has none. For example, " ab12 " is tested as
                    // "ab12" but sent as "AB12". The alert names the field using the provider's
                    // label.
                    if (string.IsNullOrWhiteSpace(UserId) || (!string.IsNullOrWhiteSpace(SelectedPointsProvider.UserIdRegex) && !Regex.IsMatch(UserId.Trim(), SelectedPointsProvider.UserIdRegex)))
                    {
                        var displayAlert = new DisplayAlertMessage
                        {
                            Title = AppResources.VirtualCardInvalidUserIdDisplayAlertTitle,
                            Message = string.Format(AppResources.VirtualCardInvalidUserIdDisplayAlertMessage,
                                UserIdLabel),
                            Cancel = AppResources.Ok
                        };
                        SendDisplayAlertMessage(displayAlert);

                        return;
                    }
                }

                if (SelectedPointsProvider.UseTermsAcceptanceRequired == true && !IsUseTermsByPointsProviderAccepted)
                {
#pragma warning disable 4014
                    Utils.SendDisplayAlertMessageToView(this, "VirtualCardUseTermsAcceptance");
#pragma warning restore 4014

                    return;
                }

                // When nothing was typed, the null-conditional chain leaves UserId null.
                var virtualCardAddRemovePointsProviderItem = new VirtualCardAddRemovePointsProviderItem
                {
                    CardId = virtualCardSession.VirtualCard.Id,
                    ProviderId = SelectedPointsProvider.Id,
                    UserId = UserId?.Trim()?.ToUpper(),
                    GoogleIdToken = await GetGoogleIdToken()
                };
                // Success is the boolean the service returns. Its failures raise alerts through
                // the same three callback roles as card creation.
                if (await _virtualCardService.AddPointsProvider(virtualCardSession.VirtualCard.User.Email,
                    virtualCardSession.Password, virtualCardAddRemovePointsProviderItem,
                    () => { Utils.SendDisplayAlertMessageToView(this, "ServiceNotAvailable"); }, error =>
                    {
                        var displayAlert = new DisplayAlertMessage
                        {
                            Title = AppResources.ServiceFailedDisplayAlertTitle, Message = error,
                            Cancel = AppResources.Ok
                        };
                        SendDisplayAlertMessage(displayAlert);
                    }, () => { Utils.SendDisplayAlertMessageToView(this, "ServiceFailed"); }))
                {
                    // LoadVirtualCard also switches back to the card panel, which clears the form
                    // and the selection.
                    await LoadVirtualCard(forceRefresh: true);
                    TaskHelper.SafeFireAndForget(
                        _notificationService.AddVirtualCardPointsProviderSubscription(
                            virtualCardAddRemovePointsProviderItem.ProviderId));
                    _loggingService.LogPointsProviderAddedEvent(virtualCardAddRemovePointsProviderItem);
                }
            }, false, true);

        private ICommand _infoCommand;

        /// <summary>
        /// Opens the card info dialog; the can-execute test blocks it while a load is running.
        /// </summary>
        public ICommand InfoCommand => _infoCommand ?? (_infoCommand = new AsyncCommand(
                                           ExecuteInfoCommand,
                                           _ => !IsLoading,
                                           ex =>
                                           {
                                               _loggingService?.LogException(ex);
                                           }));

        /// <summary>
        /// Nothing is shown when the config has no InfoBody entries. A null config throws, and the
        /// command logs it.
        /// </summary>
        private async Task ExecuteInfoCommand()
        {
            var virtualCardConfig = await _synoRioConfigRepository.GetVirtualCardConfigAsync();
            if (virtualCardConfig.InfoBody?.Any() == true)
            {
                // A link is attached only when the localized URL text is non-empty.
                var linkUrl = virtualCardConfig.InfoLinkUrl != null
                    ? LocalizationHelper.GetLocalizedText(virtualCardConfig.InfoLinkUrl)
                    : null;
                SendMessageToView(new ViewModelToViewMessage
                {
                    MessageType = "RichDialog",
                    Content = new RichDialogDto
                    {
                        Title = LocalizationHelper.GetLocalizedText(virtualCardConfig.InfoTitle),
                        Body = LocalizationHelper.GetLocalizedText(virtualCardConfig.InfoBody),
                        LinkText = LocalizationHelper.GetLocalizedText(virtualCardConfig.InfoLinkText),
                        LinkUri = !string.IsNullOrEmpty(linkUrl)
                            ? new Uri(LocalizationHelper.GetLocalizedText(virtualCardConfig.InfoLinkUrl))
                            : null
                    }
                });
            }
        }

        /// <summary>
        /// Shared wrapper for card actions. It marks loading, optionally stops when the card
        /// service reports itself disabled, reads the stored session, and shows the login panel
        /// when the session holds no card. With forceRefresh it logs in again from the stored
        /// credentials and refetches the card before running func. Any exception from these steps
        /// or from func shows ServiceFailed and is logged, and IsLoading is always cleared.
        /// </summary>
        private async Task ExecuteOnVirtualCard(Func<VirtualCardSession, Task> func, bool forceRefresh = false,
            bool checkVirtualCardServiceDisabled = true)
        {
            try
            {
                IsLoading = true;

                // Among the callers here, only ExecuteLogoutCommand turns this check off, through
                // the third argument.
                if (checkVirtualCardServiceDisabled && await _virtualCardService.IsVirtualCardServiceDisable())
                {
#pragma warning disable 4014
                    Utils.SendDisplayAlertMessageToView(this, "ServiceNotAvailable");
#pragma warning restore 4014

                    return;
                }

                var virtualCardSession = await SecureStorageHelper.GetObject<VirtualCardSession>(
                    "VirtualCardSession");
                if (virtualCardSession?.VirtualCard != null)
                {
                    var virtualCard = virtualCardSession.VirtualCard;

                    // Refresh order: a Google ID token wins. Without one, a password session logs
                    // in with its stored email and password. A Google session whose token could
                    // not be obtained is logged out, since it has nothing else to log in with.
                    if (forceRefresh)
                    {
                        LoginResult loginResult = null;
                        var googleIdToken = await GetGoogleIdToken();
                        if (googleIdToken != null)
                        {
                            // No forceRefresh is passed, so Login uses the cached login call.
                            loginResult = await Login(googleIdToken: googleIdToken);
                        }
                        else if (!virtualCardSession.IsGoogleLogin)
                        {
                            loginResult = await Login(virtualCard.User.Email, virtualCardSession.Password);
                        }
                        else
                        {
                            Logout(virtualCardSession);
                            return;
                        }

                        // A failed login logs the user out; Login has already shown the failure
                        // alert.
                        if (loginResult?.Success == true)
                        {
                            var newVirtualCard = await _virtualCardService.GetVirtualCard(loginResult.UserId,
                                loginResult.TokenId,
                                () => { Utils.SendDisplayAlertMessageToView(this, "ServiceFailed"); });
                            // A disabled card stops the action and keeps the old session as
                            // stored, without logging out.
                            if (newVirtualCard?.IsDisable == true)
                            {
#pragma warning disable 4014
                                Utils.SendDisplayAlertMessageToView(this, "VirtualCardDisabled");
#pragma warning restore 4014

                                return;
                            }
                            
                            // Only a fetched card replaces the stored one, together with the new
                            // LoginResult, so later actions use the fresh token. The password and
                            // Google flag stay as they were.
                            if (newVirtualCard != null)
                            {
                                virtualCardSession.VirtualCard = newVirtualCard;
                                virtualCardSession.LoginResult = loginResult;

                                await SecureStorageHelper.SetObject(virtualCardSession, "VirtualCardSession");
                            }
                            else
                            {
#pragma warning disable 4014
                                Utils.SendDisplayAlertMessageToView(this, "VirtualCardNotRegistered");
#pragma warning restore 4014
                                // A login that succeeds but has no card behind it ends the session
                                // after the not-registered alert.
                                Logout(virtualCardSession);
                                return;
                            }
                        }
                        else
                        {
                            Logout(virtualCardSession);
                            return;
                        }
                    }

                    // func receives the session object itself. Changes it makes persist only if it
                    // writes the session back, as removal does.
                    await func(virtualCardSession);
                }
                else
                {
                    SetViewsVisible(loginVewVisible: true);
                }
            }
            catch (Exception ex)
            {
#pragma warning disable 4014
                // Catches everything from the refresh and from func alike, so callers such as
                // LoadVirtualCard never see the exception.
                Utils.SendDisplayAlertMessageToView(this, "ServiceFailed");
#pragma warning restore 4014
                _loggingService.LogException(ex);
            }
            finally
            {
                // Nested calls, such as LoadVirtualCard inside another action, also clear
                // IsLoading here before the outer action finishes.
                IsLoading = false;
            }
        }

        /// <summary>
        /// Renders the stored card into the card panel and returns it. The result stays null
        /// whenever func never ran: no session, a logout during refresh, a disabled card or an
        /// exception.
        /// </summary>
        private async Task<VirtualCard> LoadVirtualCard(bool forceRefresh = false)
        {
            var virtualCard = default(VirtualCard);

            await ExecuteOnVirtualCard(async virtualCardSession =>
            {
                // Switching panels first clears the form fields and shows the card panel before
                // the points are built.
                SetViewsVisible(virtualCardViewVisible: true);

                CardName = virtualCardSession.VirtualCard.User.Name;
                CardId = virtualCardSession.VirtualCard.Id;
                BarcodeValue = virtualCardSession.VirtualCard.Barcode;
                // When the card has points entries, a null provider config makes TryGetValue below
                // throw, and ExecuteOnVirtualCard turns that into ServiceFailed.
                var virtualCardPointsProviders =
                    await _synoRioConfigRepository.GetVirtualCardPointsProvidersConfigAsync();

                var accumulatedPoints = new ObservableCollection<VirtualCardPointsProviderViewModel>();
                if (virtualCardSession.VirtualCard.PointsByProvider?.Any() == true)
                {
                    foreach (var pointsProvider in virtualCardSession.VirtualCard.PointsByProvider)
                    {
                        // Providers missing from the config are still listed, with a model holding
                        // only their id. Only providers marked disabled in the config are hidden.
                        var virtualCardPointsProvider = virtualCardPointsProviders.TryGetValue(pointsProvider.Key, out var configuredProvider) ? configuredProvider : new VirtualCardPointsProvider {Id = pointsProvider.Key};
                        // A config entry whose value is null also passes this test, so the row
                        // receives a null model.
                        if (virtualCardPointsProvider == null || virtualCardPointsProvider.IsDisable != true)
                        {
                            accumulatedPoints.Add(new VirtualCardPointsProviderViewModel(pointsProvider.Value,
                                virtualCardPointsProvider));
                        }
                    }
                }

                // The list is wrapped in a single group for the grouped view, and the same list is
                // exposed ungrouped through AccumulatedPoints.
                var accumulatedPointsGroup = new AccumulatedPointsGroup {AccumulatedPoints = accumulatedPoints};

                // Clearing the groups first makes the check below false, so a new one-element
                // collection is always assigned and the view gets a full replacement.
                AccumulatedPointsGroups = null;
                if (AccumulatedPointsGroups?.Any() == true)
                {
                    AccumulatedPointsGroups[0] = accumulatedPointsGroup;
                }
                else
                {
                    AccumulatedPointsGroups = new ObservableCollection<AccumulatedPointsGroup> {accumulatedPointsGroup};
                }

                AccumulatedPoints = accumulatedPoints;
                virtualCard = virtualCardSession.VirtualCard;
            }, forceRefresh);

            // Read after the await, so it holds the card set inside func, or null.
            return virtualCard;
        }

        /// <summary>
        /// Returns a fresh Google ID token for Google sessions, and null for password sessions or
        /// any failure. A signed-in client refreshes silently; otherwise the interactive login
        /// runs. If the silent attempt throws, the interactive one is tried.
        /// </summary>
        private async Task<string> GetGoogleIdToken()
        {
            try
            {
                var virtualCardSession = await SecureStorageHelper.GetObject<VirtualCardSession>(
                    "VirtualCardSession");
                if (virtualCardSession?.IsGoogleLogin == true)
                {
                    try
                    {
                        if (_googleClientManager.IsLoggedIn)
                        {
                            await _googleClientManager.SilentLoginAsync();
                        }
                        else
                        {
                            await LoginGoogle();
                        }
                    }
                    catch
                    {
                        await LoginGoogle();
                    }

                    // The token is read from the shared client whatever LoginGoogle returned.
                    return _googleClientManager.IdToken;
                }

                return null;
            }
            catch (Exception ex)
            {
                // Failures reading storage, and exceptions from the retry inside the inner catch,
                // end up here.
                _loggingService?.LogException(ex);
                return null;
            }
        }

        #endregion

        /// <summary>
        /// Resets all form input, the provider selection and both acceptance flags, then sets each
        /// panel flag to its argument. Every caller here passes exactly one true flag, so the named
        /// panel shows alone. UseTermsAcceptanceRequired, the Google name-prompt flag and the card
        /// data are left as they are.
        /// </summary>
        private void SetViewsVisible(bool signinViewVisible = false, bool loginVewVisible = false,
            bool passwordRecoveryViewVisible = false,
            bool virtualCardViewVisible = false, bool addPointsProviderViewVisible = false)
        {
            // Clearing through the setters also raises the change events of the derived enabled
            // flags, so the buttons update too.
            Name = null;
            Email = null;
            Password = null;
            PasswordRepeat = null;
            UserId = null;
            SelectedPointsProvider = null;
            IsUseTermsByPointsProviderAccepted = false;
            IsUseTermsAccepted = false;
            // The panel flags are set last, after the fields are empty.
            SigninViewVisible = signinViewVisible;
            LoginViewVisible = loginVewVisible;
            PasswordRecoveryViewVisible = passwordRecoveryViewVisible;
            VirtualCardViewVisible = virtualCardViewVisible;
            AddPointsProviderViewVisible = addPointsProviderViewVisible;
        }

        /// <summary>
        /// The first call loads the card with a forced refresh, logging in again from the stored
        /// session; with no session this ends on the login panel. Later calls do nothing.
        /// </summary>
        public override async Task InitializeAsync()
        {
            if (!_virtualCardInitialized)
            {
                await LoadVirtualCard(true);
                // Set even when the load failed, because LoadVirtualCard does not throw.
                // InitializeAsync does not retry a failed first load.
                _virtualCardInitialized = true;
            }
        }
    }
}
