using System;
using System.Runtime.InteropServices;
using GazelleCore;

/// <summary>
/// The native entry points that the wrapper classes call, over the stand-in core: member writes go
/// through the member's address (object address plus offset) to the object that holds it.
/// </summary>
internal static unsafe class NativeMethods
{
    /// <summary>
    /// Sets an int member of a native object (the sink's port).
    /// </summary>
    internal static void SetPort(long address, int value)
    {
        NativeObject.SetMember(address, value);
    }

    /// <summary>
    /// Assigns a shared pointer (the first 8 bytes of a 16-byte handle): the object that destination
    /// held loses a reference and the one of source, none for a null source, gains one.
    /// </summary>
    internal static void AssignPointer(std.NativeAssignable* destination, std.NativeAssignable* source)
    {
        var address = source == null ? 0L : *(long*)source;
        if (address != 0)
        {
            NativeObject.FromAddress(address).AddReference();
        }

        var oldAddress = *(long*)destination;
        *(long*)destination = address;
        if (oldAddress != 0)
        {
            NativeObject.FromAddress(oldAddress)?.Release();
        }
    }

    /// <summary>
    /// Copy-constructs a native buffer (its begin, end and capacity addresses): destination gets its
    /// own copy of source's bytes.
    /// </summary>
    internal static void AssignNativeContainer(std.NativeCppBuffer* destination, std.NativeCppBuffer* source)
    {
        var from = (long*)source;
        var to = (long*)destination;
        var length = from[1] - from[0];
        to[0] = length == 0 ? 0 : (long)NativeMemory.Alloc((nuint)length);
        Buffer.MemoryCopy((void*)from[0], (void*)to[0], length, length);
        to[1] = to[0] + length;
        to[2] = to[1];
    }

    /// <summary>
    /// Frees a native buffer's bytes and leaves it empty.
    /// </summary>
    internal static void ReleaseNativeContainer(std.NativeCppBuffer* buffer)
    {
        var addresses = (long*)buffer;
        NativeMemory.Free((void*)addresses[0]);
        addresses[0] = addresses[1] = addresses[2] = 0;
    }

    /// <summary>
    /// Selects a camera's format by the index that VideoCaptureFormat.Format holds.
    /// </summary>
    internal static void SetCurrentFormat(long address, long format)
    {
        NativeObject.SetMember(address, format);
    }

    /// <summary>
    /// Sets a bool member of a native object (a device's or sink's running flag).
    /// </summary>
    internal static void SetIsRunning(long address, bool value)
    {
        NativeObject.SetMember(address, value ? 1 : 0);
    }
}
