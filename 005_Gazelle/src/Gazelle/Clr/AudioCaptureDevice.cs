/*
 * Adds a thread-safe SampleDataReceived event to AudioDevice and a teardown that stops the device
 * before any native release. Explicit disposal stops it through the inherited IsRunning setter,
 * releases this class's native state, then lets the base class release its own, in that order.
 */
namespace Gazelle.Clr
{
  public partial class AudioCaptureDevice
    : global::Gazelle.Clr.AudioDevice
  {
    private AudioSampleDataEventHandler? _sampleDataReceived;
    private unsafe global::std.CaptureSampleDataReceivedRegistrationToken* _captureDeviceOnSampleDataReceivedRegistrationToken;
    private float[] _sampleBuffer1;
    private float[] _sampleBuffer2;
    public event AudioSampleDataEventHandler? SampleDataReceived
    {
      // Synchronized locks on the instance, so concurrent subscribes and unsubscribes can't lose
      // each other's Combine or Remove result.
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
      // One read into a local keeps a concurrent unsubscribe from turning the chain null between
      // the check and the invoke.
      var handler = _sampleDataReceived;
      if (handler != null)
      {
        handler.Invoke(sender, e);
      }
    }
    private void Destroy()
    {
      // The setter dereferences the inherited Device, so stopping must come before base.Dispose
      // runs the base release.
      IsRunning = false;
      ReleaseNative();
    }
    [global::System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
    protected override void Dispose([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
    {
      if (disposing)
      {
        try
        {
          Destroy();
        }
        finally
        {
          // In finally so the base part is released even if stopping or this class's release
          // throws.
          base.Dispose(true);
        }
      }
      else
      {
        try
        {
          ReleaseNative();
        }
        finally
        {
          base.Dispose(false);
        }
      }
    }
  }
}
