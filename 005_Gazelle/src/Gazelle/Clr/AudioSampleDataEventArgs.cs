/*
 * Carries one block of audio samples to event handlers, holding both a managed float array and the
 * address of the matching unmanaged buffer. Handlers call UpCopy to read the unmanaged data into
 * Samples and DownCopy to write their edits back; both move Samples.Length floats. ReleaseNative
 * is empty, so disposing frees nothing and the unmanaged buffer is not released here.
 */
namespace Gazelle.Clr
{
  public class AudioSampleDataEventArgs
    : global::System.EventArgs
    , global::System.IDisposable
  {
    private int _channelCount;
    private int _samplingRate;
    private int _sampleCount;
    private float[] _samples;
    private nint _rawSamples;
    private global::System.DateTime _timestamp;
    public int ChannelCount { get { return _channelCount; } }
    public int SamplingRate { get { return _samplingRate; } }
    public int SampleCount { get { return _sampleCount; } }
    public float[] Samples
    {
      get
      {
        return _samples;
      }
      set
      {
        // Arrays compare by reference, so assigning the same array is a no-op, while a different
        // array with equal contents still replaces it.
        if (global::System.Object.Equals(_samples, value))
        {
          global::System.GC.KeepAlive(this);
        }
        else
        {
          _samples = value;
        }
      }
    }
    public nint RawSamples { get { return _rawSamples; } }
    public global::System.DateTime Timestamp { get { return _timestamp; } }
    public AudioSampleDataEventArgs(int channelCount, int samplingRate, int sampleCount, float[] samples, nint rawSamples, global::System.DateTime timestamp) : base()
    {
      _channelCount = channelCount;
      _samplingRate = samplingRate;
      _sampleCount = sampleCount;
      _samples = samples;
      _rawSamples = rawSamples;
      _timestamp = timestamp;
    }
    private void Destroy()
    {
      ReleaseNative();
    }
    private void ReleaseNative()
    {
    }
    /// <summary>
    /// Reads data from the unmanaged buffer to the managed array.
    /// </summary>
    public void UpCopy()
    {
      // The copy length comes from Samples.Length, not SampleCount: a 960-element array copies 960
      // floats (3840 bytes), so RawSamples must hold at least that many. A zero RawSamples makes
      // Marshal.Copy throw ArgumentNullException, and a null Samples throws before the copy.
      global::System.Runtime.InteropServices.Marshal.Copy(RawSamples, Samples, 0, Samples.Length);
      global::System.GC.KeepAlive(this);
    }
    /// <summary>
    /// Writes data from the managed array to the unmanaged buffer.
    /// </summary>
    public void DownCopy()
    {
      // Overwrites Samples.Length floats at RawSamples, so the array must not be longer than the
      // unmanaged buffer.
      global::System.Runtime.InteropServices.Marshal.Copy(Samples, 0, RawSamples, Samples.Length);
      global::System.GC.KeepAlive(this);
    }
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
    public void Dispose()
    {
      Dispose(true);
      global::System.GC.SuppressFinalize(this);
      global::System.GC.KeepAlive(this);
    }
  }
}
