using Android.Gms.Common;
using Android.Gms.Common.Apis;
using Android.OS;
using Android.Views;
using MvvmCross.Platforms.Android.Views;
using Zalnevan.Core.ViewModels;

namespace Zalnevan.Droid.Views
{
    /// <summary>
    /// Base of the app's screens. A screen sets its content view in OnCreate and then calls
    /// PrepareActivity, which ends by subscribing its listeners. Any screen may be current when
    /// SocialAccountService builds its Google client, which takes it as its connection listener.
    /// </summary>
    public abstract class BaseView<TViewModel> : MvxActivity<TViewModel>, GoogleApiClient.IConnectionCallbacks, GoogleApiClient.IOnConnectionFailedListener where TViewModel : BaseViewModel
    {
        /// <summary>
        /// Overrides fill their views first and call this last.
        /// </summary>
        protected virtual void PrepareActivity()
        {
            Subscribe();
        }

        /// <summary>
        /// Attaches the view and view model listeners.
        /// </summary>
        protected virtual void Subscribe()
        {
        }

        /// <summary>
        /// Shows or hides the layout's progressBar; a layout without one shows nothing.
        /// </summary>
        public void SetProgressVisibility(bool visible)
        {
            RunOnUiThread(() =>
            {
                var progress = FindViewById<View>(Resource.Id.progressBar);
                if (progress != null)
                    progress.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
            });
        }

        public void OnConnected(Bundle connectionHint)
        {
        }

        public void OnConnectionSuspended(int cause)
        {
        }

        public void OnConnectionFailed(ConnectionResult result)
        {
        }
    }
}
