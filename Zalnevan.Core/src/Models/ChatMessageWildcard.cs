/*
 * Two ChatMessage subclasses that stand in a message list as placeholders rather than real
 * messages. The date section carries a timestamp that can be moved later and gets a fresh random
 * Guid. The welcome entry has a fixed Owner key. Both override the type queries, so each always
 * reports its own constant type, whatever the channel kind.
 */
using System;
using Plugin.Firebase.Firestore;

namespace Zalnevan.Core.Models
{
    public class ChatMessageWildcardDateSection : ChatMessage
    {
        public ChatMessageWildcardDateSection(long date)
        {
            DateLong = date;
            // Each section gets its own random Guid, so two sections for the same date still
            // differ by Guid.
            Guid = System.Guid.NewGuid().ToString();
        }

        #region implemented abstract members of Message

        public override bool IsDateSection()
        {
            return true;
        }

        /// <summary>
        /// isWallChannel is ignored here, so a date section has the same type in wall and chat
        /// channels.
        /// </summary>
        public override int GetSpecificMessageType(bool isWallChannel)
        {
            return DATE_MESSAGES;
        }

        #endregion

        public void UpdateDateSection(long date)
        {
            DateLong = date;
        }
    }

    public class ChatMessageWildcardWelcome : ChatMessage
    {
        public ChatMessageWildcardWelcome()
        {
            Owner = "welcome.message";
        }

        #region implemented abstract members of Message

        public override bool IsWelcomeMessage()
        {
            return true;
        }

        public override int GetSpecificMessageType(bool isWallChannel)
        {
            return WELCOME_MESAGES;
        }

        #endregion

    }
}
