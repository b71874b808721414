/*
 * Exposes a gaze tracker's state as change-notifying properties for the views, and owns a pointer
 * to a natively allocated implementation. Camera channels report changes through PropertyChanged
 * handlers, which copy the frames and frame rates into this object's properties. Assigning Mode
 * selects the page to show and the front image to display. During calibration, a separate
 * calibration bitmap replaces the live front-camera frames. LoadSettings and SaveSettings copy the
 * user-adjustable properties to and from a GazeTrackingLogicSettings store. Disposal either runs
 * the full teardown or only frees the native object, depending on whether it is explicit or comes
 * from finalization.
 */
using System;
using System.Security;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using Draridex.Framework;
using System.Windows.Controls;

namespace Draridex.GazeTracking.DataModels
{
    public sealed partial class GazeTrackingLogic : Logic, IDisposable
    {
        #region Private Fields

        private Dispatcher _dispatcher;
        /// <summary>
        /// Natively allocated object. ReleaseImplementation runs its destructor, frees exactly
        /// sizeof(GazeTrackingLogicImplementation) bytes, and then nulls this field, so a second
        /// release does nothing.
        /// </summary>
        private unsafe GazeTrackingLogicImplementation* _implementation;
        private unsafe std.PropertyChangedRegistrationToken* _visageOnPropertyChangedRegistrationToken;
        private VideoChannel _eyeCameraChannel;
        private VideoChannel _frontCameraChannel;
        private AudioChannel _microphoneChannel;
        private string _errorMessage;
        private WriteableBitmap _eyeCameraImage;
        private double _actualEyeCameraFrameRate;
        private WriteableBitmap _frontCameraImage;
        private double _actualFrontCameraFrameRate;
        /// <summary>
        /// Shown as FrontCameraImage while Mode is Calibration, in place of the live front-camera
        /// frame.
        /// </summary>
        private WriteableBitmap _calibrationFrontCameraImage;
        private string _videoFolderName;
        private string _eyeCameraChannelFileNameSuffix;
        private string _frontCameraChannelFileNameSuffix;
        /// <summary>
        /// Assign it only through the Mode setter, because that setter also switches the page and
        /// the front image.
        /// </summary>
        private GazeTrackingMode _mode;
        private Int32Rect _eyeCameraRoi;
        private Color _gazePositionMarkerColor;
        private GazePositionMarkerSizeMode _gazePositionMarkerSizeMode;
        private int _gazePositionMarkerSize;
        private int _gazePositionMarkerSizeGrowingSpeed;
        private bool _isGazePositionRecordingEnabled;
        private bool _isTimestampRecordingEnabled;
        private WriteableBitmap _calibrationMarker;
        private int _calibrationMarkerSize;
        private int _displayIntensityLevel;
        private DateTime _startTime;
        private DateTime _recordingStartTime;
        private bool _isBlinking;
        private bool _isEyePositionValid;
        private Point _eyePosition;
        private Size _pupilSize;
        private double _pupilAngle;
        private bool _isCalibrationValid;
        private Point _gazePosition;
        /// <summary>
        /// A double, unlike the int base size. The size, growing-speed and Fixed-mode setters reset
        /// it to GazePositionMarkerSize.
        /// </summary>
        private double _gazePositionDynamicMarkerSize;
        private bool _isCalibrationPointFound;
        private bool _isCalibrating;
        private CalibrationData _currentCalibrationData;
        private bool _searchCenter;
        private double _calibrationProgress;
        private double _eyeCameraDrawingScale;
        private double _frontCameraDrawingScale;
        private DateTime _previousEyeCameraFrameTime;

        #endregion

        #region Public Properties

        /// <summary>
        /// These properties assign through SetProperty. Its bool result tells whether the value
        /// actually changed, and the Mode and marker setters use it to run their side effects only
        /// on a real change.
        /// </summary>
        public string ErrorMessage
        {
            get { return _errorMessage; }
            private set
            {
                SetProperty(ref _errorMessage, value);
            }
        }

        public WriteableBitmap EyeCameraImage
        {
            get { return _eyeCameraImage; }
            private set
            {
                SetProperty(ref _eyeCameraImage, value);
            }
        }

        public double ActualEyeCameraFrameRate
        {
            get { return _actualEyeCameraFrameRate; }
            private set
            {
                SetProperty(ref _actualEyeCameraFrameRate, value);
            }
        }

