/*
 * Persists small per-device values in MAUI Preferences: the last account, per-account caches and
 * lists, notification and language settings, review-prompt counters and a few flags. Per-account
 * keys are a fixed prefix followed by the account Guid, so each account's entries stay separate,
 * while global keys are used as they stand. Lists are stored as JSON strings. Readers return an
 * empty list when the key is missing or the JSON does not parse, and savers remove the key for a
 * null or empty list. The review methods read and reset the launch counter, asked count and stop
 * flag together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalnevan.Core.Models;
using Newtonsoft.Json;
namespace Zalnevan.Core.Helpers
{

    #region SHARED PREFERENCES

    

    public static class StoredValuesHelper
    {



        /// <summary>
        /// These strings are the stored key names, and some differ from their constant names;
        /// changing one makes values saved under the old key unreachable.
        /// </summary>
        private const string LastAccountUsed = "LastAccountUsed";
        /// <summary>
        /// Prefixes ending in an underscore are joined to account.Guid; the other keys that take an
        /// account are joined to it with no separator.
        /// </summary>
        private const string SchoolCache = "SchoolCache_";
        private const string StudentCache = "StudentCache_";
        private const string UserSandbox = "UserSandbox_";
        private const string SchoolsThumbnailsGuids = "SchoolsThumbnailsGuids";
        private const string EnabledNotifications = "EnabledNotifications";
        private const string PartnersIds = "PartnersIds";
        private const string LastLanguageUsed = "LanguageCode";
        private const string NeedResfreshPushEnabled = "NeedResfreshPushEnabled";
        private const string SchoolsValidLicenses = "SchoolsValidLicenses";

        private const string LaunchCounter = "LaunchCounter";
        private const string TimesReviewWasAsked = "TimesToStopAsking";
        private const string DontAskReview = "NoAskReview";
        private const string LastDay = "LastDay";

        private const string AccountStorage = "AccountStorage";

        private const string DevUsed = "DevUsed";



        #region LOGIN 


        public static void SaveCurrentAccount(string guid)
        {
            Microsoft.Maui.Storage.Preferences.Set(LastAccountUsed, guid);
        }

        public static string GetLastAccountUsed()
        {
            // Returns null when no account was saved or after DeleteLastAccountUsed.
            return Microsoft.Maui.Storage.Preferences.Get(LastAccountUsed, null);
        }

        public static void DeleteLastAccountUsed() 
        {
            Microsoft.Maui.Storage.Preferences.Remove(LastAccountUsed);
        }

        #endregion

        #region USERS INFO

        public static void SaveSchoolCacheForUser(ZalnevanAccount account, string info)
        {
            // Every per-account method dereferences account, so a null account throws
            // NullReferenceException.
            Microsoft.Maui.Storage.Preferences.Set(SchoolCache + account.Guid, info);
        }

        public static string GetSchoolCacheForUser(ZalnevanAccount account)
        {
            return Microsoft.Maui.Storage.Preferences.Get(SchoolCache + account.Guid, null);
        }

        public static void DeleteSchoolCacheForUser(ZalnevanAccount account)
        {
            Microsoft.Maui.Storage.Preferences.Remove(SchoolCache + account.Guid);
        }

        public static void SaveStudentCacheForUser(ZalnevanAccount account, string info)
        {
            Microsoft.Maui.Storage.Preferences.Set(StudentCache + account.Guid, info);
        }

        public static string GetStudentCacheForUser(ZalnevanAccount account)
        {
            return Microsoft.Maui.Storage.Preferences.Get(StudentCache + account.Guid, null);
        }

        public static void DeleteStudentCacheForUser(ZalnevanAccount account)
        {
            Microsoft.Maui.Storage.Preferences.Remove(StudentCache + account.Guid);
        }

        public static void SaveUserIsSandbox(ZalnevanAccount account)
        {
            // Only true is ever written here; the unset state reads as false and is restored by
            // DeleteUserIsSandbox.
            Microsoft.Maui.Storage.Preferences.Set(UserSandbox + account.Guid, true);
        }

        public static bool GetUserIsSandbox(ZalnevanAccount account)
        {
            return Microsoft.Maui.Storage.Preferences.Get(UserSandbox + account.Guid, false);
        }

        public static void DeleteUserIsSandbox(ZalnevanAccount account) 
        {
            Microsoft.Maui.Storage.Preferences.Remove(UserSandbox + account.Guid);
        }


        public static void SaveUserValidLicensesSchools(ZalnevanAccount account, List<string> guids)
        {
            // A null or empty list deletes the key rather than storing "[]", so the reader returns
            // an empty list in both cases.
            if (guids != null && guids.Any())
            {
                var json = JsonConvert.SerializeObject(guids);

                Microsoft.Maui.Storage.Preferences.Set(SchoolsValidLicenses + account.Guid, json);
            } else
            {
                DeleteUserSchoolLicenses(account);
            }
        }

        public static List<string> GetUserValidLicenseSchools(ZalnevanAccount account)
        {

            var json = Microsoft.Maui.Storage.Preferences.Get(SchoolsValidLicenses + account.Guid, null);

            var result = new List<string>();
            // Missing, blank or unparsable JSON leaves the empty list; a parse exception is
            // swallowed, so a corrupt entry reads as no licenses.
            if (!string.IsNullOrWhiteSpace(json))
            {
                try
                {
                    result = JsonConvert.DeserializeObject<List<string>>(json);
                }
                catch (Exception)
                {
                    
                }
            }

            return result;
        }

        public static void DeleteUserSchoolLicenses(ZalnevanAccount account)
        {
            Microsoft.Maui.Storage.Preferences.Remove(SchoolsValidLicenses + account.Guid);

        }




        //IMAGENES
        public static void DeleteUserSchoolsThumbnails(ZalnevanAccount account)
        {
            Microsoft.Maui.Storage.Preferences.Remove(SchoolsThumbnailsGuids + account.Guid);
        }


        public static void SaveUserSchoolsThumbnails(ZalnevanAccount account, List<string> schoolThumbnailUrls)
        {
            if (schoolThumbnailUrls != null && schoolThumbnailUrls.Any())
            {
                // If serialization throws, the old entry is removed so that a stale list is not
                // read back.
                try
                {
                    var json = JsonConvert.SerializeObject(schoolThumbnailUrls);
                    Microsoft.Maui.Storage.Preferences.Set(SchoolsThumbnailsGuids + account.Guid, json);
                } catch
                {
                    DeleteUserSchoolsThumbnails(account);
                }
            }
            else
            {
                DeleteUserSchoolsThumbnails(account);
            }
        }

        public static List<string> GetUserSchoolsThumbnails(ZalnevanAccount account)
        {
            var json = Microsoft.Maui.Storage.Preferences.Get(SchoolsThumbnailsGuids + account.Guid,  null);

            var result = new List<string>();
            if (!string.IsNullOrWhiteSpace(json))
            {
                try
                {
                    result = JsonConvert.DeserializeObject<List<string>>(json);
                }
                catch (Exception)
                {

                }
            }

            return result;
        }

        #endregion

        #region APP CENTER NOTIFICATION
        public static void SetNotificationsEnabled(bool enabled)
        {
            Microsoft.Maui.Storage.Preferences.Set(EnabledNotifications, enabled);
        }

        public static bool GetNotificationsEnabled()
        {
            // Defaults to true, so notifications count as enabled until they are set to false.
            return Microsoft.Maui.Storage.Preferences.Get(EnabledNotifications, true);
        }


        public static void SavePartnersIds(ZalnevanAccount account, List<int> pIds)
        {
            // Same rule as the other lists: null or empty removes the key, and GetPartnersIds then
            // returns an empty list.
            if (pIds != null && pIds.Count > 0)
            {
                var json = JsonConvert.SerializeObject(pIds);
                Microsoft.Maui.Storage.Preferences.Set(PartnersIds + account.Guid, json);
            }
            else
            {
                Microsoft.Maui.Storage.Preferences.Remove (PartnersIds + account.Guid);
            }
        }

        public static List<int> GetPartnersIds(ZalnevanAccount account)
        {
            var json = Microsoft.Maui.Storage.Preferences.Get(PartnersIds + account.Guid, null);
            var result = new List<int>();
            if (!string.IsNullOrWhiteSpace(json))
            {
                try
                {
                    result = JsonConvert.DeserializeObject<List<int>>(json);
                }
                catch (Exception)
                {

                }
            }
            return result;
        }


        #endregion

        #region LANGUAGE

        public static string GetLanguageCode()
        {
            return Microsoft.Maui.Storage.Preferences.Get(LastLanguageUsed, null);
        }

        public static void SaveLanguageCode(string languageCode)
        {
            Microsoft.Maui.Storage.Preferences.Set(LastLanguageUsed, languageCode);
        }


        #endregion

        #region VERSIONING

        public static void SetNeedRefreshPushSettings()
        {
            Microsoft.Maui.Storage.Preferences.Set(NeedResfreshPushEnabled, true);
        }

        public static bool GetNeedRefreshPushSettings()
        {
            // Reads false when never set or after RemoveNeedRefreshPushSettings; only true is ever
            // stored.
            return Microsoft.Maui.Storage.Preferences.Get(NeedResfreshPushEnabled, false);
        }

        public static void RemoveNeedRefreshPushSettings()
        {
            Microsoft.Maui.Storage.Preferences.Remove(NeedResfreshPushEnabled);
        }

        #endregion

        #region REVIEWS

        /// <summary>
        /// Acts only while reviews may still be asked, and each call raises the asked count, which
        /// starts at 0. The first call stores 1 and resets the launch counter to 20. The second
        /// call stores 2 and calls DontAskMoreReviews, after which CheckIfAskReview is false and
        /// further calls do nothing.
        /// </summary>
        public static void ResetLaunchCounter()
        {
            if (CheckIfAskReview())
            {
                int askedTimes = Microsoft.Maui.Storage.Preferences.Get(TimesReviewWasAsked, 0);
                askedTimes++;
                Microsoft.Maui.Storage.Preferences.Set(TimesReviewWasAsked, askedTimes);
                if (askedTimes >= 2)
                {
                    DontAskMoreReviews();
                }
                else
                {
                    SaveLaunchCounter(20);
                }
            }
        }

        /// <summary>
        /// Sets the stop flag and removes the counters and the last-day entry, so later reads
        /// return their defaults; once the flag is set, this method does nothing.
        /// </summary>
        public static void DontAskMoreReviews()
        {
            if (CheckIfAskReview())
            {
                Microsoft.Maui.Storage.Preferences.Set(DontAskReview, true);
                Microsoft.Maui.Storage.Preferences.Remove(LaunchCounter);
                Microsoft.Maui.Storage.Preferences.Remove(LastDay);
                Microsoft.Maui.Storage.Preferences.Remove(TimesReviewWasAsked);
            }
        }

        public static bool CheckIfAskReview()
        {
            return !Microsoft.Maui.Storage.Preferences.Get(DontAskReview, false);
        }


        public static void SaveLaunchCounter(int value)
        {
            Microsoft.Maui.Storage.Preferences.Set(LaunchCounter, value);
        }

        public static int GetLaunchCounter()
        {
            // The default of 20 matches the value ResetLaunchCounter stores, so a missing key and
            // a fresh reset read the same.
            return Microsoft.Maui.Storage.Preferences.Get(LaunchCounter, 20);
        }


        /// <summary>
        /// Returns true when the stored day differs from today's, and stores today as a side
        /// effect, so a second call on the same day returns false. Dates are compared as strings
        /// from DateTime.ToString in the current culture. The first call ever compares against
        /// MinValue and returns true, and a culture change between calls also makes the strings
        /// differ.
        /// </summary>
        public static bool CheckIfDifferentDay()
        {
            string lastDate = null;
            try
            {
                lastDate = Microsoft.Maui.Storage.Preferences.Get(LastDay, DateTime.MinValue.Date.ToString());
            }
            catch (Exception)
            {
                // Any failure reading the stored value is treated like a missing value, so the
                // method returns true.
                lastDate = DateTime.MinValue.Date.ToString();
            }

            if (!lastDate.Equals(DateTime.Today.Date.ToString()))
            {
                Microsoft.Maui.Storage.Preferences.Set(LastDay, DateTime.Today.Date.ToString());
                return true;
            }
            return false;
        }

        #endregion

        #region ACTUALIZACION CUENTAS SEPARADA POR CENTROS
        /// <summary>
        /// This class only reads and removes AccountStorage; nothing here writes it.
        /// </summary>
        public static void RemoveAccountStorage() 
        {
            Microsoft.Maui.Storage.Preferences.Remove(AccountStorage);
        }

        public static string GetAccountStorage()
        {
            return Microsoft.Maui.Storage.Preferences.Get(AccountStorage, null);
        }
        #endregion

        #region DEV_USED

        public static void SaveDevUsed(string dev) 
        {
            Microsoft.Maui.Storage.Preferences.Set(DevUsed, dev);
        }

        public static string GetDevUsed()
        {
            // Falls back to "dev1" when nothing has been saved.
            return Microsoft.Maui.Storage.Preferences.Get(DevUsed, "dev1");
        }

        #endregion
    }

    #endregion
}
