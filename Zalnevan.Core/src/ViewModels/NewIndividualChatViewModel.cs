/*
 * Shows the user's contacts so one can be picked for a one-to-one chat, with an extra first row
 * that leads to group creation instead. LoadMembers fetches contacts on a background task and, on
 * the main thread, stores them as the full list. The Members getter returns that list or, while a
 * filter is set, a new filtered copy of it. A selection goes through ItemClickCommand: the
 * wildcard row opens the group screen with the real contacts, and any other contact opens an
 * existing one-to-one channel or creates one. IsLoading guards both the load and channel creation.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Zalnevan.Core.Connectors;
using Zalnevan.Core.Exceptions;
using Zalnevan.Core.Helpers;
using Zalnevan.Core.Managers;
using Zalnevan.Core.Models;
using Zalnevan.Core.ViewModels.ParametersModels;
using Microsoft.Extensions.Logging;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;

namespace Zalnevan.Core.ViewModels
{
    public class NewIndividualChatViewModel : BaseViewModel
    {
        #region Private Members
        /// <summary>
        /// True only while _filter holds a non-empty string; the Filter setter changes both
        /// together.
        /// </summary>
        private bool _filterEnabled = false;
        private string _filter;

        /// <summary>
        /// Full unfiltered list as last loaded, with the wildcard row at index 0 when any contacts
        /// came back.
        /// </summary>
        private ObservableCollection<Member> _originalMembers;

        /// <summary>
        /// A placeholder row at the top of the list that opens group creation instead of a chat.
        /// </summary>
        private MemberWildcardNewGroup _wildcardMember;

        #endregion

        #region Public Properties

        /// <summary>
        /// Set once in Prepare; the private setter raises no change notification.
        /// </summary>
        public string EmptyText { get; private set; }

        public string Filter 
        { 
            get => _filter;
            set
            {
                // Any null or empty value clears filtering; e.g. "an" enables it, while "" stores
                // null.
                if(value != null && value.Length > 0) {
                    _filterEnabled=true;
                    _filter = value;
                }else{
                    _filterEnabled = false;
                    _filter = null;
                }
                RaisePropertyChanged(nameof(Filter));
                // Members is raised too because its value is computed from the filter.
                RaisePropertyChanged(nameof(Members));
            }
        }

        public ObservableCollection<Member> Members
        {
            // In filtered mode each read builds a new collection, so edits to it never reach the
            // full list; otherwise the stored collection itself is returned.
            get
            {
                CompareInfo compareInfo = CultureInfo.InvariantCulture.CompareInfo;
                if(_filterEnabled && _filter != null && _filter.Length > 0)
                {
                    // Both sides are lowercased and compared with IgnoreNonSpace under the
                    // invariant culture, so accents are ignored, e.g. filter "jose" matches "José
                    // Ruiz". HasThisSon gets the same filter and options as a second way to match.
                    var newMembers = _originalMembers
                    .Where(x => compareInfo.IndexOf(x.GetFullName().ToLower() , _filter.ToLower() , CompareOptions.IgnoreNonSpace
                    ) > -1 || x.HasThisSon(_filter , compareInfo , CompareOptions.IgnoreNonSpace)).ToList();
                    
                    var obsMembers = new ObservableCollection<Member>();
                    foreach (var member in newMembers)
                    {
                        obsMembers.Add(member);
                    }
                    return obsMembers;
                }
                else
                    return _originalMembers;
            }
            set
            {
                // Replacing the full list also refreshes any filtered view bound to Members.
                _originalMembers = value;
                RaisePropertyChanged(nameof(Members));
            }
        }

        #endregion

        #region Initialization

        public NewIndividualChatViewModel(ILoggerFactory logFactory , IMvxNavigationService navigationService) : base(logFactory , navigationService)
        {
            ShowCreateGroupChatViewCommand = new MvxCommand(ShowCreateGroupChatView);
            SelectMemberCommand = new MvxCommand<Member>(ItemClickCommand);
            // Starts non-null so the getter and ShowCreateGroupChatView have a list before the
            // first load.
            Members = new ObservableCollection<Member>();
        }

        public override void Prepare(EmptyParameters par)
        {
            // Registers this instance in the container so other code can resolve the live view
            // model.
            Mvx.IoCProvider.RegisterSingleton(this);
            EmptyText = TranslationManager.Translate("new_chat_empty_contacts");
        }

        #endregion

        #region Commands

        public IMvxCommand ShowCreateGroupChatViewCommand { get; private set; }

        public IMvxCommand<Member> SelectMemberCommand { get; private set; }

        public void RemoveFilter()
        {
            // The empty string goes through the setter, which stores null and turns filtering off.
            Filter = "";
        }

        /// <summary>
        /// success runs after a loaded list is applied, after an exception and when offline, but
        /// not when the server reports a failed response.
        /// </summary>
        public void LoadMembers(Action success)
        {
            if(InternetConnectionAvailable)
            {
                IsLoading = true;
                // Created once and reused, so each reload inserts the same instance into the newly
                // fetched list.
                if (_wildcardMember == null)
                {
                    _wildcardMember = new MemberWildcardNewGroup();
                }
                Task.Run(async () =>
                {
                    try
                    {
                        var connector = new WSConnector(CurrentUser());
                        var members = await connector.GetUserContacts();
                        App.NavigationService.RunOnMainThread(() =>
                        {
                            if (members.Response.IsSuccess())
                            {
                                IsLoading = false;
                                // The wildcard row is inserted only when there is at least one
                                // contact, so an empty list shows the empty text.
                                if (members.Members != null && members.Members.Count > 0)
                                {
                                    // Inserted into the fetched list before it is stored, which is
                                    // why group creation filters it out again.
                                    members.Members.Insert(0, _wildcardMember);
                                }
                                Members = members.Members;
                                success();
                            }
                            else
                            {
                                IsLoading = false;
                                App.MessageDialog.SendAlert(members.Response.GetString());
                            }
                        });
                    }
                    catch (Exception)
                    {
                        // A request that throws is reported as a failed one, and success is still
                        // called so the caller can end its refresh state.
                        IsLoading = false;
                        App.NavigationService.RunOnMainThread(() =>
                        {
                            App.MessageDialog.SendAlert(Enums.WSConnectorResult.EXCEPTION.GetString());
                            success();
                        });
                    }

                });
            }else{
                App.MessageDialog.SendMessage(TranslationManager.Translate("noInternetConnection"));
                // Called even when offline so the caller can end its refresh state.
                success();
            }
            
        }

        private void ItemClickCommand(Member member)
        {
            // Null selections are ignored.
            if(member != null)
            {
                // The wildcard row is checked first so it never reaches channel creation.
                if(member.IsNewGroupWildcard())
                {
                    ShowCreateGroupChatView();
                    return;
                }
                CreateIndividualChat(member);
            }
        }

        private void CreateIndividualChat(Member member)
        {
            // Reuses an existing one-to-one channel instead of creating a duplicate.
            MemberChannel channelWithThisMember = App.ChannelsViewModel.GetIndividualChatChannelWithUserFromAllChannels(member.Guid);
            if (channelWithThisMember != null)
            {
                ShowNewChannel(channelWithThisMember);
            }
            else
            {
                // The in-flight guard applies only to creating, not to opening an existing
                // channel.
                if (IsLoading) return;
                IsLoading = true;
                Task.Run(async () =>
                {
                        // Create ChatChannel
                        var newGuid = System.Guid.NewGuid().ToString();
                        // The same new guid names the channel in the request and is used
                        // afterwards to open it.
                        var dictionary = MemberChannel.CreateIndividualChatChannel(member , newGuid);
                        var connector = new WSConnector(CurrentUser());
                        Enums.WSConnectorResult wsResult;
                        try
                        {
                            wsResult = await connector.CreateChatChannel(dictionary);
                        }
                        catch (Exception)
                        {
                            // A request that throws is reported as a failed one.
                            wsResult = Enums.WSConnectorResult.EXCEPTION;
                        }
                        // Cleared on the background thread before the result is handled, so a
                        // failed create allows another tap.
                        IsLoading = false;

                        App.NavigationService.RunOnMainThread(() =>
                        {
                            if (wsResult.IsSuccess())
                            {
                                ShowNewChannel(newGuid);
                            }
                            else
                            {
                                App.MessageDialog.SendAlert(wsResult.GetString());
                            }
                        });
                });
            }
        }

        private void ShowCreateGroupChatView()
        {
            // The wildcard row is excluded so it never becomes a group member.
            var members = _originalMembers.Where(mem => !mem.IsNewGroupWildcard()).ToList();
            // Uses the full list, not Members, so every contact is passed whatever the filter
            // shows; this view model is passed as the parent.
            NavigationService.Navigate<NewGroupChatViewModel , EmptyParameters>(new NewGroupParameters(members , this));
            // Closed after navigating so back returns past this screen.
            NavigationService.Close(this);
        }

        /// <summary>
        /// Used when the channel already exists, so the channel object is passed directly.
        /// </summary>
        private void ShowNewChannel(MemberChannel channel)
        {
            NavigationService.Close(this);
            // Closes itself first, then opens the channel through the channels view model.
            App.ChannelsViewModel.ShowChannelMessages(channel , 1);
        }

        /// <summary>
        /// Used after creating a channel, when only its guid is known.
        /// </summary>
        private void ShowNewChannel(string channelGuid)
        {
            NavigationService.Close(this);
            App.ChannelsViewModel.TryShowChannelMessages(channelGuid , true);
        }

        #endregion
    }
}
