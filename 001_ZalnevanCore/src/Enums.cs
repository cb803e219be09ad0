namespace Zalnevan.Core
{
    /// <summary>
    /// Explicit numeric values may be stored or exchanged. Renumbering a member changes what
    /// existing numbers mean.
    /// </summary>
    public static class Enums
    {

        public enum ChannelType
        {
            STORY = 0,
            INDIVIDUAL = 1,
            GROUPAL = 2,
            BROADCAST = 3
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
            RightChat = 2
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
            StreamException = 2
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
    }
}
