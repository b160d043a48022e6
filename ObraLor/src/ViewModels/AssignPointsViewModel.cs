using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ObraLor.Abstractions.Repositories;
using ObraLor.Abstractions.Services;
using ObraLor.DTOs;
using ObraLor.Helpers;
using ObraLor.Models;
using ObraLor.Resources.Localization;
using ObraLor.Services;
using RenraLin.Cache.Abstractions;
using RenraLin.DTOs;
using RenraLin.Helpers;
using RenraLin.ViewModels;
using MvvmHelpers.Commands;
using Xamarin.Essentials;

namespace ObraLor.ViewModels
{
	public class AssignPointsViewModel : BaseViewModel
	{
		int virtualCardPointsProviderVersionNumberLoaded;

		#region Dependencies
		readonly ISynoRioConfigRepository _synoRioConfigRepository;
		readonly ILoggingService _loggingService;
		readonly ICacheService _cacheService;
		#endregion

		#region Fields
		bool _assignPointsInitialized;
		VerificationSystemNavigationContext _verificationSystemNavigationContext;

		string _providerName;
		string _assignerName;
		string _cardId;
		bool _assignPointsViewVisible;
		ObservableCollection<PointsAssignmentGroup> _pointsAssignmentGroups;
		bool _isAssigningPoints;
		ICommand _assignPointsCommand;

		ICommand _logoutCommand;
		string _username;
		string _password;
		bool _assignPointsLoginViewVisible;
		List<VirtualCardPointsProvider> _pointsProviders;
		VirtualCardPointsProvider _selectedPointsProvider;

		ICommand _loginCommand;
		ICommand _infoCommand;
		#endregion

		#region Constructors

		public AssignPointsViewModel() : this(
			DIService.Instance.Get<ISynoRioConfigRepository>(),
			DIService.Instance.Get<ICacheService>(),
			DIService.Instance.Get<ILoggingService>())
		{
		}

		public AssignPointsViewModel(
			ISynoRioConfigRepository synoRioConfigRepository,
			ICacheService cacheService,
			ILoggingService loggingService)
		{

			_synoRioConfigRepository = synoRioConfigRepository ?? throw new ArgumentNullException(nameof(synoRioConfigRepository));
			_cacheService = cacheService ?? throw new ArgumentNullException(nameof(cacheService));
			_loggingService = loggingService;
		}

		#endregion

		#region Properties

		public string ProviderName
		{
			get => _providerName;
			set
			{
				if (_providerName != value)
				{
					_providerName = value;
					OnPropertyChanged(nameof(ProviderName));
					OnPropertyChanged(nameof(AssignerTitle));
				}
			}
		}

		public string AssignerName
		{
			get => _assignerName;
			set
			{
				if (_assignerName != value)
				{
					_assignerName = value;
					OnPropertyChanged(nameof(AssignerName));
					OnPropertyChanged(nameof(AssignerTitle));
				}
			}
		}

		public string AssignerTitle => $"{AssignerName} - {ProviderName}";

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

		public bool AssignPointsViewVisible
		{
			get => _assignPointsViewVisible;
			set
			{
				if (_assignPointsViewVisible != value)
				{
					_assignPointsViewVisible = value;
					OnPropertyChanged(nameof(AssignPointsViewVisible));
				}
			}
		}

		public ObservableCollection<PointsAssignmentGroup> PointsAssignmentGroups
		{
			get => _pointsAssignmentGroups;
			set
			{
				this._pointsAssignmentGroups = value;
				OnPropertyChanged(nameof(PointsAssignmentGroups));
			}
		}

		public bool IsAssigningPoints
		{
			get => _isAssigningPoints;
			set
			{
				this._isAssigningPoints = value;
				OnPropertyChanged(nameof(IsAssigningPoints));
			}
		}

		public ICommand AssignPointsCommand =>
			_assignPointsCommand ?? (_assignPointsCommand = new AsyncCommand(ExecuteAssignPointsCommand, _ => AssignPointsViewVisible && !IsAssigningPoints, (ex) => _loggingService.LogException(ex)));

