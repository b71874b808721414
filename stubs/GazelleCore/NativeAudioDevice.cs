// Stand-in for the audio endpoints of Gazelle's native media core (not in the repository): a
// render endpoint is only listed; a capture endpoint delivers a computed sine tone in 10 ms blocks
// while it runs.
using System;
using System.Runtime.InteropServices;

namespace GazelleCore
{
    /// <summary>
    /// One block of interleaved float samples; RawSamples is valid only during the callback.
    /// </summary>
    public sealed record SampleBlock(int ChannelCount, int SamplingRate, int SampleCount, IntPtr RawSamples, DateTime Timestamp);

    public sealed unsafe class NativeAudioDevice : NativeObject
    {
        public const int IsRunningOffset = 216;
        private readonly double _toneFrequency;
        private readonly float* _block;
        private Worker _worker;
        private long _sampleIndex;

        /// <summary>
        /// A tone frequency of 0 makes a render endpoint.
        /// </summary>
        public NativeAudioDevice(string id, string name, int channelCount, int samplingRate, double toneFrequency)
            : base(IsRunningOffset + 8)
        {
            Id = id;
            Name = name;
            ChannelCount = channelCount;
            SamplingRate = samplingRate;
            _toneFrequency = toneFrequency;
            _block = (float*)Marshal.AllocHGlobal(BlockSampleCount * channelCount * sizeof(float));
        }

        public string Id { get; }
        public string Name { get; }
        public int BitDepth => 32;
        public int ChannelCount { get; }
        public int SamplingRate { get; }
        public bool IsCapture => 0 < _toneFrequency;
        public bool IsRunning => *Member(IsRunningOffset) != 0;

        private int BlockSampleCount => SamplingRate / 100;

        protected override void OnSetMember(int offset, long value)
        {
            if (offset != IsRunningOffset)
            {
                throw new ArgumentOutOfRangeException(nameof(offset));
            }

            var isRunning = value != 0;
            if (isRunning != IsRunning)
            {
                if (IsCapture)
                {
                    if (isRunning)
                    {
                        _worker = new Worker(Name, Capture);
                    }
                    else
                    {
                        _worker.Stop();
                    }
                }

                *Member(IsRunningOffset) = (byte)(isRunning ? 1 : 0);
                RaisePropertyChanged("IsRunning");
            }
        }

        protected override void OnDestroy()
        {
            _worker?.Stop();
            Marshal.FreeHGlobal((IntPtr)_block);
        }

        private TimeSpan Capture()
        {
            var sampleCount = BlockSampleCount;
            for (var i = 0; i < sampleCount; i++, _sampleIndex++)
            {
                var sample = (float)(0.25 * Math.Sin(2 * Math.PI * _toneFrequency * _sampleIndex / SamplingRate));
                for (var channel = 0; channel < ChannelCount; channel++)
                {
                    _block[i * ChannelCount + channel] = sample;
                }
            }

            Raise("SampleDataReceived", new SampleBlock(ChannelCount, SamplingRate, sampleCount, (IntPtr)_block, DateTime.Now));
            return TimeSpan.FromSeconds((double)sampleCount / SamplingRate);
        }
    }
}
