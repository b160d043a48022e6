/*
 * Loads the CO2 calculator groups from the configuration repository, joins each with its waste
 * type and exposes them for binding, narrowed to one waste type when the navigation context names
 * one. The calculate command sums quantity times unit equivalent over every item and stores the
 * result as a formatted string. The share command reads that string back to decide whether to
 * share it. InitializeAsync loads groups only while none are present, so entered quantities
 * survive a later initialization.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmHelpers.Commands;
using Xamarin.Essentials;
using Xamarin.Forms;
using ObraLor.Abstractions.Repositories;
using ObraLor.Abstractions.Services;
using ObraLor.DTOs;
using ObraLor.Helpers;
using ObraLor.Models;
using ObraLor.Resources.Localization;
using ObraLor.Services;

namespace ObraLor.ViewModels
{
    public class CO2CalculatorViewModel : RenraLin.ViewModels.BaseViewModel
    {
        /// <summary>
        /// Two decimals with culture-specific separators, so a sum of 4.5 shows as "4.50" in an
        /// English culture.
        /// </summary>
        private const string RESULT_FORMAT = "N2";

        private readonly ISynoRioConfigRepository _synoRioConfigRepository;
        private readonly ILoggingService _loggingService;

        private ICommand _calculateCommand;
        private ICommand _shareCommand;

        private ObservableCollection<CO2CalculatorGroupViewModel> _co2CalculatorGroups;

        private string _result;

        private bool _isExpanded;

        /// <summary>
        /// Resolves both dependencies from the DI container, so the view can create the view model
        /// without arguments.
        /// </summary>
        public CO2CalculatorViewModel() : this(DIService.Instance.Get<ISynoRioConfigRepository>(), DIService.Instance.Get<ILoggingService>())
        {
        }

        public CO2CalculatorViewModel(ISynoRioConfigRepository synoRioConfigRepository, ILoggingService loggingService)
        {
            _synoRioConfigRepository = synoRioConfigRepository ?? throw new ArgumentNullException(nameof(synoRioConfigRepository));

            // Unlike the repository, this is stored without a null check.
            _loggingService = loggingService;

            // Starts at zero formatted like any result, so sharing before a calculation hits the
            // zero-result alert.
            Result = 0.ToString(RESULT_FORMAT);
        }

        public ObservableCollection<CO2CalculatorGroupViewModel> CO2CalculatorGroups
        {
            get => _co2CalculatorGroups;
            set
            {
                _co2CalculatorGroups = value;

                OnPropertyChanged(nameof(CO2CalculatorGroups));
            }
        }

        public string Result
        {
            get => _result;
            set
            {
                _result = value;

                OnPropertyChanged(nameof(Result));
            }
        }

        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                _isExpanded = value;
                OnPropertyChanged(nameof(IsExpanded));
            }
        }

        /// <summary>
        /// Built on first access and reused afterwards.
        /// </summary>
        public ICommand CalculateCommand => _calculateCommand ?? (_calculateCommand = new Xamarin.Forms.Command(ExecuteCalculateCommand));

        public ICommand ShareCommand => _shareCommand ?? (_shareCommand = new AsyncCommand(ExecuteShareCommand));

        private void ExecuteCalculateCommand()
        {
            // Null item lists count as empty, and a null or empty group list gives 0; for example,
            // items 2 × 1.5 and 3 × 0.5 sum to 4.5.
            var result = CO2CalculatorGroups?.Any() == true ? CO2CalculatorGroups.SelectMany(g => g.CO2CalculatorItems ?? Enumerable.Empty<CO2CalculatorItem>()).Sum(i => i.Quantity * i.CO2UnitEquivalent) : 0;

            Result = result.ToString(RESULT_FORMAT);

            // Only nonzero results are logged.
            if (result != 0)
            {
                _loggingService.LogCO2CalculatorCalculateEvent(Result, NavigationContext as SynoRioNavigationContext);
            }
        }

        private async Task ExecuteShareCommand()
        {
            try
            {
                // Parses the formatted string in the current culture; if parsing fails the share
                // still goes ahead, and only a parsed zero stops it with an alert.
                if (double.TryParse(Result, out var result) && result == 0)
                {
                    Utils.SendDisplayAlertMessageToView(this, nameof(AppResources.CO2CalculatorZeroResult));
                    return;
                }

                // Text grows in order: result, lower-cased waste type name, point label, the
                // point's social account, then a fixed suffix.
                var text = string.Format(AppResources.CO2CalculatorShareText1, Result);
                var ctx = NavigationContext as SynoRioNavigationContext;
                if (ctx != null)
                {
                    if (ctx.WasteType != null)
                    {
                        text += string.Format(AppResources.CO2CalculatorShareText2, ctx.WasteType.Name.ToLower());

                    }

                    // Appended even when SynoRioLabel is null.
                    text += string.Format(AppResources.CO2CalculatorShareText3, ctx.SynoRioLabel);

                    if (ctx.SynoRioSocialMediaAccount != null)
                    {
                        text += " " + ctx.SynoRioSocialMediaAccount;
                    }
                }

                // Added whether or not a navigation context exists.
                text += " - @example_account";

                await Share.RequestAsync(new ShareTextRequest
                {
                    Text = text
                });

                // Logged only after the share request returns without throwing; ctx may be null
                // here.
                _loggingService.LogCO2CalculatorShareEvent(Result, ctx);
            }
            catch (Exception ex)
            {
                // Any failure while building or sharing the text is logged and swallowed.
                _loggingService?.LogException(ex);
            }
        }

        private async Task LoadCO2Groups(string wasteTypeId = null)
        {
            try
            {
                var config = await _synoRioConfigRepository.GetCO2CalculatorConfigAsync();

                // Without any configured groups an alert is shown and the current groups are left
                // as they are.
                if (config?.CO2CalculatorGroups?.Any() != true)
                {
                    Utils.SendDisplayAlertMessageToView(this, nameof(AppResources.CO2CalculatorLoadFailed));
                    return;
                }

                var wasteTypeList = await _synoRioConfigRepository.GetWasteTypesAsync();
                // Keyed by id, so duplicate ids throw and the catch leaves nothing loaded; a null
                // list means no group gets a waste type.
                var wasteTypes = wasteTypeList?.ToDictionary(w => w.Id);

                // Groups and their items are both sorted by Order, and a group is looked up only
                // when it has a non-empty waste type id.
                var groups = config.CO2CalculatorGroups.OrderBy(g => g.Order)
                                                    .Select(g =>
                                                    {
                                                        WasteType wasteType = null;
                                                        if (!string.IsNullOrEmpty(g.WasteTypeId))
                                                        {
                                                            wasteTypes?.TryGetValue(g.WasteTypeId, out wasteType);
                                                        }

                                                        var orderedItems = g.CO2CalculatorItems?.OrderBy(p => p.Order)
                                                                                                .ToList();

                                                        return new CO2CalculatorGroupViewModel(g, wasteType, orderedItems);
                                                    })
                                                    .ToList();

                // Filters on the resolved waste type, so a group whose id has no match in the
                // waste type list is dropped from the filtered view.
                if (wasteTypeId != null)
                {
                    groups = groups.Where(g => g.WasteTypeId== wasteTypeId)
                                                 .ToList();
                    IsExpanded = true;
                }
                else
                {
                    IsExpanded = false;
                }

                // Replaced as a whole rather than mutated, so one property change notifies the
                // view.
                CO2CalculatorGroups = new ObservableCollection<CO2CalculatorGroupViewModel>(groups);
            }
            catch(Exception ex)
            {
                _loggingService?.LogException(ex);
            }
        }

        public override async Task InitializeAsync()
        {
            // Skips loading when groups already exist, keeping user quantities across
            // re-initialization.
            if (CO2CalculatorGroups == null || !CO2CalculatorGroups.Any())
            {
                if(NavigationContext is SynoRioNavigationContext ctx)
                {
                    // A context without a waste type passes null, giving the unfiltered, collapsed
                    // list.
                    await LoadCO2Groups(ctx.WasteType?.Id);
                }
                else
                {
                    await LoadCO2Groups();
                }
            }


            // The base initialization runs only after the groups have been loaded.
            await base.InitializeAsync();
        }

        private List<ItemInfo> _infoList;

        public List<ItemInfo> Info
        {
            get => _infoList;
            set
            {
                _infoList = value;
                OnPropertyChanged(nameof(Info));
            }
        }

        /// <summary>
        /// Pairs a name with a description for the Info list.
        /// </summary>
        public class ItemInfo
        {
            public string Name { get; set; }
            public string Description { get; set; }
        }
    }
}