		public async Task<bool> ExecuteAssignPointsCommand()
		{
			bool assigned = false;

			try
			{
				IsAssigningPoints = true;

				var verificationSystemLogin = _verificationSystemNavigationContext != null &&
													_verificationSystemNavigationContext.VerificationSystemConfig?.VirtualCardLoginNeeded == true;

				int points = CalculatePoints();
				if (points == 0)
				{
					Utils.SendDisplayAlertMessageToView(this, "AssignPointsEmptyPoints");
					return false;
				}

				var assignerSession = await SecureStorageHelper.GetObject<VirtualCardPointsAssignerSession>(keys: "VirtualCardPointsAssignerSession");
				if (!verificationSystemLogin)
				{
					if (assignerSession?.VirtualCardPointsAssigner == null)
					{
						Utils.SendDisplayAlertMessageToView(this, nameof(AppResources.AssignPointsSessionNotLoaded));
						return false;
					}
				}

				var providerId = verificationSystemLogin
								? _verificationSystemNavigationContext.VerificationSystemConfig.VirtualCardProviderId
								: assignerSession.VirtualCardPointsAssigner.ProviderId;
				var virtualCardPointsProvider = await GetVirtualCardPointsProviderAsync(providerId);
				if (virtualCardPointsProvider == null)
				{
					return false;
				}

				if (virtualCardPointsProvider.VersionNumber != virtualCardPointsProviderVersionNumberLoaded)
				{
					await LoadPointsAssignmentsGroups();
					Utils.SendDisplayAlertMessageToView(this, nameof(AppResources.AssignPointsConfigurationChanged));
					return false;
				}

				string cardId = null;
				if (!string.IsNullOrWhiteSpace(CardId))
				{
					cardId = CardId;
				}
				else
				{
					cardId = await CameraHelper.ScanQR(() =>
					{
						Utils.SendDisplayAlertMessageToView(this, nameof(AppResources.CameraRequired));
					}, () =>
					{
						Utils.SendDisplayAlertMessageToView(this, nameof(AppResources.CameraPermissionRequested));
					});
				}

				if (string.IsNullOrEmpty(cardId))
				{
					Utils.SendDisplayAlertMessageToView(this, nameof(AppResources.EmptyQRCode));
					return false;
				}

				IsLoading = true;

				var assignerId = verificationSystemLogin ? _verificationSystemNavigationContext.CardId : assignerSession.VirtualCardPointsAssigner.UserName;
				var pointsAssignmentEventId = Guid.NewGuid().ToString();
				var pointsAssignmentEventItem = new PointsAssignmentEventItem
				{
					Id = pointsAssignmentEventId,
					CardId = cardId,
					ProviderId = virtualCardPointsProvider.Id,
					AssignerId = assignerId,
					PointsAssigned = points,
					PointsAssignmentDetailEventItems = new List<PointsAssignmentDetailEventItem>()
				};

				foreach (var group in PointsAssignmentGroups)
				{
					foreach (var item in group.PointsAssignmentItems)
					{
						if (item.Quantity != 0)
						{
							pointsAssignmentEventItem.PointsAssignmentDetailEventItems.Add(new PointsAssignmentDetailEventItem
							{
								PointsAssignmentEventId = pointsAssignmentEventId,
								PointsAssignmentGroupId = group.Id,
								PointsAssignmentItemId = item.Id,
								Quantity = item.Quantity,
								PointsEquivalent = item.PointsEquivalent,
								Points = item.Quantity * item.PointsEquivalent
							});
						}
					}
				}

				var virtualCardPointsAssignmentItem = new VirtualCardPointsAssignmentItem
				{
					CardId = cardId,
					PointsAssignmentEventItem = pointsAssignmentEventItem
				};

				VirtualCardPointsAssignmentResult result = null;
				if (_verificationSystemNavigationContext != null)
				{
					result = await InvokeVerification(cardId, virtualCardPointsAssignmentItem, assignerSession);
				}
				else
				{
					result = await InvokePointsAssignment(cardId, virtualCardPointsAssignmentItem, assignerSession);

				}

				IsLoading = false;

				if (result?.Success == true)
				{
					SendDisplayAlertMessage(new DisplayAlertMessage
					{
						Title = _verificationSystemNavigationContext != null
						? AppResources.VerificationSystemDisplayAlertTitle
						: AppResources.PointsAssignedSuccessfullyMessage,
						Message = result.Message != null
						? result.Message
						: AppResources.PointsAssignedSuccessfullyMessage,
						Cancel = AppResources.Ok
					});

					// Log verification system
					if (_verificationSystemNavigationContext != null)
					{
						_loggingService.LogVerificationSystemSentEvent(_verificationSystemNavigationContext.VerificationSystemConfig.Id);
					}
					else
					{
						// Log assignment
						pointsAssignmentEventItem.OldPointsCount = result.OldPointsCount;
						pointsAssignmentEventItem.NewPointsCount = result.NewPointsCount;
						_loggingService.LogPointsAssignmentEvent(pointsAssignmentEventItem);
					}

					CardId = null;
					assigned = true;
				}
			}
			catch (Exception ex)
			{
				_loggingService.LogException(ex);
			}
			finally
			{
				IsLoading = false;
				IsAssigningPoints = false;
			}

			return assigned;
		}

