// Stand-in for Plugin.Firebase.Auth: custom-token sign-in checked by the Zalnevan server stand-in.
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Plugin.Firebase.Auth
{
    public interface IFirebaseUser
    {
        string Uid { get; }
    }

    public interface IFirebaseAuth
    {
        IFirebaseUser CurrentUser { get; }
        Task<IFirebaseUser> SignInWithCustomTokenAsync(string token);
        Task SignOutAsync();
    }

    public static class CrossFirebaseAuth
    {
        public static IFirebaseAuth Current { get; } = new FirebaseAuth();
    }

    internal class FirebaseUser : IFirebaseUser
    {
        public string Uid { get; }

        public FirebaseUser(string uid)
        {
            Uid = uid;
        }
    }

    internal class FirebaseAuth : IFirebaseAuth
    {
        /// <summary>
        /// The user starts null at every launch here, whereas Firebase keeps the signed-in user
        /// across app restarts.
        /// </summary>
        public IFirebaseUser CurrentUser { get; private set; }

        /// <summary>The server checks the token's signature and answers with the uid it names.</summary>
        public async Task<IFirebaseUser> SignInWithCustomTokenAsync(string token)
        {
            var answer = await FirebaseServer.PostAsync("auth/signInWithCustomToken", new JObject { ["token"] = token });
            CurrentUser = new FirebaseUser((string)answer["uid"]);
            return CurrentUser;
        }

        public Task SignOutAsync()
        {
            CurrentUser = null;
            return Task.CompletedTask;
        }
    }
}
