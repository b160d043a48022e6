// Stand-in for Plugin.GoogleClient's Google sign-in: the account on the phone is the
// "email|idToken|name" that OBRALOR_GOOGLE_USER holds. Signing in raises OnLogin with that user
// and keeps its token; when the setting is unset the user cancelled the account picker.
using System;
using System.Threading.Tasks;
using Plugin.GoogleClient.Shared;

namespace Plugin.GoogleClient.Shared
{
    public class GoogleUser
    {
        public string Email { get; set; }
        public string Name { get; set; }
    }

    public class GoogleClientResultEventArgs<T> : EventArgs
    {
        public GoogleClientResultEventArgs(T data) => Data = data;

        public T Data { get; }
    }

    public class GoogleClientSignInCanceledErrorException : Exception
    {
        public GoogleClientSignInCanceledErrorException() : base("The Google sign-in was cancelled.") { }
    }

    public interface IGoogleClientManager
    {
        event EventHandler<GoogleClientResultEventArgs<GoogleUser>> OnLogin;
        bool IsLoggedIn { get; }
        string IdToken { get; }
        Task LoginAsync();
        Task SilentLoginAsync();
        void Logout();
    }
}

namespace Plugin.GoogleClient
{
    public static class CrossGoogleClient
    {
        public static IGoogleClientManager Current { get; } = new GoogleClientManager();

        class GoogleClientManager : IGoogleClientManager
        {
            public event EventHandler<GoogleClientResultEventArgs<GoogleUser>> OnLogin;

            public bool IsLoggedIn { get; private set; }

            public string IdToken { get; private set; }

            public Task LoginAsync()
            {
                var account = Environment.GetEnvironmentVariable("OBRALOR_GOOGLE_USER");
                if (string.IsNullOrEmpty(account))
                    throw new GoogleClientSignInCanceledErrorException();
                var parts = account.Split('|');
                IdToken = parts.Length > 1 ? parts[1] : null;
                IsLoggedIn = true;
                OnLogin?.Invoke(this, new GoogleClientResultEventArgs<GoogleUser>(new GoogleUser { Email = parts[0], Name = parts.Length > 2 ? parts[2] : null }));
                return Task.CompletedTask;
            }

            // The phone signs the same account in again without asking.
            public Task SilentLoginAsync() => LoginAsync();

            public void Logout()
            {
                IsLoggedIn = false;
                IdToken = null;
            }
        }
    }
}