		public void RefreshPointsAssignmentGroups()
		{
			PointsAssignmentGroups.SelectMany(g => g.PointsAssignmentItems).ToList().ForEach(i => i.Quantity = 0);
			PointsAssignmentGroups = new ObservableCollection<PointsAssignmentGroup>(PointsAssignmentGroups);
		}

		async Task<VirtualCardPointsAssignmentResult> InvokePointsAssignment(string cardId, VirtualCardPointsAssignmentItem virtualCardPointsAssignmentItem, VirtualCardPointsAssignerSession pointsAssignerSession)
		{
			var virtualCardConfig = await _synoRioConfigRepository.GetVirtualCardConfigAsync();
			var url = virtualCardConfig?.PointsAssignmentEndpoint;
			var userName = $"{pointsAssignerSession.VirtualCardPointsAssigner.ProviderId}:{pointsAssignerSession.VirtualCardPointsAssigner.UserName}";

			return await ServiceInvokationHelper.ServiceInvoke<VirtualCardPointsAssignmentItem, VirtualCardPointsAssignmentResult>
			(
				endpoint: url,
				endpointResource: "pointsassignment",
				body: virtualCardPointsAssignmentItem,
				parameters: Utils.GetLanguageParam(),
				username: userName,
				password: pointsAssignerSession.Password,
				serviceNotAvailableAction: () =>
				{
					Utils.SendDisplayAlertMessageToView(this, nameof(AppResources.ServiceNotAvailable));
				},
				serviceFailedCustomErrorAction: (error) =>
				{
					var message = new DisplayAlertMessage
					{
						Title = AppResources.ServiceFailedDisplayAlertTitle,
						Message = error,
						Cancel = AppResources.Ok
					};

					SendDisplayAlertMessage(message);
				},
				serviceFailed: () =>
				{
					Utils.SendDisplayAlertMessageToView(this, nameof(AppResources.ServiceFailed));
				}
			);
		}

		async Task<VirtualCardPointsAssignmentResult> InvokeVerification(string cardId, VirtualCardPointsAssignmentItem virtualCardPointsAssignmentItem, VirtualCardPointsAssignerSession pointsAssignerSession)
		{
			var verificationSystemItem = _verificationSystemNavigationContext.VerificationSystemItem;
			verificationSystemItem.VirtualCardPointsAssignmentItem = virtualCardPointsAssignmentItem;
			var verificationSystemConfig = _verificationSystemNavigationContext.VerificationSystemConfig;

			string userName = null;
			string password = null;
			string idToken = null;
			var verificationSystemLogin = _verificationSystemNavigationContext.VerificationSystemConfig.VirtualCardLoginNeeded == true;
			if (verificationSystemLogin)
			{
				userName = _verificationSystemNavigationContext.CardEmail;
				password = _verificationSystemNavigationContext.CardPassword;
				idToken = _verificationSystemNavigationContext.CardGoogleIdToken;
			}
			else
			{
				userName = $"{pointsAssignerSession.VirtualCardPointsAssigner.ProviderId}:{pointsAssignerSession.VirtualCardPointsAssigner.UserName}";
				password = pointsAssignerSession.Password;
			}

			return await ServiceInvokationHelper.ServiceInvoke<VerificationSystemItem, VirtualCardPointsAssignmentResult>
			(
				endpoint: verificationSystemConfig.Endpoint,
				endpointResource: null,
				body: verificationSystemItem,
				parameters: Utils.GetLanguageParam(),
				username: userName,
				password: password,
				accessToken: idToken,
				tokenType: "GoogleIdToken",
				serviceNotAvailableAction: () =>
				{
					Utils.SendDisplayAlertMessageToView(this, nameof(AppResources.ServiceNotAvailable));
				},
				serviceFailedCustomErrorAction: (error) =>
				{
					var message = new DisplayAlertMessage
					{
						Title = AppResources.ServiceFailedDisplayAlertTitle,
						Message = error,
						Cancel = AppResources.Ok
					};

					SendDisplayAlertMessage(message);
				},
				serviceFailed: () =>
				{
					Utils.SendDisplayAlertMessageToView(this, nameof(AppResources.ServiceFailed));
				}
			);
		}