        public WriteableBitmap FrontCameraImage
        {
            get { return _frontCameraImage; }
            private set
            {
                SetProperty(ref _frontCameraImage, value);
            }
        }

        public double ActualFrontCameraFrameRate
        {
            get { return _actualFrontCameraFrameRate; }
            private set
            {
                SetProperty(ref _actualFrontCameraFrameRate, value);
            }
        }

        public string VideoFolderName
        {
            get { return _videoFolderName; }
            set
            {
                // Appends a trailing backslash so the stored folder always ends with a separator.
                // For example, "C:\Videos" becomes "C:\Videos\". Null and empty values skip this
                // step.
                if (!String.IsNullOrEmpty(value) && (value[value.Length - 1] != '\\'))
                {
                    value = value + "\\";
                }

                // Directory.Exists returns false for null, empty and missing paths. Any of these
                // falls back to a Gazo subfolder of the user's Videos folder, which is created if
                // needed.
                if (!Directory.Exists(value))
                {
                    value = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos) + "\\Gazo\\";

                    if (!Directory.Exists(value))
                    {
                        Directory.CreateDirectory(value);
                    }
                }

                // The stored value can differ from the one assigned, either by the added separator
                // or by the fallback folder.
                SetProperty(ref _videoFolderName, value);
            }
        }

        public string EyeCameraChannelFileNameSuffix
        {
            get { return _eyeCameraChannelFileNameSuffix; }
            set
            {
                SetProperty(ref _eyeCameraChannelFileNameSuffix, value);
            }
        }

        public string FrontCameraChannelFileNameSuffix
        {
            get { return _frontCameraChannelFileNameSuffix; }
            set
            {
                SetProperty(ref _frontCameraChannelFileNameSuffix, value);
            }
        }

        public GazeTrackingMode Mode
        {
            get { return _mode; }
            set
            {
                // Captured before SetProperty overwrites _mode, so OnModeChanged receives both the
                // old and the new mode.
                var oldMode = _mode;
                if (SetProperty(ref _mode, value))
                {
                    // Runs only when the mode really changes, and in this order: the mode-change
                    // hook, then the page URI, then the front image for the new mode.
                    OnModeChanged(oldMode, value);
                    UpdateCurrentPage();
                    UpdateFrontCameraImage();
                }
            }
        }

        public Int32Rect EyeCameraRoi
        {
            get { return _eyeCameraRoi; }
            set
            {
                SetProperty(ref _eyeCameraRoi, value);
            }
        }

        public Color GazePositionMarkerColor
        {
            get { return _gazePositionMarkerColor; }
            set
            {
                SetProperty(ref _gazePositionMarkerColor, value);
            }
        }

        public GazePositionMarkerSizeMode GazePositionMarkerSizeMode
        {
            get { return _gazePositionMarkerSizeMode; }
            set
            {
                if (SetProperty(ref _gazePositionMarkerSizeMode, value))
                {
                    // Entering Fixed mode snaps the dynamic size back to the base size. Entering
                    // any other mode leaves the current dynamic value as it is.
                    if (GazePositionMarkerSizeMode == GazePositionMarkerSizeMode.Fixed)
                    {
                        GazePositionDynamicMarkerSize = GazePositionMarkerSize;
                    }
                }
            }
        }

        public int GazePositionMarkerSize
        {
            get { return _gazePositionMarkerSize; }
            set
            {
                // Any real change resets the dynamic size, whatever the size mode. For example,
                // changing the size from 20 to 30 sets GazePositionDynamicMarkerSize to 30.0.
                if (SetProperty(ref _gazePositionMarkerSize, value))
                {
                    GazePositionDynamicMarkerSize = GazePositionMarkerSize;
                }
            }
        }

        public int GazePositionMarkerSizeGrowingSpeed
        {
            get { return _gazePositionMarkerSizeGrowingSpeed; }
            set
            {
                // Changing the growing speed also restarts the dynamic size from the base size
                // rather than keeping a grown value.
                if (SetProperty(ref _gazePositionMarkerSizeGrowingSpeed, value))
                {
                    GazePositionDynamicMarkerSize = GazePositionMarkerSize;
                }
            }
        }

        public bool IsGazePositionRecordingEnabled
        {
            get { return _isGazePositionRecordingEnabled; }
            set
            {
                SetProperty(ref _isGazePositionRecordingEnabled, value);
            }
        }

