using System;
using System.Globalization;
using System.IO;
using System.Windows;
using Draridex.Framework;
using Gazelle.Clr;
using NAudio.Wave;

namespace Draridex.GazeTracking.DataModels
{
    public sealed partial class GazeTrackingLogic
    {
        /// <summary>
        /// The extension of the videos that GazelleCore.VideoFileWriter writes.
        /// </summary>
        private const string VideoFileExtension = ".gzv";
        private const string AudioFileExtension = ".wav";
        private const string ReportFileNameSuffix = "_Report.txt";

        /// <summary>
        /// Recordings and calibrations are named by their start time in this format.
        /// </summary>
        private const string FileNameTimeFormat = "yyyyMMdd_HHmmss";

        /// <summary>
        /// Guards the recording files, which the capture threads write and the dispatcher's thread
        /// opens and closes; a closed file is null.
        /// </summary>
        private readonly object _recordingLock = new object();
        private GazelleCore.VideoFileWriter _eyeCameraVideoWriter;
        private GazelleCore.VideoFileWriter _frontCameraVideoWriter;
        private RecordingReportWriter _reportWriter;
        private string _microphoneFileName;
        private WaveFileWriter _microphoneWaveWriter;

        /// <summary>
        /// Opens, in the video folder, the eye and front camera videos and the report, named by the
        /// start time (and the channels' file name suffixes); the microphone's WAV file, when its
        /// channel has a target, opens with the first samples, which tell their format.
        /// </summary>
        private void StartRecording()
        {
            _recordingStartTime = DateTime.Now;
            var name = Path.Combine(VideoFolderName, _recordingStartTime.ToString(FileNameTimeFormat, CultureInfo.InvariantCulture));
            var what = "eye camera video";
            try
            {
                lock (_recordingLock)
                {
                    _eyeCameraVideoWriter = CreateVideoFileWriter(name + "_" + EyeCameraChannelFileNameSuffix + VideoFileExtension, EyeCameraChannel);
                    what = "front camera video";
                    _frontCameraVideoWriter = CreateVideoFileWriter(name + "_" + FrontCameraChannelFileNameSuffix + VideoFileExtension, FrontCameraChannel);
                    what = "report";
                    _reportWriter = new RecordingReportWriter(new StreamWriter(name + ReportFileNameSuffix), IsGazePositionRecordingEnabled, IsTimestampRecordingEnabled);
                    _microphoneFileName = ((MicrophoneChannel.Target != null) && !MicrophoneChannel.IsTargetNone) ? name + "_" + MicrophoneChannel.Name + AudioFileExtension : null;
                }

                ErrorMessage = null;
            }
            catch (Exception exception) when (IsFileError(exception))
            {
                OnRecordingFileError(what, exception);
            }
        }

        private void StopRecording()
        {
            Exception error;
            lock (_recordingLock)
            {
                error = CloseRecordingFiles();
            }

            if (error != null)
            {
                ErrorMessage = String.Format(CultureInfo.CurrentCulture, "The recording could not be completed: {0}", error.Message);
            }
        }

        /// <summary>
        /// The frame size and rate are the selected format's (the image's size without one).
        /// </summary>
        private static GazelleCore.VideoFileWriter CreateVideoFileWriter(string fileName, VideoChannel channel)
        {
            var format = channel.SelectedFormat;
            var frameSize = (format != null) ? format.FrameSize : new Size(channel.Image.PixelWidth, channel.Image.PixelHeight);
            var frameRate = ((format != null) && (0 < format.FrameRate)) ? format.FrameRate : channel.ActualFrameRate;
            return new GazelleCore.VideoFileWriter(fileName, (int)frameSize.Width, (int)frameSize.Height, frameRate);
        }

        /// <summary>
        /// Runs on the front camera's capture thread: the frame and its report line, with the last
        /// gaze position of the eye camera.
        /// </summary>
        private void FrontCameraChannelOnFrameCaptured(object sender, FrameCapturedEventArgs e)
        {
            bool isGazePositionValid;
            Point gazePosition;
            lock (_trackingLock)
            {
                isGazePositionValid = _isLastGazePositionValid;
                gazePosition = _lastGazePosition;
            }

            WriteRecording("front camera video", () => _frontCameraVideoWriter?.WriteFrame(e.FrameData, e.FrameStride, e.Timestamp));
            WriteRecording("report", () => _reportWriter?.WriteFrame(DateTime.Now - _recordingStartTime, isGazePositionValid, gazePosition.X, gazePosition.Y));
        }

        /// <summary>
        /// Runs on the microphone's capture thread; the samples are interleaved IEEE floats.
        /// </summary>
        private void MicrophoneChannelOnSampleDataReceived(object sender, AudioSampleDataEventArgs e)
        {
            WriteRecording("microphone audio", () =>
            {
                if (_microphoneFileName != null)
                {
                    if (_microphoneWaveWriter == null)
                    {
                        _microphoneWaveWriter = new WaveFileWriter(_microphoneFileName, WaveFormat.CreateIeeeFloatWaveFormat(e.SamplingRate, e.ChannelCount));
                    }

                    _microphoneWaveWriter.WriteSamples(e.Samples, 0, e.Samples.Length);
                }
            });
        }

        /// <summary>
        /// A write that fails closes every file and stops the recording.
        /// </summary>
        private void WriteRecording(string what, Action write)
        {
            lock (_recordingLock)
            {
                try
                {
                    write();
                }
                catch (Exception exception) when (IsFileError(exception))
                {
                    OnRecordingFileError(what, exception);
                }
            }
        }

        /// <summary>
        /// Closes the files at once; the message and the return to tracking follow on the
        /// dispatcher's thread.
        /// </summary>
        private void OnRecordingFileError(string what, Exception exception)
        {
            lock (_recordingLock)
            {
                CloseRecordingFiles();
            }

            Dispatcher.BeginInvoke(new Action(() =>
            {
                ErrorMessage = String.Format(CultureInfo.CurrentCulture, "The recording stopped, the {0} could not be written: {1}", what, exception.Message);
                if (Mode == GazeTrackingMode.Recording)
                {
                    Mode = GazeTrackingMode.Tracking;
                }
            }));
        }

        /// <summary>
        /// Call with _recordingLock held; returns the first error of closing.
        /// </summary>
        private Exception CloseRecordingFiles()
        {
            Exception error = null;
            foreach (var file in new IDisposable[] { _eyeCameraVideoWriter, _frontCameraVideoWriter, _reportWriter, _microphoneWaveWriter })
            {
                try
                {
                    file?.Dispose();
                }
                catch (Exception exception) when (IsFileError(exception))
                {
                    error = error ?? exception;
                }
            }

            _eyeCameraVideoWriter = null;
            _frontCameraVideoWriter = null;
            _reportWriter = null;
            _microphoneFileName = null;
            _microphoneWaveWriter = null;
            return error;
        }

        /// <summary>
        /// What a file that cannot be created or written throws (a bad name, a full or missing
        /// disk, no access, or a frame the writer does not take).
        /// </summary>
        private static bool IsFileError(Exception exception)
        {
            return (exception is IOException) || (exception is UnauthorizedAccessException) || (exception is ArgumentException) || (exception is NotSupportedException);
        }
    }
}
