/*
 * Lets the user pick members for a new group chat from a list that a text filter can narrow. The
 * full list lives in _originalMembers. The Members getter returns it directly, or a new collection
 * of matches while a filter is set, and the Filter setter raises Members so the view fetches it
 * again. Selection is stored on each Member, so SelectedMembers reads the full list whatever the
 * filter shows. Creating a group checks that 1 to 100 members are selected, then navigates to the
 * details view with those members and this view model as parent.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Zalnevan.Core.Connectors;
using Zalnevan.Core.Managers;
using Zalnevan.Core.Models;
using Zalnevan.Core.ViewModels.ParametersModels;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.Navigation;

namespace Zalnevan.Core.ViewModels
{
    public class NewGroupChatViewModel : BaseViewModel
    {
        #region Private Members

        /// <summary>
        /// Set in Prepare and only handed out by ParentViewModel.
        /// </summary>
        private BaseViewModel _parentViewModel;
        /// <summary>
        /// Tracks whether _filter is non-empty; the Filter setter keeps both in step.
        /// </summary>
        private bool _filterEnabled = false;
        private string _filter;
        private ObservableCollection<Member> _originalMembers;

        #endregion

        #region Public Properties

        public string TextEmpty { get; private set; }

        public string Filter
        {
            get => _filter;
            set
            {
                // Null and empty both clear the filter, so the "" from RemoveFilter is stored as
                // null.
                if (value != null && value.Length > 0)
                {
                    _filterEnabled = true;
                    _filter = value;
                }
                else
                {
                    _filterEnabled = false;
                    _filter = null;
                }

                RaisePropertyChanged(nameof(Filter));
                // Members is computed from the filter, so it is raised as well and a bound list
                // reloads with the new matches.
                RaisePropertyChanged(nameof(Members));
            }
        }
        
        public ObservableCollection<Member> Members
        {
            get
            {
                // Invariant culture with IgnoreNonSpace ignores accent marks, so a filter "e" also
                // matches "é"; case is folded by the ToLower calls, not by the compare options.
                CompareInfo compareInfo = CultureInfo.InvariantCulture.CompareInfo;
                // A member matches on its lowercased full name or through HasThisSon. Each read
                // while filtering builds a new collection, so changes made to it do not reach
                // _originalMembers.
                if (_filterEnabled && _filter != null && _filter.Length > 0)
                    return new ObservableCollection<Member>(_originalMembers
                        .Where(x => compareInfo.IndexOf(x.GetFullName().ToLower() , _filter.ToLower() , CompareOptions.IgnoreNonSpace
                        ) > -1 || x.HasThisSon(_filter , compareInfo , CompareOptions.IgnoreNonSpace)).ToList());
                else
                    return _originalMembers;
            }
            
            // Replaces the full list; a current filter stays and applies to the new one.
            set
            {
                _originalMembers = value;
                RaisePropertyChanged(nameof(Members));
            }
        }
        #endregion

        #region Initialization

        public NewGroupChatViewModel(ILoggerFactory logFactory , IMvxNavigationService navigationService) : base(logFactory , navigationService)
        {
            ShowCreateGroupChatViewCommand = new MvxCommand(CreateGroup);
            // Starts empty so the getter and DeselectAllMembers have a collection before Prepare.
            Members = new ObservableCollection<Member>();
        }

        public override void Prepare(EmptyParameters par)
        {
            var parameter = (NewGroupParameters) par;
            if (parameter._originalMembers != null)
            {
                // Copied into a new collection; the Member objects stay shared with the caller.
                Members = new ObservableCollection<Member>(parameter._originalMembers);
            }

            _parentViewModel = parameter._parentViewModel;
            if (parameter._originalMembers != null)
            {
                // Selection lives on the shared Member objects, so it is cleared here for the
                // screen to start with none selected.
                DeselectAllMembers();
            }
        }
        #endregion

        #region Commands
        public IMvxCommand ShowCreateGroupChatViewCommand { get; private set; }

        public void RemoveFilter()
        {
            Filter = "";
        }

        public void DeselectAllMembers()
        {
            // Goes through Members, so while a filter is set only the matching members are
            // cleared.
            foreach (var member in Members)
            {
                member.SetSelected(false);
            }
        }

        public List<Member> SelectedMembers()
        {
            // Reads _originalMembers, not Members, so selected members hidden by the filter still
            // count.
            return _originalMembers.Where(mem => mem.Selected).ToList();
        }

        private void CreateGroup()
        {
            if (CanCreateGroup())
            {
                ShowGroupChatDetailsView();
            }
        }

        public bool CanCreateGroup()
        {
            int count = SelectedMembers().Count();
            // 0 or 101 selected fail and 1 to 100 pass; each failure shows its own translated
            // message.
            bool ret = count > 0 && count <= 100;
            if (!ret)
            {
                if (count == 0)
                {
                    App.MessageDialog.SendMessage(TranslationManager.Translate("chat.canNotCreate.noMembers"));
                }
                else
                {
                    // The limit message is built from two translated halves around the number 100.
                    App.MessageDialog.SendMessage(TranslationManager.Translate("chat.canNotCreate.limit.1") + " " +
                    100.ToString() + " " + TranslationManager.Translate("chat.canNotCreate.limit.2"));
                }
            }

            return ret;
        }

        public BaseViewModel ParentViewModel()
        {
            return _parentViewModel;
        }

        public void ShowGroupChatDetailsView()
        {
            // Navigate is typed with EmptyParameters, and the details Prepare casts the argument
            // back to NewGroupParameters.
            NavigationService.Navigate<NewGroupChatDetailsViewModel , EmptyParameters>(new NewGroupParameters(SelectedMembers() , this));
        }
        #endregion
    }
}
