/*
 * Plays recorded audio clips into Android list views, with only one clip sounding at a time across
 * all instances. Each service wraps an AudioPlayerController that owns a MediaPlayer. The
 * controller releases that player on pause, completion or error, and rebuilds it on the next play.
 * While a clip plays, a 20 ms timer moves the seek bar and refreshes the elapsed-time text. When a
 * row is shown again, ResetAnimations rebinds the controller to the new views.
 */
using System;
using System.Threading;
using Android.Media;
using Android.Widget;
using Zalnevan.Core;
using static Zalnevan.Core.App;
using Zalnevan.Core.Interfaces;
using Zalnevan.Core.Managers;
using Zalnevan.Droid.Helpers;
using static Android.Widget.SeekBar;

namespace Zalnevan.Droid.Services
{
	public class AudioPlayerService : IAudioPlayerService
	{
		/// <summary>
		/// Controller that last started playing, shared by every instance; PlayAudio pauses it
		/// before starting another clip, and PauseAnyAudio pauses it and clears it.
		/// </summary>
		static AudioPlayerController CurrentPlayer;
		readonly AudioPlayerController ownPlayer;

		public static void PauseAnyAudio()
        {
			if(CurrentPlayer != null)
            {
				CurrentPlayer.PauseAudio();
				CurrentPlayer = null;
            }
        }

		public AudioPlayerService(ImageView image, SeekBar progress, TextView textView, string Path)
		{
			// The controller prepares the file synchronously here, so construction reads the file.
			ownPlayer = new AudioPlayerController(image, progress, textView, Path);
		}

		public void PlayAudio()
		{
			// While AudioRecorderService reports a recording in progress, a tap neither starts nor
			// pauses anything.
			if (!AudioRecorderService.ImRecording)
			{
				if (!ownPlayer.IsPlaying())
				{

					if (CurrentPlayer != null)
					{
						// A player still preparing is also paused; its PauseAudio then sets
						// canIPlay to false, so its next PlayAudio releases instead of starting.
						if (CurrentPlayer.IsGoingToPlay() || CurrentPlayer.IsPlaying())
						{
							CurrentPlayer.PauseAudio();
						}
					}
					CurrentPlayer = ownPlayer;
					ownPlayer.PlayAudio();
				}
				else
				{
					ownPlayer.PauseAudio();
				}
			}
		}

		public void ResetAnimatons(ImageView image, SeekBar progress, TextView textView)
        {
			ownPlayer.ResetAnimations(image, progress, textView);
        }

        /// <summary>
        /// _needReset true means mp is released and must be rebuilt before use; canIPlay false
        /// records a pause that arrived while preparing; _imPreparing stays true until the first
        /// Start.
        /// </summary>
        sealed class AudioPlayerController
		{
			SeekBar progressBar;
			ImageView imageView;
			TextView audioDuratioTextView;

			readonly string filePath;
			MediaPlayer mp;
			bool _willRestart;
			bool canIPlay = true;
			bool _imPreparing = true;
			bool _needReset = false;

			int _duration;
			int _currentPos;

			public AudioPlayerController(ImageView image, SeekBar progress, TextView textView, string Path)
			{
				progressBar = progress;
				imageView = image;
				audioDuratioTextView = textView;
			

				filePath = Path;

				timerState = new TimerExampleState();

				timerDelegate = new TimerCallback(ChangeSeekBar);

				InitializeMediaPlayer();
				InitializeComponents();

			}

			void InitializeMediaPlayer()
			{
				try
				{
					mp = new MediaPlayer();
					mp.Reset();
					mp.SetDataSource(filePath);
					mp.Prepare();
					_duration = mp.Duration;

					// Max is in milliseconds, the same unit as Progress and SeekTo.
					progressBar.Max = _duration != 0 ? _duration : 0;

					//On completion del mismo
					mp.Completion += (sender, e) =>
					{
						// On completion the player is released and the row goes back to its idle
						// look, showing the total length; the next PlayAudio rebuilds the player
						// from the file.
						if (timerState.tmr != null)
						{
							timerState.tmr.Dispose();
						}
						timerState.tmr = null;
						imageView.SetImageResource(ImageHelper.GetDrawableIcon(AppInstance.CurrentActivity, "play_18"));
						progressBar.Progress = 0;
						_currentPos = 0;
						SetValueToAudioDuration((GetAudioDuration()).ObtainTimeStringFromDuration());
						_needReset = true;
						mp.Release();
						canIPlay = true;
					};

					_needReset = false;
				}
				catch (Java.IO.IOException)
				{
					// The file could not be read: the player is released, and PlayAudio tries again
					// and starts nothing while it still fails.
					_needReset = true;
					mp.Release();
				}
			}

