/*
 * Renames a channel. Save compares the new title with the current one and closes at once if they
 * match; otherwise it sends UpdateChannelTitle and closes on success, or shows the server's text
 * as an alert.
 */
using Zalnevan.Core.Managers;
using Zalnevan.Core.Connectors;
using Zalnevan.Core.ViewModels.ParametersModels;
using MvvmCross.Commands;
using Microsoft.Extensions.Logging;
using MvvmCross.Navigation;
using System;
using System.Threading.Tasks;
using Zalnevan.Core.Caches;

namespace Zalnevan.Core.ViewModels
{
    public class EditChannelTitleViewModel : BaseViewModel
    {
        private string _channelGuid;
        private OpenChannelManager _openChannelManager;

        public EditChannelTitleViewModel(ILoggerFactory logFactory, IMvxNavigationService navigationService) : base(logFactory, navigationService) { }

        public override void Prepare(EmptyParameters par)
        {
            base.Prepare(par);
            // Prepare expects a StringParameters passed as EmptyParameters; any other type throws
            // InvalidCastException.
            StringParameters p = (StringParameters)par;
            _channelGuid = p.firstString;
        }

        /// <summary>
        /// The manager is looked up by the Guid from Prepare on first use and then reused.
        /// </summary>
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

        public void Save(string newTitle)
        {
            // newTitle must not be null. A result of 0 from the culture-aware CompareTo means no
            // change, so no request is sent.
            if (newTitle.CompareTo(OpenChannelManagerInstance.MemberChannel.Title) == 0)
            {
                CloseViewModel();
                return;
            }
            IsLoading = true;
            Task.Run(async () =>
            {
                WSConnector conn = new WSConnector(CurrentUser());
                var wsResult = await conn.UpdateChannelTitle(OpenChannelManagerInstance.MemberChannel.Guid, newTitle);
                IsLoading = false;
                // The outcome is handled on the main thread; the view closes only when the server
                // reports success.
                App.NavigationService.RunOnMainThread(() =>
                {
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
}
