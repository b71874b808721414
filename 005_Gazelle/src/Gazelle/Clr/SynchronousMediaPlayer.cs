using System;
using System.Windows;
using GazelleCore;

namespace Gazelle.Clr
{
    /// <summary>
    /// Plays a Gazelle video file (".gzv", as VideoFileWriter writes it) at the pace of its frames'
    /// timestamps: FrameArrived carries Bgr32 frames on the playing thread.
    /// </summary>
    public class SynchronousMediaPlayer : MediaPlayerBase
    {
        private readonly FrameRateMeter _frameRateMeter = new FrameRateMeter();
        private VideoFileReader _reader;
        private byte[] _frameData1;
        private byte[] _frameData2;
        private FrameCapturedEventArgs _nextFrame;
        private DateTime _previousTimestamp;
        private double _actualFrameRate;
        private int _frameWidth;
        private int _frameHeight;
        private double _frameRate;

        public event FrameCapturedEventHandler FrameArrived;

        public double ActualFrameRate
        {
            get { return _actualFrameRate; }
            private set { SetProperty(ref _actualFrameRate, value); }
        }

        /// <summary>
        /// 0 while no file is open.
        /// </summary>
        public int FrameWidth
        {
            get { return _frameWidth; }
            private set { SetProperty(ref _frameWidth, value); }
        }

        public int FrameHeight
        {
            get { return _frameHeight; }
            private set { SetProperty(ref _frameHeight, value); }
        }

        public double FrameRate
        {
            get { return _frameRate; }
            private set { SetProperty(ref _frameRate, value); }
        }

        /// <summary>
        /// Seconds at the file's frame rate.
        /// </summary>
        protected override double FilePosition
        {
            get
            {
                return _reader.FrameIndex / _reader.FrameRate;
            }
            set
            {
                _reader.FrameIndex = (long)Math.Round(value * _reader.FrameRate);
                _previousTimestamp = default;
            }
        }

        protected override void OpenFile(string fileName)
        {
            _reader = new VideoFileReader(fileName);
            _previousTimestamp = default;
        }

        protected override void CloseFile()
        {
            _reader.Dispose();
            _reader = null;
        }

        protected override void OnFormatChanged()
        {
            var reader = _reader;
            FrameWidth = reader?.FrameWidth ?? 0;
            FrameHeight = reader?.FrameHeight ?? 0;
            FrameRate = reader?.FrameRate ?? 0;
        }

        protected override void OnIsPlayingChanged()
        {
            _frameRateMeter.Reset();
            ActualFrameRate = 0;
        }

        /// <summary>
        /// The time to the next frame is the time this frame's timestamp follows the previous one
        /// by; after a seek, or for timestamps that do not go forward by at most a second, it is one
        /// frame period.
        /// </summary>
        protected override TimeSpan? ReadNext()
        {
            var length = _reader.FrameStride * _reader.FrameHeight;
            if (_frameData1 == null || _frameData1.Length != length)
            {
                _frameData1 = new byte[length];
            }

            if (!_reader.ReadFrame(_frameData1, out var timestamp))
            {
                return null;
            }

            var duration = timestamp - _previousTimestamp;
            if (_previousTimestamp == default || duration <= TimeSpan.Zero || TimeSpan.FromSeconds(1) < duration)
            {
                duration = TimeSpan.FromSeconds(1 / _reader.FrameRate);
            }

            _previousTimestamp = timestamp;
            _nextFrame = new FrameCapturedEventArgs(new Size(_reader.FrameWidth, _reader.FrameHeight), _reader.FrameStride, _frameData1, IntPtr.Zero, DateTime.Now);
            // The next frame fills the other array, so a frame still queued for the UI stays whole.
            (_frameData1, _frameData2) = (_frameData2, _frameData1);
            return duration;
        }

        protected override void RaiseNext()
        {
            FrameArrived?.Invoke(this, _nextFrame);
            var actualFrameRate = _frameRateMeter.Count(DateTime.Now);
            if (actualFrameRate.HasValue)
            {
                ActualFrameRate = actualFrameRate.Value;
            }
        }
    }
}