		int CalculatePoints()
		{
			int points = 0;

			if (PointsAssignmentGroups?.Any() == true)
			{
				points = (int)Math.Ceiling(PointsAssignmentGroups.SelectMany(g => g.PointsAssignmentItems).Sum(i => i.Quantity * i.PointsEquivalent));
			}

			return points;
		}

		async Task LoadPointsAssignmentsGroups()
		{
			try
			{
				string providerId = null;
				string userName = null;

				if (_verificationSystemNavigationContext?.VerificationSystemConfig?.VirtualCardLoginNeeded == true)
				{
					providerId = _verificationSystemNavigationContext.VerificationSystemConfig.VirtualCardProviderId;
					userName = _verificationSystemNavigationContext.AssignerName;
				}
				else
				{
					var assignerSession = await SecureStorageHelper.GetObject<VirtualCardPointsAssignerSession>(keys: "VirtualCardPointsAssignerSession");

					if (assignerSession?.VirtualCardPointsAssigner == null)
					{
						Utils.SendDisplayAlertMessageToView(this, nameof(AppResources.AssignPointsSessionNotLoaded));
						await ExecuteLogoutCommand();
						return;
					}

					if (_verificationSystemNavigationContext?.VerificationSystemConfig?.VirtualCardProviderId != null &&
						assignerSession.VirtualCardPointsAssigner.ProviderId != _verificationSystemNavigationContext.VerificationSystemConfig.VirtualCardProviderId)
					{
						Utils.SendDisplayAlertMessageToView(this, nameof(AppResources.AssignPointsVerificationDifferentProviders));
						await ExecuteLogoutCommand();
						return;
					}

					providerId = assignerSession.VirtualCardPointsAssigner.ProviderId;
					userName = assignerSession.VirtualCardPointsAssigner.Name;
				}

				var virtualCardPointsProvider = await GetVirtualCardPointsProviderAsync(providerId);

				if (virtualCardPointsProvider?.PointsAssignmentGroups != null)
				{
					var pointsAssignmentGroups = virtualCardPointsProvider.PointsAssignmentGroups.Select(g => new PointsAssignmentGroup
					{
						Id = g.Id,
						Icon = g.Icon,
						LocalizedNames = g.LocalizedNames,
						Order = g.Order,
						PointsAssignmentItems = g.PointsAssignmentItems?.OrderBy(p => p.Order).ToList()
					}).ToList();

					pointsAssignmentGroups = pointsAssignmentGroups.OrderBy(g => g.Order).ToList();
					PointsAssignmentGroups = new ObservableCollection<PointsAssignmentGroup>(pointsAssignmentGroups);
					virtualCardPointsProviderVersionNumberLoaded = virtualCardPointsProvider.VersionNumber;
					ProviderName = virtualCardPointsProvider.Name;
					AssignerName = userName;

					// QR invocation
					if (virtualCardPointsProvider.PointsAssignmentGroups?.Count == 1 &&
						virtualCardPointsProvider.PointsAssignmentGroups[0]?.PointsAssignmentItems?.Count == 1)
					{
						var pointsAssingmentItem = virtualCardPointsProvider.PointsAssignmentGroups[0]
														.PointsAssignmentItems?
														.FirstOrDefault();

						if (pointsAssingmentItem?.MinimumQuantity != null && pointsAssingmentItem?.MaximumQuantity != null &&
							pointsAssingmentItem.MinimumQuantity == pointsAssingmentItem.MaximumQuantity)
						{
							pointsAssingmentItem.Quantity = (int)pointsAssingmentItem.MinimumQuantity;
							AssignPointsCommand.Execute(null);
						}
					}
				}
			}
			catch (Exception ex)
			{
				_loggingService.LogException(ex);
			}
		}

