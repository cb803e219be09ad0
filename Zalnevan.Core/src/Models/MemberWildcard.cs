/*
 * Three Member placeholders for member lists: a new-group entry, a read-or-delivered heading, and
 * a channel-details entry. Each one changes only its own Is...Wildcard override. Member uses those
 * overrides to skip cache refresh and, for channel details, to sort that entry last.
 */
namespace Zalnevan.Core.Models
{
    public class MemberWildcardNewGroup : Member
    {
        public MemberWildcardNewGroup()
        {
        }

        public override bool IsNewGroupWildcard()
        {
            return true;
        }
    }

    public class MemberWildcardReadDelivered : Member
    {
        private readonly bool read;

        /// <summary>
        /// isRead decides which of IsReadWildcard and IsDeliveredWildcard returns true; exactly one
        /// of them does, and it also picks the translated Name.
        /// </summary>
        public MemberWildcardReadDelivered(bool isRead)
        {
            read = isRead;
            Name = read ? TranslationManager.Translate("message.reed") : TranslationManager.Translate("message.delivered");
        }

        public override bool IsReadWildcard()
        {
            return read;
        }

        public override bool IsDeliveredWildcard()
        {
            return !read;
        }
    }

    public class MemberWildcardChannelDetails : Member
    {
        public MemberWildcardChannelDetails()
        {
        }

        public override bool IsChannelDetailsWildcard()
        {
            return true;
        }
    }
}
