using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Host;
using Xunit;
using Zalnevan.Core;
using Zalnevan.Core.Managers;
using Zalnevan.Core.ViewModels;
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

            var chooser = DroidApp.WaitForScreen<ChooseUserProfileView>();
            Assert.IsType<ChooseUserProfileViewModel>(chooser.ViewModel);
            Assert.Single(Device.Activities);
        }

        [Fact]
        public async Task A6_Start_AccountStored_OpensTheChannels_AfterARestartTheLicenceRefusalLeadsToTheChooser()
        {
            await DroidApp.StartSignedIn(Enrolled.Ana, Enrolled.AnaPassword, UserProfileType.Teacher);
            var channels = DroidApp.WaitForScreen<ChannelsView>();
            Assert.Same(App.ChannelsViewModel, channels.ViewModel);
            Assert.Single(Device.Activities);

            // A new process signs the stored account in again; the licence check refuses it on every retry.
            await DroidApp.Restart();
            DroidApp.WaitForScreen<ChannelsView>();
            var error = TranslationManager.Translate("server.error");
            DroidApp.WaitFor(() => (Device.ShownDialog as AlertDialog)?.Message == error, "the server.error alert", 60000);
            Device.Tap(((AlertDialog)Device.ShownDialog).Buttons.Single());

            DroidApp.WaitForScreen<ChooseUserProfileView>();
            Assert.Single(Device.Activities);
            Assert.False(AccountManager.SharedInstance().HasUserStored());
        }
    }
}
