using Android.Content;
using Zalnevan.Core;
using Zalnevan.Core.Interfaces;
using Zalnevan.Core.ViewModels;
using Zalnevan.Droid.Extensions;
using Zalnevan.Droid.Views;
using Zalnevan.Droid.Views.LoginSignup;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Zalnevan.Droid.Services
{
	/// <summary>
	/// Provides screen switching and main-thread dispatch, including a queue drained in batches by
	/// a timer.
	/// </summary>
	public class NavigationService : INavigationService
	{
		private readonly List<Action> _actionsToPerform;
		private readonly System.Timers.Timer _timer;
		public NavigationService()
		{
			_actionsToPerform = new List<Action>();
			_timer= new System.Timers.Timer();
			// AutoReset is off and the callback restarts the timer, so runs never overlap.
			_timer.Interval = 400; // 0.4 second
			_timer.Elapsed += TimerRunMainThread;
			_timer.AutoReset = false;
			_timer.Start();
		}
		private void TimerRunMainThread(object sender, EventArgs e)
		{
			System.Threading.Tasks.Task.Run(() =>
			{
				List<Action> actionsToPerformThisTime;
				lock (_actionsToPerform)
				{
					// At most 8 queued actions are dispatched per tick, about 20 per second at 0.4 s.
					if (_actionsToPerform.Count > 8)
					{
						actionsToPerformThisTime = _actionsToPerform.GetRange(0, 8);
					}else
					{
						actionsToPerformThisTime = _actionsToPerform.ToList();
					}
				
					if (actionsToPerformThisTime.Count > 0)
					{
						foreach (var item in actionsToPerformThisTime)
						{
							RunOnMainThread(item);
						}
						// Removes exactly the dispatched count from the front; actions added by
						// other threads wait for the lock and stay queued.
						_actionsToPerform.RemoveRange(0, actionsToPerformThisTime.Count);
					}
				}
				_timer.Start();
			});
		}

		public void ShowChannelsViewModelAndClear(BaseViewModel currentViewModel)
		{
			var channelViewModel = new ChannelsViewModel(currentViewModel.GetLoggerFactory(), currentViewModel.GetNavigationService());
			channelViewModel.Prepare();
			// ClearTask with NewTask drops the whole back stack so the channels screen becomes the
			// only one.
			AppInstance.CurrentActivity.StartActivity(new Intent(AppInstance.CurrentActivity, typeof(ChannelsView)).AddFlags(ActivityFlags.ClearTask | ActivityFlags.NewTask));
		}

		public void ShowChooseUserViewModelAndClear(BaseViewModel currentViewModel)
		{
			var chooseUserProfileViewModel = new ChooseUserProfileViewModel(currentViewModel.GetLoggerFactory(), currentViewModel.GetNavigationService());
			chooseUserProfileViewModel.Prepare();
			AppInstance.CurrentActivity.StartActivity(new Intent(AppInstance.CurrentActivity, typeof(ChooseUserProfileView)).AddFlags(ActivityFlags.ClearTask | ActivityFlags.NewTask));
		}

		public void PopToChannelsViewController(BaseViewModel currentViewModel)
		{
			// ClearTop with SingleTop returns to an existing channels screen instead of stacking a
			// new one.
			AppInstance.CurrentActivity.StartActivity(new Intent(AppInstance.CurrentActivity, typeof(ChannelsView)).AddFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop));
		}

		public void RunOnMainThread(Action action)
		{
			// With no current activity the action is dropped and never runs.
			if (AppInstance.CurrentActivity != null)
			{
				AppInstance.CurrentActivity.RunOnUiThread(action);
			}
		}

		public void RunOnMainThreadControlled(Action action)
		{
			lock (_actionsToPerform)
				_actionsToPerform.Add(action);
		}

		public System.Threading.Tasks.Task<bool> EnsureCurrentController()
		{
			// This function is correspondent action to awakend system call from other app, so if current controller was killed by high level system call, we need to reconstruct its view again.
			// App should have had essential view, reconstruction should be executed.
			return AppInstance.EnsureCurrentActivity();
		}
	}
}