		async Task<VirtualCardPointsProvider> GetVirtualCardPointsProviderAsync(string providerId)
		{
			VirtualCardPointsProvider virtualCardPointsProvider = null;

			virtualCardPointsProvider = await _synoRioConfigRepository.GetVirtualCardPointsProviderConfigAsync(providerId, forceRefresh: true);
			if (virtualCardPointsProvider == null)
			{
				Utils.SendDisplayAlertMessageToView(this, nameof(AppResources.AssignPointsConfigurationNotLoaded));
				return null;
			}

			if (virtualCardPointsProvider.IsDisable == true)
			{
				Utils.SendDisplayAlertMessageToView(this, nameof(AppResources.AssignPointsProviderIsDisabled));
				return null;
			}

			if (virtualCardPointsProvider.PointsAssignmentGroups == null ||
				!virtualCardPointsProvider.PointsAssignmentGroups.Any())
			{
				Utils.SendDisplayAlertMessageToView(this, nameof(AppResources.AssignPointsProviderNotLoaded));
				return null;
			}

			return virtualCardPointsProvider;
		}
		#endregion

		#region Login
		public ICommand LogoutCommand =>
			_logoutCommand ?? (_logoutCommand = new AsyncCommand(ExecuteLogoutCommand, _ => !IsLoading));

		async Task ExecuteLogoutCommand()
		{
			try
			{
				IsLoading = true;

				await Task.Delay(500);

				// Clear cache
				var customDataConfig = await Utils.GetCustomDataConfig(_synoRioConfigRepository, false, true);
				if (customDataConfig != null)
				{
					var cacheKey = "SynoRioItems" + "|" + customDataConfig.Id;
					var wasteTypesCacheKey = "WasteTypes" + "|" + customDataConfig.Id;
					var wastePickupManagersCacheKey = "WastePickupManagers" + "|" + customDataConfig.Id;
					var co2CalculatedCacheKey = "CO2Calculator" + "|" + customDataConfig.Id;
					var wasteTypeRecognitionCacheKey = "WasteTypeRecognition" + "|" + customDataConfig.Id;
					_cacheService.Clear(cacheKey, wasteTypesCacheKey, wastePickupManagersCacheKey, co2CalculatedCacheKey, wasteTypeRecognitionCacheKey);
				}

				SecureStorageHelper.Remove(keys: "VirtualCardPointsAssignerSession");

				SetViewsVisible(assignPointsLoginViewVisible: true);

				await LoadPointsProviders();
			}
			finally
			{
				IsLoading = false;
			}
		}
		#endregion

