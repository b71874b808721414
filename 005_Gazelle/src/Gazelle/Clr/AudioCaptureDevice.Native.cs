/*
 * Ties a capture device to its native endpoint's SampleDataReceived callback. Each native sample
 * block goes through NativeSamples.Take with the two sample buffers and is raised as this device's
 * event, on the capture thread. ReleaseNative unregisters the callback.
 */
using GazelleCore;

namespace Gazelle.Clr
{
  public partial class AudioCaptureDevice
  {
    internal unsafe AudioCaptureDevice(long device) : base(device)
    {
      // The token is kept so that ReleaseNative can unregister this same callback.
      _captureDeviceOnSampleDataReceivedRegistrationToken = NativeCallbacks.Register<global::std.CaptureSampleDataReceivedRegistrationToken, AudioCaptureDevice>(device, "SampleDataReceived", this, (d, e) => d.CaptureDeviceOnSampleDataReceived((SampleBlock)e));
    }

    /// <summary>
    /// Runs on the capture thread.
    /// </summary>
    private void CaptureDeviceOnSampleDataReceived(SampleBlock block)
    {
      RaiseSampleDataReceived(this, NativeSamples.Take(ref _sampleBuffer1, ref _sampleBuffer2, block));
    }

    private unsafe void ReleaseNative()
    {
      NativeCallbacks.Unregister(ref _captureDeviceOnSampleDataReceivedRegistrationToken);
    }
  }
}
