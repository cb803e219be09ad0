using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Host;
using Sentry;
using Xunit;
using Zalnevan.Core;
using Zalnevan.Core.Managers;
using Zalnevan.Droid.Views;
using Zalnevan.Droid.Views.LoginSignup;
using static Zalnevan.Core.Enums;

namespace Zalnevan.Tests
{
    /// <summary>The app started as examples/AndroidHost starts it: Application, Setup, launcher, app start.</summary>
    public class StartTests
    {
        [Fact]
        public async Task A6_Start_NoAccountStored_OpensTheProfileChooser()
        {
            await DroidApp.Start();

            DroidApp.WaitForScreen<ChooseUserProfileView>();
            Assert.Single(Device.Activities);

            // Back closes the app's only screen; the launcher then opens the first screen again.
            Device.Back();
            Assert.Empty(Device.Activities);
            Device.StartActivity(new Intent(Application.Context, typeof(SplashView)).AddFlags(ActivityFlags.NewTask));
            DroidApp.WaitForScreen<ChooseUserProfileView>();
        }

        [Fact]
        public async Task A6_Start_GoogleAccountStored_OpensTheChannels_AfterARestartItsReloginEndsAtTheLicenceRefusal()
        {
            var laia = await DroidApp.StartSignedIn("laia.soler@escola.example", "Llapis-2024", UserProfileType.Student);
            var channels = DroidApp.WaitForScreen<ChannelsView>();
            Assert.Same(App.ChannelsViewModel, channels.ViewModel);
            Assert.Single(Device.Activities);
            // Stored as a sign-in with her Google account (the device's) leaves it.
            laia.RefreshTokens(laia.FirebaseToken, "0");
            await AccountManager.SharedInstance().RefreshSocialLogin("google-id-laia");
            Environment.SetEnvironmentVariable("ZALNEVAN_GOOGLE_ACCOUNT", "google-id-laia");
            SentrySdk.ConfigureScope(scope => scope.User = new SentryUser());

            // A new process signs the stored account in again through Google and the server; the licence check refuses it on every retry.
            await DroidApp.Restart();
            DroidApp.WaitForScreen<ChannelsView>();
            var error = TranslationManager.Translate("server.error");
            DroidApp.WaitFor(() => (Device.ShownDialog as AlertDialog)?.Message == error, "the server.error alert", 60000);
            Device.Tap(((AlertDialog)Device.ShownDialog).Buttons.Single());
            Environment.SetEnvironmentVariable("ZALNEVAN_GOOGLE_ACCOUNT", null);

            DroidApp.WaitForScreen<ChooseUserProfileView>();
            Assert.Single(Device.Activities);
            Assert.False(AccountManager.SharedInstance().HasUserStored());
            SentryUser enrolling = null;
            SentrySdk.ConfigureScope(scope => enrolling = scope.User);
            Assert.Equal("student-laia", enrolling.Username);
        }
    }
}
