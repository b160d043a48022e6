/*
 * Contract that reports asynchronously whether the notification registration prompt was already
 * shown.
 */
using System.Threading.Tasks;

namespace ObraLor.Abstractions.Services
{
    public interface IDeviceService
    {
        Task<bool> GetIfRegisterForNotificationsWasPrompted();
    }
}
