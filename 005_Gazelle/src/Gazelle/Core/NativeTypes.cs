/*
 * One-word structs that name native object types for typed pointers.
 */
namespace Gazelle.Core
{
    internal struct AudioDeviceEnumerator { private long _value; }

    internal struct VideoCaptureDevice
    {
        private long _value;

        internal struct FrameErrorOccurredEventArgs { private long _value; }
    }
}
