/*
 * Declares an asynchronous login taking a request URL, an item and an optional language.
 */
using RenraLin.Login.Models;
using System.Threading.Tasks;

namespace RenraLin.Login.Abstractions
{
    public interface ILoginService
    {
        Task<LoginResult> Login(string requestUrl, LoginItem item, string lang = null);
    }
}
