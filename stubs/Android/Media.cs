// Stand-in for Android.Media: a recorder that writes a file as long as the recording (at its bit rate) and a player that plays such a file (or an http(s) source) in real time.
using System;
using System.Diagnostics;
using System.IO;
using Android.Host;

namespace Android.Media
{
    public enum AudioSource { Mic = 1 }
    public enum OutputFormat { Mpeg4 = 2 }
    public enum AudioEncoder { Aac = 3 }

    public class MediaRecorder : Java.Lang.Object
    {
        private string _path;
        private int _bitRate = 32000;
        private Stopwatch _clock;

        public MediaRecorder() { }

        public void Reset()
        {
            _path = null;
            _clock = null;
        }

        public void SetOutputFile(string path) => _path = path;
        public void SetAudioSource(AudioSource audioSource) { }
        public void SetOutputFormat(OutputFormat outputFormat) { }
        public void SetAudioEncoder(AudioEncoder audioEncoder) { }
        public void SetAudioEncodingBitRate(int bitRate) => _bitRate = bitRate;
        public void SetAudioSamplingRate(int samplingRate) { }

        /// <summary>
        /// Only checks that an output file is set. The audio source, format and encoder setters are
        /// ignored, so their presence and order are not enforced as Android's MediaRecorder
        /// enforces them.
        /// </summary>
        public void Prepare()
        {
            if (_path == null) throw new Java.Lang.IllegalStateException("No output file");
            File.WriteAllBytes(_path, new byte[0]);
        }

        public void Start()
        {
            if (_path == null) throw new Java.Lang.IllegalStateException("Not prepared");
            _clock = Stopwatch.StartNew();
        }

        // The microphone hears silence: the file holds bitRate/8 bytes per second recorded.
        public void Stop()
        {
            if (_clock == null) throw new Java.Lang.IllegalStateException("Not recording");
            File.WriteAllBytes(_path, new byte[(int)(_clock.Elapsed.TotalSeconds * _bitRate / 8)]);
            _clock = null;
        }
    }

    // The length of a file is its size at 32 kbit/s (the bit rate the app records with).
    public class MediaPlayer : Java.Lang.Object
    {
        private const int BytesPerSecond = 32000 / 8;
        private static readonly System.Net.Http.HttpClient Http = new System.Net.Http.HttpClient();
        private enum State { Idle, Initialized, Prepared, Started, Stopped, Released }

        private State _state = State.Idle;
        private string _path;
        private int _duration;
        private int _startPosition;
        private Stopwatch _clock;
        private System.Threading.Timer _end;

        public MediaPlayer() { }

        public event EventHandler Completion;

        public bool IsPlaying => Check() && _state == State.Started && Position() < _duration;
        public int Duration => Check() ? _duration : 0;
        public int CurrentPosition => Check() ? Position() : 0;

        public void SetDataSource(string path)
        {
            if (_state != State.Idle) throw new Java.Lang.IllegalStateException("setDataSource in state " + _state);
            _path = path;
            _state = State.Initialized;
        }

        public void Prepare()
        {
            if (_state != State.Initialized && _state != State.Stopped) throw new Java.Lang.IllegalStateException("prepare in state " + _state);
            _duration = (int)(Length() * 1000 / BytesPerSecond);
            _startPosition = 0;
            _state = State.Prepared;
        }

        public void Start()
        {
            if (_state != State.Prepared && _state != State.Started) throw new Java.Lang.IllegalStateException("start in state " + _state);
            _clock = Stopwatch.StartNew();
            _state = State.Started;
            _end?.Dispose();
            var use = Device.Uses;
            _end = new System.Threading.Timer(_ => { if (use == Device.Uses) MainLooper.Post(Complete); }, null, Math.Max(0, _duration - _startPosition), System.Threading.Timeout.Infinite);
        }

        public void SeekTo(int msec)
        {
            Check();
            _startPosition = Math.Max(0, Math.Min(_duration, msec));
            if (_state == State.Started) Start();
        }

        public void Stop()
        {
            Check();
            _startPosition = Position();
            _end?.Dispose();
            _state = State.Stopped;
        }

        public void Reset()
        {
            Check();
            _end?.Dispose();
            _state = State.Idle;
        }

        public void Release()
        {
            _end?.Dispose();
            _state = State.Released;
        }

        private void Complete()
        {
            if (_state != State.Started) return;
            _startPosition = _duration;
            _state = State.Prepared;
            Completion?.Invoke(this, EventArgs.Empty);
        }

        // A file on the device, or an http(s) source read over the network as Android streams it.
        private long Length()
        {
            if (!_path.StartsWith("http://") && !_path.StartsWith("https://"))
                return File.Exists(_path) ? new FileInfo(_path).Length : throw new Java.IO.IOException("Prepare failed: " + _path);
            try { return Http.GetByteArrayAsync(_path).GetAwaiter().GetResult().LongLength; }
            catch (Exception e) when (e is System.Net.Http.HttpRequestException || e is System.Threading.Tasks.TaskCanceledException) { throw new Java.IO.IOException("Prepare failed: " + _path); }
        }

        private int Position()
            => _state == State.Started ? (int)Math.Min(_duration, _startPosition + _clock.ElapsedMilliseconds) : _startPosition;

        private bool Check()
        {
            if (_state == State.Released) throw new Java.Lang.IllegalStateException("MediaPlayer released");
            return true;
        }
    }
}
