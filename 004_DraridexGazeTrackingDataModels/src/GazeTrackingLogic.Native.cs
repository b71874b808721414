using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media.Imaging;
using Draridex.Framework;

namespace Draridex.GazeTracking.DataModels
{
    public sealed partial class GazeTrackingLogic
    {
        /// <summary>
        /// Must be built on the UI thread of the WPF Application, as its channels are. The cameras
        /// are required; the microphone is optional (None records no audio). Channels are assigned
        /// here, before LoadSettings reads their names.
        /// </summary>
        public GazeTrackingLogic() : base(Resources.GazeTrackingLogicName, Resources.GazeTrackingLogicDescription, CreateThumbnail())
        {
            _dispatcher = Application.Current.Dispatcher;

            _eyeCameraChannel = new VideoChannel(Resources.EyeCameraChannelName, false);
            _frontCameraChannel = new VideoChannel(Resources.FrontCameraChannelName, false);
            _microphoneChannel = new AudioChannel(Resources.MicrophoneChannelName, true);
            Channels.Add(EyeCameraChannel);
            Channels.Add(FrontCameraChannel);
            Channels.Add(MicrophoneChannel);

            EyeCameraChannel.PropertyChanged += EyeCameraChannelOnPropertyChanged;
            FrontCameraChannel.PropertyChanged += FrontCameraChannelOnPropertyChanged;
            MicrophoneChannel.PropertyChanged += MicrophoneChannelOnPropertyChanged;
            // Raised only in Run, on the capture threads.
            EyeCameraChannel.FrameCaptured += EyeCameraChannelOnFrameCaptured;
            FrontCameraChannel.FrameCaptured += FrontCameraChannelOnFrameCaptured;
            MicrophoneChannel.SampleDataReceived += MicrophoneChannelOnSampleDataReceived;
            PropertyChanged += GazeTrackingLogicOnPropertyChanged;

            // PropertyChanged reports only later changes, so the current values are copied.
            EyeCameraChannelOnImageChanged(EyeCameraChannel.Image);
            EyeCameraChannelOnActualFrameRateChanged(EyeCameraChannel.ActualFrameRate);
            FrontCameraChannelOnImageChanged(FrontCameraChannel.Image);
            FrontCameraChannelOnActualFrameRateChanged(FrontCameraChannel.ActualFrameRate);

            unsafe
            {
                _implementation = NativeMethods.Allocate();
                _visageOnPropertyChangedRegistrationToken = NativeMethods.RegisterOnPropertyChanged(_implementation);
            }
        }

        ~GazeTrackingLogic()
        {
            Dispose(false);
        }

        /// <summary>
        /// The thumbnail is a blank placeholder image shipped as a resource of this assembly.
        /// </summary>
        private static BitmapImage CreateThumbnail()
        {
            return new BitmapImage(new Uri("pack://application:,,,/Draridex.GazeTracking.DataModels;component/Images/GazeTrackingLogicThumbnail.png", UriKind.Absolute));
        }

        /// <summary>
        /// The full teardown of Dispose(true); a second call finds nothing left to do.
        /// </summary>
        private unsafe void Destroy()
        {
            // Leaving the mode closes the recording files or ends the calibration.
            Mode = GazeTrackingMode.Tracking;

            PropertyChanged -= GazeTrackingLogicOnPropertyChanged;
            EyeCameraChannel.FrameCaptured -= EyeCameraChannelOnFrameCaptured;
            FrontCameraChannel.FrameCaptured -= FrontCameraChannelOnFrameCaptured;
            MicrophoneChannel.SampleDataReceived -= MicrophoneChannelOnSampleDataReceived;
            EyeCameraChannel.PropertyChanged -= EyeCameraChannelOnPropertyChanged;
            FrontCameraChannel.PropertyChanged -= FrontCameraChannelOnPropertyChanged;
            MicrophoneChannel.PropertyChanged -= MicrophoneChannelOnPropertyChanged;

            if (_visageOnPropertyChangedRegistrationToken != null)
            {
                NativeMethods.UnregisterOnPropertyChanged(_visageOnPropertyChangedRegistrationToken);
                _visageOnPropertyChangedRegistrationToken = null;
            }

            ReleaseImplementation();
        }
    }

    /// <summary>
    /// The logic's native state block (7976 bytes, as ReleaseImplementation frees it). The tracking
    /// itself is managed code here, so the block keeps only the registration of its property
    /// callback.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 7976)]
    internal unsafe struct GazeTrackingLogicImplementation
    {
        public std.PropertyChangedRegistrationToken* OnPropertyChangedRegistration;
    }
}

namespace std
{
    /// <summary>
    /// The registration token of the native implementation's property callback.
    /// </summary>
    internal unsafe struct PropertyChangedRegistrationToken
    {
        public Draridex.GazeTracking.DataModels.GazeTrackingLogicImplementation* Owner;
    }
}

/// <summary>
/// Allocation, destruction and freeing of the logic's native blocks, in native memory.
/// </summary>
internal static unsafe class NativeMethods
{
    internal static Draridex.GazeTracking.DataModels.GazeTrackingLogicImplementation* Allocate()
    {
        return (Draridex.GazeTracking.DataModels.GazeTrackingLogicImplementation*)NativeMemory.AllocZeroed((nuint)sizeof(Draridex.GazeTracking.DataModels.GazeTrackingLogicImplementation));
    }

    internal static std.PropertyChangedRegistrationToken* RegisterOnPropertyChanged(Draridex.GazeTracking.DataModels.GazeTrackingLogicImplementation* implementation)
    {
        var token = (std.PropertyChangedRegistrationToken*)NativeMemory.AllocZeroed((nuint)sizeof(std.PropertyChangedRegistrationToken));
        token->Owner = implementation;
        implementation->OnPropertyChangedRegistration = token;
        return token;
    }

    internal static void UnregisterOnPropertyChanged(std.PropertyChangedRegistrationToken* token)
    {
        token->Owner->OnPropertyChangedRegistration = null;
        NativeMemory.Free(token);
    }

    /// <summary>
    /// The destructor: a registration still held (the finalizer's path) is released with it.
    /// </summary>
    internal static void Destruct(Draridex.GazeTracking.DataModels.GazeTrackingLogicImplementation* implementation)
    {
        if (implementation->OnPropertyChangedRegistration != null)
        {
            UnregisterOnPropertyChanged(implementation->OnPropertyChangedRegistration);
        }
    }

    internal static void Free(void* pointer, ulong size)
    {
        NativeMemory.Clear(pointer, (nuint)size);
        NativeMemory.Free(pointer);
    }
}
