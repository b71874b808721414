using Gazette.ComponentModel;

namespace Gazelle.Clr
{
    public class MediaPlayer : BindableBase
    {
        public event AudioSampleDataEventHandler SampleDataArrived;
        public string FileName { get; set; }
        public bool IsOpened { get; set; }
        public bool IsPlaying { get; set; }
        public double Position { get; set; }
        public bool IsEndOfFile { get; }
        public int AudioChannelCount { get; }
        public int AudioSamplingRate { get; }
    }

    public class SynchronousMediaPlayer : BindableBase
    {
        public event FrameCapturedEventHandler FrameArrived;
        public string FileName { get; set; }
        public bool IsOpened { get; set; }
        public bool IsPlaying { get; set; }
        public double Position { get; set; }
        public bool IsEndOfFile { get; }
        public double ActualFrameRate { get; }
        public int FrameWidth { get; }
        public int FrameHeight { get; }
        public double FrameRate { get; }
    }

    public class VideoCaptureDeviceEnumerator : BindableBase
    {
        public System.Collections.ObjectModel.ObservableCollection<VideoCaptureDevice> CaptureDevices { get; }
    }
}
