using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Draridex.GazeTracking.DataModels
{
    public sealed partial class GazeTrackingLogic
    {
        private CalibrationPointSampler _calibrationPointSampler;
        private Point _calibrationPoint;
        private string _calibrationFileName;

        /// <summary>
        /// Samples the eye positions of the frames that arrive for this point of the calibration
        /// image (front camera pixels) until StopCalibration; only in calibration, one point at a
        /// time.
        /// </summary>
        public void StartCalibration(Point position)
        {
            if ((Mode == GazeTrackingMode.Calibration) && (_calibrationPointSampler == null))
            {
                lock (_trackingLock)
                {
                    _startTime = DateTime.Now;
                    _calibrationPoint = position;
                    _calibrationPointSampler = new CalibrationPointSampler((int)Math.Round(position.X), (int)Math.Round(position.Y));
                }

                IsCalibrating = true;
            }
        }

        /// <summary>
        /// Ends the point (also when none was started); a found point becomes a sample of the
        /// calibration data. Once the samples give a mapping (CalibrationMapping tells how many),
        /// it is used and the data is written to this calibration's file in the video folder.
        /// </summary>
        public void StopCalibration()
        {
            var sampler = _calibrationPointSampler;
            EndCalibrationPoint();
            if ((sampler != null) && sampler.IsFound)
            {
                var samples = _currentCalibrationData.Samples.ToList();
                samples.Add(new CalibrationSample
                {
                    Id = samples.Count,
                    Origin = _calibrationPoint,
                    EnabledX = true,
                    EnabledY = true,
                    Points = sampler.GetPoints(),
                });
                _currentCalibrationData.Samples = samples.ToArray();

                var values = _currentCalibrationData.Samples.Select(ToSampleValues).ToList();
                var mapping = CalibrationMapping.Compute(values);
                if (mapping != null)
                {
                    _currentCalibrationData.EyeCenter = new Point(mapping.EyeCenterX, mapping.EyeCenterY);
                    SetCalibrationMapping(mapping);
                    try
                    {
                        using (var writer = new StreamWriter(_calibrationFileName))
                        {
                            CalibrationFile.Write(writer, mapping.EyeCenterX, mapping.EyeCenterY, values);
                        }
                    }
                    catch (Exception exception) when (IsFileError(exception))
                    {
                        ErrorMessage = String.Format(CultureInfo.CurrentCulture, "The calibration data could not be written to {0}: {1}", _calibrationFileName, exception.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Reads a .calibration file and uses its mapping; a file that cannot be read, or holds too
        /// few samples, leaves no valid calibration and tells why in ErrorMessage.
        /// </summary>
        public void LoadCalibrationData(string fileName)
        {
            try
            {
                double eyeCenterX, eyeCenterY;
                List<CalibrationSampleValues> values;
                using (var reader = new StreamReader(fileName))
                {
                    values = CalibrationFile.Read(reader, out eyeCenterX, out eyeCenterY);
                }

                var mapping = CalibrationMapping.Compute(values);
                if (mapping == null)
                {
                    throw new FormatException("The file holds too few calibration points.");
                }

                _currentCalibrationData = new CalibrationData
                {
                    Samples = values.Select(ToSample).ToArray(),
                    EyeCenter = new Point(eyeCenterX, eyeCenterY),
                };
                SetCalibrationMapping(mapping);
                ErrorMessage = null;
            }
            catch (Exception exception) when (IsFileError(exception) || (exception is FormatException))
            {
                SetCalibrationMapping(null);
                ErrorMessage = String.Format(CultureInfo.CurrentCulture, "The calibration data could not be loaded from {0}: {1}", fileName, exception.Message);
            }
        }

        /// <summary>
        /// Moves the gaze position from now on by the delta (front camera pixels), on top of the
        /// adjustments before; a new calibration starts without adjustment.
        /// </summary>
        public void AdjustGazePosition(Point delta)
        {
            lock (_trackingLock)
            {
                _gazePositionAdjustment += new Vector(delta.X, delta.Y);
            }

            GazePosition = new Point(GazePosition.X + delta.X, GazePosition.Y + delta.Y);
        }

        /// <summary>
        /// Entering calibration: the front camera image of this moment is kept (a copy, as the
        /// channel keeps writing into its own), the marker is built and new calibration data is
        /// started, with its file named by the start time.
        /// </summary>
        private void BeginCalibration()
        {
            var image = FrontCameraChannel.Image;
            _calibrationFrontCameraImage = (image != null) ? image.Clone() : null;
            UpdateCalibrationMarker();
            _currentCalibrationData = new CalibrationData { Samples = new CalibrationSample[0] };
            _calibrationFileName = Path.Combine(VideoFolderName, DateTime.Now.ToString(FileNameTimeFormat, CultureInfo.InvariantCulture) + CalibrationFile.Extension);
        }

        private void EndCalibrationPoint()
        {
            lock (_trackingLock)
            {
                _calibrationPointSampler = null;
            }

            IsCalibrating = false;
            IsCalibrationPointFound = false;
            CalibrationProgress = 0;
        }

        /// <summary>
        /// A red target (ring and cross) on a transparent square of CalibrationMarkerSize pixels
        /// (at least one).
        /// </summary>
        private void UpdateCalibrationMarker()
        {
            var size = Math.Max(CalibrationMarkerSize, 1);
            var pixels = new int[size * size];
            var center = (size - 1) / 2.0;
            var radius = size / 2.0 - 1;
            for (var y = 0; y < size; y++)
            {
                for (var x = 0; x < size; x++)
                {
                    var distance = Math.Sqrt((x - center) * (x - center) + (y - center) * (y - center));
                    if ((Math.Abs(distance - radius) <= 1) || ((distance <= radius) && ((Math.Abs(x - center) <= 0.5) || (Math.Abs(y - center) <= 0.5))))
                    {
                        pixels[y * size + x] = unchecked((int)0xFFFF0000);
                    }
                }
            }

            var marker = new WriteableBitmap(size, size, 96, 96, PixelFormats.Bgra32, null);
            marker.WritePixels(new Int32Rect(0, 0, size, size), pixels, size * 4, 0);
            CalibrationMarker = marker;
        }

        private static CalibrationSampleValues ToSampleValues(CalibrationSample sample)
        {
            return new CalibrationSampleValues
            {
                Id = sample.Id,
                OriginX = sample.Origin.X,
                OriginY = sample.Origin.Y,
                EnabledX = sample.EnabledX,
                EnabledY = sample.EnabledY,
                Points = sample.Points,
            };
        }

        private static CalibrationSample ToSample(CalibrationSampleValues values)
        {
            return new CalibrationSample
            {
                Id = values.Id,
                Origin = new Point(values.OriginX, values.OriginY),
                EnabledX = values.EnabledX,
                EnabledY = values.EnabledY,
                Points = values.Points,
            };
        }
    }
}
