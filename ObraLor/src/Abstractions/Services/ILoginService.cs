/*
 * Contract for logging in against a request URL with a LoginItem, either with an explicit expireIn
 * value or through a cached login.
 */
using System.Threading.Tasks;
using RenraLin.Login.Models;

namespace ObraLor.Abstractions.Services
{
    public interface ILoginService
    {
        Task<LoginResult> Login(string requestUrl, LoginItem item);

        Task<LoginResult> Login(string requestUrl, double expireIn, LoginItem item);

        Task<LoginResult> CachedLogin(string requestUrl, LoginItem item);
    }
}
