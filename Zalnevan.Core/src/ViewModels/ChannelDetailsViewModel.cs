  /*
   * Drives a channel-details screen: it reads the channel id from its navigation parameters, takes
   * the channel's manager from a cache, and derives from the current user and channel type which
   * edit, member-management and leave controls are shown. Prepare must run before anything else,
   * because the lazily cached manager is looked up by the id it stores. Member loading starts on
   * the first ViewAppeared. Leaving and removing members go through WSConnector.KickUserWS on a
   * background task, and the outcome is reported on the main thread.
   */
  using System;
using System.Text;
using System.Threading.Tasks;
using Zalnevan.Core.Caches;
using Zalnevan.Core.Connectors;
using Zalnevan.Core.Managers;
using Zalnevan.Core.Models;
using Zalnevan.Core.ViewModels;
using Zalnevan.Core.ViewModels.Modals;
using Zalnevan.Core.ViewModels.ParametersModels;
using Microsoft.Extensions.Logging;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Zalnevan.Core.ViewModels
{
    public class ChannelDetailsViewModel : BaseViewModel
    {
        /// <summary>
        /// Set once the first ViewAppeared has started loading members, so later appearances do not
        /// reload them.
        /// </summary>
        private bool _firstLoad;
        private bool _showEditIcon;
        private bool _showEditTitle;
        private bool _showLeaveButton;
        private bool _canDeleteUsers;
        private bool _canAddUsers;
        private string _channelGuid;
        /// <summary>
        /// Filled on first use of OpenChannelManagerInstance, then reused.
        /// </summary>
        private OpenChannelManager _openChannelManager;
        
        /// <summary>
        /// Each flag setter raises change notification on every assignment, even when the value is
        /// unchanged.
        /// </summary>
        public bool ShowEditIcon
        {
            get => _showEditIcon;
            set
            {
                _showEditIcon = value;
                RaisePropertyChanged(() => ShowEditIcon);
            }
        }

        public bool ShowEditTitle
        {
            get => _showEditTitle;
            set
            {
                _showEditTitle = value;
                RaisePropertyChanged(() => ShowEditTitle);
            }
        }
        
        public bool ShowLeaveButton
        {
            get => _showLeaveButton;
            set
            {
                _showLeaveButton = value;
                RaisePropertyChanged(() => ShowLeaveButton);
            }
        }
        
        public bool CanDeleteUsers
        {
            get => _canDeleteUsers;
            set
            {
                _canDeleteUsers = value;
                RaisePropertyChanged(() => CanDeleteUsers);
            }
        }
        
        public bool CanAddUsers
        {
            get => _canAddUsers;
            set
            {
                _canAddUsers = value;
                RaisePropertyChanged(() => CanAddUsers);
            }
        }

        public ChannelDetailsViewModel(ILoggerFactory logFactory, IMvxNavigationService navigationService) : base(logFactory, navigationService)
        {
            ShowChooseIconCommand = new MvxCommand(ShowChooseIconView);
        }

        public override void Prepare(EmptyParameters par)
        {
            base.Prepare(par);
            // Registers this instance as a singleton in the MvvmCross IoC container, so resolving
            // the type returns this view model.
            Mvx.IoCProvider.RegisterSingleton(this);
            // Assumes the caller passed StringParameters. Any other EmptyParameters type makes
            // this cast throw.
            var parameters = (StringParameters)par;
            // Must be set before OpenChannelManagerInstance is read on the next lines, because the
            // cache lookup uses this id.
            _channelGuid = parameters.firstString;
            var currentUser = CurrentUser();
            var memberChannel = OpenChannelManagerInstance.MemberChannel;
            // Teachers count as admins in every channel. Other users are admins only where the
            // channel lists their Guid as an admin.
            var isAdmin = currentUser.IsTeacher() || memberChannel.ContainsAdmin(currentUser.Guid);
            // A sandbox user gets false for every flag below except where noted. A teacher on a
            // broadcast sees the title editor but no leave button. A non-teacher admin of a group
            // chat can add, delete, edit the title and leave, but cannot edit the icon.
            ShowEditIcon = memberChannel.IsWall() && !currentUser.IsSandbox() && currentUser.IsTeacher();
            CanDeleteUsers = !currentUser.IsSandbox() && memberChannel.IsGroupChat() && isAdmin;
            CanAddUsers = !currentUser.IsSandbox() && memberChannel.IsGroupChat() && isAdmin;
            ShowEditTitle = !currentUser.IsSandbox() && isAdmin && (memberChannel.IsBroadcast() || memberChannel.IsGroupChat());
            ShowLeaveButton = !currentUser.IsSandbox() && !memberChannel.IsStory() &&
                (!memberChannel.IsBroadcast() || !currentUser.IsTeacher());
        }

        public OpenChannelManager OpenChannelManagerInstance
        {
            get
            {
                // A null result from the cache is not stored, so the next access repeats the
                // lookup.
                if (_openChannelManager == null)
                {
                    _openChannelManager = OpenChannelsCaches.GetOpenChannelManager(_channelGuid);
                }

                return _openChannelManager;
            }   
        }

        public Member GetMember(int position)
        {
            // Returns null when the members list is not loaded yet or the position is at or past
            // MembersCount().
            if (OpenChannelManagerInstance.Members != null && position < OpenChannelManagerInstance.MembersCount())
            {
                return OpenChannelManagerInstance.Members[position];
            }

            return null;
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            if (!_firstLoad)
            {
                LoadDetails();
                _firstLoad = true;
            }
        }

        public IMvxCommand ShowChooseIconCommand { get; private set; }

        private void LoadDetails()
        {
            IsLoading = true;
            // The callback clears IsLoading only the first time FinishLoading is false. Any later
            // invocation leaves the loading state untouched.
            OpenChannelManagerInstance.GetAllChannelMembers(() =>
            {
                if (!FinishLoading)
                {
                    IsLoading = false;
                    FinishLoading = true;
                }
            });
        }

        public void LeaveChannel()
        {
            var currentUser = CurrentUser();
            var currentChannel = OpenChannelManagerInstance.MemberChannel;
            // A teacher in a group chat gets three choices: the first takes the mode-2 path used
            // for removing the whole channel, the second takes the default leave, and the third
            // does nothing.
            if (currentChannel.IsGroupChat() && currentUser.IsTeacher())
            {
                App.MessageDialog.AskMultipleQuestion(
                    TranslationManager.Translate("channel.leaveChat.deletingAll.question"),
                    TranslationManager.Translate("channel.leaveChat.deletingAll.title"),
                    TranslationManager.Translate("channel.leaveChat.deleting.title"),
                    TranslationManager.Translate("cancel"),
                    () =>
                    {
                        // Connectivity is checked only after the user answers, and IsLoading is
                        // set only when a request is actually sent.
                        if (InternetConnectionAvailable)
                        {
                            IsLoading = true;
                            LeaveFromChannelAction_ChatChannelTeacherRemovingAllChannel();
                        }
                        else
                            App.MessageDialog.SendMessage(TranslationManager.Translate("noInternetConnection"));
                    },
                    () =>
                    {
                        if (InternetConnectionAvailable)
                        {
                            IsLoading = true;
                            LeaveFromChannelAction_Default();
                        }
                        else
                            App.MessageDialog.SendMessage(TranslationManager.Translate("noInternetConnection"));
                    },
                    () => { }
                );
            }
            else
            {
                // Everyone else gets a yes/no question, with different wording for group chats and
                // other channels.
                App.MessageDialog.AskQuestion(currentChannel.IsGroupChat()
                    ? TranslationManager.Translate("channel.leaveChat.question")
                    : TranslationManager.Translate("channel.leaveChat.individual.question"),
                    TranslationManager.Translate("yes"), TranslationManager.Translate("no"),
                    () =>
                    {
                        if (InternetConnectionAvailable)
                        {
                            IsLoading = true;
                            // Individual chats use the same mode-2 request as a teacher removing a
                            // whole group chat.
                            if (currentChannel.IsIndividualChat())
                                LeaveFromChannelAction_ChatChannelTeacherRemovingAllChannel();
                            else
                                LeaveFromChannelAction_Default();
                        }
                        else
                            App.MessageDialog.SendMessage(TranslationManager.Translate("noInternetConnection"));
                    },
                    () => { }
                );
            }
        }

        private void LeaveFromChannelAction_Default()
        {
            var currentUser = CurrentUser();
            var currentChannel = OpenChannelManagerInstance.MemberChannel;
            // A null member together with the mode below makes KickUserWS act on the current
            // user's own membership in this channel.
            var wsConnector = new WSConnector(currentUser);
            // Walls send mode 11 and every other channel type sends 0.
            int mode = currentChannel.IsWall() ? 11 : 0;
            Task.Run(async () =>
            {
                var wsResult = await wsConnector.KickUserWS(null, mode, currentChannel.Guid);
                // UI updates are marshalled back to the main thread after the background request
                // completes.
                App.NavigationService.RunOnMainThread(() =>
                {
                    // Loading is cleared before the result is inspected, so the spinner stops on
                    // success, failure and exception alike.
                    IsLoading = false;
                    try
                    {
                        if (wsResult.IsSuccess())
                        {
                            // On success, navigation pops back to the channel list.
                            App.NavigationService.PopToChannelsViewController(this);
                        }
                        else
                        {
                            App.MessageDialog.SendAlert(wsResult.GetString());
                        }
                    }
                    catch (Exception)
                    {
                        // Any exception while handling the result shows the generic exception
                        // message instead.
                        App.MessageDialog.SendAlert(WSConnectorResultsExtension.GetString(Enums.WSConnectorResult.EXCEPTION));
                    }
                });
            });
        }
        
        private void LeaveFromChannelAction_ChatChannelTeacherRemovingAllChannel()
        {
            var currentUser = CurrentUser();
            var currentChannel = OpenChannelManagerInstance.MemberChannel;
            var wsConnector = new WSConnector(currentUser);
            Task.Run(async () =>
            {
                // Same flow as the default leave, but always sends mode 2 whatever the channel
                // type.
                var wsResult = await wsConnector.KickUserWS(null, 2, currentChannel.Guid);
                App.NavigationService.RunOnMainThread(() =>
                {
                    IsLoading = false;
                    try
                    {
                        if (wsResult.IsSuccess())
                        {
                            App.NavigationService.PopToChannelsViewController(this);
                        }
                        else
                        {
                            App.MessageDialog.SendAlert(wsResult.GetString());
                        }
                    }
                    catch (Exception)
                    {
                        App.MessageDialog.SendAlert(WSConnectorResultsExtension.GetString(Enums.WSConnectorResult.EXCEPTION));
                    }
                });
            });
        }

        public void RemoveUserFromChannel(Member member)
        {
            IsLoading = true;
            var currentUser = CurrentUser();
            // Teachers removing someone from a wall send mode 10. Every other case sends 1.
            var mode = currentUser.IsTeacher() && OpenChannelManagerInstance.MemberChannel.IsWall() ? 10 : 1;
            var wsConnector = new WSConnector(currentUser);
            Task.Run(async () =>
            {
                var wsResult = await wsConnector.KickUserWS(member, mode, OpenChannelManagerInstance.MemberChannel.Guid);
                // This runs on the background task, not via RunOnMainThread.
                IsLoading = false;
                // Success triggers no UI action here. Only failures produce an alert, and that
                // alert is shown on the main thread.
                if (!wsResult.IsSuccess())
                {
                    App.NavigationService.RunOnMainThread(() =>
                    {
                        App.MessageDialog.SendAlert(wsResult.GetString());
                    });
                }
            });
        }
        
        private void ShowChooseIconView()
        {
            // Each navigation below passes the channel Guid wrapped in StringParameters, the same
            // parameter shape this view model's Prepare reads.
            NavigationService.Navigate<ChooseChannelIconViewModel, EmptyParameters>(new StringParameters(OpenChannelManagerInstance.MemberChannel.Guid));
        }

        public void ShowEditTitleView()
        {
            NavigationService.Navigate<EditChannelTitleViewModel, EmptyParameters>(new StringParameters(OpenChannelManagerInstance.MemberChannel.Guid));
        }

        public void ShowChannelMultimediaView()
        {
            NavigationService.Navigate<MultimediaViewModel, EmptyParameters>(new StringParameters(OpenChannelManagerInstance.MemberChannel.Guid));
        }

        public void ShowAddMembersView()
        {
            NavigationService.Navigate<AddMemberViewModel, EmptyParameters>(new StringParameters(OpenChannelManagerInstance.MemberChannel.Guid));
        }
    }
}
