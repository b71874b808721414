/*
 * Adapts a VideoCaptureDevice into a channel target, named and identified by the device and owning
 * it until disposal. Mirroring, formats, selected format and property entries pass straight
 * through to the device. ActualFrameRate is cached locally and reset to 0 when the device stops.
 * Device property changes and frames are re-raised with this target as sender, which VideoChannel
 * listens for.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Gazelle.Clr;

namespace Draridex.Framework
{
    public class VideoChannelTarget : ChannelTarget
    {
        public VideoChannelTarget(VideoCaptureDevice device)
            : base(device.Name, device.Id)
        {
            Device = device;
            // Initial values are copied before subscribing, so changes after this point arrive as
            // events.
            IsRunning = Device.IsRunning;
            ActualFrameRate = Device.ActualFrameRate;

            Device.PropertyChanged += DeviceOnPropertyChanged;
            Device.FrameCaptured += DeviceOnFrameCaptured;
        }

        public event FrameCapturedEventHandler FrameCaptured;

        public MirroringOperation MirroringOperation
        {
            get
            {
                return Device.MirroringOperation;
            }
            set
            {
                Device.MirroringOperation = value;
            }
        }

        public ObservableCollection<VideoCaptureFormat> Formats
        {
            get
            {
                return Device.Formats;
            }
        }

        public VideoCaptureFormat SelectedFormat
        {
            get
            {
                return Device.SelectedFormat;
            }
            set
            {
                Device.SelectedFormat = value;
            }
        }

        public ObservableCollection<VideoCapturePropertyEntry> PropertyEntries
        {
            get
            {
                return Device.PropertyEntries;
            }
        }

        public Double ActualFrameRate
        {
            get
            {
                return _actualFrameRate;
            }
            private set
            {
                SetProperty(ref _actualFrameRate, value, "ActualFrameRate");
            }
        }

        protected override void Dispose(Boolean isDisposing)
        {
            if (!_isDisposed)
            {
                if (isDisposing)
                {
                    // Stops capture and unhooks before disposing the device. Any later call does
                    // nothing because of the flag.
                    IsRunning = false;

                    Device.PropertyChanged -= DeviceOnPropertyChanged;
                    Device.FrameCaptured -= DeviceOnFrameCaptured;
                    Device.Dispose();
                }

                _isDisposed = true;
            }
        }

        protected override void OnIsRunningChanged(Boolean isRunning)
        {
            // Running state flows one way, from target to device.
            Device.IsRunning = isRunning;
        }

        private VideoCaptureDevice Device { get; set; }

        private void DeviceOnPropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            VideoCaptureDevice device = sender as VideoCaptureDevice;
            if (device != null)
            {
                // Only these four names are re-raised. Device changes to Formats or
                // PropertyEntries are not relayed.
                String propertyName = e.PropertyName;
                if (propertyName == "MirroringOperation")
                {
                    RaisePropertyChanged("MirroringOperation");
                }
                else if (propertyName == "SelectedFormat")
                {
                    RaisePropertyChanged("SelectedFormat");
                }
                else if (propertyName == "IsRunning")
                {
                    DeviceOnIsRunningChanged(device.IsRunning);
                }
                else if (propertyName == "ActualFrameRate")
                {
                    DeviceOnActualFrameRateChanged(device.ActualFrameRate);
                }
            }
        }

        private void DeviceOnIsRunningChanged(Boolean isRunning)
        {
            // Only stopping resets the rate. A restart keeps 0 until the device reports a new
            // rate.
            if (!isRunning)
            {
                ActualFrameRate = 0;
            }
        }

        private void DeviceOnFrameCaptured(Object sender, FrameCapturedEventArgs e)
        {
            // Re-raised with this target as sender, which VideoChannel's display handler
            // type-checks.
            FrameCaptured?.Invoke(this, e);
        }

        private void DeviceOnActualFrameRateChanged(Double actualFrameRate)
        {
            ActualFrameRate = actualFrameRate;
        }

        private Boolean _isDisposed;
        private Double _actualFrameRate;
    }
}
