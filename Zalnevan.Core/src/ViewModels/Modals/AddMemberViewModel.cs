/*
 * Lets the user pick contacts to add to an open chat channel. On first appearance it loads the
 * user's contacts in the background, drops those already in the channel and keeps the rest in
 * _originalMembers. Members returns that list, or a new filtered copy while a filter is set.
 * Selection lives on the Member objects themselves, so both views share it. The save command
 * checks the selection against a limit of 100 channel members, sends it through WSConnector and
 * closes the modal on success.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Zalnevan.Core.Connectors;
using Zalnevan.Core.Managers;
using Zalnevan.Core.Models;
using Zalnevan.Core.ViewModels.ParametersModels;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using System.Threading.Tasks;
using System.Globalization;
using Zalnevan.Core.Caches;
using Zalnevan.Core.Extensions;

namespace Zalnevan.Core.ViewModels.Modals
{
    public class AddMemberViewModel : BaseViewModel
    {
        public OpenChannelManager ChannelManager { get; private set; }

        public string EmptyText { get; private set; }

        /// <summary>
        /// Tracks whether _filter holds a non-empty value; the Filter setter keeps the two in step.
        /// </summary>
        private bool _filterEnabled;

        private bool _firstLoad = false;

        private string _filter;
        public string Filter
        {
            get { return _filter; }
            set
            {
                // Null and "" both turn filtering off and store null. Members is notified as well,
                // because its getter depends on the filter.
                if (value != null && value.Length > 0) { _filterEnabled = true; _filter = value; }
                else { _filterEnabled = false; _filter = null; }

                RaisePropertyChanged(nameof(Filter));
                RaisePropertyChanged(nameof(Members));
            }
        }

        private ObservableCollection<Member> _originalMembers;
        public ObservableCollection<Member> Members
        {
            get
            {
                // Each read with an active filter builds a new collection, so adding to or
                // removing from that copy does not change _originalMembers.
                CompareInfo storage = CultureInfo.InvariantCulture.CompareInfo;

                if (_filterEnabled && _filter != null && _filter.Length > 0)
                {
                    // Matching ignores case through ToLower and ignores accents through
                    // IgnoreNonSpace, so the filter "jose" finds "José García". A member also
                    // matches when HasThisSon accepts the filter under the same comparison.
                    var filteredList = _originalMembers
                        .Where(x => storage.IndexOf(x.GetFullName().ToLower(), _filter.ToLower(), CompareOptions.IgnoreNonSpace) > -1 || x.HasThisSon(_filter, storage, CompareOptions.IgnoreNonSpace))
                        .ToList();

                    ObservableCollection<Member> newFilteredCollection = new ObservableCollection<Member>();

                    foreach (var elem in filteredList)
                    {
                        newFilteredCollection.Add(elem);
                    }

                    return newFilteredCollection;
                }
                else
                {
                    return _originalMembers;
                }
            }
            // Replaces the unfiltered source list; any current filter still applies on the next
            // read.
            set
            {
                _originalMembers = value;
                RaisePropertyChanged(nameof(Members));
            }
        }

        public IMvxCommand SaveNewChannelMembers { get; private set; }

        public AddMemberViewModel(ILoggerFactory logFactory, IMvxNavigationService navigationService) : base(logFactory, navigationService)
        {
            Members = new ObservableCollection<Member>();
            SaveNewChannelMembers = new MvxCommand(AddMembersToChannel);
        }

        public override void Prepare(EmptyParameters par)
        {
            // The parameters have to be StringParameters, and firstString is the channel Guid used
            // to fetch the cached channel manager.
            var pars = (StringParameters)par;
            var chatChannelGuid = pars.firstString;
            ChannelManager = OpenChannelsCaches.GetOpenChannelManager(chatChannelGuid);

            EmptyText = TranslationManager.Translate("add_users_empty");
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            // Contacts load once per instance, so later appearances keep the list and its
            // selections.
            if (!_firstLoad)
            {
                LoadMembers();
                _firstLoad = true;
            }
        }

        void LoadMembers()
        {
            if (InternetConnectionAvailable)
            {
                IsLoading = true;

                // The fetch runs on a background task. An exception there clears IsLoading and is
                // reported as a failed request.
                Task.Run(async () =>
                {
                    try
                    {
                        WSConnector connector = new(CurrentUser());
                        var wsResult = await connector.GetUserContacts();

                        if (wsResult.Response.IsSuccess())
                        {
                            // The setter runs on the background task, so the change notification
                            // for Members is raised from there.
                            Members = RemoveActualGroupMembers(wsResult.Members);
                            IsLoading = false;
                            FinishLoading = true;
                        }
                        else
                        {
                            IsLoading = false;
                            App.NavigationService.RunOnMainThread(() =>
                            {
                                App.MessageDialog.SendAlert(wsResult.Response.GetString());
                            });
                        }
                    }
                    catch (Exception)
                    {
                        IsLoading = false;
                        App.NavigationService.RunOnMainThread(() => App.MessageDialog.SendAlert(Enums.WSConnectorResult.EXCEPTION.GetString()));
                    }
                });
            }
            else
            {
                App.MessageDialog.SendMessage(TranslationManager.Translate("noInternetConnection"));
            }
        }

        public void RemoveFilter()
        {
            Filter = "";
        }

        public void SelectMember(Member member)
        {
            // Toggles the member's own flag and notifies Members so the list redraws. With a
            // filter active, that read rebuilds the filtered copy.
            member.SetSelected(!member.IsSelected());
            RaisePropertyChanged(nameof(Members));
        }

        /// <summary>
        /// Reads _originalMembers rather than Members, so members selected and then hidden by the
        /// filter still count.
        /// </summary>
        public ObservableCollection<Member> SelectedMembers()
        {
            ObservableCollection<Member> selectedMembers = new ObservableCollection<Member>();

            foreach (var member in _originalMembers)
            {
                if (member.Selected)
                    selectedMembers.Add(member);
            }

            return selectedMembers;
        }

        public List<string> SelectedMembersGuids()
        {
            List<string> selectedMembers = new List<string>();

            foreach (var member in _originalMembers)
            {
                if (member.Selected)
                    selectedMembers.Add(member.Guid);
            }

            return selectedMembers;
        }

        public void DeselectAllMembers()
        {
            // Iterates Members, so with a filter active only the visible members are cleared and
            // hidden selections stay.
            foreach (var member in this.Members)
            {
                member.SetSelected(false);
            }
        }

        void AddMembersToChannel()
        {
            // IsLoading doubles as a guard against a second submit while one is in flight.
            // CanAddMembers shows its own message when it refuses.
            if (!IsLoading && CanAddMembers())
            {
                IsLoading = true;

                Task.Run(async () =>
                {
                    WSConnector connector = new(CurrentUser());
                    Enums.WSConnectorResult wsResult;
                    try
                    {
                        // Sends the full selection from _originalMembers together with the
                        // channel's Guid.
                        wsResult = await connector.AddUsersToChannel(ChannelManager.MemberChannel.Guid, SelectedMembers().ToList());
                    }
                    catch (Exception)
                    {
                        // A request that throws is reported as a failed one.
                        wsResult = Enums.WSConnectorResult.EXCEPTION;
                    }
                    IsLoading = false;

                    App.NavigationService.RunOnMainThread(() =>
                    {
                        // Success closes the modal. Otherwise the result's text is shown as an
                        // alert and the selection stays for another try.
                        if (wsResult.IsSuccess())
                        {
                            CloseViewModel();
                        }
                        else
                        {
                            App.MessageDialog.SendAlert(wsResult.GetString());
                        }
                    });
                });
            }
        }

        ObservableCollection<Member> RemoveActualGroupMembers(ObservableCollection<Member> listToEdit)
        {
            // Changes and returns the same collection it was given. Contacts whose Guid matches a
            // current channel member are removed with RemoveAll, so the list offers only people
            // not yet in the channel.
            if (ChannelManager.HasMembers())
            {
                foreach (var member in ChannelManager.Members)
                {
                    listToEdit.RemoveAll(mem => mem.Guid == member.Guid);
                }
            }
            return listToEdit;
        }

        private bool CanAddMembers()
        {
            var selectedMembersCount = SelectedMembers().Count;
            // The total after adding may not exceed 100: with 95 current members, 5 selected
            // passes and 6 fails. Zero selected fails whatever the channel size.
            var canAdd = selectedMembersCount > 0 && (selectedMembersCount + ChannelManager.Members.Count) <= 100;

            if (!canAdd)
            {
                if (selectedMembersCount == 0)
                {
                    App.MessageDialog.SendMessage(TranslationManager.Translate("group.canNotAdd.noMembers"));
                }
                else
                {
                    // Builds the limit message from two translated halves around the number 100.
                    App.MessageDialog.SendMessage(TranslationManager.Translate("chat.canNotCreate.limit.1") + " " + 100.ToString()
                    + " " + TranslationManager.Translate("chat.canNotCreate.limit.2"));
                }
            }

            return canAdd;
        }
    }
}
