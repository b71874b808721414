using System.Windows;

namespace Gazelle.Clr
{
    public class VideoCaptureFormat
    {
        public string Name { get; }
        public Size FrameSize { get; }
        public double FrameRate { get; }

        public VideoCaptureFormat(string name, Size frameSize, double frameRate)
        {
            Name = name;
            FrameSize = frameSize;
            FrameRate = frameRate;
        }

        internal long Format { get; set; }

        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} {1}x{2} {3}fps", Name, FrameSize.Width, FrameSize.Height, FrameRate);
        }
    }

    public class VideoCapturePropertyEntry
    {
        public string Name { get; }
        public double Value { get; }
    }
}
