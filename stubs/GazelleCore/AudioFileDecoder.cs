// Stand-in for the audio file decoder of Gazelle's native media core (not in the repository): reads
// a WAV file as interleaved float samples through NAudio.
using System;
using NAudio.Wave;

namespace GazelleCore
{
    public sealed class AudioFileDecoder : IDisposable
    {
        private readonly WaveFileReader _reader;
        private readonly ISampleProvider _samples;

        public AudioFileDecoder(string fileName)
        {
            _reader = new WaveFileReader(fileName);
            _samples = _reader.ToSampleProvider();
        }

        public int ChannelCount => _reader.WaveFormat.Channels;

        public int SamplingRate => _reader.WaveFormat.SampleRate;

        /// <summary>
        /// The time of the next sample in seconds.
        /// </summary>
        public double Position
        {
            get => _reader.CurrentTime.TotalSeconds;
            set => _reader.CurrentTime = TimeSpan.FromSeconds(value);
        }

        /// <summary>
        /// Fills the buffer with whole sample frames and returns how many floats it read; 0 at the
        /// end of the file.
        /// </summary>
        public int Read(float[] buffer)
        {
            return _samples.Read(buffer, 0, buffer.Length - buffer.Length % ChannelCount);
        }

        public void Dispose()
        {
            _reader.Dispose();
        }
    }
}
