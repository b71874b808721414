using System;
using System.Collections.ObjectModel;
using Gazette.ComponentModel;
using GazelleCore;

namespace Gazelle.Clr
{
    /// <summary>
    /// Lists the machine's cameras as new device objects, which stay valid after this enumerator is
    /// disposed; whoever takes a device disposes it.
    /// </summary>
    public class VideoCaptureDeviceEnumerator : BindableBase, IDisposable
    {
        public VideoCaptureDeviceEnumerator()
        {
            CaptureDevices = new ObservableCollection<VideoCaptureDevice>();
            foreach (NativeVideoCaptureDevice native in NativeVideoCaptureDevice.Enumerate())
            {
                CaptureDevices.Add(new VideoCaptureDevice(native.Address));
                // The device keeps its own reference.
                native.Release();
            }
        }

        public ObservableCollection<VideoCaptureDevice> CaptureDevices { get; }
    }
}
