/*
 * Contract reporting whether debug mode is on and exposing a count increment.
 */
namespace RenraLin.Services.Diagnostics.Abstraction
{
    public interface IDebugService
    {
        bool IsDebugOn { get; }

        void IncrementCount();
    }
}