        public bool IsTimestampRecordingEnabled
        {
            get { return _isTimestampRecordingEnabled; }
            set
            {
                SetProperty(ref _isTimestampRecordingEnabled, value);
            }
        }

        public WriteableBitmap CalibrationMarker
        {
            get
            {
                return _calibrationMarker;
            }
            private set
            {
                SetProperty(ref _calibrationMarker, value);
            }
        }

        public int CalibrationMarkerSize
        {
            get
            {
                return _calibrationMarkerSize;
            }
            set
            {
                SetProperty(ref _calibrationMarkerSize, value);
            }
        }

        public int DisplayIntensityLevel
        {
            get
            {
                return _displayIntensityLevel;
            }
            set
            {
                SetProperty(ref _displayIntensityLevel, value);
            }
        }

        public bool IsBlinking
        {
            get { return _isBlinking; }
            private set
            {
                SetProperty(ref _isBlinking, value);
            }
        }

        public bool IsEyePositionValid
        {
            get { return _isEyePositionValid; }
            private set
            {
                SetProperty(ref _isEyePositionValid, value);
            }
        }

        public Point EyePosition
        {
            get { return _eyePosition; }
            private set
            {
                SetProperty(ref _eyePosition, value);
            }
        }

        public Size PupilSize
        {
            get { return _pupilSize; }
            private set
            {
                SetProperty(ref _pupilSize, value);
            }
        }

        public double PupilAngle
        {
            get { return _pupilAngle; }
            private set
            {
                SetProperty(ref _pupilAngle, value);
            }
        }

        public bool IsCalibrationValid
        {
            get { return _isCalibrationValid; }
            private set
            {
                SetProperty(ref _isCalibrationValid, value);
            }
        }

        public Point GazePosition
        {
            get { return _gazePosition; }
            private set
            {
                SetProperty(ref _gazePosition, value);
            }
        }

        public double GazePositionDynamicMarkerSize
        {
            get { return _gazePositionDynamicMarkerSize; }
            private set
            {
                SetProperty(ref _gazePositionDynamicMarkerSize, value);
            }
        }

        public bool IsCalibrationPointFound
        {
            get { return _isCalibrationPointFound; }
            private set
            {
                SetProperty(ref _isCalibrationPointFound, value);
            }
        }

        public bool IsCalibrating
        {
            get { return _isCalibrating; }
            private set
            {
                SetProperty(ref _isCalibrating, value);
            }
        }

        public double CalibrationProgress
        {
            get { return _calibrationProgress; }
            private set
            {
                SetProperty(ref _calibrationProgress, value);
            }
        }

        #endregion

        /// <summary>
        /// The field is nulled inside the outer check, so calling this method again, including from
        /// the finalizer path after an explicit release, changes nothing.
        /// </summary>
        private unsafe void ReleaseImplementation()
        {
            if (Implementation != null)
            {
                var implementation = Implementation;
                if (implementation != null)
                {
                    // The destructor must run before Free, because Free only returns the bytes and
                    // would not clean up anything the object holds.
                    NativeMethods.Destruct(implementation);
                    NativeMethods.Free(implementation, (ulong)sizeof(GazeTrackingLogicImplementation));
                }
                _implementation = null;
            }
        }

