using GazelleCore;

namespace Gazelle.Clr
{
  public partial class NetworkAudioSink
  {
    /// <summary>
    /// Makes a stopped sink for a stream of channelCount interleaved channels at samplingRate.
    /// Running, it receives UDP datagrams of little-endian float samples on Port; Port 0 (the
    /// start value) takes a free port, which Port then reports.
    /// </summary>
    public unsafe NetworkAudioSink(int channelCount, int samplingRate)
    {
      var native = new NativeNetworkAudioSink(channelCount, samplingRate);
      _sink = NativeHandle.Share<global::std.NetworkAudioSinkPointer>(native.Address);
      native.Release();
      _id = "network:audio";
      _name = "Network Audio Sink";
      _port = native.Port;
      _isRunning = native.IsRunning;
      _state = (NetworkSinkServiceState)native.State;
      _sinkOnPropertyChangedRegistrationToken = NativeCallbacks.Register<global::std.PropertyChangedRegistrationToken, NetworkAudioSink>(native.Address, "PropertyChanged", this, (s, e) => s.SinkOnPropertyChanged());
      _sinkOnSampleDataReceivedRegistrationToken = NativeCallbacks.Register<global::std.SinkSampleDataReceivedRegistrationToken, NetworkAudioSink>(native.Address, "SampleDataReceived", this, (s, e) => s.SinkOnSampleDataReceived((SampleBlock)e));
    }

    ~NetworkAudioSink()
    {
      Dispose(false);
    }

    private unsafe NativeNetworkAudioSink Native { get { return (NativeNetworkAudioSink)NativeObject.FromAddress(*(long*)Sink); } }

    private void SinkOnPropertyChanged()
    {
      var native = Native;
      SetProperty(ref _port, native.Port, nameof(Port));
      SetProperty(ref _isRunning, native.IsRunning, nameof(IsRunning));
      State = (NetworkSinkServiceState)native.State;
    }

    /// <summary>
    /// Runs on the socket's thread.
    /// </summary>
    private void SinkOnSampleDataReceived(SampleBlock block)
    {
      RaiseSampleDataReceived(this, NativeSamples.Take(ref _sampleBuffer1, ref _sampleBuffer2, block));
    }

    /// <summary>
    /// Releasing the last reference stops the native sink. Safe to call again.
    /// </summary>
    private unsafe void ReleaseNative()
    {
      NativeCallbacks.Unregister(ref _sinkOnPropertyChangedRegistrationToken);
      NativeCallbacks.Unregister(ref _sinkOnSampleDataReceivedRegistrationToken);
      NativeHandle.Release(ref _sink);
    }
  }
}
