using System;
using System.Runtime.InteropServices;
using GazelleCore;

namespace Gazelle.Clr
{
  /// <summary>
  /// The 16-byte handles (_device, _sink) through which a wrapper shares a native object.
  /// </summary>
  internal static unsafe class NativeHandle
  {
    /// <summary>
    /// Makes a handle that holds a reference to the native object at the address.
    /// </summary>
    internal static T* Share<T>(long address) where T : unmanaged
    {
      var handle = (T*)NativeMemory.AllocZeroed((nuint)sizeof(T));
      global::std.NativeAssignable.CopyAssign((global::std.NativeAssignable*)handle, (global::std.NativeAssignable*)&address);
      return handle;
    }

    /// <summary>
    /// Drops the handle's reference, frees the handle and clears the pointer; a cleared pointer is
    /// left alone.
    /// </summary>
    internal static void Release<T>(ref T* handle) where T : unmanaged
    {
      if (handle != null)
      {
        global::std.NativeAssignable.CopyAssign((global::std.NativeAssignable*)handle, null);
        NativeMemory.Free(handle);
        handle = null;
      }
    }
  }

  /// <summary>
  /// The 64-byte registration tokens: the native object's address and the token of the callback
  /// registered on it.
  /// </summary>
  internal static unsafe class NativeCallbacks
  {
    /// <summary>
    /// Registers the callback for the native object's event. The native side holds the owner only
    /// weakly, so an owner that was never disposed can still be finalized.
    /// </summary>
    internal static T* Register<T, TOwner>(long address, string eventName, TOwner owner, Action<TOwner, object> callback)
      where T : unmanaged
      where TOwner : class
    {
      var weakOwner = new WeakReference<TOwner>(owner);
      var token = (long*)NativeMemory.AllocZeroed((nuint)sizeof(T));
      token[0] = address;
      token[1] = NativeObject.FromAddress(address).Register(eventName, e =>
      {
        if (weakOwner.TryGetTarget(out var target))
        {
          callback(target, e);
        }
      });
      return (T*)token;
    }

    /// <summary>
    /// Unregisters the callback, frees the token and clears the pointer; a cleared pointer is left
    /// alone.
    /// </summary>
    internal static void Unregister<T>(ref T* token) where T : unmanaged
    {
      if (token != null)
      {
        NativeObject.FromAddress(((long*)token)[0])?.Unregister(((long*)token)[1]);
        NativeMemory.Free(token);
        token = null;
      }
    }
  }

  internal static class NativeSamples
  {
    /// <summary>
    /// Copies a native block into buffer1 and returns the event data over it, then swaps the
    /// buffers, so the next block fills the other one while handlers may still read this one.
    /// </summary>
    internal static AudioSampleDataEventArgs Take(ref float[] buffer1, ref float[] buffer2, SampleBlock block)
    {
      var length = block.SampleCount * block.ChannelCount;
      if (buffer1 == null || buffer1.Length != length)
      {
        buffer1 = new float[length];
      }

      var e = new AudioSampleDataEventArgs(block.ChannelCount, block.SamplingRate, block.SampleCount, buffer1, block.RawSamples, block.Timestamp);
      e.UpCopy();
      (buffer1, buffer2) = (buffer2, buffer1);
      return e;
    }
  }

  /// <summary>
  /// Measures a frame rate over spans of at least one second.
  /// </summary>
  internal sealed class FrameRateMeter
  {
    private DateTime _startTime;
    private int _frameCount;

    internal void Reset()
    {
      _startTime = default;
      _frameCount = 0;
    }

    /// <summary>
    /// Counts a frame; returns the rate when a span ends, otherwise null.
    /// </summary>
    internal double? Count(DateTime time)
    {
      if (_startTime == default)
      {
        _startTime = time;
        return null;
      }

      _frameCount++;
      var seconds = (time - _startTime).TotalSeconds;
      if (seconds < 1)
      {
        return null;
      }

      var frameCount = _frameCount;
      _startTime = time;
      _frameCount = 0;
      return frameCount / seconds;
    }
  }
}
