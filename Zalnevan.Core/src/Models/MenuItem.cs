/*
 * Bindable menu entry holding a name, icon, type, user type, initials and a visibility flag. Most
 * setters store the value and raise a change event named after the property. Type raises none, so
 * a view bound to it will not refresh when it changes. Visible starts as true, so an item shows
 * until something hides it.
 */
using System;
using MvvmCross.ViewModels;

namespace Zalnevan.Core.Models
{
    public class MenuItem : MvxNotifyPropertyChanged
    {
        private string _name;
        private string _iconName;
        private int _type;
        private Enums.UserProfileType _userType;
        private string _initials;
        private bool _visible = true;

        public string Name {
            get {
                return _name;
            }
            set {
                _name = value;
                RaisePropertyChanged("Name");
            }
        }

        public string IconName {
            get {
                return _iconName;
            }
            set {
                _iconName = value;
                RaisePropertyChanged("IconName");
            }
        }

        /// <summary>
        /// Changing Type notifies no bindings, unlike every other property of this class.
        /// </summary>
        public int Type {
            get {
                return _type;
            }
            set {
                _type = value;
            }
        }

        public Enums.UserProfileType UserType {
            get {
                return _userType;
            }
            set {
                _userType = value;
                RaisePropertyChanged("UserType");
            }
        }

        public string Initials {
            get {
                return _initials;
            }
            set {
                _initials = value;
                RaisePropertyChanged("Initials");
            }
        }

        public bool Visible {
            get {
                return _visible;
            }
            set {
                _visible = value;
                RaisePropertyChanged("Visible");
            }
        }
    }
}
