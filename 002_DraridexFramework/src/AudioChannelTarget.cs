/*
 * Wraps one AudioCaptureDevice as a selectable channel target. It copies the device's channel
 * count and sampling rate into its own properties, mirrors its IsRunning onto the device, and
 * re-raises each sample block with itself as sender, which AudioChannel's level handler checks
 * for. The target owns the device and disposes it.
 */
using System.ComponentModel;

using Gazelle.Clr;

namespace Draridex.Framework
{
  public class AudioChannelTarget : ChannelTarget
  {
    private bool _isDisposed;

    private int _channelCount;

    private int _samplingRate;

    public event AudioSampleDataEventHandler SampleDataReceived;

    public int ChannelCount
    {
      get => _channelCount;
      private set => SetProperty(ref _channelCount, value);
    }

    public int SamplingRate
    {
      get => _samplingRate;
      private set => SetProperty(ref _samplingRate, value);
    }

    /// <summary>
    /// A device is required, and its name and Id are passed to the base. Counts are copied before
    /// subscribing, so they are current even if the device never reports a change.
    /// </summary>
    public AudioChannelTarget(AudioCaptureDevice device) : base(device.Name, device.Id)
    {
      Device = device;
      DeviceOnChannelCountChanged(Device.ChannelCount);
      DeviceOnSamplingRateChanged(Device.SamplingRate);
      Device.IsRunning = IsRunning;
      Device.PropertyChanged += DeviceOnPropertyChanged;
      Device.SampleDataReceived += DeviceOnSampleDataReceived;
    }

    /// <summary>
    /// The device is stopped and detached before it is disposed; the flag makes repeat calls do
    /// nothing.
    /// </summary>
    protected override void Dispose(bool isDisposing)
    {
      if (!_isDisposed)
      {
        if (isDisposing)
        {
          IsRunning = false;
          Device.PropertyChanged -= DeviceOnPropertyChanged;
          Device.SampleDataReceived -= DeviceOnSampleDataReceived;
          Device.Dispose();
        }

        _isDisposed = true;
      }
    }

    protected override void OnIsRunningChanged(bool isRunning)
    {
      Device.IsRunning = isRunning;
    }

    private AudioCaptureDevice Device { get; }

    private void DeviceOnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (sender is AudioCaptureDevice audioCaptureDevice)
      {
        switch (e.PropertyName)
        {
          case nameof(AudioCaptureDevice.ChannelCount):
            DeviceOnChannelCountChanged(audioCaptureDevice.ChannelCount);
            break;
          case nameof(AudioCaptureDevice.SamplingRate):
            DeviceOnSamplingRateChanged(audioCaptureDevice.SamplingRate);
            break;
          case nameof(AudioCaptureDevice.IsRunning):
            DeviceOnIsRunningChanged(audioCaptureDevice.IsRunning);
            break;
          default:
            break;
        }
      }
    }

    private void DeviceOnChannelCountChanged(int channelCount)
    {
      ChannelCount = channelCount;
    }

    private void DeviceOnSamplingRateChanged(int samplingRate)
    {
      SamplingRate = samplingRate;
    }

    private void DeviceOnIsRunningChanged(bool isRunning)
    {
    }

    /// <summary>
    /// The sender is replaced by this target so listeners can recognise the source type.
    /// </summary>
    private void DeviceOnSampleDataReceived(object sender, AudioSampleDataEventArgs e)
    {
      SampleDataReceived?.Invoke(this, e);
    }
  }
}
