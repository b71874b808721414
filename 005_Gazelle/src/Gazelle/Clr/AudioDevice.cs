/*
 * Wraps a native audio device reached through the Device pointer and exposes its identity and
 * format as read-only cached fields. IsRunning is the one writable property: setting it writes
 * straight into the native object, while reading returns the cached field.
 */
namespace Gazelle.Clr
{
  public partial class AudioDevice
    : global::Gazette.ComponentModel.BindableBase
    , global::System.IDisposable
  {
    private unsafe global::std.AudioDevicePointer* _device;
    private unsafe global::std.PropertyChangedRegistrationToken* _deviceOnPropertyChangedRegistrationToken;
    private string _id;
    private string _name;
    private int _bitDepth;
    private int _channelCount;
    private int _samplingRate;
    private bool _isRunning;
    public string Id { get { return _id; } }
    public string Name { get { return _name; } }
    public int BitDepth { get { return _bitDepth; } }
    public int ChannelCount { get { return _channelCount; } }
    public int SamplingRate { get { return _samplingRate; } }
    public unsafe bool IsRunning
    {
      // U1 marshals the bool as a single byte in both directions.
      [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
      get
      {
        return _isRunning;
      }
      [param: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
      set
      {
        // Reads the first eight bytes at Device as the native object's address and adds
        // IsRunningOffset to reach the flag, so Device must point at a live object; _isRunning is
        // not changed here, so the getter keeps returning the cached value.
        global::NativeMethods.SetIsRunning(*(long*)Device + global::GazelleCore.NativeAudioDevice.IsRunningOffset, value);
        global::System.GC.KeepAlive(this);
      }
    }
    private void Destroy()
    {
      ReleaseNative();
    }
    internal unsafe global::std.AudioDevicePointer* Device { get { return _device; } }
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
      // Explicit disposal has already done the release, so the runtime is told not to run a
      // finalizer for this instance as well.
      global::System.GC.SuppressFinalize(this);
      global::System.GC.KeepAlive(this);
    }
  }
}
