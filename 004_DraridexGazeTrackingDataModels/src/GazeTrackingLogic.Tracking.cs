using System;
using System.ComponentModel;
using System.Windows;
using Draridex.Framework;
using Gazelle.Clr;

namespace Draridex.GazeTracking.DataModels
{
    public sealed partial class GazeTrackingLogic
    {
        /// <summary>
        /// Guards what the eye camera's capture thread shares with the others: the calibration point
        /// being sampled, the mapping, the gaze adjustment, the last gaze position and the dynamic
        /// marker size rule.
        /// </summary>
        private readonly object _trackingLock = new object();
        private readonly GazeMarkerSizer _gazeMarkerSizer = new GazeMarkerSizer();
        private CalibrationMapping _calibrationMapping;
        private Size _calibrationFrontCameraFrameSize;
        private Vector _gazePositionAdjustment;
        private bool _isLastGazePositionValid;
        private Point _lastGazePosition;

        /// <summary>
        /// Run starts tracking on the tracking page; leaving Run (the plug-in's Back sets
        /// Terminated) ends a recording or a calibration. The channels get the status first, so
        /// frames stop before the files close.
        /// </summary>
        protected override void OnStatusChanged()
        {
            base.OnStatusChanged();

            Mode = GazeTrackingMode.Tracking;
            if (Status == LogicStatus.Run)
            {
                UpdateCurrentPage();
            }
        }

        private void OnModeChanged(GazeTrackingMode oldMode, GazeTrackingMode newMode)
        {
            if (oldMode == GazeTrackingMode.Recording)
            {
                StopRecording();
            }
            else if (oldMode == GazeTrackingMode.Calibration)
            {
                EndCalibrationPoint();
            }

            if (newMode == GazeTrackingMode.Calibration)
            {
                BeginCalibration();
            }
            else if (newMode == GazeTrackingMode.Recording)
            {
                StartRecording();
            }
        }

        /// <summary>
        /// Without a format the frame size is unknown and the region is kept, as in LoadSettings;
        /// a region that does not fit the new frame by LoadSettings' rule is cleared, so the search
        /// covers the whole frame.
        /// </summary>
        private void EyeCameraChannelOnSelectedFormatChanged(VideoCaptureFormat selectedFormat)
        {
            if (selectedFormat != null)
            {
                var roi = EyeCameraRoi;
                if (!((0 <= roi.X) && (0 <= roi.Y) && (0 < roi.Width) && (0 < roi.Height) &&
                      ((roi.Width + roi.X) <= selectedFormat.FrameSize.Width) &&
                      ((roi.Height + roi.Y) <= selectedFormat.FrameSize.Height)))
                {
                    EyeCameraRoi = Int32Rect.Empty;
                }
            }
        }

        /// <summary>
        /// Gaze positions are pixels of the front camera frame size the calibration was made or
        /// loaded with; another frame size makes the calibration invalid until the user calibrates
        /// again or loads one.
        /// </summary>
        private void FrontCameraChannelOnSelectedFormatChanged(VideoCaptureFormat selectedFormat)
        {
            if ((selectedFormat != null) && (_calibrationMapping != null) && (selectedFormat.FrameSize != _calibrationFrontCameraFrameSize))
            {
                SetCalibrationMapping(null);
            }
        }

        private void GazeTrackingLogicOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(CalibrationMarkerSize):
                    if (Mode == GazeTrackingMode.Calibration)
                    {
                        UpdateCalibrationMarker();
                    }
                    break;
                case nameof(GazePositionMarkerSizeMode):
                case nameof(GazePositionMarkerSize):
                case nameof(GazePositionMarkerSizeGrowingSpeed):
                    // Their setters restart the drawn size from the configured size, so the rule
                    // restarts too.
                    lock (_trackingLock)
                    {
                        _gazeMarkerSizer.Restart();
                    }
                    break;
            }
        }

        /// <summary>
        /// Runs on the eye camera's capture thread: searches the pupil, samples a calibration point,
        /// maps the gaze and records the frame; the properties the views read are set on the
        /// dispatcher's thread.
        /// </summary>
        private void EyeCameraChannelOnFrameCaptured(object sender, FrameCapturedEventArgs e)
        {
            var roi = EyeCameraRoi;
            var pupil = PupilSearch.Find(e.FrameData, (int)e.FrameSize.Width, (int)e.FrameSize.Height, e.FrameStride, roi.X, roi.Y, roi.Width, roi.Height);
            var now = DateTime.Now;
            var isGazePositionValid = false;
            var gazePosition = new Point();
            double markerSize = GazePositionMarkerSize;
            CalibrationPointSampler sampler;
            double calibrationProgress = 0;
            var isCalibrationPointFound = false;
            lock (_trackingLock)
            {
                sampler = _calibrationPointSampler;
                if (pupil != null)
                {
                    if (sampler != null)
                    {
                        sampler.Add((int)(now - _startTime).TotalMilliseconds, pupil.X, pupil.Y);
                        calibrationProgress = sampler.Progress;
                        isCalibrationPointFound = sampler.IsFound;
                    }

                    if (_calibrationMapping != null)
                    {
                        double x, y;
                        _calibrationMapping.Map(pupil.X, pupil.Y, out x, out y);
                        gazePosition = new Point(x, y) + _gazePositionAdjustment;
                        isGazePositionValid = true;
                        if (GazePositionMarkerSizeMode == GazePositionMarkerSizeMode.Dynamic)
                        {
                            markerSize = _gazeMarkerSizer.Update(gazePosition.X, gazePosition.Y, (now - _previousEyeCameraFrameTime).TotalSeconds,
                                GazePositionMarkerSize, GazePositionMarkerSizeGrowingSpeed);
                        }
                    }
                }

                _isLastGazePositionValid = isGazePositionValid;
                _lastGazePosition = gazePosition;
                _previousEyeCameraFrameTime = now;
            }

            WriteRecording("eye camera video", () => _eyeCameraVideoWriter?.WriteFrame(e.FrameData, e.FrameStride, e.Timestamp));

            Dispatcher.BeginInvoke(new Action(() =>
            {
                IsBlinking = pupil == null;
                IsEyePositionValid = pupil != null;
                if (pupil != null)
                {
                    EyePosition = new Point(pupil.X, pupil.Y);
                    PupilSize = new Size(pupil.Width, pupil.Height);
                    PupilAngle = pupil.Angle;
                }

                if (isGazePositionValid)
                {
                    GazePosition = gazePosition;
                    if (GazePositionMarkerSizeMode == GazePositionMarkerSizeMode.Dynamic)
                    {
                        GazePositionDynamicMarkerSize = markerSize;
                    }
                }

                // A point ended meanwhile keeps the reset values.
                if ((sampler != null) && (sampler == _calibrationPointSampler))
                {
                    CalibrationProgress = calibrationProgress;
                    IsCalibrationPointFound = isCalibrationPointFound;
                }
            }));
        }

        /// <summary>
        /// Runs on the dispatcher's thread. A new mapping (or none) starts without adjustment.
        /// </summary>
        private void SetCalibrationMapping(CalibrationMapping mapping)
        {
            lock (_trackingLock)
            {
                _calibrationMapping = mapping;
                _gazePositionAdjustment = new Vector();
                _gazeMarkerSizer.Restart();
            }

            var selectedFormat = FrontCameraChannel.SelectedFormat;
            _calibrationFrontCameraFrameSize = (selectedFormat != null) ? selectedFormat.FrameSize : Size.Empty;
            IsCalibrationValid = mapping != null;
        }
    }
}
