/*
 * Combines a calculator group with its optional waste type into one bindable item, falling back to
 * the waste type's values where the group leaves them empty.
 */
using System.Collections.Generic;
using ObraLor.Models;

namespace ObraLor.ViewModels
{
    public class CO2CalculatorGroupViewModel
    {
        private readonly CO2CalculatorGroup _model;
        private readonly WasteType _wasteType;

        private readonly IEnumerable<CO2CalculatorItem> _cO2CalculatorItems;

        public CO2CalculatorGroupViewModel(CO2CalculatorGroup model, WasteType wasteType, IEnumerable<CO2CalculatorItem> cO2CalculatorItems)
        {
            _model = model;

            _wasteType = wasteType;

            _cO2CalculatorItems = cO2CalculatorItems;
        }

        /// <summary>
        /// The group's own name wins, and the waste type's name is used only when the group's name
        /// is null.
        /// </summary>
        public string Name => _model.Name ?? _wasteType?.Name;

        /// <summary>
        /// Comes from the resolved waste type, not the group's stored id, so it is null when no
        /// waste type was found.
        /// </summary>
        public string WasteTypeId => _wasteType?.Id;

        public IEnumerable<CO2CalculatorItem> CO2CalculatorItems => _cO2CalculatorItems;

        public string Icon => _model.Icon ?? _wasteType?.Icon;
    }
}
