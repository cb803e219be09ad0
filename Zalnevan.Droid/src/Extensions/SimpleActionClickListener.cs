/*
 * Adapts a .NET Action to Android's click-listener interface, invoking it on each click and doing
 * nothing when the action is null.
 */
using Android.Views;
using System;

namespace Zalnevan.Droid.Extensions
{
    public class SimpleActionClickListener : Java.Lang.Object, View.IOnClickListener
    {
        private readonly Action _action;

        public SimpleActionClickListener(Action action)
        {
            _action = action;
        }

        public void OnClick(View v)
        {
            _action?.Invoke();
        }
    }
}
