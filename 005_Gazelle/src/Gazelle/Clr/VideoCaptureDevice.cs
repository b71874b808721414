/*
 * Wraps a native video capture device for managed, bindable use. Name, id, format and property
 * collections, mirroring, running state and measured frame rate are exposed as properties, and
 * captured frames are passed on through the FrameCaptured event. Getters return private fields,
 * but the SelectedFormat and IsRunning setters do not write those fields; they forward the value
 * to native code at an address derived from the device pointer. Disposal turns capture off before
 * releasing native resources.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Windows;
using System.Runtime.Versioning;
using Gazette.ComponentModel;
using std;
namespace Gazelle.Clr
{
    public partial class VideoCaptureDevice : BindableBase, System.IDisposable
    {
        public event FrameCapturedEventHandler FrameCaptured;

        public string Name 
        {
            get
            {
                return this._name;
            }
        }

        public string Id 
        {
            get
            {
                return this._id;
            }
        }

        public MirroringOperation MirroringOperation
        {
            get 
            {
                return this._mirroringOperation;
            }

            set
            {
                this.SetProperty (ref _mirroringOperation, value);
            }
        }

        public ObservableCollection<VideoCaptureFormat> Formats
        {
            get
            {
                return this._formats;
            }
        }

        public unsafe VideoCaptureFormat SelectedFormat 
        {
            get
            {
                return this._selectedFormat;
            }

            set
            {
                // The target address is the 64-bit value read at the device pointer plus a fixed
                // offset; a stored value of 0x1000 with an offset of 8 gives 0x1008. Only the
                // native side changes here, and _selectedFormat keeps its old value.
                NativeMethods.SetCurrentFormat(*(long*)this.Device + GazelleCore.NativeVideoCaptureDevice.CurrentFormatOffset, value.Format);
            }
        }

        public ObservableCollection<VideoCapturePropertyEntry> PropertyEntries {
            get
            {
                return this._propertyEntries;
            }
        }

        public unsafe bool IsRunning
        {
            // U1 marshals the bool as a single byte.
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this._isRunning;
            }

            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                // Uses the same address arithmetic as SelectedFormat, with IsRunningOffset; this
                // setter leaves _isRunning unchanged.
                NativeMethods.SetIsRunning(*(long*)this.Device + GazelleCore.NativeVideoCaptureDevice.IsRunningOffset, value);
            }
        }
        public double ActualFrameRate
        {
            get
            {
                return this._actualFrameRate;
            }

            // Private, so only this class updates the frame rate, through the base class's
            // SetProperty.
            private set
            {
                this.SetProperty(ref _actualFrameRate, value);
            }
        }

        private void Close()
        {
            // The IsRunning setter dereferences the device pointer, so it runs before the native
            // resources are released.
            this.IsRunning = false;

            this.FreeNativeResources();
        }

        private unsafe VideoCaptureDevicePointer* Device
        {
            get
            {
                return this._device;
            }
        }

        private static void Swap<T>(ref T a, ref T b)
        {
            // Exchanges the values through a temporary; with a=1 and b=2, a ends as 2 and b as 1.
            T temporary = a;
            a = b;
            b = temporary;
        }

        private void RaiseFrameCaptured(
            Size frameSize,
            int frameStride,
            byte[] frameData,
            IntPtr frameRawData,
            DateTime timestamp)
        {
            // The null-conditional call reads the event once, so with no subscribers nothing is
            // raised and no event args are built.
            this.FrameCaptured?.Invoke(this, new FrameCapturedEventArgs(
                frameSize,
                frameStride,
                frameData,
                frameRawData,
                timestamp));
        }

        private unsafe void DeviceOnFrameErrorOccurred(
            Core.VideoCaptureDevice* sender,
            Core.VideoCaptureDevice.FrameErrorOccurredEventArgs* e)
        {
        }

        #region IDisposable Members
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // When disposing is false, native resources are freed without first changing the
            // running state.
            if (disposing)
                this.Close();
            else
            {
                this.FreeNativeResources();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            // Keeps the runtime from running this object's finalizer, since cleanup is already
            // done.
            GC.SuppressFinalize(this);
        }
        #endregion

        /// <summary>
        /// Read through Device; the SelectedFormat and IsRunning setters dereference it.
        /// </summary>
        private unsafe VideoCaptureDevicePointer* _device;
        private unsafe PropertyChangedRegistrationToken* _deviceOnPropertyChangedRegistrationToken;
        private unsafe FrameCapturedRegistrationToken* _deviceOnFrameCapturedRegistrationToken;
        private unsafe FrameErrorOccurredRegistrationToken* _deviceOnFrameErrorOccurredRegistrationToken;

        private string _name;
        private string _id;
        private MirroringOperation _mirroringOperation;
        private ObservableCollection<VideoCaptureFormat> _formats;
        private VideoCaptureFormat _selectedFormat;
        private ObservableCollection<VideoCapturePropertyEntry> _propertyEntries;
        private bool _isRunning;
        private double _actualFrameRate;

        private byte[] _frameData1;
        private byte[] _frameData2;
    }
}
