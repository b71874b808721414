/*
 * Saves gaze calibration data as text and reads it back in the line format shown below. Write
 * emits the header, the eye centre, and then each sample with its point lines. Read checks the
 * header, reads the eye centre, and then reads Sample records until the input ends, taking exactly
 * the announced number of point lines after each one. ReadFields checks each line, and ParseInt
 * and ParseDouble turn each bad number into a FormatException, so a caller catches a single
 * exception type for any malformed file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Draridex.GazeTracking.DataModels
{
    /// <summary>
    /// Reads and writes .calibration files: plain text, one record a line, fields separated by
    /// spaces, numbers in the invariant culture:
    /// <code>
    /// Draridex Calibration 1
    /// EyeCenter &lt;x&gt; &lt;y&gt;
    /// Sample &lt;id&gt; &lt;originX&gt; &lt;originY&gt; &lt;enabledX 0|1&gt; &lt;enabledY 0|1&gt; &lt;point count&gt;
    /// &lt;time&gt; &lt;xEye&gt; &lt;yEye&gt; &lt;xScreen&gt; &lt;yScreen&gt;   (point count lines after each Sample line)
    /// </code>
    /// </summary>
    public static class CalibrationFile
    {
        public const string Extension = ".calibration";
        private const string Header = "Draridex Calibration 1";

        public static void Write(TextWriter writer, double eyeCenterX, double eyeCenterY, IList<CalibrationSampleValues> samples)
        {
            var culture = CultureInfo.InvariantCulture;
            writer.WriteLine(Header);
            // The "R" round-trip format makes Read's ParseDouble return exactly the double that
            // was written.
            writer.WriteLine(String.Format(culture, "EyeCenter {0:R} {1:R}", eyeCenterX, eyeCenterY));
            foreach (var sample in samples)
            {
                writer.WriteLine(String.Format(culture, "Sample {0} {1:R} {2:R} {3} {4} {5}", sample.Id, sample.OriginX, sample.OriginY,
                    sample.EnabledX ? 1 : 0, sample.EnabledY ? 1 : 0, sample.Points.Length));
                foreach (var point in sample.Points)
                {
                    // Point fields are written without "R" because Read parses them as integers.
                    writer.WriteLine(String.Format(culture, "{0} {1} {2} {3} {4}", point.Time, point.XEye, point.YEye, point.XScreen, point.YScreen));
                }
            }
        }

        /// <summary>
        /// Throws a FormatException for anything that is not such a file.
        /// </summary>
        public static List<CalibrationSampleValues> Read(TextReader reader, out double eyeCenterX, out double eyeCenterY)
        {
            // An empty reader returns null here, which also fails the comparison, so empty input
            // throws the same FormatException.
            if (reader.ReadLine() != Header)
            {
                throw new FormatException("This is not a calibration data file.");
            }

            var fields = ReadFields(reader, "EyeCenter", 3);
            eyeCenterX = ParseDouble(fields[1]);
            eyeCenterY = ParseDouble(fields[2]);
            var samples = new List<CalibrationSampleValues>();
            // The loop ends only where a Sample line would begin. If input ends anywhere else,
            // such as partway through a sample's points, ReadFields throws.
            while ((fields = ReadFields(reader, "Sample", 7)) != null)
            {
                var pointCount = ParseInt(fields[6]);
                // A negative count is rejected before the array is created. A count of zero gives
                // a sample with no points.
                if (pointCount < 0)
                {
                    throw new FormatException("The calibration data file holds a bad point count: " + fields[6] + ".");
                }

                var points = new CalibrationSamplePoint[pointCount];
                for (var i = 0; i < points.Length; i++)
                {
                    // A null keyword means point lines are checked only for having five fields.
                    var values = ReadFields(reader, null, 5);
                    points[i] = new CalibrationSamplePoint
                    {
                        Time = ParseInt(values[0]),
                        XEye = ParseInt(values[1]),
                        YEye = ParseInt(values[2]),
                        XScreen = ParseInt(values[3]),
                        YScreen = ParseInt(values[4]),
                    };
                }

                samples.Add(new CalibrationSampleValues
                {
                    Id = ParseInt(fields[1]),
                    OriginX = ParseDouble(fields[2]),
                    OriginY = ParseDouble(fields[3]),
                    EnabledX = ParseInt(fields[4]) != 0,
                    EnabledY = ParseInt(fields[5]) != 0,
                    Points = points,
                });
            }

            return samples;
        }

        /// <summary>
        /// Returns the next line's fields (the first being the keyword, when one is given), or null
        /// at the end of a file where a Sample line may end it.
        /// </summary>
        private static string[] ReadFields(TextReader reader, string keyword, int count)
        {
            var line = reader.ReadLine();
            // A missing line counts as the regular end only where a Sample line could start. At an
            // EyeCenter or point position, the null becomes an empty field list, which fails the
            // count check.
            if ((line == null) && (keyword == "Sample"))
            {
                return null;
            }

            // Null separators split on any whitespace, and RemoveEmptyEntries drops empty runs, so
            // tabs or doubled spaces still give the right field count. A blank line, even a
            // trailing one after the last sample, yields zero fields and throws.
            var fields = (line ?? String.Empty).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if ((fields.Length != count) || ((keyword != null) && (fields[0] != keyword)))
            {
                throw new FormatException("The calibration data file is damaged: " + (line ?? "it ends too early") + ".");
            }

            return fields;
        }

        private static int ParseInt(string text)
        {
            int value;
            // Integer style allows surrounding whitespace and a sign but not decimals, so "1.5" or
            // a value beyond the Int32 range throws.
            if (!Int32.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
            {
                throw new FormatException("The calibration data file holds a bad number: " + text + ".");
            }

            return value;
        }

        private static double ParseDouble(string text)
        {
            double value;
            if (!Double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                throw new FormatException("The calibration data file holds a bad number: " + text + ".");
            }

            return value;
        }
    }
}
