/*
 * Lazily loads a dictionary of Student records keyed by string from stored JSON for the current
 * account on first read. ResetCacheForUser replaces the dictionary and saves it.
 * DeleteCacheForUser clears it and removes the stored copy. ResetCurrentCache drops only the
 * memory copy.
 */
using System;
using System.Collections.Generic;
using Zalnevan.Core.Helpers;
using Zalnevan.Core.Managers;
using Zalnevan.Core.Models;
using Newtonsoft.Json;

namespace Zalnevan.Core.Caches
{
    public static class StudentCache
    {
        private static Dictionary<string, Student> _cache;

        private static Dictionary<string, Student> Cache
        {
            get
            {
                _cache ??= RetriveCache(AccountManager.SharedInstance().CurrentAccount());
                return _cache;
            }
        }

        public static Student GetStudent(string key)
        {
            Student student = null;

            // Unlike the member lookup, a null key or a miss returns null. A blank but non-null
            // key is still looked up.
            if (key != null)
            {
                Cache.TryGetValue(key, out student);
            }

            return student;
        }

        /// <summary>
        /// The next GetStudent reloads from storage for the account current at that time.
        /// </summary>
        public static void ResetCurrentCache()
        {
            _cache = null;
        }

        public static void ResetCacheForUser(ZalnevanAccount account, Dictionary<string, Student> newCache)
        {
            // The memory copy is set even if account is not the current one.
            _cache = newCache;
            var strDicc = JsonConvert.SerializeObject(newCache);
            StoredValuesHelper.SaveStudentCacheForUser(account, strDicc);
        }

        public static void DeleteCacheForUser(ZalnevanAccount account)
        {
            _cache = null;
            StoredValuesHelper.DeleteStudentCacheForUser(account);
        }

        private static Dictionary<string, Student> RetriveCache(ZalnevanAccount account)
        {
            if (account != null && account.isAccountLogged())
            {
                var strDicc = StoredValuesHelper.GetStudentCacheForUser(account);
                if (!String.IsNullOrWhiteSpace(strDicc))
                {
                    return JsonConvert.DeserializeObject<Dictionary<string, Student>>(strDicc);
                }
            }
            return new Dictionary<string, Student>();
        }
    }
}
