/*
 * Bindable profile holding a user type and a name, both of which raise change events.
 * CreateProfile maps an integer code to a profile type, and the Is checks then compare Type
 * against single enum values.
 */
using System;
using MvvmCross.ViewModels;

namespace Zalnevan.Core.Models
{
    public class UserProfile : MvxNotifyPropertyChanged
    {
        private Enums.UserProfileType _type;
        private string _name;

        public Enums.UserProfileType Type {
            get {
                return _type;
            }
            set {
                _type = value;
                RaisePropertyChanged("Type");
            }
        }

        public string Name {
            get {
                return _name;
            }
            set {
                _name = value;
                RaisePropertyChanged("Name");
            }
        }

        /// <summary>
        /// Maps 0 to Teacher, 1 to Parent, 2 to Student and 3 to School; any other code, such as -1
        /// or 7, gives Unknown. Name is left null.
        /// </summary>
        public static UserProfile CreateProfile(int user_type)
        {
            UserProfile userProfile = new UserProfile();
            switch (user_type)
            {
                case 0:
                    userProfile.Type = Enums.UserProfileType.Teacher;
                    break;
                case 1:
                    userProfile.Type = Enums.UserProfileType.Parent;
                    break;
                case 2:
                    userProfile.Type = Enums.UserProfileType.Student;
                    break;
                case 3:
                    userProfile.Type = Enums.UserProfileType.School;
                    break;
                default:
                    userProfile.Type = Enums.UserProfileType.Unknown;
                    break;
            }
            return userProfile;
        }

        public bool IsTeacher()
        {
            return Type == Enums.UserProfileType.Teacher;
        }

        public bool IsParent()
        {
            return Type == Enums.UserProfileType.Parent;
        }

        public bool IsStudent()
        {
            return Type == Enums.UserProfileType.Student;
        }
    }
}
