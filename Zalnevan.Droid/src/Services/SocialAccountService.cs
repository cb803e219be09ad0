/*
 * Keeps Google and Microsoft sign-ins in step with the app account by refreshing logins silently,
 * signing out and building the two platform clients. RefreshLogin checks the current account type
 * and runs the matching silent login. That login's ID token goes to
 * AccountManager.RefreshSocialLogin. The sign-out paths remove the session from the matching
 * provider. Both clients are cached in static fields, built on first use by GetGoogleApiClient and
 * GetMicrosoftClient and shared by every instance.
 */
using System;
using System.IO;
using System.Linq;
using Android.Gms.Auth.Api;
using Android.Gms.Auth.Api.SignIn;
using Android.Gms.Common.Apis;
using Zalnevan.Core.Interfaces;
using Zalnevan.Core.Managers;
using Microsoft.Identity.Client;

namespace Zalnevan.Droid.Services
{
    public class SocialAccountService : ISocialAccountService
    {
        public const int GOOGLE_SIGNIN_ACTIVITY_RESULT = 9001;

        /// <summary>
        /// Created lazily by GetGoogleApiClient and then reused; each Google call here connects it
        /// and disconnects it again in a finally block.
        /// </summary>
        static GoogleApiClient _mGoogleApiClient;
        static IPublicClientApplication _microsoftApiClient;   

        /// <summary>
        /// Returns true whenever there is nothing to refresh: no current controller, no current
        /// account, or an account that is neither Google nor Microsoft; only a failed silent login
        /// gives false.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> RefreshLogin()
        {
            var taskResult = true;

            if (await Core.App.NavigationService.EnsureCurrentController())
            {
                var account = AccountManager.SharedInstance().CurrentAccount();
                if(account != null) 
                {
                    if (account.IsGoogleAccount())
                    {
                        taskResult = await DoGoogleSilentLogin();
                    }
                    else if (account.IsMicrosoftAccount())
                    {
                        taskResult = await DoMicrosoftSilentLogin();
                    }
                }
            }

            return taskResult;
        }

        /// <summary>
        /// Always returns true; any exception during sign-out is sent to SentryManager instead of
        /// reaching the caller.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> FinishOffSocialAccount()
        {
            try
            {
                var account = AccountManager.SharedInstance().CurrentAccount();

                //needed to avoid exception with the apis
                if (account.IsGoogleAccount())
                {
                    await DoGoogleSingOut();
                }
                else if (account.IsMicrosoftAccount())
                {
                    await DoMicrosoftSingOut();
                }
            }
            catch(Exception ex)
            {
                Core.Managers.SentryManager.CaptureException(ex);
            }

            return true;
        }

        /// <summary>
        /// '0' signs out of Google and '1' out of Microsoft, each on a thread-pool task that is not
        /// awaited; any other character does nothing.
        /// </summary>
        public void ResetSocialType(char type)
        {
            //not needed to wait for this task
            if (type == '0')
            {
                _ = System.Threading.Tasks.Task.Run(DoGoogleSingOut);    
            }
            else if (type == '1') 
            {
                _ = System.Threading.Tasks.Task.Run(DoMicrosoftSingOut);
            }
        }

