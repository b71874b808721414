/*
 * Binds a managed audio device to a native endpoint. The constructor shares the endpoint's handle,
 * caches its values and registers for its property changes. Each change rereads bit depth, channel
 * count, sampling rate and running state, while Id and Name keep the values read at construction.
 * ReleaseNative drops the registration and then the handle.
 */
using GazelleCore;

namespace Gazelle.Clr
{
  public partial class AudioDevice
  {
    /// <summary>
    /// Wraps the native endpoint at the address, sharing it with its enumerator.
    /// </summary>
    internal unsafe AudioDevice(long device)
    {
      _device = NativeHandle.Share<global::std.AudioDevicePointer>(device);
      var native = Native;
      _id = native.Id;
      _name = native.Name;
      _bitDepth = native.BitDepth;
      _channelCount = native.ChannelCount;
      _samplingRate = native.SamplingRate;
      _isRunning = native.IsRunning;
      // Registering only after the fields are filled means a change callback compares the native
      // values against the read ones, not against defaults.
      _deviceOnPropertyChangedRegistrationToken = NativeCallbacks.Register<global::std.PropertyChangedRegistrationToken, AudioDevice>(device, "PropertyChanged", this, (d, e) => d.DeviceOnPropertyChanged());
    }

    ~AudioDevice()
    {
      Dispose(false);
    }

    /// <summary>
    /// The native endpoint's address; 0 once released.
    /// </summary>
    internal unsafe long Address { get { return Device == null ? 0 : *(long*)Device; } }

    private NativeAudioDevice Native { get { return (NativeAudioDevice)NativeObject.FromAddress(Address); } }

    private void DeviceOnPropertyChanged()
    {
      // Id and Name are not reread here.
      var native = Native;
      SetProperty(ref _bitDepth, native.BitDepth, nameof(BitDepth));
      SetProperty(ref _channelCount, native.ChannelCount, nameof(ChannelCount));
      SetProperty(ref _samplingRate, native.SamplingRate, nameof(SamplingRate));
      SetProperty(ref _isRunning, native.IsRunning, nameof(IsRunning));
    }

    /// <summary>
    /// Safe to call again: released pointers are cleared.
    /// </summary>
    private unsafe void ReleaseNative()
    {
      // The callback is unregistered before the handle is released, so it does not run against a
      // released endpoint.
      NativeCallbacks.Unregister(ref _deviceOnPropertyChangedRegistrationToken);
      NativeHandle.Release(ref _device);
    }
  }
}
