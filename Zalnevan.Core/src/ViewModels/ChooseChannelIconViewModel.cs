/*
 * Lets the user pick one of 25 icons for a story. Prepare reads the channel Guid from its
 * parameters and looks up the matching OpenChannelManager. SelectIconAtPosition sends the chosen
 * icon to the server with a 1-based index, then closes the view on success or shows the server's
 * message.
 */
using Zalnevan.Core.Managers;
using Zalnevan.Core.Connectors;
using Zalnevan.Core.ViewModels.ParametersModels;
using MvvmCross.Commands;
using Microsoft.Extensions.Logging;
using MvvmCross.Navigation;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Zalnevan.Core.Caches;

namespace Zalnevan.Core.ViewModels
{
    public class ChooseChannelIconViewModel : BaseViewModel
    {
        private string _channelGuid;
        private OpenChannelManager _openChannelManager;
        private List<string> _iconImageNames;

        public List<string> IconImageNames
        {
            get
            {
                // The list is rebuilt on every read, so each access returns a new list.
                _iconImageNames = new List<string>();

                // Produces the names icon-1 to icon-25, in order.
                for (var i = 1; i <= 25; i++)
                {
                    var imageName = $"icon-{i}";
                    _iconImageNames.Add(imageName);
                }
                return _iconImageNames;
            }
        }
       

        public ChooseChannelIconViewModel(ILoggerFactory logFactory, IMvxNavigationService navigationService) : base(logFactory, navigationService) { }

        public override void Prepare(EmptyParameters par)
        {
            base.Prepare(par);
            // Prepare expects a StringParameters passed as EmptyParameters; any other type throws
            // InvalidCastException.
            StringParameters p = (StringParameters)par;
            _channelGuid = p.firstString;
            if (!string.IsNullOrEmpty(_channelGuid))
            {
                _openChannelManager = OpenChannelsCaches.GetOpenChannelManager(_channelGuid);
            }
        }

        public OpenChannelManager OpenChannelManagerInstance
        {
            get
            {
                if (_openChannelManager == null)
                {
                    _openChannelManager = OpenChannelsCaches.GetOpenChannelManager(_channelGuid);
                }
                return _openChannelManager;
            }
        }

        public void SelectIconAtPosition(int position)
        {
            // When offline, no request is sent and a translated notice is shown instead.
            if (InternetConnectionAvailable)
            {
                IsLoading = true;
                // Positions are 0-based and the server index is 1-based: position 0 sends 1, and
                // position 24 sends 25.
                var imagePosition = position + 1;
                Task.Run(async () =>
                {
                    WSConnector conn = new WSConnector(CurrentUser());
                    // OpenChannelManagerInstance looks the manager up again when Prepare found none.
                    var serverResponse = await conn.ChangeStoryIcon(OpenChannelManagerInstance.GetChannelGuid(), OpenChannelManagerInstance.MemberChannel.IsBroadcast(), imagePosition);
                    // The result is handled on the main thread, where IsLoading is cleared before
                    // the view is closed or the message is shown.
                    App.NavigationService.RunOnMainThread(() =>
                    {
                        IsLoading = false;

                        if (serverResponse.IsSuccess())
                        {
                            CloseViewModel();
                        }
                        else
                        {
                            App.MessageDialog.SendMessage(serverResponse.GetString(), null);
                        }
                    });
                });
            }
            else
            {
                App.MessageDialog.SendMessage(TranslationManager.Translate("noInternetConnection"), null);
            }
        }
       
    }
}
