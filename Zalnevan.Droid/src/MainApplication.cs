using System;
using Android.App;
using Android.Runtime;
using MvvmCross.Platforms.Android.Core;
using Zalnevan.Core;

namespace Zalnevan.Droid
{
    /// <summary>
    /// The Android application: follows the activities for AppInstance, then runs the Setup; the
    /// launcher (SplashView) runs the Core's app start.
    /// </summary>
    [Application(Label = "@string/app_name")]
    public class MainApplication : MvxAndroidApplication<Setup, ZalnevanApplication>
    {
        public MainApplication(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public override void OnCreate()
        {
            AppInstance.Initialize(this);
            base.OnCreate();
        }
    }
}
