/*
 * Records microphone audio on Android into files under a temporary subfolder and returns a
 * finished recording as an audio document. StartRecord may request the record-audio permission,
 * configures the shared MediaRecorder through generateNewFile, starts it and arms two timers: one
 * ends the recording after 120000 ms, the other marks it long enough after 1200 ms. EndRecord
 * stops the recorder and disposes both timers. ObtainRecord returns the file only if the 1200 ms
 * mark was reached. The static ImRecording flag and the view model's IsRecording flag together
 * gate starting and stopping.
 */
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Media;
using Android.Runtime;
using Android.Webkit;
using Zalnevan.Core.Models;
using Zalnevan.Droid.Helpers;
using System;
using System.IO;
using System.Threading;

namespace Zalnevan.Droid.Services
{
    public class AudioRecorderService : Core.Interfaces.IAudioRecorderService
    {
        /// <summary>
        /// Static, so shared by every instance; StartRecord does nothing while it is true, and only
        /// the stop branch of EndRecord clears it.
        /// </summary>
        public static bool ImRecording = false;

        MediaRecorder rec;
        const int PermissionRequestMic = 1623;

        string directoryPath = null;
        string fileName = null;
        string fileGuid = null;

        private TimerExampleState timeout = new TimerExampleState();
        private TimerExampleState minTime = new TimerExampleState();

        /// <summary>
        /// Reset to false on each start and set to true by ActionMinTime, so a recording stopped
        /// before 1200 ms makes ObtainRecord return null.
        /// </summary>
        private bool _validRecord = false;

        public AudioRecorderService()
        {
            Initialize();
        }

        public void Initialize()
        {
            // Failures are swallowed, and directoryPath stays set either way, so later output
            // files point into this folder whether or not it was created.
            directoryPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ZalnevanAudios");
            try
            {
                if (!Directory.Exists(directoryPath))
                {
                    Directory.CreateDirectory(directoryPath);
                }
            }
            catch (System.Exception)
            {
            }
        }

        public void EraseAudios()
        {
            directoryPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ZalnevanAudios");
            try
            {
                if (Directory.Exists(directoryPath))
                {
                    Directory.Delete(directoryPath, true);
                }
                // Deletes every stored recording and then recreates the folder, so generateNewFile
                // can still write into it.
                Directory.CreateDirectory(directoryPath);
            }
            catch (System.Exception)
            {
            }
        }

        private void generateNewFile()
        {
            // The recorder is created once and reused, and fresh timer state holders are made only
            // alongside it.
            if (rec == null)
            {
                rec = new MediaRecorder();

                timeout = new TimerExampleState();
                minTime = new TimerExampleState();
            }

            fileGuid = Guid.NewGuid().ToString();
            fileName = System.IO.Path.Combine(directoryPath, fileGuid);
            // Reset returns the reused recorder to idle before it is reconfigured, and the output
            // format must be set before the encoder. Each file is named by a new GUID with no
            // extension and holds AAC audio in MPEG-4 at 32000 bit/s and 44100 Hz.
            rec.Reset();
            rec.SetOutputFile(fileName);
            rec.SetAudioSource(AudioSource.Mic);
            rec.SetOutputFormat(OutputFormat.Mpeg4);
            rec.SetAudioEncoder(AudioEncoder.Aac);
            rec.SetAudioEncodingBitRate(32000);
            rec.SetAudioSamplingRate(44100);
        }

        public void StartRecord()
        {
            if (!ImRecording)
            {
                if (ZalnevanUtils.IsM())
                {
                    // Check permisions.
                    if (Zalnevan.AppInstance.CurrentActivity.CheckSelfPermission(Android.Manifest.Permission.RecordAudio) != Permission.Granted)
                    {
                        String[] permissions =
                        {
                            Android.Manifest.Permission.RecordAudio
                        };
                        Zalnevan.AppInstance.CurrentActivity.RequestPermissions(permissions, PermissionRequestMic);
                        // Returns without recording, and this method does not resume afterward, so
                        // StartRecord must be called again once the permission is granted.
                        return;
                    }
                }

                _validRecord = false;
                generateNewFile();
                TimerCallback timeoutDelegate = new System.Threading.TimerCallback(ActionTimedOut);
                TimerCallback minTimeDelegate = new System.Threading.TimerCallback(ActionMinTime);

                AudioPlayerService.PauseAnyAudio();
                rec.Prepare();
                rec.Start();

                if (Core.App.MessagesViewModel != null)
                {
                    Core.App.MessagesViewModel.IsRecording = true;
                }

                ImRecording = true;

                // The timeout fires 120000 ms after start and its callback ends the recording. The
                // minimum-time timer fires at 1200 ms and disposes itself.
                timeout.Timer = new System.Threading.Timer(timeoutDelegate, timeout, 120000, 120000);
                minTime.Timer = new System.Threading.Timer(minTimeDelegate, minTime, 1200, 1200);
            }
        }

        public void EndRecord()
        {
            if (Core.App.MessagesViewModel != null && Core.App.MessagesViewModel.IsRecording)
            {
                try
                {
                    // Stop throws when the recorder has captured no valid data, for example right
                    // after start. The exception is swallowed so that both flags are still
                    // cleared.
                    rec.Stop();
                    rec.Reset();
                }
                catch (Exception)
                {
                }
                ImRecording = false;
                Core.App.MessagesViewModel.IsRecording = false;
            }

            // The timers are disposed even when no recording was stopped, and a second call finds
            // both of them null.
            if (timeout.Timer != null)
            {
                timeout.Timer.Dispose();
            }

            timeout.Timer = null;
            if (minTime.Timer != null)
            {
                minTime.Timer.Dispose();
            }

            minTime.Timer = null;
        }

        private void ActionTimedOut(Object state)
        {
            // Runs on a thread-pool thread. The check skips the stop when the recording has
            // already been ended.
            if (Core.App.MessagesViewModel != null && Core.App.MessagesViewModel.IsRecording)
            {
                EndRecord();
            }
        }

        private void ActionMinTime(Object state)
        {
            _validRecord = true;
            if (minTime.Timer != null)
            {
                minTime.Timer.Dispose();
            }

            minTime.Timer = null;
        }

        /// <summary>
        /// Copies the whole last file into memory and wraps it as an audio document keyed by its
        /// GUID. It returns null when no file exists yet or the recording was too short.
        /// </summary>
        public Document ObtainRecord()
        {
            if (fileName != null && _validRecord)
            {

                var sr = new System.IO.StreamReader(fileName);
                var memoryStream = new MemoryStream();
                sr.BaseStream.CopyTo(memoryStream);

                var newDocument = Document.CreateAudio(fileGuid, memoryStream.ToArray());
                sr.Dispose();


                return newDocument;
            }

            return null;
        }
    }
}
