/*
 * Keeps one OpenChannelManager per channel Guid for the life of the process, plus the Guid and
 * title of the channel last opened through SetNewOpenChannelManager. That method reuses a cached
 * manager or creates and registers one, then records it as the open channel and calls
 * SetLastSeenTimer on it. IsChannelOpen compares against that record. Managers are torn down with
 * FinishInstance, either one at a time by FinishChannelManager or all together by
 * ResetCurrentCache, which also clears the record. UpdateChannel pushes fresh data into a cached
 * manager's MemberChannel.
 */
using System;
using System.Collections.Generic;
using Zalnevan.Core.Managers;
using Zalnevan.Core.Models;

namespace Zalnevan.Core.Caches
{
    public static class OpenChannelsCaches
    {
        private static Dictionary<string, OpenChannelManager> _cache;
        /// <summary>
        /// Set together by SetNewOpenChannelManager and cleared together by ResetOpenChannelData;
        /// IsChannelOpen needs both to be non-empty.
        /// </summary>
        private static string _openChannelGuid;
        private static string _openChannelName;

        /// <summary>
        /// Clears only the open-channel record; the managers stay cached.
        /// </summary>
        public static void ResetOpenChannelData()
        {
            _openChannelGuid = null;
            _openChannelName = null;
        }

        public static bool IsChannelOpen(string guid, string name)
        {
            if (!string.IsNullOrEmpty(_openChannelGuid) && !string.IsNullOrEmpty(_openChannelName))
            {
                // The guid takes precedence and the name is then ignored: with "b" open under
                // title "Math", IsChannelOpen("a", "Math") is false. With neither argument given
                // the result is false.
                if (!string.IsNullOrEmpty(guid))
                {
                    return _openChannelGuid == guid;
                }
                else if (!string.IsNullOrEmpty(name))
                {
                    return _openChannelName == name;
                }
            }
            return false;
        }

        private static Dictionary<string, OpenChannelManager> Cache
        {
            get
            {
                _cache ??= new Dictionary<string, OpenChannelManager>();
                return _cache;
            }
        }

        public static OpenChannelManager GetOpenChannelManager(string key)
        {
            OpenChannelManager openChannel = null;
          
            if (!string.IsNullOrEmpty(key))
            {
                Cache.TryGetValue(key, out openChannel);
            }
          
            return openChannel;
        }

        public static OpenChannelManager SetNewOpenChannelManager(MemberChannel memberChannel)
        {
            OpenChannelManager openChannel = null;

            if (memberChannel != null)
            {
                Cache.TryGetValue(memberChannel.Guid, out openChannel);
            }
            if (openChannel == null)
            {
                openChannel = SetNewOpenChannel(memberChannel);
            }

            if (openChannel != null)
            {
                _openChannelGuid = openChannel.GetChannelGuid();
                _openChannelName = openChannel.MemberChannel.Title;
                openChannel.SetLastSeenTimer();
            }

            return openChannel;
        }

        public static void ResetCurrentCache()
        {
            // FinishInstance runs on every cached manager before the dictionary is emptied.
            foreach (var element in Cache)
            {
                element.Value.FinishInstance();
            }
            Cache.Clear();
            ResetOpenChannelData();
        }

        public static void FinishChannelManager(string key)
        {
            OpenChannelManager value = null;

            if (key != null)
            {
                Cache.TryGetValue(key, out value);
            }

            if (value != null)
            {
                value.FinishInstance();
                // The manager is finished before it is removed, so a later lookup with this key
                // returns null.
                Cache.Remove(key);
            }
        }

        public static void UpdateChannel(MemberChannel channel)
        {
            // Only a manager that is already cached gets the update; no manager is created here.
            var value = GetOpenChannelManager(channel.Guid);
            if (value != null)
            {
                value.MemberChannel.UpdateData(channel);
            }
        }

        private static OpenChannelManager SetNewOpenChannel(MemberChannel member)
        {
            var newOpenChannel = new OpenChannelManager(member);
            // Add throws on a duplicate key; this is reached only after TryGetValue found no
            // manager for the Guid.
            Cache.Add(member.Guid, newOpenChannel);

            return newOpenChannel;
        }
    }
}
