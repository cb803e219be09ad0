// Stand-in for Google Play services sign-in (Android.Gms), Material's Snackbar and Square's Picasso as the Droid files call them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Android.Content;
using Android.Gms.Auth.Api.SignIn;
using Android.Gms.Common;
using Android.Gms.Common.Apis;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Host;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.Gms.Common
{
    public class ConnectionResult : Java.Lang.Object
    {
        internal ConnectionResult(bool success) { IsSuccess = success; }

        public bool IsSuccess { get; }
    }
}

namespace Android.Gms.Common.Apis
{
    public interface IResult
    {
    }

    public class Api : Java.Lang.Object
    {
    }

    public class Scope : Java.Lang.Object
    {
        public Scope(string scopeUri) { ScopeUri = scopeUri; }

        public string ScopeUri { get; }
    }

    // Awaitable answer of a sign-in call.
    public class PendingResult : Java.Lang.Object
    {
        private readonly Task<IResult> _result;

        /// <summary>
        /// The result is complete at once, so awaiting it never waits.
        /// </summary>
        internal PendingResult(IResult result) { _result = Task.FromResult(result); }

        public TaskAwaiter<IResult> GetAwaiter() => _result.GetAwaiter();
    }

    public class GoogleApiClient : Java.Lang.Object
    {
        private readonly List<IConnectionCallbacks> _callbacks;

        private GoogleApiClient(List<IConnectionCallbacks> callbacks) { _callbacks = callbacks; }

        public bool IsConnected { get; private set; }

        /// <summary>
        /// Always connects and succeeds, and calls each registered OnConnected at once on this
        /// thread with a null hint; the real client can fail to connect.
        /// </summary>
        public ConnectionResult BlockingConnect()
        {
            IsConnected = true;
            foreach (var callback in _callbacks) callback.OnConnected(null);
            return new ConnectionResult(true);
        }

        public void Disconnect() => IsConnected = false;

        public interface IConnectionCallbacks
        {
            void OnConnected(Bundle connectionHint);
            void OnConnectionSuspended(int cause);
        }

        public interface IOnConnectionFailedListener
        {
            void OnConnectionFailed(ConnectionResult result);
        }

        public class Builder : Java.Lang.Object
        {
            private readonly List<IConnectionCallbacks> _callbacks = new List<IConnectionCallbacks>();

            public Builder(Context context) { }

            /// <summary>
            /// AddApi and AddScope ignore their arguments.
            /// </summary>
            public Builder AddApi(Api api, Java.Lang.Object options) => this;
            public Builder AddScope(Scope scope) => this;
            /// <summary>
            /// The listener is checked for null but never kept, so OnConnectionFailed never runs
            /// here.
            /// </summary>
            public Builder AddOnConnectionFailedListener(IOnConnectionFailedListener listener)
                => listener != null ? this : throw new ArgumentNullException(nameof(listener), "Listener must not be null");

            public Builder AddConnectionCallbacks(IConnectionCallbacks listener)
            {
                _callbacks.Add(listener ?? throw new ArgumentNullException(nameof(listener), "Listener must not be null"));
                return this;
            }

            public GoogleApiClient Build() => new GoogleApiClient(_callbacks);
        }
    }
}

namespace Android.Gms.Auth.Api
{
    public static class Auth
    {
        public static Android.Gms.Common.Apis.Api GOOGLE_SIGN_IN_API { get; } = new Android.Gms.Common.Apis.Api();
        public static IGoogleSignInApi GoogleSignInApi { get; } = new GoogleSignInApiImplementation();

        internal const string SignInAction = "com.google.android.gms.auth.GOOGLE_SIGN_IN";
        private const string IdTokenExtra = "idToken";

        // Google's sign-in screen: the user picks the device's account, which is then signed in again; cancelled when the device has none.
        internal static (Android.App.Result, Intent) SignInScreen()
        {
            var token = Device.GoogleAccount;
            if (string.IsNullOrEmpty(token))
                return (Android.App.Result.Canceled, null);
            Device.GoogleSignedOut = false;
            return (Android.App.Result.Ok, new Intent().PutExtra(IdTokenExtra, token));
        }

        // The device's one Google account (Device.GoogleAccount) signs in silently until it is signed out, and through the sign-in screen at any time.
        private class GoogleSignInApiImplementation : IGoogleSignInApi
        {
            public PendingResult SilentSignIn(GoogleApiClient client)
            {
                var token = Device.GoogleAccount;
                bool success = client.IsConnected && !string.IsNullOrEmpty(token) && !Device.GoogleSignedOut;
                return new PendingResult(new GoogleSignInResult(success ? new GoogleSignInAccount(token) : null));
            }

