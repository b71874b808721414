namespace Gazelle.Clr
{
    public partial class AudioDevice { private void ReleaseNative() { } }
    public partial class AudioCaptureDevice { private void ReleaseNative() { } }
    public partial class AudioDeviceEnumerator { private void ReleaseNative() { } }
    public partial class NetworkAudioSink { private void ReleaseNative() { } }
    public partial class VideoCaptureDevice { private void FreeNativeResources() { } }
}
