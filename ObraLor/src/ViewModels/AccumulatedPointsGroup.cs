/*
 * Groups accumulated-points view models and reports the group as empty when the collection is null
 * or has no items.
 */
using System.Collections.ObjectModel;
using System.Linq;

namespace ObraLor.ViewModels
{
    public class AccumulatedPointsGroup
    {
        public bool EmptyAccumulatedPointsVisible => !AccumulatedPoints?.Any() ?? true;
        public ObservableCollection<VirtualCardPointsProviderViewModel> AccumulatedPoints { get; set; }
    }
}
