// Stand-in for MvvmCross binding contexts (MvvmCross.Binding.BindingContext and its Android part) as the Droid files use them: a data context, delayed binds, the inflater for item layouts.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using MvvmCross.Binding.BindingContext;

namespace MvvmCross.Binding.BindingContext
{
    public interface IMvxBindingContext
    {
        object DataContext { get; set; }
        void DelayBind(Action action);
    }

    public interface IMvxBindingContextOwner
    {
        IMvxBindingContext BindingContext { get; set; }
    }

    // Delayed binds run once a data context is there.
    public class MvxBindingContext : IMvxBindingContext
    {
        private readonly List<Action> _delayedActions = new List<Action>();
        private object _dataContext;

        public MvxBindingContext(object dataContext = null) { _dataContext = dataContext; }

        public object DataContext
        {
            get => _dataContext;
            // Setting a data context here only runs and then drops the waiting delayed binds;
            // MvvmCross also hands the new context to every binding already made and raises its
            // data context change event.
            set
            {
                _dataContext = value;
                if (value == null) return;
                var actions = _delayedActions.ToArray();
                _delayedActions.Clear();
                foreach (var action in actions) action();
            }
        }

        public void DelayBind(Action action)
        {
            if (_dataContext != null) action();
            else _delayedActions.Add(action);
        }
    }

    public static class MvxBindingContextOwnerExtensions
    {
        public static void DelayBind(this IMvxBindingContextOwner owner, Action action) => owner.BindingContext.DelayBind(action);
    }
}

namespace MvvmCross.Platforms.Android.Binding.BindingContext
{
    public interface IMvxLayoutInflaterHolder
    {
        LayoutInflater LayoutInflater { get; }
    }

    public interface IMvxAndroidBindingContext : IMvxBindingContext
    {
        IMvxLayoutInflaterHolder LayoutInflaterHolder { get; set; }
        View BindingInflate(int resourceId, ViewGroup viewGroup, bool attachToRoot);
    }

    public class MvxAndroidBindingContext : MvxBindingContext, IMvxAndroidBindingContext
    {
        private readonly Context _droidContext;

        public MvxAndroidBindingContext(Context droidContext, IMvxLayoutInflaterHolder layoutInflaterHolder, object source = null)
            : base(source)
        {
            _droidContext = droidContext;
            LayoutInflaterHolder = layoutInflaterHolder;
        }

        public IMvxLayoutInflaterHolder LayoutInflaterHolder { get; set; }

        // Inflates the layout (the stand-in reads no binding attributes from it).
        public View BindingInflate(int resourceId, ViewGroup viewGroup, bool attachToRoot)
            => (LayoutInflaterHolder?.LayoutInflater ?? LayoutInflater.From(_droidContext)).Inflate(resourceId, viewGroup, attachToRoot);
    }
}
