// Stand-in for the native media core's video encoder (the core is not in the repository).
using System;

namespace GazelleCore
{
    public sealed class VideoFileWriter : IDisposable
    {
        public VideoFileWriter(string fileName, int frameWidth, int frameHeight, double frameRate)
        {
            throw new NotImplementedException();
        }

        public void WriteFrame(byte[] frameData, int frameStride, DateTime timestamp)
        {
            throw new NotImplementedException();
        }

        public void Dispose()
        {
        }
    }
}
