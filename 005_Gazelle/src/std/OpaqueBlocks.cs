/*
 * Fixed-size blocks that stand for native pointer and registration-token objects. Each declares
 * one long field, but StructLayout Size makes a pointer type take 16 bytes and a token take 64. A
 * value therefore reserves that much memory whether it is held in a field or passed by ref. The
 * tokens are what NativeCallbacks.Register returns and Unregister takes by ref, and
 * VideoCaptureDevicePointer is the block that NativeHandle.Share gives.
 */
using System.Runtime.InteropServices;

namespace std
{
    [StructLayout(LayoutKind.Sequential, Size = 16)] internal struct AudioDevicePointer { private long _value; }
    [StructLayout(LayoutKind.Sequential, Size = 16)] internal struct NetworkAudioSinkPointer { private long _value; }
    [StructLayout(LayoutKind.Sequential, Size = 16)] internal struct VideoCaptureDevicePointer { private long _value; }
    /// <summary>
    /// The 64-byte tokens differ only in type, which keeps a token from being passed where another
    /// event's token is expected.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 64)] internal struct CaptureSampleDataReceivedRegistrationToken { private long _value; }
    [StructLayout(LayoutKind.Sequential, Size = 64)] internal struct PropertyChangedRegistrationToken { private long _value; }
    [StructLayout(LayoutKind.Sequential, Size = 64)] internal struct SinkSampleDataReceivedRegistrationToken { private long _value; }
    [StructLayout(LayoutKind.Sequential, Size = 64)] internal struct CollectionChangedRegistrationToken { private long _value; }
    [StructLayout(LayoutKind.Sequential, Size = 64)] internal struct FrameCapturedRegistrationToken { private long _value; }
    [StructLayout(LayoutKind.Sequential, Size = 64)] internal struct FrameErrorOccurredRegistrationToken { private long _value; }
}
