/*
 * Reacts to the map view's filter chips and map taps. A chip selection that changes the filter
 * value stores it on the view model and reloads data for the visible map area. Clicking the chip
 * of the applied filter clears it and reloads. The `_disableChipClicked` flag is shared between
 * the two chip handlers: the selection handler raises it so that the click handler runs next and
 * skips once.
 */
using ObraLor.DTOs;
using ObraLor.Helpers;
using ObraLor.ViewModels;
using RenraLin.Helpers;
using RenraLin.Translations;
using System;
using System.Threading.Tasks;
using Syncfusion.Buttons.XForms;
using Xamarin.Forms.GoogleMaps;

namespace ObraLor.Views
{
    public partial class MapView : Base.SynoRioBaseView<MapViewModel>
    {
        private async Task FilterOptions_SelectionChangedHandler(SfChip.SelectionChangedEventArgs e)
        {

            // Continues only when a chip is selected, it is not the initial filter, and the value
            // really differs from the one removed.
            if (filterOptions.SelectedItem != null)
                if ((filterOptions.SelectedItem as FilterOption)?.IsInitialFilter != true)
                    if ((e.AddedItem as FilterOption)?.Value != (e.RemovedItem as FilterOption)?.Value)
                    {
                        // Without this flag, the click handler running after this would see a
                        // filter applied and clear it at once.
                        _disableChipClicked = true;
                        ViewModel.FilterApplied = (filterOptions.SelectedItem as FilterOption).Value;

                        // With no visible region there are no bounds to query, so only the filter
                        // value is stored.
                        if (synoRioMap.VisibleRegion != null)
                        {
                            await ViewModel.ApplyFilter(MapHelper.CalculateBoundingCoordinates(synoRioMap.VisibleRegion, 0d, 0d));
                        }
                    }
        }

        private void FilterOptions_ChipClicked(object sender, EventArgs e)
        {
            // Event handlers return void, so the async work is started without awaiting it.
            TaskHelper.SafeFireAndForget(FilterOptions_ChipClickedHandler(sender));
        }

        /// <summary>
        /// A click that changed the selection was already handled by the selection handler. A
        /// click on the chip of the applied filter unselects it and reloads without a filter.
        /// </summary>
        private async Task FilterOptions_ChipClickedHandler(object sender)
        {
            if (_disableChipClicked)
            {
                // Reset here so the flag is consumed once and the next click on a chip is handled
                // normally.
                _disableChipClicked = false;
                return;
            }

            // A click while no filter is applied changes nothing.
            if (ViewModel.FilterApplied != null)
            {
                ViewModel.FilterApplied = null;
                if (synoRioMap.VisibleRegion != null)
                {
                    await ViewModel.ApplyFilter(MapHelper.CalculateBoundingCoordinates(synoRioMap.VisibleRegion, 0d, 0d));
                }
            }
        }

        private void synoRioMap_MapClicked(object sender, MapClickedEventArgs e)
        {
            if (filterOptionsPanel.IsVisible)
            {
                TaskHelper.SafeFireAndForget(CloseFilterOptionsPanel());
            }
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
        }
    }
}
