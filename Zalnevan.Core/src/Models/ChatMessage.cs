/*
 * Models one chat or wall message read from Firestore, and the rules that turn its stored fields
 * into display state. Factory methods build outgoing messages with a new or reused Guid and one
 * timestamp for both date fields. Read-side members convert stored long timestamps into cached
 * DateTime values, merge the two stored attachment shapes with the documents held in
 * LocalAttachments, and pick a list row layout in GetSpecificMessageType. Several decisions depend
 * on the signed-in account from AccountManager, so the same message can be classified differently
 * for a teacher than for other accounts. ChatMessageComparer orders a list of these messages for
 * display.
 */
using Zalnevan.Core.Caches;
using static Zalnevan.Core.Enums;
using Zalnevan.Core.Interfaces;
using Zalnevan.Core.Managers;
using Plugin.Firebase.Firestore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Zalnevan.Core.Models
{
    /// <summary>
    /// Outside the factories, CopyFrom and the few mutators below, this class never assigns the
    /// stored fields itself; subclasses can still set Owner, Deleted and DateLong through their
    /// protected setters.
    /// </summary>
    public class ChatMessage : BaseFirebaseObject
    {
        // List row layouts as the platform adapters name them (values of GetSpecificMessageType).
        public const int WELCOME_MESAGES = (int)SpecificMessageType.Welcome;
        public const int DATE_MESSAGES = (int)SpecificMessageType.Date;
        public const int WALL_MESSAGES = (int)SpecificMessageType.StoryText;
        public const int WALL_DOCUMENT_MESSAGES = (int)SpecificMessageType.StoryDocument;
        public const int WALL_AUDIO_MESSAGES = (int)SpecificMessageType.StoryAudio;
        public const int WALL_EVENT_MESSAGES = (int)SpecificMessageType.StoryEvent;
        public const int WALL_SUBMIT_MESSAGES = (int)SpecificMessageType.StorySubmit;
        public const int WALL_PAYMENT_MESSAGES = (int)SpecificMessageType.StoryPayment;
        public const int WALL_IMAGE_MESSAGES = (int)SpecificMessageType.StoryImage;
        public const int BUBBLE_MESSAGES = (int)SpecificMessageType.ChatLeftText;
        public const int DIRECT_MESSAGES = (int)SpecificMessageType.ChatRightText;
        public const int BUBBLE_IMAGE_MESSAGES = (int)SpecificMessageType.ChatLeftMedia;
        public const int DIRECT_IMAGE_MESSAGES = (int)SpecificMessageType.ChatRightMedia;
        public const int BUBBLE_AUDIO_MESSAGES = (int)SpecificMessageType.ChatLeftAudio;
        public const int DIRECT_AUDIO_MESSAGES = (int)SpecificMessageType.ChatRightAudio;
        public const int BUBBLE_DOCUMENT_MESSAGES = (int)SpecificMessageType.ChatLeftDocument;
        public const int DIRECT_DOCUMENT_MESSAGES = (int)SpecificMessageType.ChatRightDocument;

        /// <summary>
        /// Holds a ChatMessageTypeEnum value as an int. The Is* checks compare against it, but
        /// IsSubmission and IsRubric also accept messages of another Type whose submission or
        /// rubric fields are set.
        /// </summary>
        [FirestoreProperty("type")]
        public int Type { get; private set; }

        [FirestoreProperty("title")]
        public string Title { get; private set; }

        [FirestoreProperty("text")]
        public string TextNoProcessed { get; private set; }

        /// <summary>
        /// Compared with the current account Guid by ItsAMeMario, and with the literal
        /// welcome.message by IsWelcomeMessage.
        /// </summary>
        [FirestoreProperty("owner")]
        public string Owner { get; protected set; }

        [FirestoreProperty("deleted")]
        public bool Deleted { get; protected set; }

        [FirestoreProperty("owner_name")]
        public string OwnerName { get; private set; }

        [FirestoreProperty("isMarkIcon")]
        public bool MarkIcon { get; private set; }

        /// <summary>
        /// Attachments keyed by string under the Firestore field attachments; every reader in this
        /// class consults it only when the Attachments list is null or empty.
        /// </summary>
        [FirestoreProperty("attachments")]
        public Dictionary<string, Attachment> AttachmentsOld { get; private set; }

        /// <summary>
        /// Preferred attachment store: counting, first-item lookup and ordering use this list
        /// first, and AddAttachment writes only here.
        /// </summary>
        [FirestoreProperty("attachmentsList")]
        public List<Attachment> Attachments { get; private set; }

        /// <summary>
        /// Read by GetTargetString and IsTarget; when null, the target label is ALL and IsTarget
        /// returns false.
        /// </summary>
        [FirestoreProperty("recipients")]
        public Recipients Recipients { get; private set; }

        #region LONGS

        /// <summary>
        /// Raw Firestore timestamp; zero means no date, so Date returns null. Conversion goes
        /// through DateTimeExtension.FromTimeStampLong, the counterpart of GetTimestampFirebase
        /// used by the factories.
        /// </summary>
        [FirestoreProperty("date")]
        public long DateLong { get; protected set; } = 0;

        [FirestoreProperty("updated_at")]
        public long UpdatedAtLong { get; private set; } = 0;

        /// <summary>
        /// A non-whitespace link makes IsRubric true whatever the Type.
        /// </summary>
        [FirestoreProperty("rubricLink")]
        public string RubricLink { get; private set; }

        [FirestoreProperty("rubricName")]
        public string RubricName { get; private set; }

        /*  - Submission  - */
        [FirestoreProperty("submission_requested")]
        public bool SubmissionRequested { get; private set; }

        [FirestoreProperty("submission_submitted")]
        public bool SubmissionSubmitted { get; private set; }

        [FirestoreProperty("submission_column_config_guid")]
        public string SubmissionColumnConfigGuid { get; private set; }

        [FirestoreProperty("submission_column_config_title")]
        public string SubmissionColumnConfigTitle { get; private set; }

        [FirestoreProperty("submission_due_date")]
        public long SubmissionDueDateLong { get; private set; }

        [FirestoreProperty("submission_last_submit")]
        public long SubmissionLastSubmissionLong { get; private set; }

        /*  - Authorization  - */
        [FirestoreProperty("authorization_signed_by")]
        public string AuthorizationSignedBy { get; private set; }

        /// <summary>
        /// Zero leaves AuthorizationDeadline null, and a converted deadline in year 1 is treated as
        /// no deadline.
        /// </summary>
        [FirestoreProperty("authorization_deadline")]
        public long AuthorizationDeadlineLong { get; private set; }

        [FirestoreProperty("authorization_date_signed")]
        public long AuthorizationDateSignedLong { get; private set; }
        #endregion

        protected DateTime? _date;
        /// <summary>
        /// Converted on first read and cached in _date. Once a value is cached, a later change to
        /// DateLong is not reflected; while DateLong is zero the getter returns null and retries on
        /// every read.
        /// </summary>
        public DateTime? Date 
        {
            get
            {
                if (_date == null && DateLong != 0)
                {
                    _date = DateTimeExtension.FromTimeStampLong(DateLong);
                }
                return _date;
            }
        }

        private DateTime? _updatedAt;
        public DateTime? UpdatedAt
        {
            get
            {
                if (_updatedAt == null && UpdatedAtLong != 0)
                {
                    _updatedAt = DateTimeExtension.FromTimeStampLong(UpdatedAtLong);
                }
                return _updatedAt;
            }
        }

        /*  - Submission  - */
        private DateTime? _submissionDueDate;
        /// <summary>
        /// Same lazy, cached conversion as Date; a zero SubmissionDueDateLong yields null, which
        /// SubmissionHasDueDate reads as no due date.
        /// </summary>
        public DateTime? SubmissionDueDate
        {
            get
            {
                if (_submissionDueDate == null && SubmissionDueDateLong != 0)
                {
                    _submissionDueDate = DateTimeExtension.FromTimeStampLong(SubmissionDueDateLong);
                }
                return _submissionDueDate;
            }
        }

        private DateTime? _submissionLastSubmission;
        public DateTime? SubmissionLastSubmission
        {
            get
            {
                if (_submissionLastSubmission == null && SubmissionLastSubmissionLong != 0)
                {
                    _submissionLastSubmission = DateTimeExtension.FromTimeStampLong(SubmissionLastSubmissionLong);
                }
                return _submissionLastSubmission;
            }
        }
        /*  - Submission  - */

        /*  - Authorization  - */
        private DateTime? _authorizationDeadline;
        /// <summary>
        /// Same lazy, cached conversion as Date; AuthorizationHasDueDate and the deadline checks
        /// below all read through this property.
        /// </summary>
        public DateTime? AuthorizationDeadline
        {
            get
            {
                if (_authorizationDeadline == null && AuthorizationDeadlineLong != 0)
                {
                    _authorizationDeadline = DateTimeExtension.FromTimeStampLong(AuthorizationDeadlineLong);
                }
                return _authorizationDeadline;
            }
        }

        private DateTime? _authorizationDateSigned;
        public DateTime? AuthorizationDateSigned
        {
            get
            {
                if (_authorizationDateSigned == null && AuthorizationDateSignedLong != 0)
                {
                    _authorizationDateSigned = DateTimeExtension.FromTimeStampLong(AuthorizationDateSignedLong);
                }
                return _authorizationDateSigned;
            }
        }
        /*  - Authorization  - */

        public List<Document> LocalAttachments { get; set; }

        private List<Attachment> _orderedAttachments;
        /// <summary>
        /// Built from the Attachments list sorted by Position, or from the AttachmentsOld values
        /// when that list is empty, then cached. If neither has items the result is null and the
        /// lookup repeats on the next read; a list already cached is not rebuilt when AddAttachment
        /// later adds an item.
        /// </summary>
        public List<Attachment> OrderedAttachments
        {
            get
            {
                if (_orderedAttachments == null && HasAttachmentsNew())
                {
                    _orderedAttachments = Attachments.OrderBy(x => x.Position).ToList();
                }
                else if (_orderedAttachments == null && HasAttachmentsOld())
                {
                    _orderedAttachments = AttachmentsOld.Values.AsEnumerable().OrderBy(x => x.Position).ToList();
                }
                return _orderedAttachments;
            }
        }

        /// <summary>
        /// Set only through SetTitleColor; it carries no FirestoreProperty attribute, so it is view
        /// state rather than a stored field.
        /// </summary>
        public int TitleColor { get; private set; }

        public bool ShowTriangle { get; set; }

        public IAudioPlayerService AudioPlayer { get; set; }

        public static ChatMessage CreateChatMessage(string text, string ownerGUID, string ownerName, string oldGuid = null)
        {
            // DateLong and UpdatedAtLong share one UTC timestamp, so a new message starts with
            // equal created and updated times.
            long currentTimestamp = DateTime.UtcNow.GetTimestampFirebase();

            // Passing oldGuid reuses that identifier instead of generating a new one; the same
            // rule holds in every factory below.
            return new ChatMessage()
            {
                Guid = oldGuid == null ? System.Guid.NewGuid().ToString() : oldGuid,
                TextNoProcessed = text,
                Type = (int)ChatMessageTypeEnum.Text,
                Title = string.Empty,
                DateLong = currentTimestamp,
                UpdatedAtLong = currentTimestamp,
                Owner = ownerGUID,
                OwnerName = ownerName,
                AttachmentsOld = null,
                Attachments = new List<Attachment>(),
                LocalAttachments = null,
            };
        }

        /// <summary>
        /// Wraps the single document in a one-item list and delegates, so both overloads build a
        /// Media message with empty text, an empty Attachments list and the documents in
        /// LocalAttachments.
        /// </summary>
        public static ChatMessage CreateDocumentChatMessage(string ownerGUID, string ownerName, Document document, string oldGuid = null)
        {
            List<Document> documents = new() { document };
            return CreateDocumentChatMessage(ownerGUID, ownerName, documents, oldGuid);
        }

        public static ChatMessage CreateDocumentChatMessage(string ownerGUID, string ownerName, List<Document> localAttachments, string oldGuid = null)
        {
            long currentTimestamp = DateTime.UtcNow.GetTimestampFirebase();

            return new ChatMessage()
            {
                Guid = oldGuid == null ? System.Guid.NewGuid().ToString() : oldGuid,
                TextNoProcessed = "",
                Type = (int)ChatMessageTypeEnum.Media,
                Title = string.Empty,
                DateLong = currentTimestamp,
                UpdatedAtLong = currentTimestamp,
                Owner = ownerGUID,
                OwnerName = ownerName,
                AttachmentsOld = null,
                Attachments = new List<Attachment>(),
                LocalAttachments = localAttachments,
            };
        }

        /// <summary>
        /// Unlike the other factories this one leaves Title unassigned, so it stays null; HasTitle
        /// still reports false for it.
        /// </summary>
        public static ChatMessage CreateAudioChatMessage(string ownerGUID, string ownerName, List<Document> localAttachments, string oldGuid = null)
        {
            long currentTimestamp = DateTime.UtcNow.GetTimestampFirebase();

            return new ChatMessage()
            {
                Guid = oldGuid == null ? System.Guid.NewGuid().ToString() : oldGuid,
                TextNoProcessed = "",
                Type = (int)ChatMessageTypeEnum.Audio,
                DateLong = currentTimestamp,
                UpdatedAtLong = currentTimestamp,
                Owner = ownerGUID,
                OwnerName = ownerName,
                AttachmentsOld = null,
                Attachments = new List<Attachment>(),
                LocalAttachments = localAttachments,
            };
        }

        public static ChatMessage CreateAudioChatMessage(string ownerGUID, string ownerName, Document document, string oldGuid = null)
        {
            List<Document> documents = new() { document };
            return CreateAudioChatMessage(ownerGUID, ownerName, documents, oldGuid);
        }

        /// <summary>
        /// Keeps the caption text, unlike the document and audio factories, and carries the given
        /// documents only in LocalAttachments while Attachments starts empty.
        /// </summary>
        public static ChatMessage CreateImageChatMessage(string text, string ownerGUID, string ownerName, List<Document> localAttachments, string oldGuid = null)
        {
            long currentTimestamp = DateTime.UtcNow.GetTimestampFirebase();

            return new ChatMessage()
            {
                Guid = oldGuid == null ? System.Guid.NewGuid().ToString() : oldGuid,
                TextNoProcessed = text,
                Type = (int)ChatMessageTypeEnum.Image,
                Title = string.Empty,
                DateLong = currentTimestamp,
                UpdatedAtLong = currentTimestamp,
                Owner = ownerGUID,
                OwnerName = ownerName,
                AttachmentsOld = null,
                Attachments = new List<Attachment>(),
                LocalAttachments = localAttachments,
            };
        }

        /// <summary>
        /// Shallow copy of the identity, text, owner and attachment fields; both messages share the
        /// same Attachments, AttachmentsOld and LocalAttachments, and the title, recipients,
        /// submission and authorization fields are not copied.
        /// </summary>
        public static ChatMessage CopyFrom(ChatMessage chatMessage)
        {
            return new ChatMessage()
            {
                Guid = chatMessage.Guid,
                TextNoProcessed = chatMessage.TextNoProcessed,
                Type = chatMessage.Type,
                DateLong = chatMessage.DateLong,
                UpdatedAtLong = chatMessage.UpdatedAtLong,
                Owner = chatMessage.Owner,
                OwnerName = chatMessage.OwnerName,
                AttachmentsOld = chatMessage.AttachmentsOld,
                LocalAttachments = chatMessage.LocalAttachments,
                Attachments = chatMessage.Attachments,
            };
        }

        /// <summary>
        /// Virtual and false for a plain message; an override returning true makes
        /// ChatMessageComparer place that row after the non-section messages of the same day.
        /// </summary>
        public virtual bool IsDateSection()
        {
            return false;
        }

        public virtual bool IsWelcomeMessage()
        {
            // Only an Owner exactly equal to welcome.message counts; ChatMessageComparer uses this
            // to sort such messages after all others.
            return !string.IsNullOrEmpty(Owner) && Owner.Equals("welcome.message");
        }

        public bool IsImage()
        {
            return Type == (int)ChatMessageTypeEnum.Image;
        }

        public bool IsEvent()
        {
            return Type == (int)ChatMessageTypeEnum.Event;
        }

        public bool IsSubmission()
        {
            // True for the Submission type or for any message with SubmissionRequested set, so a
            // text message can also count as a submission.
            return Type == (int)ChatMessageTypeEnum.Submission || SubmissionRequested;
        }

        public bool IsRubric()
        {
            return Type == (int)ChatMessageTypeEnum.Rubric || !string.IsNullOrWhiteSpace(RubricLink);
        }

        public bool IsAudio()
        {
            return Type == (int)ChatMessageTypeEnum.Audio;
        }

        public bool IsQuizz()
        {
            // A quiz is either a Quizz message with at least one attachment, or a Mark message
            // whose first stored attachment has the Quizz type; a Quizz message without stored
            // attachments is not a quiz here.
            return (Type == (int)ChatMessageTypeEnum.Quizz && HasAttachments())
                || (Type == (int)ChatMessageTypeEnum.Mark && HasAttachments() && GetFirstAttachment().Type == (int)ChatMessageTypeEnum.Quizz);
        }

        public bool IsAuthorization()
        {
            return Type == (int)ChatMessageTypeEnum.Authorization;
        }

        public bool IsPayment()
        {
            return Type == (int)ChatMessageTypeEnum.Payment;
        }

        public bool IsDocument()
        {
            return Type == (int)ChatMessageTypeEnum.Media;
        }

        public bool IsText()
        {
            return Type == (int)ChatMessageTypeEnum.Text;
        }

        public bool IsMark()
        {
            return Type == (int)ChatMessageTypeEnum.Mark;
        }

        /// <summary>
        /// Picks the row layout constant for a list. The if/else chains are tested in order and the
        /// first match wins, so reordering branches changes results: on a wall, a Document
        /// attachment beats the Audio type, and for non-teachers rubric and quiz messages show as
        /// documents before any submission or payment check is reached.
        /// </summary>
        public virtual int GetSpecificMessageType(bool isWallChannel)
        {
            int typeOut;
            bool hasAttachment = HasAttachments() || HasLocalAttachments();
            // hasAttachment counts stored or local items. mediaTypeIn comes from the first stored
            // attachment, else the first local document, and stays Picture when neither exists;
            // every later use pairs it with hasAttachment, so that default never decides a layout
            // alone.
            MediaType mediaTypeIn = MediaType.Picture;
            if (HasAttachments())
            {
                mediaTypeIn = GetFirstAttachment().GetMediaType();
            }
            else if (HasLocalAttachments())
            {
                mediaTypeIn = GetFirstLocalAttachment().MediaType;
            }

            if (isWallChannel)
            {
                // Example on a wall: a text message with SubmissionRequested and no attachments
                // yields WALL_SUBMIT_MESSAGES for a non-teacher, but for a teacher it falls
                // through every branch to WALL_MESSAGES.
                if ((hasAttachment && mediaTypeIn == MediaType.Document)
                    || ((IsRubric() || IsQuizz()) && !AccountManager.SharedInstance().CurrentAccount().IsTeacher()))
                {
                    typeOut = WALL_DOCUMENT_MESSAGES;
                }
                else if (IsAudio())
                {
                    typeOut = WALL_AUDIO_MESSAGES;
                }
                else if (hasAttachment && mediaTypeIn == MediaType.Event)
                {
                    typeOut = WALL_EVENT_MESSAGES;
                }
                else if (SubmissionRequested && !AccountManager.SharedInstance().CurrentAccount().IsTeacher())
                {
                    typeOut = WALL_SUBMIT_MESSAGES;
                }
                else if (IsAuthorization())
                {
                    typeOut = WALL_SUBMIT_MESSAGES; //Treat the same as submission, need to just modify place of icon
                }
                else if (IsPayment() && !AccountManager.SharedInstance().CurrentAccount().IsTeacher())
                {
                    typeOut = WALL_PAYMENT_MESSAGES;
                }
                else if (hasAttachment && mediaTypeIn == MediaType.Picture)
                {
                    typeOut = WALL_IMAGE_MESSAGES;
                }
                else if (IsWelcomeMessage())
                {
                    typeOut = WELCOME_MESAGES;
                }
                else
                {
                    typeOut = WALL_MESSAGES;
                }
            }
            else
            {
                // In chats, ItsAMeMario splits each layout into a left-side bubble for messages
                // owned by others and a right-side direct row for the current account's own
                // messages.
                bool isMarioMessage = ItsAMeMario();
                // Plain text means no attachment of any kind and neither Audio nor Media type.
                // Later branches run in order, so a Picture attachment wins over the Media type,
                // and an Audio message whose first attachment is a Document still gets an audio
                // row.
                if (!isMarioMessage && !hasAttachment && !IsAudio() && !IsDocument())
                {
                    typeOut = BUBBLE_MESSAGES;
                }
                else if (isMarioMessage && !hasAttachment && !IsAudio() && !IsDocument())
                {
                    typeOut = DIRECT_MESSAGES;
                }
                else if (!isMarioMessage && hasAttachment && mediaTypeIn == MediaType.Picture)
                {
                    typeOut = BUBBLE_IMAGE_MESSAGES;
                }
                else if (isMarioMessage && hasAttachment && mediaTypeIn == MediaType.Picture)
                {
                    typeOut = DIRECT_IMAGE_MESSAGES;
                }
                else if (!isMarioMessage && (IsAudio() || (hasAttachment && mediaTypeIn == MediaType.Audio)))
                {
                    typeOut = BUBBLE_AUDIO_MESSAGES;
                }
                else if (isMarioMessage && (IsAudio() || (hasAttachment && mediaTypeIn == MediaType.Audio)))
                {
                    typeOut = DIRECT_AUDIO_MESSAGES;
                }
                else if (!isMarioMessage && IsDocument())
                {
                    typeOut = BUBBLE_DOCUMENT_MESSAGES;
                }
                else if (isMarioMessage && IsDocument())
                {
                    typeOut = DIRECT_DOCUMENT_MESSAGES;
                }
                else if (isMarioMessage)
                {
                    // Reached by the current account's messages whose attachments have another
                    // media type, such as Event, without Audio or Media type; the next branch is
                    // the same case for others' messages.
                    typeOut = DIRECT_MESSAGES;
                }
                else
                {
                    typeOut = BUBBLE_MESSAGES;
                }
            }
            return typeOut;
        }

        public bool HasTitle()
        {
            return !string.IsNullOrWhiteSpace(Title);
        }

        public bool HasOwner()
        {
            return !string.IsNullOrEmpty(Owner);
        }

        public bool HasOwnerName()
        {
            return !string.IsNullOrEmpty(OwnerName);
        }

        public bool HasMarkIcon()
        {
            // Needs both the MarkIcon flag and a non-empty name from GetIconName, so a flagged
            // message without an @icon_ token has no icon.
            return MarkIcon && GetIconName().Length > 0;
        }

        public bool ItsAMeMario()
        {
            // True when the current account's Guid equals Owner; a message with a null or empty
            // owner is never treated as the current account's.
            return HasOwner() && AccountManager.SharedInstance().CurrentAccount().Guid.Equals(Owner);
        }

        public bool SameOwner(ChatMessage message)
        {
            // Both owners must be present, so two messages with null or empty owners do not count
            // as having the same owner.
            return HasOwner() && message != null && message.HasOwner() && message.Owner.Equals(Owner);
        }

        public string GetText()
        {
            string text = string.Empty;
            if (!string.IsNullOrEmpty(TextNoProcessed))
            {
                text = TextNoProcessed;

                if(MarkIcon)
                {
                    // Matches @icon_ followed by word characters up to a word boundary;
                    // GetIconName builds the same pattern, so both must change together.
                    Regex regexOldEmojisIcons = new(@"@icon_[a-zA-Z]*\w+[a-zA-Z]*\b");
                    Match iconRes = regexOldEmojisIcons.Match(TextNoProcessed);
                    if (iconRes != null && !string.IsNullOrEmpty(iconRes.Value))
                    {
                        text = TextNoProcessed.Replace(iconRes.Value, string.Empty);
                    }
                }
            }

            return text;
        }

        public string GetClippboardText(MemberChannel channel)
        {
            string output = GetText();
            if (AccountManager.SharedInstance().CurrentAccount().IsTeacher() && channel.IsWall())
            {
                // For a teacher on a wall channel, the text is trimmed at the end, split on each
                // newline character, and its last three pieces dropped before rejoining. Example
                // with LF newlines: five lines a to e copy as a and b on two lines; text with
                // three pieces or fewer copies as empty.
                output = string.Join(Environment.NewLine, output.TrimEnd().Split(Environment.NewLine.ToArray()).SkipLast(3));
            }

            return output;
        }

        public string GetIconName()
        {
            string output = string.Empty;
            if (!string.IsNullOrEmpty(TextNoProcessed) && MarkIcon)
            {
                Regex regexOldEmojisIcons = new(@"@icon_[a-zA-Z]*\w+[a-zA-Z]*\b");
                Match iconRes = regexOldEmojisIcons.Match(TextNoProcessed);
                if (iconRes != null && !string.IsNullOrEmpty(iconRes.Value))
                {
                    // Example: a matched @icon_star yields star; with MarkIcon unset, empty text
                    // or no match the result is empty.
                    output = iconRes.Value.Replace("@icon_", string.Empty);
                }
            }

            return output;
        }

        public string GetTargetString()
        {
            // Maps the recipients target constant to a label; no recipients or any other target
            // value yields ALL.
            if(Recipients != null)
            {
                switch (Recipients.Target)
                {
                    case ModelConstants.TARGET_ALL:
                        return "ALL";
                    case ModelConstants.TARGET_PARENT:
                        return "PARENTS";
                    case ModelConstants.TARGET_STUDENT:
                        return "STUDENTS";
                }
            }
            return "ALL";
        }

        public bool HasAttachments()
        {
            return HasAttachmentsNew() || HasAttachmentsOld();
        }

        private bool HasAttachmentsNew()
        {
            return Attachments != null && Attachments.Any();
        }

        private bool HasAttachmentsOld()
        {
            return AttachmentsOld != null && AttachmentsOld.Any();
        }

        /// <summary>
        /// Stored and local counts are tested separately, so a message with two stored attachments
        /// and one local document reports both HasTwoAttachment and HasOneAttachment.
        /// </summary>
        public bool HasOneAttachment()
        {
            return HasOneOnlineAttachment() || HasOneLocalAttachment();
        }

        public bool HasTwoAttachment()
        {
            return HasTwoOnlineAttachment() || HasTwoLocalAttachment();
        }

        public bool HasThreeFourAttachment()
        {
            return HasThreeFourOnlineAttachment() || HasThreeFourLocalAttachment();
        }

        public bool HasOneOnlineAttachment()
        {
            return GetAttachmentCount() == 1;
        }

        public bool HasTwoOnlineAttachment()
        {
            return GetAttachmentCount() == 2;
        }

        /// <summary>
        /// Matches any count of three or more; there is no upper limit.
        /// </summary>
        public bool HasThreeFourOnlineAttachment()
        {
            return GetAttachmentCount() >= 3;
        }

        /// <summary>
        /// Counts the Attachments list when it has items, else AttachmentsOld; the two stores are
        /// never added together.
        /// </summary>
        public int GetAttachmentCount()
        {
            if (HasAttachmentsNew())
            {
                return Attachments.Count;
            }
            else if (HasAttachmentsOld())
            {
                return AttachmentsOld.Count;
            }

            return 0;
        }

        /// <summary>
        /// Local documents are counted only while no stored attachment exists, so once stored
        /// attachments appear the local list is ignored here even if it is longer.
        /// </summary>
        public int GetAttachmentAndLocalCount()
        {
            int onlineCount = GetAttachmentCount();
            if (onlineCount == 0 && HasLocalAttachments())
            {
                return LocalAttachments.Count;
            }

            return onlineCount;
        }

        /// <summary>
        /// Returns the first item of the Attachments list in list order, not by Position, else the
        /// first value AttachmentsOld enumerates, else null; IsQuizz and GetSpecificMessageType
        /// call it only after HasAttachments is true.
        /// </summary>
        public Attachment GetFirstAttachment()
        {
            if (HasAttachmentsNew())
            {
                return Attachments.First();
            }
            else if (HasAttachmentsOld())
            {
                return AttachmentsOld.First().Value;
            }
            return null;
        }

        /// <summary>
        /// Falls back in the same order as GetFirstAttachment and then to the first local
        /// document's name; null when none of the three stores has items.
        /// </summary>
        public string GetFirstAttachmentName()
        {
            if (HasAttachmentsNew())
            {
                return Attachments.First().FileName();
            }
            else if (HasAttachmentsOld())
            {
                return AttachmentsOld.First().Value.FileName();
            }
            else if (HasLocalAttachments())
            {
                return LocalAttachments.First().GetDocumentName();
            }
            return null;
        }

        public bool HasLocalAttachments()
        {
            return LocalAttachments != null && LocalAttachments.Count > 0;
        }

        public bool HasOneLocalAttachment()
        {
            return LocalAttachments != null && LocalAttachments.Count == 1;
        }

        public bool HasTwoLocalAttachment()
        {
            return LocalAttachments != null && LocalAttachments.Count == 2;
        }

        public bool HasThreeFourLocalAttachment()
        {
            return LocalAttachments != null && LocalAttachments.Count >= 3;
        }

        public int GetLocalAttachmentCount()
        {
            if (HasLocalAttachments())
            {
                return LocalAttachments.Count;
            }

            return 0;
        }

        public Document GetFirstLocalAttachment()
        {
            if (HasLocalAttachments())
            {
                return LocalAttachments.First();
            }
            return null;
        }

        /*  - Submission  - */
        public bool SubmissionHasDueDate()
        {
            // A zero timestamp leaves SubmissionDueDate null and a converted date in year 1 is
            // treated as none; both count as no due date.
            if (SubmissionDueDate != null)
            {
                return SubmissionDueDate.Value.Year != 1 ? true : false;
            }
            return false;
        }

        public bool SubmissionHasMoreThanOneDay()
        {
            if (!SubmissionHasDueDate())
            {
                return true;
            }
            // No due date counts as more than a day left. Otherwise the due date moved back one
            // day is compared with the local clock: for a due date at 18:00 on the 10th, 18:00 on
            // the 9th is the value tested with IsAfter.
            return SubmissionDueDate.Value.AddDays(-1).IsAfter(DateTime.Now);
        }

        public bool SubmissionStillOnTime()
        {
            if (!SubmissionHasDueDate())
            {
                // Without a due date a submission is always still on time.
                return true;
            }
            return SubmissionDueDate.IsAfter(DateTime.Now);
        }
        /*  - Submission  - */

        /*  - Authorization  - */
        public bool AuthorizationHasDueDate()
        {
            if (AuthorizationDeadline != null)
            {
                return AuthorizationDeadline.Value.Year != 1 ? true : false;
            }
            return false;
        }

        public bool AuthorizationSubbmited()
        {
            // Signed means AuthorizationSignedBy holds non-whitespace text; the signed date is not
            // consulted.
            return !string.IsNullOrWhiteSpace(AuthorizationSignedBy);
        }

        public bool AuthorizationHasMoreThanOneDay()
        {
            if (!AuthorizationHasDueDate())
            {
                return true;
            }
            return AuthorizationDeadline.Value.AddDays(-1).IsAfter(DateTime.Now);
        }

        public bool AuthorizationStillOnTime()
        {
            if (!AuthorizationHasDueDate())
            {
                // Unlike SubmissionStillOnTime, a missing deadline makes this return false.
                return false;
            }
            return AuthorizationDeadline.IsAfter(DateTime.Now);
        }
        /*  - Authorization  - */

        public void AddAttachment(Attachment attachment)
        {
            // Creates the list on first use and skips an attachment whose Guid is already present,
            // so adding the same attachment twice keeps one copy; AttachmentsOld is never changed
            // here.
            if (Attachments == null)
            {
                Attachments = new List<Attachment>();
            }
            if (Attachments.Count(att => att.Guid == attachment.Guid) == 0)
            {
                Attachments.Add(attachment);
            }
        }

        public void SetOwnerAsTitle()
        {
            Member czu = MembersCache.GetMember(Owner);
            // Uses the cached member's full name, except when the cache reports the member unknown
            // and OwnerName is present, in which case the stored OwnerName becomes the title.
            this.Title = czu.IsUnknown() && this.HasOwnerName() ? OwnerName : czu.GetFullName();
        }

        public void ResetTitle()
        {
            this.Title = string.Empty;
        }

        public void SetTitleColor(int color)
        {
            this.TitleColor = color;
        }

        public bool IsTarget(Member member)
        {
            // Every condition must hold: a member that is not the channel-details wildcard,
            // recipients that target it, and a message Date that IsAfter the member's Joins value.
            return member != null
                && !member.IsChannelDetailsWildcard()
                && Recipients != null
                && Recipients.IsTarget(member)
                && Date.IsAfter(member.Joins);
        }
    }

    public class ChatMessageComparer : Comparer<ChatMessage>
    {
        /// <summary>
        /// Sorts welcome messages after all others, then within one day places non-section messages
        /// before date sections, then orders by Date newest first, and breaks equal dates by Title.
        /// </summary>
        public override int Compare(ChatMessage x, ChatMessage y)
        {
            int output = x.IsWelcomeMessage().CompareTo(y.IsWelcomeMessage());
            if (output != 0)
            {
                return output;
            }
            else
            {
                // The section check runs only for two items on the same day; otherwise, or when
                // both have the same section flag, the order falls to the dates.
                if (x.Date.IsSameDay(y.Date))
                {
                    int output2 = x.IsDateSection().CompareTo(y.IsDateSection());
                    if (output2 != 0)
                    {
                        return output2;
                    }
                }

                // Arguments are swapped, y before x, so a later Date sorts earlier.
                int output3 = y.Date.CompareTo(x.Date);
                if (output3 == 0)
                {
                    output3 = x.Title.CompareStringFieldCustom(y.Title);
                }
                return output3;
            }
        }
    }
}
