/*
 * Turns a ChatMessage into Firestore payloads for sending. The base type copies the message's
 * fields once in its constructor, and its setters are protected, so only subclasses can change
 * them afterwards. Subclasses add an attachments list, teacher recipients, or both. The teacher
 * type can also append a signature and a recipient line to Text. CopyFrom converts a plain send
 * message into its teacher counterpart and carries any attachments across. AddRecipients has to
 * run before AddUserInfo, or the recipient line is left out.
 */
using System;
using System.Collections.Generic;
using Zalnevan.Core.Managers;
using Plugin.Firebase.Firestore;

namespace Zalnevan.Core.Models.FirebaseModels.SendModels
{
    public class SendChatMessage : BaseFirebaseObject
    {
        [FirestoreProperty("type")]
        public int Type { get; protected set; }

        [FirestoreProperty("title")]
        public string Title { get; protected set; }

        [FirestoreProperty("text")]
        public string Text { get; protected set; }

        [FirestoreProperty("owner")]
        public string Owner { get; protected set; }

        [FirestoreProperty("owner_name")]
        public string OwnerName { get; protected set; }

        [FirestoreProperty("date")]
        public long DateLong { get; protected set; }

        [FirestoreProperty("updated_at")]
        public long UpdatedAtLong { get; protected set; }

        public SendChatMessage(ChatMessage message)
        {
            Guid = message.Guid;
            Type = message.Type;
            Title = message.Title;
            // Text comes from TextNoProcessed, so the unprocessed form of the message is what gets
            // stored.
            Text = message.TextNoProcessed;
            Owner = message.Owner;
            OwnerName = message.OwnerName;
            DateLong = message.DateLong;
            UpdatedAtLong = message.UpdatedAtLong;
        }
    }

    public class SendChatMessageAttachments : SendChatMessage
    {
        [FirestoreProperty("attachmentsList")]
        public List<BaseFirebaseObject> Attachments { get; protected set; }

        public SendChatMessageAttachments(ChatMessage chatMessage) : base(chatMessage)
        {
            // The list starts empty, so AddAttachment can add to it without checking for null
            // first.
            Attachments = new List<BaseFirebaseObject>();
        }

        public void AddAttachment(BaseFirebaseObject attachment)
        {
            Attachments.Add(attachment);
        }

        public bool HasAttachments()
        {
            return Attachments != null && Attachments.Count > 0;
        }
    }

    public class SendChatMessageTeacher : SendChatMessage
    {
        [FirestoreProperty("recipients")]
        public SendRecipients Recipients { get; set; }

        public SendChatMessageTeacher(ChatMessage message) : base(message)
        {
        }

        /// <summary>
        /// Each call appends to Text again, so calling it twice adds the signature twice.
        /// </summary>
        public void AddUserInfo()
        {
            string to = "";
            if (Recipients != null)
            {
                // A Target value outside these three cases leaves "to" empty, and no recipient
                // line is added.
                switch (Recipients.Target)
                {
                    case ModelConstants.TARGET_STUDENT:
                        to = TranslationManager.Translate("zalnevan.story.send.students");
                        break;
                    case ModelConstants.TARGET_PARENT:
                        to = TranslationManager.Translate("zalnevan.story.send.families");
                        break;
                    case ModelConstants.TARGET_ALL:
                        to = TranslationManager.Translate("zalnevan.story.send.allGroup");
                        break;
                }
            }
           
            // For example, "Hi" becomes "Hi", a blank line, the translated "by" text and the
            // current account's full name. Empty or whitespace-only Text gets no blank-line
            // separator, but any whitespace it holds is kept in front of the signature.
            Text += (!string.IsNullOrWhiteSpace(Text) ? "\n\n" : "")  + TranslationManager.Translate("zalnevan.story.send.by") + AccountManager.SharedInstance().CurrentAccount().GetFullName();
            if (!string.IsNullOrEmpty(to)) {
                Text += "\n" + TranslationManager.Translate("zalnevan.story.send.to") + to;
            }
        }

        public void AddRecipients(int target)
        {
            // This replaces any recipients set earlier, and SingleTarget is always false.
            Recipients = SendRecipients.CreateRecipients(target);
        }
    }

    public class SendChatMessageTeacherAttachments : SendChatMessageTeacher
    {
        /// <summary>
        /// This class derives from SendChatMessageTeacher, not from SendChatMessageAttachments, so
        /// it declares its own list under the same "attachmentsList" key.
        /// </summary>
        [FirestoreProperty("attachmentsList")]
        public List<BaseFirebaseObject> Attachments { get; protected set; }

        public SendChatMessageTeacherAttachments(ChatMessage message) : base(message)
        {
            Attachments = new List<BaseFirebaseObject>();
        }

        public void AddAttachment(BaseFirebaseObject attachment)
        {
            Attachments.Add(attachment);
        }
        
        public void AddAttachments(List<BaseFirebaseObject> attachments)
        {
            // AddRange copies the element references into this list. The caller's list itself is
            // not kept.
            Attachments.AddRange(attachments);
        }

        public bool HasAttachments()
        {
            return Attachments != null && Attachments.Count > 0;
        }

        public static SendChatMessageTeacher CopyFrom(ChatMessage message, SendChatMessage sendChatMessage)
        {
            // The check compares exact types, so a subclass of SendChatMessageAttachments, or any
            // other type, gets a teacher message without attachments. A null sendChatMessage
            // throws here. All message fields come from the message argument; only the attachments
            // are taken from sendChatMessage.
            if (typeof(SendChatMessageAttachments) == sendChatMessage.GetType())
            {
                SendChatMessageTeacherAttachments sendChatMessageTeacher = new SendChatMessageTeacherAttachments(message);
                sendChatMessageTeacher.AddAttachments(((SendChatMessageAttachments)sendChatMessage).Attachments);
                return sendChatMessageTeacher;
            }
            
            return new SendChatMessageTeacher(message); 
        }
    }
}
