/*
 * Wraps a waste type model for list binding, exposing its display fields and treating a null
 * HasInfo flag as false.
 */
using ObraLor.Models;

namespace ObraLor.ViewModels
{
    public class WasteTypeViewModel
    {
        private readonly WasteType _wasteType;

        public WasteTypeViewModel(WasteType wasteType)
        {
            _wasteType = wasteType;
        }

        public WasteType Item => _wasteType;
        public string Image => _wasteType.Image;
        public string Icon => _wasteType.Icon;
        public string Name => _wasteType.Name;
        public bool HasInfo => _wasteType.HasInfo ?? false;
    }
}
