/*
 * Wraps a native network audio sink reached through the Sink pointer, exposing its identity, port,
 * run flag and service state to bindable code and forwarding sample blocks through a
 * SampleDataReceived event. Port and IsRunning are written straight into the native object at
 * fixed offsets, while their getters return cached fields that the setters never touch. State has
 * a private setter that notifies bindings through SetProperty.
 */
namespace Gazelle.Clr
{
  public partial class NetworkAudioSink
    : global::Gazette.ComponentModel.BindableBase
    , global::System.IDisposable
  {
    private AudioSampleDataEventHandler? _sampleDataReceived;
    private unsafe global::std.NetworkAudioSinkPointer* _sink;
    private unsafe global::std.PropertyChangedRegistrationToken* _sinkOnPropertyChangedRegistrationToken;
    private unsafe global::std.SinkSampleDataReceivedRegistrationToken* _sinkOnSampleDataReceivedRegistrationToken;
    private string _id;
    private string _name;
    private int _port;
    private bool _isRunning;
    private global::Gazelle.Clr.NetworkSinkServiceState _state;
    private float[] _sampleBuffer1;
    private float[] _sampleBuffer2;
    public event AudioSampleDataEventHandler? SampleDataReceived
    {
      // Synchronized locks on the instance, so subscribe and unsubscribe calls from different
      // threads are serialised.
      [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      add
      {
        _sampleDataReceived = (global::Gazelle.Clr.AudioSampleDataEventHandler?)global::System.Delegate.Combine(_sampleDataReceived, value);
        global::System.GC.KeepAlive(this);
      }
      [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      remove
      {
        _sampleDataReceived = (global::Gazelle.Clr.AudioSampleDataEventHandler?)global::System.Delegate.Remove(_sampleDataReceived, value);
        global::System.GC.KeepAlive(this);
      }
    }
    protected void RaiseSampleDataReceived(object? sender, global::Gazelle.Clr.AudioSampleDataEventArgs e)
    {
      // Snapshot of the chain, so an unsubscribe on another thread can't null it between the check
      // and the call.
      var handler = _sampleDataReceived;
      if (handler != null)
      {
        handler.Invoke(sender, e);
      }
    }
    public string Id { get { return _id; } }
    public string Name { get { return _name; } }
    public unsafe int Port
    {
      get
      {
        return _port;
      }
      set
      {
        // The first eight bytes at Sink are read as the native object's address and PortOffset is
        // added, so Sink must point at a live object; _port keeps its old value, so reading Port
        // right after still returns the old cached number.
        global::NativeMethods.SetPort(*(long*)Sink + global::GazelleCore.NativeNetworkAudioSink.PortOffset, value);
        global::System.GC.KeepAlive(this);
      }
    }
    public unsafe bool IsRunning
    {
      [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
      get
      {
        return _isRunning;
      }
      [param: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
      set
      {
        // Same address arithmetic with IsRunningOffset; _isRunning is not updated here either.
        global::NativeMethods.SetIsRunning(*(long*)Sink + global::GazelleCore.NativeNetworkAudioSink.IsRunningOffset, value);
        global::System.GC.KeepAlive(this);
      }
    }
    public global::Gazelle.Clr.NetworkSinkServiceState State
    {
      get
      {
        return _state;
      }
      private set
      {
        // Private, so only code in this class changes State and raises its change notification.
        SetProperty(ref _state, value);
        global::System.GC.KeepAlive(this);
      }
    }
    private void Destroy()
    {
      ReleaseNative();
    }
    private unsafe global::std.NetworkAudioSinkPointer* Sink { get { return _sink; } }
    [global::System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
    protected virtual void Dispose([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
    {
      if (disposing)
      {
        Destroy();
      }
      else
      {
        ReleaseNative();
      }
    }
    public sealed override void Dispose()
    {
      Dispose(true);
      global::System.GC.SuppressFinalize(this);
      global::System.GC.KeepAlive(this);
    }
  }
}