			public void PlayAudio()
			{
				if (_needReset)
				{
					InitializeMediaPlayer();
					// The file still could not be read: nothing to start.
					if (_needReset)
						return;
				}
				if (canIPlay)
				{
					imageView.SetImageResource(ImageHelper.GetDrawableIcon(AppInstance.CurrentActivity, "pause_18"));
					//Se mantiene en la misma frame despues de poner pausa
					if (progressBar.Progress != progressBar.Max)
					{
						// A rebuilt player starts at 0, so this seek restores the position kept in
						// the seek bar; at Max it is skipped and the clip restarts from the
						// beginning.
						mp.SeekTo(progressBar.Progress);
					}
					mp.Start();

					//Timer
					timerState.tmr = new System.Threading.Timer(timerDelegate, timerState, 20, 20);
					_imPreparing = false;
				}
				else
				{
					//He tocado pausar mientras recien estaba preparando el tema para reproducir
					canIPlay = true;
					mp.Release();
					_needReset = true;
					_imPreparing = false;
				}

			}

			public void PauseAudio()
			{
				try
				{
					// A started player is stopped and released, not just paused; resuming relies
					// on the seek bar's Progress to seek back.
					if (!_imPreparing)
					{
						_needReset = true;
						mp.Stop();
						mp.Release();
						_imPreparing = false;
					}
					else
					{
						// Never started yet, so only the request is recorded and PlayAudio acts on
						// it.
						canIPlay = false;
					}


					if (timerState.tmr != null)
					{
						timerState.tmr.Dispose();
					}
					timerState.tmr = null;
					imageView.SetImageResource(ImageHelper.GetDrawableIcon(AppInstance.CurrentActivity, "play_18"));

				}
				catch
				{
					// Any failure while stopping still releases the player and stops the timer, so
					// the next PlayAudio rebuilds.
					_needReset = true;
					mp.Release();
					_imPreparing = false;
					if (timerState.tmr != null)
					{
						timerState.tmr.Dispose();
					}
					timerState.tmr = null;
				}

			}

			public int GetAudioDuration()
			{
				if(_duration != 0)
                {
					// Converts milliseconds to whole seconds, truncating: 75500 ms gives 75.
					return _duration / 1000;
                }
				return 0;
			}

			public int GetAudioPlayingTime()
			{
				if (mp != null)
				{
					//Se hace un intento porque el mediaplayer esta inaccesible en lugares a llamarlo antes que se aga el prepare
					int valor = 0;
					try
					{
						valor = mp.CurrentPosition;
					}
					catch (Exception)
					{
						return 0;
					}
					// A position of 0 reads as 0 seconds; otherwise, for example, 4200 ms gives 4.
					if (valor != 0)
					{
						return (mp.CurrentPosition / 1000);
					}
					return 0;
				}
				return 0;
				
			}


			void SetValueToAudioDuration(string duration)
			{
				// Posted to the main thread because the timer callback calls this from a pool
				// thread.
				Core.App.NavigationService.RunOnMainThread(() =>
				{
					audioDuratioTextView.SetText(duration, TextView.BufferType.Normal);
					if(audioDuratioTextView.Visibility == Android.Views.ViewStates.Gone)
					{
						audioDuratioTextView.Visibility = Android.Views.ViewStates.Visible;
					}
				});
			}

			public bool IsGoingToPlay()
			{
				return _imPreparing;
			}

			public bool IsPlaying()
			{
				try
				{
					// Once released, mp is not queried and the player counts as not playing.
					if (!_needReset)
					{
						return mp.IsPlaying;
					}


				}
				catch (Exception e)
				{
					SentryManager.CaptureException(e);
					return false;
				}

				return false;
			}

