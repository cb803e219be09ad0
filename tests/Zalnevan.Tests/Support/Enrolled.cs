using System.Reflection;
using System.Threading.Tasks;
using Xunit;
using Zalnevan.Core.Connectors;
using Zalnevan.Core.Helpers;
using Zalnevan.Core.Managers;
using Zalnevan.Core.Models;
using Zalnevan.Core.ViewModels;
using static Zalnevan.Core.Enums;

namespace Zalnevan.Tests
{
    /// <summary>Begins behind the licence: a seeded user logs in through WSConnector, then the account is set up
    /// as enrollment leaves it after the licence check (stored and current, school members loaded, Firebase signed
    /// in, push tags made as the stored setting says, enrollment finished).</summary>
    public static class Enrolled
    {
        public const string Ana = "ana.garcia@escola.example", AnaPassword = "Pissarra-2024";
        public const string Joan = "joan.puig@escola.example", JoanPassword = "Guix-2024";
        public const string Marc = "marc.vidal@escola.example", MarcPassword = "Motxilla-2024";
        public const string Rosa = "rosa.vidal@casa.example", RosaPassword = "Berenar-2024";
        /// <summary>Teaches both classes, as Ana does; no other test gives her a chat, for the one that needs a teacher with none.</summary>
        public const string Berta = "berta.roca@escola.example", BertaPassword = "Retolador-2024";

        private static readonly FieldInfo Current = typeof(AccountManager).GetField("_currentAccount", BindingFlags.NonPublic | BindingFlags.Instance);
        private static readonly FieldInfo Secondary = typeof(AccountManager).GetField("_secondaryAccount", BindingFlags.NonPublic | BindingFlags.Instance);

        /// <summary>Signs the user in; with keepCurrent the account enrolled before becomes the secondary one,
        /// otherwise every stored account is cleared first.</summary>
        public static async Task<ZalnevanAccount> As(string email, string password, UserProfileType type, bool keepCurrent = false)
        {
            TestServer.Start();
            TestApp.Start();
            var manager = AccountManager.SharedInstance();
            if (!keepCurrent)
                await manager.ClearAccounts();
            var (account, result) = await new WSConnector(email, password, type, null).LoginUser();
            Assert.Equal(WSConnectorResult.SUCCESS, result);

            var store = typeof(AccountManager).GetNestedType("SecureStorageManager", BindingFlags.NonPublic).GetMethod("StoreAccount");
            await (Task<bool>)store.Invoke(null, new object[] { account });
            var previous = manager.CurrentAccount();
            await manager.StopCurrentAccount();
            Secondary.SetValue(manager, previous);
            Current.SetValue(manager, account);
            StoredValuesHelper.SaveCurrentAccount(account.Guid);

            Assert.Equal(WSConnectorResult.SUCCESS, await new WSConnector(account).GetAllSchoolMembers());
            Assert.Null(await FirebaseManager.StartInstanceForUser(account));
            SettingsViewModel.ConfigureNotificationSubscriptions(StoredValuesHelper.GetNotificationsEnabled());
            account.FinishEnrollment();
            return account;
        }
    }
}
