using System;
using System.Globalization;
using System.IO;

namespace Draridex.GazeTracking.DataModels
{
    /// <summary>
    /// Writes the user performance test report of a recording: plain text, fields separated by
    /// tabs, numbers in the invariant culture. A header line names the columns, then one line per
    /// front camera frame: its number (from 0), the time since the recording started in seconds
    /// (Time, when timestamps are recorded) and the gaze position in front camera pixels (GazeX,
    /// GazeY, when gaze positions are recorded; both empty while no gaze position is known).
    /// </summary>
    public sealed class RecordingReportWriter : IDisposable
    {
        private readonly TextWriter _writer;
        private readonly bool _isGazePositionRecordingEnabled;
        private readonly bool _isTimestampRecordingEnabled;
        private long _frameNumber;

        public RecordingReportWriter(TextWriter writer, bool isGazePositionRecordingEnabled, bool isTimestampRecordingEnabled)
        {
            _writer = writer;
            _isGazePositionRecordingEnabled = isGazePositionRecordingEnabled;
            _isTimestampRecordingEnabled = isTimestampRecordingEnabled;
            _writer.WriteLine("Frame" + (_isTimestampRecordingEnabled ? "\tTime" : String.Empty) + (_isGazePositionRecordingEnabled ? "\tGazeX\tGazeY" : String.Empty));
        }

        public void WriteFrame(TimeSpan time, bool isGazePositionValid, double gazeX, double gazeY)
        {
            var culture = CultureInfo.InvariantCulture;
            var line = (_frameNumber++).ToString(culture);
            if (_isTimestampRecordingEnabled)
            {
                line += "\t" + time.TotalSeconds.ToString("0.000", culture);
            }

            if (_isGazePositionRecordingEnabled)
            {
                line += isGazePositionValid ? "\t" + gazeX.ToString("0.0", culture) + "\t" + gazeY.ToString("0.0", culture) : "\t\t";
            }

            _writer.WriteLine(line);
        }

        public void Dispose()
        {
            _writer.Dispose();
        }
    }
}