			readonly TimerCallback timerDelegate;
			public void ChangeSeekBar(object state)
			{
				TimerExampleState s = (TimerExampleState)state;
				s.counter += 1;

				try
				{
					if (progressBar != null)
					{
						if (IsPlaying())
						{
							// When the position equals the duration, the bar is shown at 0.
							progressBar.Progress = (mp.CurrentPosition != _duration) ? mp.CurrentPosition : 0;
							//Pongo en una variable la posición actual para que sirva si sale de la vista y vuelve a entrar
							_currentPos = progressBar.Progress;
							string strin = (GetAudioPlayingTime()).ObtainTimeStringFromDuration();
							// The text changes only when the whole-second string differs, so at
							// most about once a second.
							if(strin != audioDuratioTextView.Text)
                            {
								SetValueToAudioDuration(strin);
							}
						}
					}
					else
					{
						if (s.tmr != null)
						{
							s.tmr.Dispose();
						}
						s.tmr = null;
					}
				}
				catch (Exception e)
				{
					// Any error in a tick releases the player and stops the timer; the next
					// PlayAudio starts from a rebuilt player.
					SentryManager.CaptureException(e);
					mp.Release();
					_needReset = true;
					_imPreparing = false;

					if (s.tmr != null)
					{
						s.tmr.Dispose();
					}
					s.tmr = null;
				}
			}


			readonly TimerExampleState timerState;
			/// <summary>
			/// Carries the timer so that the callback can dispose it through its state argument.
			/// </summary>
			public class TimerExampleState
			{
				public int counter;
				public System.Threading.Timer tmr;
			}

			//Helpers para cuando salimos de la vista y volvemos
			public void ResetAnimations(ImageView image, SeekBar progress, TextView textView)
            {
				progressBar = progress;
				imageView = image;
				audioDuratioTextView = textView;
				InitializeComponents();
				// Only one timer may drive the bar: the old one is disposed before a new one is
				// bound to the new views.
				if (IsPlaying())
				{
					imageView.SetImageResource(ImageHelper.GetDrawableIcon(AppInstance.CurrentActivity, "pause_18"));
					if (timerState.tmr != null)
					{
						timerState.tmr.Dispose();
					}
					timerState.tmr = new System.Threading.Timer(timerDelegate, timerState, 20, 20);
				}
				else
				{
					imageView.SetImageResource(ImageHelper.GetDrawableIcon(AppInstance.CurrentActivity, "play_18"));
				}
			}

			/// <summary>
			/// Maps each seek bar to the controller whose drag handlers it holds; weak keys let
			/// recycled seek bars be collected.
			/// </summary>
			static readonly System.Runtime.CompilerServices.ConditionalWeakTable<SeekBar, AudioPlayerController> seekBarOwners = new();

			void ProgressBar_StartTrackingTouch(object sender, StartTrackingTouchEventArgs e)
			{
				// Remembers whether the clip was playing, then pauses (which releases the player)
				// so the timer does not move the bar during the drag.
				_willRestart = IsPlaying();
				PauseAudio();
			}

			void ProgressBar_StopTrackingTouch(object sender, StopTrackingTouchEventArgs e)
			{
				// Resumes only if playback was on before the drag; PlayAudio seeks to the dropped
				// position.
				if (_willRestart)
					PlayAudio();
				_willRestart = false;
			}

			void InitializeComponents()
			{
				progressBar.Max = _duration != 0 ? _duration : 0;
				progressBar.Enabled = true;
				progressBar.Progress = _currentPos;
				// A seek bar keeps the drag handlers of one player only: a rebind removes the ones
				// it held, this player's or another clip's.
				if (seekBarOwners.TryGetValue(progressBar, out AudioPlayerController owner))
				{
					progressBar.StartTrackingTouch -= owner.ProgressBar_StartTrackingTouch;
					progressBar.StopTrackingTouch -= owner.ProgressBar_StopTrackingTouch;
				}
				seekBarOwners.AddOrUpdate(progressBar, this);
				progressBar.StartTrackingTouch += ProgressBar_StartTrackingTouch;
				progressBar.StopTrackingTouch += ProgressBar_StopTrackingTouch;




				// The text shows elapsed seconds when the position is non-zero, otherwise the
				// total: 0 elapsed and 75 total shows 75; with no duration it is hidden.
				int durationValue = GetAudioDuration();
				int playedTime = GetAudioPlayingTime();

				if (playedTime != 0)
				{
					SetValueToAudioDuration((playedTime).ObtainTimeStringFromDuration());
				}
				else
				{
					if (durationValue != 0)
					{
						SetValueToAudioDuration((durationValue).ObtainTimeStringFromDuration());
					}
					else
					{
						audioDuratioTextView.Visibility = Android.Views.ViewStates.Gone;
					}
				}

			}



		}


	}


}