            public Intent GetSignInIntent(GoogleApiClient client) => new Intent(SignInAction);

            public GoogleSignInResult GetSignInResultFromIntent(Intent data)
                => new GoogleSignInResult(data?.GetStringExtra(IdTokenExtra) is string token ? new GoogleSignInAccount(token) : null);

            public PendingResult SignOut(GoogleApiClient client)
            {
                if (!client.IsConnected) throw new Java.Lang.IllegalStateException("GoogleApiClient is not connected yet.");
                Device.GoogleSignedOut = true;
                return new PendingResult(new GoogleSignInResult(null));
            }
        }
    }
}

namespace Android.Gms.Auth.Api.SignIn
{
    public interface IGoogleSignInApi
    {
        PendingResult SilentSignIn(GoogleApiClient client);
        PendingResult SignOut(GoogleApiClient client);
        Intent GetSignInIntent(GoogleApiClient client);
        GoogleSignInResult GetSignInResultFromIntent(Intent data);
    }

    public class GoogleSignInAccount : Java.Lang.Object
    {
        internal GoogleSignInAccount(string idToken) { IdToken = idToken; }

        public string IdToken { get; }
    }

    public class GoogleSignInResult : Java.Lang.Object, IResult
    {
        internal GoogleSignInResult(GoogleSignInAccount account) { SignInAccount = account; }

        public GoogleSignInAccount SignInAccount { get; }
        public bool IsSuccess => SignInAccount != null;
    }

    public class GoogleSignInOptions : Java.Lang.Object
    {
        private GoogleSignInOptions() { }

        public static GoogleSignInOptions DefaultSignIn { get; } = new GoogleSignInOptions();

        public class Builder : Java.Lang.Object
        {
            public Builder(GoogleSignInOptions googleSignInOptions) { }

            /// <summary>
            /// These requests are ignored, and Build returns options that change nothing here.
            /// </summary>
            public Builder RequestEmail() => this;
            public Builder RequestIdToken(string serverClientId) => this;
            public GoogleSignInOptions Build() => new GoogleSignInOptions();
        }
    }
}

namespace Google.Android.Material.Snackbar
{
    public class Snackbar : Java.Lang.Object
    {
        private Snackbar(global::Android.Views.View parent, string text, int duration)
        {
            Text = text;
            Duration = duration;
            var layout = new FrameLayout(parent.Context);
            layout.AddView(new TextView(parent.Context) { Text = text });
            View = layout;
        }

        // Host-facing: what it says, and whether it is shown.
        public string Text { get; }
        public int Duration { get; }
        public bool IsShown { get; private set; }
        public global::Android.Views.View View { get; }

        public static Snackbar Make(global::Android.Views.View view, string text, int duration)
        {
            if (view == null) throw new ArgumentException("No suitable parent found from the given view. Please provide a valid view.");
            return new Snackbar(view, text, duration);
        }

        /// <summary>
        /// The duration is never used, so the bar stays shown until Dismiss; Material's Snackbar
        /// hides itself once a short or long duration runs out.
        /// </summary>
        public void Show()
        {
            IsShown = true;
            lock (Device.SnackbarList) Device.SnackbarList.Add(this);
        }

        public void Dismiss() => IsShown = false;
    }
}

namespace Square.Picasso
{
    public class Picasso : Java.Lang.Object
    {
        private static readonly Picasso Instance = new Picasso();

        public static Picasso Get() => Instance;

        public RequestCreator Load(Java.IO.File file) => new RequestCreator(file.AbsolutePath, file);
        public RequestCreator Load(string path) => new RequestCreator(path, null);
    }

    // Into shows the image on the main thread: a file's bitmap, or the URL (recorded as Drawable.Source).
    public class RequestCreator : Java.Lang.Object
    {
        private readonly string _source;
        private readonly Java.IO.File _file;

        internal RequestCreator(string source, Java.IO.File file)
        {
            _source = source;
            _file = file;
        }

        /// <summary>
        /// Nothing is downloaded: a URL or a missing file gives a drawable with only its source and
        /// no bitmap, whereas Picasso fetches and decodes URLs.
        /// </summary>
        public void Into(ImageView target)
        {
            var drawable = new Drawable { Source = _source };
            if (_file != null && _file.Exists())
            {
                var bytes = File.ReadAllBytes(_file.AbsolutePath);
                drawable.Bitmap = BitmapFactory.Decode(bytes, 0, bytes.Length);
            }
            MainLooper.Post(() => target.SetImageDrawable(drawable));
        }
    }
}