		#region Points Assignment Login
		public string Username
		{
			get => _username;
			set
			{
				if (_username != value)
				{
					_username = value;
					OnPropertyChanged(nameof(Username));
					OnPropertyChanged(nameof(LoginEnabled));
				}
			}
		}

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
				}
			}
		}

		public bool AssignPointsLoginViewVisible
		{
			get => _assignPointsLoginViewVisible;
			set
			{
				if (_assignPointsLoginViewVisible != value)
				{
					_assignPointsLoginViewVisible = value;
					OnPropertyChanged(nameof(AssignPointsLoginViewVisible));
					OnPropertyChanged(nameof(LoginEnabled));
				}
			}
		}

		public List<VirtualCardPointsProvider> PointsProviders
		{
			get => _pointsProviders;
			set
			{
				this._pointsProviders = value;
				OnPropertyChanged(nameof(PointsProviders));
			}
		}

		public VirtualCardPointsProvider SelectedPointsProvider
		{
			get => _selectedPointsProvider;
			set
			{
				this._selectedPointsProvider = value;
				OnPropertyChanged(nameof(SelectedPointsProvider));
				OnPropertyChanged(nameof(LoginEnabled));
			}
		}

		public bool LoginEnabled => AssignPointsLoginViewVisible && !string.IsNullOrEmpty(Username) && !string.IsNullOrEmpty(Password) && SelectedPointsProvider != null;

		public ICommand LoginCommand =>
			_loginCommand ?? (_loginCommand = new AsyncCommand(ExecuteLoginCommand, _ => LoginEnabled, (ex) => _loggingService.LogException(ex)));

		async Task ExecuteLoginCommand()
		{
			try
			{
				if (string.IsNullOrEmpty(Username) || string.IsNullOrEmpty(Password) || SelectedPointsProvider == null)
				{
					Utils.SendDisplayAlertMessageToView(this, nameof(AppResources.NewItemFieldsRequired));
					return;
				}

				IsLoading = true;

				var virtualCardPointsAssignerLoginItem = new VirtualCardPointsAssignerLoginItem
				{
					UserName = Username.Trim(),
					Password = Password,
					ProviderId = SelectedPointsProvider.Id
				};

				var virtualCardConfig = await _synoRioConfigRepository.GetVirtualCardConfigAsync();
				if (virtualCardConfig == null ||
					virtualCardConfig.IsDisable == true ||
					virtualCardConfig.PointsAssignmentIsDisable == true ||
					virtualCardConfig.PointsAssignmentDisableForVersion == VersionTracking.CurrentVersion)
				{
					Utils.SendDisplayAlertMessageToView(this, nameof(AppResources.ServiceNotAvailable));
					return;
				}

				var url = virtualCardConfig?.PointsAssignmentEndpoint;
				var result = await ServiceInvokationHelper.ServiceInvoke<VirtualCardPointsAssignerLoginItem, VirtualCardPointsAssignerLoginResult>
				(
					endpoint: url,
					endpointResource: "pointsassignerlogin",
					body: virtualCardPointsAssignerLoginItem,
					parameters: Utils.GetLanguageParam(),
					username: null,
					password: null,
					accessToken: null,
					tokenType: null,
					serviceNotAvailableAction: () =>
					{
						Utils.SendDisplayAlertMessageToView(this, nameof(AppResources.ServiceNotAvailable));
					},
					serviceFailedCustomErrorAction: (error) =>
					{
						var message = new DisplayAlertMessage
						{
							Title = AppResources.ServiceFailedDisplayAlertTitle,
							Message = error,
							Cancel = AppResources.Ok
						};

						SendDisplayAlertMessage(message);
					},
					serviceFailed: () =>
					{
						Utils.SendDisplayAlertMessageToView(this, nameof(AppResources.ServiceFailed));
					}
				);

				if (result?.Success == true && result?.VirtualCardPointsAssigner != null)
				{
					await SecureStorageHelper.SetObject(new VirtualCardPointsAssignerSession
					{
						VirtualCardPointsAssigner = result.VirtualCardPointsAssigner,
						Password = Password
					},
					keys: "VirtualCardPointsAssignerSession");

					await LoadPointsAssigner(checkServicesDisabled: false);
				}
			}
			catch (Exception ex)
			{
				_loggingService.LogException(ex);
			}
			finally
			{
				IsLoading = false;
			}
		}
		#endregion

		#region Private Methods
		async Task LoadVerificationSystemForVirtualCardUser()
		{
			try
			{
				IsLoading = true;

				SetViewsVisible(assignPointsViewVisible: true);

				await LoadPointsAssignmentsGroups();
			}
			catch (Exception ex)
			{
				Utils.SendDisplayAlertMessageToView(this, nameof(AppResources.ServiceFailed));
				_loggingService.LogException(ex);
			}
			finally
			{
				IsLoading = false;
			}
		}

		async Task LoadPointsAssigner(bool checkServicesDisabled = true)
		{
			try
			{
				IsLoading = true;

				if (checkServicesDisabled)
				{
					var virtualCardConfig = await _synoRioConfigRepository.GetVirtualCardConfigAsync();
					if (virtualCardConfig == null ||
						virtualCardConfig.IsDisable == true ||
						virtualCardConfig.PointsAssignmentIsDisable == true ||
						virtualCardConfig.PointsAssignmentDisableForVersion == VersionTracking.CurrentVersion)
					{
						Utils.SendDisplayAlertMessageToView(this, nameof(AppResources.ServiceNotAvailable));
						return;
					}
				}

				var assignerSession = await SecureStorageHelper.GetObject<VirtualCardPointsAssignerSession>(keys: "VirtualCardPointsAssignerSession");
				if (assignerSession?.VirtualCardPointsAssigner != null)
				{
					SetViewsVisible(assignPointsViewVisible: true);

					await LoadPointsAssignmentsGroups();
				}
				else
				{
					SetViewsVisible(assignPointsLoginViewVisible: true);

					await LoadPointsProviders();
				}
			}
			catch (Exception ex)
			{
				Utils.SendDisplayAlertMessageToView(this, nameof(AppResources.ServiceFailed));
				_loggingService.LogException(ex);
			}
			finally
			{
				IsLoading = false;
			}
		}

		async Task LoadPointsProviders()
		{
			var virtualCardPointsProviders = await _synoRioConfigRepository.GetVirtualCardPointsProvidersConfigAsync();
			var isDebug = false;
#if DEBUG
			isDebug = true;
#endif

			PointsProviders = virtualCardPointsProviders?
								.Where(i => i.Value.IsDisable != true && (i.Value.IsTest != true || isDebug))
								?.Select(i => i.Value)
								?.ToList() ?? new List<VirtualCardPointsProvider>();
		}

		void SetViewsVisible(bool assignPointsLoginViewVisible = false, bool assignPointsViewVisible = false)
		{
			ProviderName = AssignerName = CardId = Password = Username = null;
			PointsProviders = null;
			PointsAssignmentGroups = null;
			SelectedPointsProvider = null;

			AssignPointsLoginViewVisible = assignPointsLoginViewVisible;
			AssignPointsViewVisible = assignPointsViewVisible;
		}
		#endregion

		#region Info
		public ICommand InfoCommand =>
			_infoCommand ?? (_infoCommand = new AsyncCommand(ExecuteInfoCommand, _ => !IsLoading, (ex) => _loggingService?.LogException(ex)));

		async Task ExecuteInfoCommand()
		{
			var virtualCardConfig = await _synoRioConfigRepository.GetVirtualCardConfigAsync();
			if (virtualCardConfig?.InfoPointsAssignmentBody?.Any() == true)
			{
				SendMessageToView(new ViewModelToViewMessage
				{
					MessageType = "RichDialog",
					Content = new RichDialogDto
					{
						Title = LocalizationHelper.GetLocalizedText(virtualCardConfig.InfoPointsAssignmentTitle),
						Body = LocalizationHelper.GetLocalizedText(virtualCardConfig.InfoPointsAssignmentBody),
						LinkText = LocalizationHelper.GetLocalizedText(virtualCardConfig.InfoPointsAssignmentLinkText),
						LinkUri = virtualCardConfig.InfoPointsAssignmentLinkUrl != null && !string.IsNullOrEmpty(LocalizationHelper.GetLocalizedText(virtualCardConfig.InfoPointsAssignmentLinkUrl)) ?
							new Uri(LocalizationHelper.GetLocalizedText(virtualCardConfig.InfoPointsAssignmentLinkUrl)) : null
					}
				});
			}
		}
		#endregion

		#region Base
		public override async Task InitializeAsync()
		{
			try
			{
				if (!_assignPointsInitialized)
				{
					_verificationSystemNavigationContext = NavigationContext as VerificationSystemNavigationContext;

					if (_verificationSystemNavigationContext?.VerificationSystemConfig?.VirtualCardLoginNeeded == true)
					{
						await LoadVerificationSystemForVirtualCardUser();
					}
					else
					{
						await LoadPointsAssigner();
					}

					_assignPointsInitialized = true;
				}
			}
			catch (Exception ex)
			{
				_loggingService.LogException(ex);
			}
		}
		#endregion
	}
}
