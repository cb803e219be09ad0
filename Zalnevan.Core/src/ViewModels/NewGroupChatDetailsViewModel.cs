/*
 * Collects a title and the chosen members for a new group chat and creates the chat through a
 * WSConnector. Prepare copies the members passed from the selection screen into SelectedMembers.
 * CanCreateGroup checks only the title and shows a message when it is empty; CreateGroupChat does
 * not call it. CreateGroupChat builds the channel data with a fresh GUID and sends it on a
 * background task. On the main thread it then either goes back to the channel list and opens the
 * new channel or shows the error text. IsLoading blocks a second create while one is running.
 */
using Zalnevan.Core.Managers;
using Zalnevan.Core.Models;
using Zalnevan.Core.Connectors;
using Zalnevan.Core.ViewModels.ParametersModels;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace Zalnevan.Core.ViewModels
{
    public class NewGroupChatDetailsViewModel : BaseViewModel
    {
        #region Properties

        private string _title;
        public string Title
        {
            get => _title;
            set
            {
                // A value over 25 characters is dropped and the old title kept, but the change is
                // still raised so a bound field shows the kept value again.
                if (value.Length <= 25) _title = value;
                RaisePropertyChanged(nameof(Title));
            }
        }

        private string _imageURL;

        public string ImageURL
        {
            get => _imageURL;
            set
            {
                _imageURL = value;
                RaisePropertyChanged(nameof(ImageURL));
            }
        }

        private ObservableCollection<Member> _selectedMembers;
        public ObservableCollection<Member> SelectedMembers
        {
            get => _selectedMembers;
            set
            {
                _selectedMembers = value;
                RaisePropertyChanged(nameof(SelectedMembers));
            }
        }

        #endregion

        #region Initialization

        public NewGroupChatDetailsViewModel(ILoggerFactory logFactory , IMvxNavigationService navigationService) : base(logFactory , navigationService)
        {
            ChangeImageCommand = new MvxCommand(ChangeImage);
            // Starts empty so a Prepare without members still leaves a collection to bind to.
            SelectedMembers = new ObservableCollection<Member>();
        }

        public override void Prepare(EmptyParameters par)
        {
            // The cast requires a NewGroupParameters instance, as sent by the selection screen's
            // navigation.
            var parameter = (NewGroupParameters) par;
            if (parameter._originalMembers != null)
            {
                // A new collection is built, so adding or removing here leaves the caller's list
                // alone; the Member objects themselves are shared.
                var observableCollection = new ObservableCollection<Member>();
                foreach (var member in parameter._originalMembers)
                {
                    observableCollection.Add(member);
                }

                SelectedMembers = observableCollection;
            }
        }

        #endregion

        #region Groups

        public IMvxCommand ChangeImageCommand { get; private set; }

        /// <summary>
        /// The command bound as ChangeImageCommand only closes this view model; ImageURL is not
        /// touched.
        /// </summary>
        public void ChangeImage()
        {
            CloseViewModel();
        }

        public void CreateGroupChat()
        {
            // Together with the next line, a second call while a request is running returns at
            // once instead of creating a second channel.
            if (IsLoading) return;
            IsLoading = true;
            Task.Run(async () =>
            {
                // Create ChatChannel
                var newGuid = System.Guid.NewGuid().ToString();
                // newGuid names the channel both in the request and in TryShowChannelMessages
                // after success; the title is sent as stored, so it is at most 25 characters.
                var dictionary = MemberChannel.CreateGroupChatChannel(_selectedMembers , newGuid , Title);
                var connector = new WSConnector(CurrentUser());
                Enums.WSConnectorResult wsResult;
                try
                {
                    wsResult = await connector.CreateChatChannel(dictionary);
                }
                catch (System.Exception)
                {
                    // A request that throws is reported as a failed one.
                    wsResult = Enums.WSConnectorResult.EXCEPTION;
                }
                // Reset before the result is handled, including on failure.
                IsLoading = false;

                // Navigation and dialogs run on the main thread; IsLoading was already reset on
                // the background thread before this.
                App.NavigationService.RunOnMainThread(() =>
                {
                    if (wsResult.IsSuccess())
                    {
                        // Pops back to the channel list first, then opens the new channel by the
                        // same GUID sent in the request.
                        App.NavigationService.PopToChannelsViewController(this);
                        App.ChannelsViewModel.TryShowChannelMessages(newGuid , true);
                    }
                    else
                    {
                        // Shows the result's own text, including for the EXCEPTION result set in
                        // the catch above.
                        App.MessageDialog.SendAlert(wsResult.GetString());
                    }
                });
            });
        }

        public bool CanCreateGroup()
        {
            // Any non-empty title passes, even one of only spaces; a null or empty title shows the
            // translated message and returns false.
            if (Title != null && Title.Length > 0)
            {
                return true;
            }

            App.MessageDialog.SendMessage(TranslationManager.Translate("chat.canNotCreate.title"));
            return false;
        }

        #endregion
    }
}
