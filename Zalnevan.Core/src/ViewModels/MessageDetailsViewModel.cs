/*
 * Shows who has read one chat message and who has only received it. Prepare finds the channel
 * manager and the message in the cache by two string keys. Each time the view appears, a
 * background load asks the channel manager for the two member groups and flattens them into
 * MemberList with a header before each group. It then raises change notifications on the main
 * thread so bindings refresh. Any failure during the load ends loading and shows a generic alert.
 */
using Microsoft.Extensions.Logging;
using MvvmCross.Navigation;
using System.Collections.ObjectModel;
using System;
using Zalnevan.Core.Models;
using Zalnevan.Core.Managers;
using System.Threading.Tasks;
using Zalnevan.Core.ViewModels.ParametersModels;
using System.Collections.Generic;
using System.Linq;
using Zalnevan.Core.Caches;

namespace Zalnevan.Core.ViewModels
{
    public class MessageDetailsViewModel : BaseViewModel
    {
        public ChatMessage ChatMessage { get; private set; }
        public OpenChannelManager ChannelManager { get; private set; }
        public ObservableCollection<ObservableCollection<Member>> MatrixMembers { get; private set; }
        public List<Member> MemberList { get; private set; }

        public MessageDetailsViewModel(ILoggerFactory logFactory, IMvxNavigationService navigationService) : base(logFactory, navigationService)
        {
            MatrixMembers = new ObservableCollection<ObservableCollection<Member>>();
            MemberList = new List<Member>();
        }

        public override void Prepare(EmptyParameters par)
        {
            // The parameter must really be a StringParameters, or the cast throws. firstString is
            // the channel key and secondString the message key. When either is missing, a blank
            // message is made and ChannelManager stays null.
            StringParameters param = (StringParameters)par;
            if (!string.IsNullOrEmpty(param.firstString) && !string.IsNullOrEmpty(param.secondString))
            {
                ChannelManager = OpenChannelsCaches.GetOpenChannelManager(param.firstString);
                ChatMessage = ChannelManager.GetChatMessage(param.secondString);
            }
            else
            {
                ChatMessage = ChatMessage.CreateChatMessage("", "", "", null);
            }
            Title = TranslationManager.Translate("message.detail");
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            // Runs off the UI thread, so the property updates after the await are pushed back
            // through RunOnMainThread.
            Task.Run(LoadMessageInfo);
        }

        public bool DidLoadMembers()
        {
            // True only after a load has put at least one group into MatrixMembers.
            if (MatrixMembers != null)
            {
                return MatrixMembers.Count > 0;
            }
            return false;
        }

        public string GetSentDateMessage()
        {
            if (ChatMessage != null)
            {
                return TranslationManager.Translate("message.sent.date") + ChatMessage.Date.ToLongTimeLocalString();
            }
            return "";
        }

        private async Task LoadMessageInfo()
        {
            try
            {
                IsLoading = true;
                // Index 0 is read as the members who read the message and index 1 as those it was
                // delivered to, so the result must hold at least two groups. With fewer, the
                // indexing throws and the catch below handles it.
                MatrixMembers = await ChannelManager.GetReadDeliveredMembersFor(ChatMessage);
                ObservableCollection<Member> readMembers = MatrixMembers[0];
                ObservableCollection<Member> deliverdMembers = MatrixMembers[1];
                // Each non-empty group gets a header entry in front of its members, so one flat
                // list can show both sections. For example, 2 read and 3 delivered members give 7
                // entries. The list is made anew on each appearance.
                MemberList = new List<Member>();
                if (readMembers.Any())
                {
                    MemberList.Add(new MemberWildcardReadDelivered(true));
                    MemberList.AddRange(readMembers);
                }
                if (deliverdMembers.Any())
                {
                    MemberList.Add(new MemberWildcardReadDelivered(false));
                    MemberList.AddRange(deliverdMembers);
                }

                // Both properties are replaced by new collections rather than changed in place, so
                // explicit notifications are needed for the view to pick them up.
                App.NavigationService.RunOnMainThread(() =>
                {
                    RaisePropertyChanged("MatrixMembers");
                    RaisePropertyChanged("MemberList");
                    FinishLoading = true;
                    IsLoading = false;
                });
            }
            catch (System.Exception)
            {
                // The blank-message case from Prepare also ends here, because ChannelManager is
                // null there.
                IsLoading = false;
                App.NavigationService.RunOnMainThread(() => App.MessageDialog.SendAlert(Enums.WSConnectorResult.EXCEPTION.GetString()));
            }
        }
    }
}
