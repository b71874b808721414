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

        /// <summary>
        /// The index of the native format in its camera's list; -1 for a format that no camera
        /// made.
        /// </summary>
        internal long Format { get; set; } = -1;

        /// <summary>
        /// The text that the settings store and match back against a camera's formats, e.g.
        /// "Bgr32 640x480 30fps".
        /// </summary>
        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} {1}x{2} {3}fps", Name, FrameSize.Width, FrameSize.Height, FrameRate);
        }
    }

    /// <summary>
    /// A camera property with its current value.
    /// </summary>
    public class VideoCapturePropertyEntry
    {
        internal VideoCapturePropertyEntry(string name, double value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public double Value { get; }
    }
}
