/*
 * Submission entry whose bytes, extension, title and guid are plain settable properties. Only Sent
 * raises a change notification, using the expression overload so the property name follows any
 * rename.
 */
using System;
using MvvmCross.ViewModels;

namespace Zalnevan.Core.Models.NonFirebaseModels
{
    public class SubmissionItem : MvxNotifyPropertyChanged
    {
        private bool _sent;

        public byte[] Data { get; set; }

        public string Extension { get; set; }

        public string Title { get; set; }

        public string Guid { get; set; }

        public bool Sent {
            get {
                return _sent;
            }
            set {
                _sent = value;
                RaisePropertyChanged(() => Sent);
            }
        }
    }
}
