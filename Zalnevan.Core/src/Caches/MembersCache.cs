/*
 * Holds an in-memory dictionary of Member records keyed by string, loaded lazily from stored JSON
 * for the current account the first time it is read. GetMember falls back to
 * Member.UnknownMember(key) on a miss rather than returning null. ResetCacheForUser swaps in a new
 * dictionary and saves it as JSON. ResetCurrentCache drops only the memory copy, so the next read
 * reloads from storage. DeleteCacheForUser also removes the stored copy.
 */
using System;
using System.Collections.Generic;
using Zalnevan.Core.Helpers;
using Zalnevan.Core.Managers;
using Zalnevan.Core.Models;
using Newtonsoft.Json;

namespace Zalnevan.Core.Caches
{
    public static class MembersCache
    {
        private static Dictionary<string, Member> _cache;

        private static Dictionary<string, Member> Cache
        {
            get
            {
                // The account is read at first access, so after a reset the reload follows
                // whichever account is current at that moment.
                _cache ??= RetriveCache(AccountManager.SharedInstance().CurrentAccount());
                return _cache;
            }
        }

        public static Member GetMember(string key)
        {
            Member member = null;

            if (!String.IsNullOrWhiteSpace(key))
            {
                Cache.TryGetValue(key, out member);
            }

            // A null, blank or unmatched key all end here, so callers get a placeholder built from
            // the key instead of null.
            if (member == null)
            {
                return Member.UnknownMember(key);
            }

            else
            {

                return member;
            }
        }

        public static void ResetCurrentCache()
        {
            _cache = null;
        }

        public static void ResetCacheForUser(ZalnevanAccount account, Dictionary<string, Member> newCache)
        {
            // The memory copy is replaced even when account is not the current one, and later
            // reads see it until a reset.
            _cache = newCache;
            var strDicc = JsonConvert.SerializeObject(newCache);
            StoredValuesHelper.SaveSchoolCacheForUser(account, strDicc);
        }

        public static void DeleteCacheForUser(ZalnevanAccount account)
        {
            _cache = null;
            StoredValuesHelper.DeleteSchoolCacheForUser(account);
        }

        private static Dictionary<string, Member> RetriveCache(ZalnevanAccount account)
        {
            if (account != null && account.isAccountLogged())
            {
                var strDicc = StoredValuesHelper.GetSchoolCacheForUser(account);
                if (!String.IsNullOrWhiteSpace(strDicc))
                {
                    return JsonConvert.DeserializeObject<Dictionary<string, Member>>(strDicc);
                }
            }
            // An empty dictionary when no account is logged in or nothing was stored.
            return new Dictionary<string, Member>();
        }
    }
}
