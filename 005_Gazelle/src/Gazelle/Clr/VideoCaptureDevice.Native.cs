/*
 * Wraps a shared native camera. The constructor copies the camera's name, id, formats, property
 * entries, selected format and running state, and the PropertyChanged callback refreshes them
 * afterwards. On the capture thread, each captured frame is rotated in place when needed. It is
 * then copied into one of two alternating byte arrays, raised with its size, stride and timestamp,
 * and counted by a frame-rate meter that updates ActualFrameRate. FreeNativeResources unregisters
 * the three callbacks before releasing the shared handle.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using GazelleCore;
using std;

namespace Gazelle.Clr
{
    public partial class VideoCaptureDevice
    {
        /// <summary>
        /// Counts frame timestamps; it is reset whenever the running state changes, so a rate is
        /// never measured across a stop and a start.
        /// </summary>
        private readonly FrameRateMeter _frameRateMeter = new FrameRateMeter();

        /// <summary>
        /// Wraps the native camera at the address, sharing it; the first format is selected.
        /// </summary>
        internal unsafe VideoCaptureDevice(long device)
        {
            // _device holds a shared handle; Native later reads the native address stored at the
            // start of that block.
            this._device = NativeHandle.Share<VideoCaptureDevicePointer>(device);
            NativeVideoCaptureDevice native = this.Native;
            this._name = native.Name;
            this._id = native.Id;
            this._formats = CreateFormats(native);
            this._propertyEntries = CreatePropertyEntries(native);
            // CurrentFormat is an index into _formats, which lines up because CreateFormats
            // numbers each format by its position in native.Formats.
            this._selectedFormat = this._formats[native.CurrentFormat];
            this._isRunning = native.IsRunning;
            // The callbacks are registered last, so a handler that fires at once finds every field
            // set.
            this._deviceOnPropertyChangedRegistrationToken = NativeCallbacks.Register<PropertyChangedRegistrationToken, VideoCaptureDevice>(device, "PropertyChanged", this, (d, e) => d.DeviceOnPropertyChanged((string)e));
            this._deviceOnFrameCapturedRegistrationToken = NativeCallbacks.Register<FrameCapturedRegistrationToken, VideoCaptureDevice>(device, "FrameCaptured", this, (d, e) => d.DeviceOnFrameCaptured((FrameBlock)e));
            // The native error data comes as its address.
            this._deviceOnFrameErrorOccurredRegistrationToken = NativeCallbacks.Register<FrameErrorOccurredRegistrationToken, VideoCaptureDevice>(device, "FrameErrorOccurred", this, (d, e) => d.DeviceOnFrameErrorOccurred((Core.VideoCaptureDevice*)device, (Core.VideoCaptureDevice.FrameErrorOccurredEventArgs*)(long)e));
        }

        ~VideoCaptureDevice()
        {
            this.Dispose(false);
        }

        private unsafe NativeVideoCaptureDevice Native
        {
            get
            {
                // The native address is read from the handle on each access rather than cached.
                return (NativeVideoCaptureDevice)NativeObject.FromAddress(*(long*)this.Device);
            }
        }

        private static ObservableCollection<VideoCaptureFormat> CreateFormats(NativeVideoCaptureDevice native)
        {
            // Format = i keeps each entry's position in the native list, the same index that
            // CurrentFormat reports.
            return new ObservableCollection<VideoCaptureFormat>(native.Formats.Select((f, i) => new VideoCaptureFormat(f.Name, new Size(f.Width, f.Height), f.FrameRate) { Format = i }));
        }

        private static ObservableCollection<VideoCapturePropertyEntry> CreatePropertyEntries(NativeVideoCaptureDevice native)
        {
            return new ObservableCollection<VideoCapturePropertyEntry>(native.Properties.Select(p => new VideoCapturePropertyEntry(p.Key, p.Value)));
        }

        private void DeviceOnPropertyChanged(string propertyName)
        {
            NativeVideoCaptureDevice native = this.Native;
            // Only these four names are handled; any other name changes nothing.
            if (propertyName == "Formats")
            {
                this.SetProperty(ref this._formats, CreateFormats(native), "Formats");
            }
            else if (propertyName == "PropertyEntries")
            {
                this.SetProperty(ref this._propertyEntries, CreatePropertyEntries(native), "PropertyEntries");
            }
            else if (propertyName == "SelectedFormat")
            {
                this.SetProperty(ref this._selectedFormat, this._formats[native.CurrentFormat], "SelectedFormat");
            }
            else if (propertyName == "IsRunning")
            {
                // A stopped camera delivers no frames, and a started one measures anew.
                this._frameRateMeter.Reset();
                // ActualFrameRate shows 0 until the meter reports a rate for the new run.
                this.ActualFrameRate = 0;
                this.SetProperty(ref this._isRunning, native.IsRunning, "IsRunning");
            }
        }

        /// <summary>
        /// Runs on the capture thread.
        /// </summary>
        private unsafe void DeviceOnFrameCaptured(FrameBlock frame)
        {
            // With a stride of 2560 and a height of 480, this gives 1228800 bytes. Stride, not
            // width, sets the size, so any row padding is copied too.
            int length = frame.Stride * frame.Height;
            // The array is replaced only when the frame size changes; frames of the same size
            // reuse it.
            if (this._frameData1 == null || this._frameData1.Length != length)
            {
                this._frameData1 = new byte[length];
            }

            // The rotation works on the native buffer before the copy, so both the copied array
            // and the RawData passed on below show the rotated frame.
            if (this.MirroringOperation == MirroringOperation.RotationU180)
            {
                RotateU180((byte*)frame.RawData, frame.Width, frame.Height, frame.Stride);
            }

            Marshal.Copy(frame.RawData, this._frameData1, 0, length);
            this.RaiseFrameCaptured(new Size(frame.Width, frame.Height), frame.Stride, this._frameData1, frame.RawData, frame.Timestamp);
            // The next frame fills the other array, so a frame still queued for the UI stays whole.
            Swap(ref this._frameData1, ref this._frameData2);
            // Count gives no value until it has a rate to report; until then ActualFrameRate keeps
            // its previous value.
            double? actualFrameRate = this._frameRateMeter.Count(frame.Timestamp);
            if (actualFrameRate.HasValue)
            {
                this.ActualFrameRate = actualFrameRate.Value;
            }
        }

        /// <summary>
        /// Turns a Bgr32 frame by 180 degrees in place: pixel (x, y) trades with (width - 1 - x,
        /// height - 1 - y).
        /// </summary>
        private static unsafe void RotateU180(byte* pixels, int width, int height, int stride)
        {
            // For a height of 3, (3 + 1) / 2 = 2 rows are visited: row 0 swaps with row 2, and row
            // 1 is the middle row. For a height of 4, rows 0 and 3 swap, then rows 1 and 2, and no
            // row meets itself.
            for (int y = 0; y < (height + 1) / 2; y++)
            {
                // Each pixel is read as one uint, which assumes 4 bytes per pixel.
                uint* top = (uint*)(pixels + y * stride);
                uint* bottom = (uint*)(pixels + (height - 1 - y) * stride);
                // On the middle row, swapping across the full width would undo itself, so only the
                // left half is walked. With a width of 5, pixels 0 and 4 swap, 1 and 3 swap, and 2
                // stays.
                int count = top == bottom ? width / 2 : width;
                for (int x = 0; x < count; x++)
                {
                    uint pixel = top[x];
                    top[x] = bottom[width - 1 - x];
                    bottom[width - 1 - x] = pixel;
                }
            }
        }

        /// <summary>
        /// Safe to call again: released pointers are cleared.
        /// </summary>
        private unsafe void FreeNativeResources()
        {
            // Unregistering before the handle is released keeps a late callback from reading a
            // released device.
            NativeCallbacks.Unregister(ref this._deviceOnPropertyChangedRegistrationToken);
            NativeCallbacks.Unregister(ref this._deviceOnFrameCapturedRegistrationToken);
            NativeCallbacks.Unregister(ref this._deviceOnFrameErrorOccurredRegistrationToken);
            NativeHandle.Release(ref this._device);
        }
    }
}
