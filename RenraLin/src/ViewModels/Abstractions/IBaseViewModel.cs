/*
 * Contract for view models that take a settable navigation service and context object, with async
 * initialize and finalize hooks.
 */
using System.Threading.Tasks;
using RenraLin.Services.Navigation.Abstractions;

namespace RenraLin.ViewModels.Abstractions
{
    public interface IBaseViewModel
    {
        INavigationService NavigationService { get; set; }

        object NavigationContext { get; set; }

        Task FinalizeAsync();

        Task InitializeAsync();
    }
}
