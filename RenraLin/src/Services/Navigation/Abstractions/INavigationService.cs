/*
 * Async navigation contract keyed by view model type. It can go back, or go forward to a class
 * with a public parameterless constructor, each with an optional context object.
 */
using System.Threading.Tasks;

using RenraLin.ViewModels.Abstractions;

namespace RenraLin.Services.Navigation.Abstractions
{
    public interface INavigationService
    {
        Task NavigateBackAsync(object navigationContext = null);

        Task NavigateToAsync<TDestinationViewModel>(object navigationContext = null, bool isRoot = false)
            where TDestinationViewModel : class, IBaseViewModel, new();
    }
}