        /// <summary>
        /// The settings object is disposed when the using block ends. The setters below keep their
        /// side effects, so the folder may be redirected to the fallback. Because the marker size
        /// mode is set before the size and speed, the dynamic size always ends equal to the loaded
        /// GazePositionMarkerSize.
        /// </summary>
        public sealed override void LoadSettings()
        {
            using (var settings = new GazeTrackingLogicSettings())
            {
                VideoFolderName = settings.VideoFolderName;

                // An empty stored suffix falls back to the channel's Name. This dereferences both
                // channels, so they must be assigned before LoadSettings runs.
                EyeCameraChannelFileNameSuffix = (String.IsNullOrEmpty(settings.EyeCameraChannelFileNameSuffix)) ? EyeCameraChannel.Name : settings.EyeCameraChannelFileNameSuffix;
                FrontCameraChannelFileNameSuffix = (String.IsNullOrEmpty(settings.FrontCameraChannelFileNameSuffix)) ? FrontCameraChannel.Name : settings.FrontCameraChannelFileNameSuffix;

                // Without a selected format there is no frame size to check against, so the stored
                // ROI is skipped and EyeCameraRoi keeps its current value.
                if (EyeCameraChannel.SelectedFormat != null)
                {
                    // The ROI must start at or after the origin, have a positive size and fit
                    // inside the frame. With a 640x480 frame, X=540 and Width=100 reach exactly
                    // 640 and are accepted, while X=600 and Width=100 reach 700 and are rejected.
                    if ((0 <= settings.EyeCameraRoi.X) && (0 <= settings.EyeCameraRoi.Y) &&
                       (0 < settings.EyeCameraRoi.Width) && (0 < settings.EyeCameraRoi.Height) &&
                       ((settings.EyeCameraRoi.Width + settings.EyeCameraRoi.X) <= EyeCameraChannel.SelectedFormat.FrameSize.Width) &&
                       ((settings.EyeCameraRoi.Height + settings.EyeCameraRoi.Y) <= EyeCameraChannel.SelectedFormat.FrameSize.Height))
                    {
                        EyeCameraRoi = settings.EyeCameraRoi;
                    }
                }

                GazePositionMarkerColor = settings.GazePositionMarkerColor;
                GazePositionMarkerSizeMode = settings.GazePositionMarkerSizeMode;
                GazePositionMarkerSize = settings.GazePositionMarkerSize;
                GazePositionMarkerSizeGrowingSpeed = settings.GazePositionMarkerSizeGrowingSpeed;
                IsGazePositionRecordingEnabled = settings.IsGazePositionRecordingEnabled;
                IsTimestampRecordingEnabled = settings.IsTimestampRecordingEnabled;
                // The calibration page's mouse wheel changes it later; SaveSettings keeps that size.
                CalibrationMarkerSize = settings.CalibrationMarkerSize;
                DisplayIntensityLevel = settings.DisplayIntensityLevel;
            }
        }

        /// <summary>
        /// Writes back the current values, including any adjusted by the setters, such as a
        /// fallback video folder or a suffix taken from a channel name.
        /// </summary>
        public sealed override void SaveSettings()
        {
            using (var settings = new GazeTrackingLogicSettings())
            {
                settings.VideoFolderName = VideoFolderName;

                settings.EyeCameraChannelFileNameSuffix = EyeCameraChannelFileNameSuffix;
                settings.FrontCameraChannelFileNameSuffix = FrontCameraChannelFileNameSuffix;

                settings.EyeCameraRoi = EyeCameraRoi;
                settings.GazePositionMarkerColor = GazePositionMarkerColor;
                settings.GazePositionMarkerSizeMode = GazePositionMarkerSizeMode;
                settings.GazePositionMarkerSize = GazePositionMarkerSize;
                settings.GazePositionMarkerSizeGrowingSpeed = GazePositionMarkerSizeGrowingSpeed;
                settings.IsGazePositionRecordingEnabled = IsGazePositionRecordingEnabled;
                settings.IsTimestampRecordingEnabled = IsTimestampRecordingEnabled;
                settings.CalibrationMarkerSize = CalibrationMarkerSize;
                settings.DisplayIntensityLevel = DisplayIntensityLevel;

                // Nothing assigned above persists unless Save is called before the settings object
                // is disposed.
                settings.Save();
            }
        }

        #region Private Properties

        Dispatcher Dispatcher
        {
            get { return _dispatcher; }
        }

        /// <summary>
        /// The native pointer is read-only here. Only ReleaseImplementation clears the backing
        /// field.
        /// </summary>
        unsafe
        GazeTrackingLogicImplementation* Implementation
        {
            get { return _implementation; }
        }

        VideoChannel EyeCameraChannel
        {
            get { return _eyeCameraChannel; }
        }

        VideoChannel FrontCameraChannel
        {
            get { return _frontCameraChannel; }
        }

        AudioChannel MicrophoneChannel
        {
            get { return _microphoneChannel; }
        }
        #endregion

        #region Private Event Handlers

