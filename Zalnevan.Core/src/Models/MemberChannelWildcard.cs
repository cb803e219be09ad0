/*
 * Two channel placeholders for channel lists: an add-channel entry, and a student-section header.
 * The header records which students it covers and how many channels sit under it. Its count starts
 * at one for the channel that created it, changes through AddChannel and RemoveChannel, and
 * HasChannels reports whether it is above zero.
 */
using System.Collections.Generic;

namespace Zalnevan.Core.Models
{
    public class MemberChannelWildcardAddChannel : MemberChannel
    {
        public MemberChannelWildcardAddChannel()
        {
            Guid = "wildcardGuid";
        }

        public override bool IsAddChannelWildcard()
        {
            return true;
        }
    }

    public class MemberChannelWildcardStudentSection : MemberChannel
    {
        private List<string> _students;
        private int _associatedChannelCount;

        /// <summary>
        /// The title and custom student guid label the section, and the first student's guid is
        /// recorded and counted as its first channel.
        /// </summary>
        public MemberChannelWildcardStudentSection(string customStudentGuid, string studentGuid, string title)
        {
            _students = new List<string>();
            Guid = customStudentGuid;
            StudentCustomGuid = customStudentGuid;
            _students.Add(studentGuid);
            Title = title;
            Guid = "wildcardGuid";
            _associatedChannelCount++;
        }

        public override bool IsStudentSectionWildcard()
        {
            return true;
        }

        public bool HasChannels()
        {
            return _associatedChannelCount > 0;
        }

        /// <summary>
        /// Every call adds one to the count, but a student guid is stored only once. A header
        /// created for student S has a count of 1; AddChannel(S) makes it 2, with still one student
        /// recorded.
        /// </summary>
        public void AddChannel(string studentGuid)
        {
            if(!_students.Contains(studentGuid))
            {
                _students.Add(studentGuid);
            }
            _associatedChannelCount++;
        }

        /// <summary>
        /// Only the count drops; recorded students are kept, and HasChannels turns false once the
        /// count reaches zero.
        /// </summary>
        public void RemoveChannel()
        {
            _associatedChannelCount--;
        }

        public bool IsWildcardForStudent(string studentGuid)
        {
            return _students.Contains(studentGuid);
        }
    }
}
