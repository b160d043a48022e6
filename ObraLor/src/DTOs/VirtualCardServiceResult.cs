/*
 * Adds an IsRefreshNeeded flag to the localized service invocation result.
 */
namespace ObraLor.DTOs
{
    public class VirtualCardServiceResult : ServiceInvokeResult
    {
        public bool IsRefreshNeeded { get; set; }
    }
}
