namespace Zalnevan.Core
{
    /// <summary>
    /// Explicit numeric values may be stored or exchanged. Renumbering a member changes what
    /// existing numbers mean.
    /// </summary>
    public static class Enums
    {

        /// <summary>
        /// Int constants, because the channel's stored type is an int compared with these.
        /// </summary>
        public static class ChannelType
        {
            public const int STORY = 0;
            public const int INDIVIDUAL = 1;
            public const int GROUPAL = 2;
            public const int BROADCAST = 3;
        }

        public enum CollectionSort
        {
            None = 0,
            Disabled = 1,
            ByDate = 2,
            Attachments = 3
        }

        public enum LoginCodes
        {
            SUCCESS = 0,
            CEREDENTIALS = 1,
            NOINTERNET = 2
        }

        /// <summary>
        /// Values are implicit, starting at 0. Inserting a member shifts every later number.
        /// </summary>
        public enum MediaType
        {
            None,
            Picture,
            Document,
            Event,
            Audio,
            Quizz,
            Payment
        }

        public enum MessageMediaValues
        {
            Group = 0,
            LeftChat = 1,
            RightChat = 2,
            Single = 3
        }

        public enum MessageTypeValues
        {
            Welcome = 0,
            Date = 1,
            Group = 2,
            LeftChat = 3,
            RightChat = 4
        }

        public enum MultimediaTabValues
        {
            Pictures = 0,
            Documents = 1
        }

        public enum PermissionsList
        {
            Camera = 1,
            Library = 2,
            Document = 3,
            RecordAudio = 4,
            Notifications = 5,
            ExternalDocument = 6
        }

        public enum PictureCancelledValues
        {
            CameraCanceled = 0,
            LibraryCanceled = 1,
            StreamException = 2,
            Cancelled = CameraCanceled,
            Error = StreamException
        }

        public enum PictureSelectorValues
        {
            Camera = 1,
            Library = 2,
            Document = 3
        }

        /// <summary>
        /// The numbering runs contiguously from 0 to 16. Add new kinds at the end so existing
        /// numbers keep their meaning.
        /// </summary>
        public enum SpecificMessageType
        {
            Welcome = 0,
            Date = 1,
            StoryText = 2,
            StoryDocument = 3,
            StoryAudio = 4,
            StoryEvent = 5,
            StorySubmit = 6,
            StoryPayment = 7,
            StoryImage = 8,
            ChatLeftText = 9,
            ChatRightText = 10,
            ChatLeftMedia = 11,
            ChatRightMedia = 12,
            ChatLeftAudio = 13,
            ChatRightAudio = 14,
            ChatLeftDocument = 15,
            ChatRightDocument = 16,
        }

        public enum TabValues
        {
            Stories = 0,
            Chats = 1
        }

        /// <summary>
        /// Unknown is 4, so the real profile types occupy 0 to 3.
        /// </summary>
        public enum UserProfileType
        {
            Teacher = 0,
            Parent = 1,
            Student = 2,
            School = 3,
            Unknown = 4
        }

        /// <summary>
        /// Codes 10 to 17 are credential failures. ERROR_CODE_INVALID_USER_TYPE is 20. Keep numbers
        /// as they are when adding.
        /// </summary>
        public enum WSConnectorResult
        {
            SUCCESS = 0,
            EXCEPTION = 1,
            NOINTERNET = 2,
            INVALID_VERSION = 3,
            CEREDENTIALS_UNATHORIZED = 10,
            CEREDENTIALS_BIND = 11,
            CREDENTIALS_ALREADY_REGISTERED = 12,
            CREDENTIALS_BAD_EMAIL = 13,
            CREDENTIALS_BAD_PASSWORD = 14,
            CREDENTIALS_NO_CENTER = 15,
            CREDENTIALS_NO_PLAN = 16,
            CREDENTIALS_NO_ZALNEVAN_ACTIVE = 17,
            ERROR_CODE_INVALID_USER_TYPE = 20
        }

        /// <summary>
        /// Side-menu entries; the numbers are those of MenuItemType, which UrlHelper's options
        /// share.
        /// </summary>
        public static class MenuEnum
        {
            public const int Schedule = (int)Models.MenuItemType.Schedule;
            public const int Help = (int)Models.MenuItemType.Help;
            public const int Close = (int)Models.MenuItemType.Logout;
            public const int Settings = (int)Models.MenuItemType.Settings;
            public const int RateUs = (int)Models.MenuItemType.Rating;
            public const int ChangeUser = (int)Models.MenuItemType.ChooseUser;
            public const int Marks = (int)Models.MenuItemType.Marks;
            public const int Attendance = (int)Models.MenuItemType.Attendance;
            public const int Payments = (int)Models.MenuItemType.Payments;
            public const int MyMedios = 12;
        }

        /// <summary>
        /// Stored message type. 13 is the payment type, which teachers cannot delete from a wall.
        /// </summary>
        public enum ChatMessageTypeEnum
        {
            Text = 0,
            Media = 1,
            Image = 2,
            Audio = 3,
            Event = 4,
            Submission = 5,
            Rubric = 6,
            Quizz = 7,
            Mark = 8,
            Authorization = 9,
            Payment = 13
        }

        /// <summary>
        /// Stored attachment type. Document, Image and Audio are the numbers Document writes;
        /// Quizz equals the message type Quizz, since both are compared with the same field.
        /// </summary>
        public enum AttachmentType
        {
            Document = 4,
            Image = 5,
            Event = 6,
            Quizz = (int)ChatMessageTypeEnum.Quizz,
            Payment = 8,
            Audio = 9
        }

        public enum AttachmentSourceType
        {
            UserS3 = 1,
            UserFirebaseStorage = 2,
            Payment = 3
        }

        /// <summary>
        /// File types that are links rather than files.
        /// </summary>
        public enum DocumentType
        {
            U = 1,
            L = 2,
            P = 3
        }

        /// <summary>
        /// Values at or below Unknowed still wait for an answer. Confirmed and Rejected are the
        /// answers 1 and 2 sent for an event.
        /// </summary>
        public enum EventNotificationAnswered
        {
            UnknowedVeryOld = -1,
            Unknowed = 0,
            Confirmed = 1,
            Rejected = 2
        }

        public enum PaymentStatusType
        {
            Pending = 0,
            Paid = 1
        }

        public static class DeviceInfo
        {
            /// <summary>
            /// The numbers IDeviceInfo.PlatformVersion returns.
            /// </summary>
            public enum DEVICE_PLATFORM
            {
                iOS = 1,
                Android = 2
            }
        }
    }

    /// <summary>
    /// File types that open straight in a viewer; the link types of DocumentType come first.
    /// </summary>
    public enum FileType
    {
        Image = 4,
        Video = 5,
        Audio = 6
    }
}