        /// <summary>
        /// Routes each channel notification by property name, using nameof on the channel's
        /// members. The direct cast throws for a sender that is not a VideoChannel. A null sender
        /// passes the cast and is skipped by the null check.
        /// </summary>
        private void EyeCameraChannelOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var channel = (VideoChannel)sender;
            if (channel != null)
            {
                if (e.PropertyName == nameof(channel.SelectedFormat))
                {
                    EyeCameraChannelOnSelectedFormatChanged(channel.SelectedFormat);
                }
                else if (e.PropertyName == nameof(channel.Image))
                {
                    EyeCameraChannelOnImageChanged(channel.Image);
                }
                else if (e.PropertyName == nameof(channel.ActualFrameRate))
                {
                    EyeCameraChannelOnActualFrameRateChanged(channel.ActualFrameRate);
                }
            }
        }

        /// <summary>
        /// Every new eye frame replaces EyeCameraImage regardless of Mode. Front-camera frames, by
        /// contrast, are filtered during calibration.
        /// </summary>
        private void EyeCameraChannelOnImageChanged(WriteableBitmap image)
        {
            EyeCameraImage = image;
        }

        private void EyeCameraChannelOnActualFrameRateChanged(double actualFrameRate)
        {
            ActualEyeCameraFrameRate = actualFrameRate;
        }

        /// <summary>
        /// Same routing as the eye-camera handler, sending the front channel's format, image and
        /// frame-rate changes to the front-camera methods.
        /// </summary>
        private void FrontCameraChannelOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var channel = (VideoChannel)sender;
            if (channel != null)
            {
                if (e.PropertyName == nameof(channel.SelectedFormat))
                {
                    FrontCameraChannelOnSelectedFormatChanged(channel.SelectedFormat);
                }
                else if (e.PropertyName == nameof(channel.Image))
                {
                    FrontCameraChannelOnImageChanged(channel.Image);
                }
                else if (e.PropertyName == nameof(channel.ActualFrameRate))
                {
                    FrontCameraChannelOnActualFrameRateChanged(channel.ActualFrameRate);
                }
            }
        }

        /// <summary>
        /// In Calibration mode, live frames are dropped so that the calibration bitmap stays
        /// visible. When Mode changes, UpdateFrontCameraImage puts the channel's latest frame back.
        /// </summary>
        private void FrontCameraChannelOnImageChanged(WriteableBitmap image)
        {
            if (Mode != GazeTrackingMode.Calibration)
            {
                FrontCameraImage = image;
            }
        }

        private void FrontCameraChannelOnActualFrameRateChanged(double actualFrameRate)
        {
            // The frame rate is always forwarded, even in Calibration mode when the frames
            // themselves are not shown.
            ActualFrontCameraFrameRate = actualFrameRate;
        }

        private void MicrophoneChannelOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {

        }
        #endregion

        /// <summary>
        /// Preview and Recording show the front channel's latest Image, or leave the image
        /// unchanged when the channel is null. Calibration shows the calibration bitmap. Any other
        /// mode leaves FrontCameraImage untouched.
        /// </summary>
        private void UpdateFrontCameraImage()
        {
            switch (Mode)
            {
                case GazeTrackingMode.Preview:
                case GazeTrackingMode.Recording:
                    {
                        var frontCameraChannel = _frontCameraChannel;
                        if (frontCameraChannel != null)
                        {
                            FrontCameraImage = frontCameraChannel.Image;
                        }
                    }
                    break;
                case GazeTrackingMode.Calibration:
                    {
                        FrontCameraImage = _calibrationFrontCameraImage;
                    }
                    break;
            }
        }

        /// <summary>
        /// Sets CurrentPage to a relative pack URI of the view for the mode. Preview and Recording
        /// share one page. A mode with no case here keeps the previous page.
        /// </summary>
        private void UpdateCurrentPage()
        {
            switch (Mode)
            {
                case GazeTrackingMode.Preview:
                case GazeTrackingMode.Recording:
                    {
                        CurrentPage = new Uri("/Draridex.GazeTracking;component/Views/GazeTrackingPage.xaml", UriKind.Relative);
                    }
                    break;
                case GazeTrackingMode.Calibration:
                    {
                        CurrentPage = new Uri("/Draridex.GazeTracking;component/Views/CalibrationPage.xaml", UriKind.Relative);
                    }
                    break;
            }
        }

        /// <summary>
        /// The attribute lets corrupted-state exceptions, such as access violations, be caught
        /// within this method on the .NET Framework. MarshalAs U1 marshals the flag as a single
        /// byte.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // An explicit dispose runs the full teardown in Destroy; the finalizer path only frees
            // the native implementation, since other managed objects may already be finalized.
            if (disposing)
            {
                Destroy();
            }
            else
            {
                ReleaseImplementation();
            }
        }

        /// <summary>
        /// Suppressing finalization after the full teardown keeps the finalizer from reaching the
        /// native-release path a second time.
        /// </summary>
        public sealed override void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
