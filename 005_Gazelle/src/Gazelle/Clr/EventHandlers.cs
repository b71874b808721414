using System;
using System.Windows;

namespace Gazelle.Clr
{
    public delegate void AudioSampleDataEventHandler(object sender, AudioSampleDataEventArgs e);

    public delegate void FrameCapturedEventHandler(object sender, FrameCapturedEventArgs e);

    /// <summary>
    /// One Bgr32 frame: FrameData holds FrameStride times the frame height bytes.
    /// </summary>
    public class FrameCapturedEventArgs : EventArgs
    {
        public Size FrameSize { get; }
        public int FrameStride { get; }
        public byte[] FrameData { get; }
        public IntPtr FrameRawData { get; }
        public DateTime Timestamp { get; }

        public FrameCapturedEventArgs(Size frameSize, int frameStride, byte[] frameData, IntPtr frameRawData, DateTime timestamp)
        {
            FrameSize = frameSize;
            FrameStride = frameStride;
            FrameData = frameData;
            FrameRawData = frameRawData;
            Timestamp = timestamp;
        }
    }

    public enum MirroringOperation
    {
        None = 0,
        RotationU180 = 1,
    }

    /// <summary>
    /// Failed: the sink could not listen on its port and stays stopped.
    /// </summary>
    public enum NetworkSinkServiceState
    {
        Stopped,
        Running,
        Failed,
    }
}
