using System;
using GazelleCore;

namespace Gazelle.Clr
{
    /// <summary>
    /// Plays an audio (WAV) file: SampleDataArrived carries blocks of 20 ms on the playing thread.
    /// </summary>
    public class MediaPlayer : MediaPlayerBase
    {
        private AudioFileDecoder _decoder;
        private float[] _sampleBuffer1;
        private float[] _sampleBuffer2;
        private AudioSampleDataEventArgs _nextSamples;
        private int _audioChannelCount;
        private int _audioSamplingRate;

        public event AudioSampleDataEventHandler SampleDataArrived;

        /// <summary>
        /// 0 while no file is open.
        /// </summary>
        public int AudioChannelCount
        {
            get { return _audioChannelCount; }
            private set { SetProperty(ref _audioChannelCount, value); }
        }

        public int AudioSamplingRate
        {
            get { return _audioSamplingRate; }
            private set { SetProperty(ref _audioSamplingRate, value); }
        }

        protected override double FilePosition
        {
            get { return _decoder.Position; }
            set { _decoder.Position = value; }
        }

        protected override void OpenFile(string fileName)
        {
            _decoder = new AudioFileDecoder(fileName);
        }

        protected override void CloseFile()
        {
            _decoder.Dispose();
            _decoder = null;
        }

        protected override void OnFormatChanged()
        {
            var decoder = _decoder;
            AudioChannelCount = decoder?.ChannelCount ?? 0;
            AudioSamplingRate = decoder?.SamplingRate ?? 0;
        }

        /// <summary>
        /// The last block of the file may be shorter; Samples always holds exactly its samples.
        /// </summary>
        protected override TimeSpan? ReadNext()
        {
            var length = _decoder.SamplingRate / 50 * _decoder.ChannelCount;
            if (_sampleBuffer1 == null || _sampleBuffer1.Length != length)
            {
                _sampleBuffer1 = new float[length];
            }

            var count = _decoder.Read(_sampleBuffer1);
            if (count == 0)
            {
                return null;
            }

            if (count < length)
            {
                Array.Resize(ref _sampleBuffer1, count);
            }

            var sampleCount = count / _decoder.ChannelCount;
            _nextSamples = new AudioSampleDataEventArgs(_decoder.ChannelCount, _decoder.SamplingRate, sampleCount, _sampleBuffer1, IntPtr.Zero, DateTime.Now);
            // The next block fills the other buffer, so handlers may still read this one.
            (_sampleBuffer1, _sampleBuffer2) = (_sampleBuffer2, _sampleBuffer1);
            return TimeSpan.FromSeconds((double)sampleCount / _decoder.SamplingRate);
        }

        protected override void RaiseNext()
        {
            SampleDataArrived?.Invoke(this, _nextSamples);
        }
    }
}