        async System.Threading.Tasks.Task<bool> DoGoogleSilentLogin()
        {
            try
            {
                _mGoogleApiClient = GetGoogleApiClient();
                // BlockingConnect holds the calling thread until the connection attempt ends, so
                // silent sign-in only starts after connecting.
                _mGoogleApiClient.BlockingConnect();
                var result = await Auth.GoogleSignInApi.SilentSignIn(_mGoogleApiClient);
                // A result that is not a GoogleSignInResult counts as failure; a matching result
                // succeeds only when ManageGoogleSinInResult finds IsSuccess.
                if (result is GoogleSignInResult googleResult)
                {
                    return await ManageGoogleSinInResult(googleResult);
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                _mGoogleApiClient?.Disconnect();
            }
        }

        async System.Threading.Tasks.Task DoGoogleSingOut()
        {
            try
            {
                _mGoogleApiClient = GetGoogleApiClient();
                if(_mGoogleApiClient == null) { return; }  
                _mGoogleApiClient.BlockingConnect();
                // The sign-out result is not inspected and exceptions are swallowed, so callers
                // get no indication of the outcome.
                var result = await Auth.GoogleSignInApi.SignOut(_mGoogleApiClient);
            }
            catch (Exception)
            {}
            finally
            {
                _mGoogleApiClient?.Disconnect();
            }
        }

        async System.Threading.Tasks.Task<bool> DoMicrosoftSilentLogin()
        {
            var taskResult = false;
            IPublicClientApplication microsoftClient = GetMicrosoftClient();
            try
            {
                // First throws when no account is cached, and the catch turns that into false; the
                // token is then requested silently for the User.Read scope.
                var microsoftAccount = (await microsoftClient.GetAccountsAsync()).First();
                AuthenticationResult result = await microsoftClient.AcquireTokenSilent(new[] { "User.Read" }, microsoftAccount).ExecuteAsync().ConfigureAwait(false);

                // Only the ID token is passed on; a result without one leaves taskResult false.
                if(result != null && result.IdToken != null)
                {
                    await AccountManager.SharedInstance().RefreshSocialLogin(result.IdToken);
                    taskResult = true;
                }
            }
            catch (Exception)
            {
                taskResult = false;
            }

            return taskResult;
        }

        async System.Threading.Tasks.Task DoMicrosoftSingOut()
        {
            IPublicClientApplication microsoftClient = GetMicrosoftClient();
            try
            {
                // With no cached account, First throws and the empty catch ends sign-out quietly;
                // otherwise only the first account is removed.
                var user = (await microsoftClient.GetAccountsAsync()).First();
                await microsoftClient.RemoveAsync(user);          
            }
            catch (Exception)
            {}
        }

        /// <summary>
        /// The activity that is current on the first call becomes the builder context and is cast
        /// to both connection callback interfaces, so it must implement them; later calls return
        /// the same client even after that activity changes.
        /// </summary>
        public static GoogleApiClient GetGoogleApiClient()
        {
            if(_mGoogleApiClient == null)
            {
                // The ID token requested here is what ManageGoogleSinInResult forwards to
                // AccountManager; email and profile scopes are also added on the client.
                GoogleSignInOptions gso = new GoogleSignInOptions.Builder(GoogleSignInOptions.DefaultSignIn).RequestIdToken("YOUR_GOOGLE_CLIENT_ID.apps.googleusercontent.com").RequestEmail().Build();
                _mGoogleApiClient = new GoogleApiClient.Builder(Zalnevan.AppInstance.CurrentActivity)
                                .AddConnectionCallbacks((GoogleApiClient.IConnectionCallbacks)Zalnevan.AppInstance.CurrentActivity)
                                .AddOnConnectionFailedListener((GoogleApiClient.IOnConnectionFailedListener)Zalnevan.AppInstance.CurrentActivity)
                                .AddOnConnectionFailedListener((GoogleApiClient.IOnConnectionFailedListener)Zalnevan.AppInstance.CurrentActivity)
                                .AddApi(Auth.GOOGLE_SIGN_IN_API, gso)
                                .AddScope(new Android.Gms.Common.Apis.Scope("email"))
                                .AddScope(new Android.Gms.Common.Apis.Scope("profile"))
                                .Build();
            }
            return _mGoogleApiClient;
        }

        public static IPublicClientApplication GetMicrosoftClient()
        {
            if (_microsoftApiClient == null)
            {
                // The parent activity is supplied as a delegate, so MSAL reads the current
                // activity whenever it needs one instead of keeping the first.
                _microsoftApiClient = PublicClientApplicationBuilder.Create("YOUR_MSAL_CLIENT_ID")
                    .WithRedirectUri("msalYOUR_MSAL_CLIENT_ID://auth")
                    .WithParentActivityOrWindow(() => { return Zalnevan.AppInstance.CurrentActivity; })
                    .Build(); 
            }
            return _microsoftApiClient;
        }

        /// <summary>
        /// Forwards the signed-in account's ID token to AccountManager and returns true only when
        /// the result reports success.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> ManageGoogleSinInResult(GoogleSignInResult result)
        {
            if (result.IsSuccess)
            {
                await AccountManager.SharedInstance().RefreshSocialLogin(result.SignInAccount.IdToken);
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
