/*
 * Tests the gaze-tracking data models with inputs whose answers are known in advance. PupilSearch
 * gets drawn frames with dark ellipses. CalibrationMapping and CalibrationFile get grids of
 * samples built from exact eye-to-screen relations. CalibrationPointSampler gets sequences of
 * steady and moved eye positions. The tests also check RecordingReportWriter's column layout and
 * GazeMarkerSizer's growth and reset.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Draridex.GazeTracking.DataModels;
using Xunit;

namespace Draridex.Tests
{
    public class GazeTrackingTests
    {
        /// <summary>
        /// A Bgr32 frame of 160 by 120 pixels with a stride of 640 bytes and no row padding.
        /// </summary>
        private const int Width = 160, Height = 120, Stride = Width * 4;

        // A light Bgr32 frame with dark filled ellipses (centre, semi-axes, angle in degrees).
        private static byte[] Frame(params (double X, double Y, double A, double B, double Angle)[] ellipses)
        {
            var data = new byte[Stride * Height];
            for (var y = 0; y < Height; y++)
            {
                for (var x = 0; x < Width; x++)
                {
                    // The background varies between 200 and 210 (the mod 11 gives 0 to 10), so it
                    // is light but not uniform; ellipse pixels are 20.
                    var value = (byte)(200 + (x * 7 + y * 13) % 11);
                    foreach (var e in ellipses)
                    {
                        // The pixel centre is offset from the ellipse centre and turned by minus
                        // the angle into the ellipse's own axes. The pixel is inside when u
                        // squared plus v squared is at most 1.
                        double t = e.Angle * Math.PI / 180, dx = x + 0.5 - e.X, dy = y + 0.5 - e.Y;
                        double u = (dx * Math.Cos(t) + dy * Math.Sin(t)) / e.A, v = (-dx * Math.Sin(t) + dy * Math.Cos(t)) / e.B;
                        if (u * u + v * v <= 1) value = 20;
                    }

                    // Blue, green and red get the same value; the fourth byte stays 0.
                    data[y * Stride + x * 4] = data[y * Stride + x * 4 + 1] = data[y * Stride + x * 4 + 2] = value;
                }
            }

            return data;
        }

        [Fact]
        public void PupilSearchFindsTheDarkEllipseInsideTheRoiOrTheWholeFrame()
        {
            var frame = Frame((40, 50, 12, 7, 30), (120, 60, 20, 14, -50));

            // The ellipse at (40, 50) lies in this region and the one at (120, 60) does not, so
            // only the first can be found.
            var inside = PupilSearch.Find(frame, Width, Height, Stride, 10, 20, 70, 70);
            Assert.Equal(40, inside.X, 0);
            Assert.Equal(50, inside.Y, 0);
            // The expected sizes are full axes: 2 * 12 = 24 wide and 2 * 7 = 14 high, at the drawn
            // 30 degrees.
            Assert.InRange(inside.Width, 23, 25);
            Assert.InRange(inside.Height, 13, 15);
            Assert.InRange(inside.Angle, 28, 32);

            // Empty ROI: the whole frame, where the larger ellipse wins.
            var whole = PupilSearch.Find(frame, Width, Height, Stride, 0, 0, 0, 0);
            // Over the whole frame, the 20 by 14 ellipse outweighs the 12 by 7 one.
            Assert.Equal(120, whole.X, 0);
            Assert.InRange(whole.Angle, -52, -48);

            // A frame with no ellipse gives null, and so does a region in the background corner.
            Assert.Null(PupilSearch.Find(Frame(), Width, Height, Stride, 0, 0, 0, 0));
            Assert.Null(PupilSearch.Find(frame, Width, Height, Stride, 0, 0, 20, 20));
        }

        private static CalibrationSampleValues Sample(int id, double eyeX, double eyeY, double originX, double originY, bool enabled = true)
        {
            // Three points 33 apart in time, all with the same eye and screen position; the
            // coordinates are truncated to int.
            var points = Enumerable.Range(0, 3).Select(i => new CalibrationSamplePoint
            {
                Time = i * 33, XEye = (int)eyeX, YEye = (int)eyeY, XScreen = (int)originX, YScreen = (int)originY
            }).ToArray();
            return new CalibrationSampleValues { Id = id, OriginX = originX, OriginY = originY, EnabledX = enabled, EnabledY = enabled, Points = points };
        }

        private static List<CalibrationSampleValues> Grid(Func<double, double, (double, double)> relation)
        {
            var samples = new List<CalibrationSampleValues>();
            // A 3 by 3 grid with eye x of 280, 320 and 360 and eye y of 200, 240 and 280, numbered
            // 0 to 8 row by row.
            foreach (var eyeY in new[] { 200, 240, 280 })
            {
                foreach (var eyeX in new[] { 280, 320, 360 })
                {
                    var (x, y) = relation(eyeX, eyeY);
                    samples.Add(Sample(samples.Count, eyeX, eyeY, x, y));
                }
            }

            return samples;
        }

        [Fact]
        public void CalibrationMappingFitsLinearAndQuadraticRelationsFromEnoughEnabledSamples()
        {
            double x, y;
            // Take(4) keeps the first row plus (280, 240), which is enough for an affine fit.
            // Map(300, 250) gives 4 * 300 - 900 = 300 and -3 * 250 + 1000 = 250.
            var linear = CalibrationMapping.Compute(Grid((ex, ey) => (4 * ex - 900, -3 * ey + 1000)).Take(4).ToList());
            linear.Map(300, 250, out x, out y);
            Assert.Equal(300, x, 6);
            Assert.Equal(250, y, 6);

            Func<double, double, (double, double)> quadratic = (ex, ey) => (0.01 * ex * ex - 2 * ex + 0.5 * ey, 0.02 * ex * ey - 3 * ey);
            var samples = Grid(quadratic);
            // A disabled sample (a bad point) is left out of the fit.
            samples.Add(Sample(9, 300, 300, 5000, -5000, enabled: false));
            CalibrationMapping.Compute(samples).Map(300, 260, out x, out y);
            // quadratic(300, 260) gives 900 - 600 + 130 = 430 and 1560 - 780 = 780. An exact match
            // needs the fit to include the squared and cross terms.
            var (expectedX, expectedY) = quadratic(300, 260);
            Assert.Equal(expectedX, x, 6);
            Assert.Equal(expectedY, y, 6);

            // Two enabled samples plus the disabled one leave too few for a mapping.
            Assert.Null(CalibrationMapping.Compute(samples.Take(2).Append(samples[9]).ToList()));
            // Three points on a line determine no affine mapping.
            Assert.Null(CalibrationMapping.Compute(samples.Take(3).ToList()));

            // Two rows of three with a pixel of eye noise leave the second-order terms to the noise.
            var eyes = new[] { (271, 199), (320, 201), (369, 200), (270, 281), (321, 279), (370, 280) };
            // The screen positions follow x = 4 * eye x - 960 and y = 3.5 * eye y - 600 on the
            // noise-free eye grid, so (320, 240) maps ideally to (4 * 320 - 960, 3.5 * 240 - 600)
            // = (320, 240). The bounds allow 10 pixels of error from the noise.
            var rows = eyes.Select((e, i) => Sample(i, e.Item1, e.Item2, 4 * (270 + i % 3 * 50) - 960, 3.5 * (200 + i / 3 * 80) - 600)).ToList();
            CalibrationMapping.Compute(rows).Map(320, 240, out x, out y);
            Assert.InRange(x, 310, 330);
            Assert.InRange(y, 230, 250);
        }

        [Fact]
        public void CalibrationFileIsReadBackAsWrittenAndRejectsOtherText()
        {
            var samples = Grid((ex, ey) => (ex * 1.5, ey * 0.25));
            // Clearing only EnabledY on one sample checks that the two flags are written and read
            // separately.
            samples[2].EnabledY = false;
            var writer = new StringWriter();
            // Fractional centre values check that decimals survive the text round trip.
            CalibrationFile.Write(writer, 320.5, 240.25, samples);

            var read = CalibrationFile.Read(new StringReader(writer.ToString()), out var centerX, out var centerY);

            Assert.Equal((320.5, 240.25), (centerX, centerY));
            Assert.Equal(samples.Select(s => (s.Id, s.OriginX, s.OriginY, s.EnabledX, s.EnabledY)), read.Select(s => (s.Id, s.OriginX, s.OriginY, s.EnabledX, s.EnabledY)));
            Assert.Equal(samples.SelectMany(s => s.Points).Select(p => (p.Time, p.XEye, p.YEye, p.XScreen, p.YScreen)),
                read.SelectMany(s => s.Points).Select(p => (p.Time, p.XEye, p.YEye, p.XScreen, p.YScreen)));
            // Only the first five lines are kept, cutting the file short.
            var truncated = string.Join("\n", writer.ToString().Split('\n').Take(5));
            Assert.Throws<FormatException>(() => CalibrationFile.Read(new StringReader(truncated), out centerX, out centerY));
            Assert.Throws<FormatException>(() => CalibrationFile.Read(new StringReader("hello"), out centerX, out centerY));
        }

        [Fact]
        public void CalibrationPointIsFoundAfterEnoughSteadySamplesAndRestartsWhenTheEyeMoves()
        {
            var sampler = new CalibrationPointSampler(100, 80);
            // Ten samples alternate between eye x of 300 and 301, a one-pixel jitter that still
            // counts as steady.
            for (var i = 0; i < 10; i++) sampler.Add(i * 33, 300 + i % 2, 200);
            // A jump to x = 330 restarts the count, with the new sample as the first: Progress is
            // 1 / RequiredSampleCount.
            sampler.Add(330, 330, 200);
            Assert.Equal(1.0 / CalibrationPointSampler.RequiredSampleCount, sampler.Progress, 6);
            // RequiredSampleCount + 2 more samples at x = 330 follow the jump; the one-pixel
            // change in y still counts as steady.
            for (var i = 1; i < CalibrationPointSampler.RequiredSampleCount + 3; i++) sampler.Add(330 + i * 33, 330, 201);

            Assert.True(sampler.IsFound);
            var points = sampler.GetPoints();
            // Exactly RequiredSampleCount points come back, all from the position after the jump,
            // carrying the screen point given to the constructor.
            Assert.Equal(CalibrationPointSampler.RequiredSampleCount, points.Length);
            Assert.All(points, p => Assert.Equal((330, 100, 80), (p.XEye, p.XScreen, p.YScreen)));
        }

        /// <summary>
        /// In the expected strings, "|" stands for a line break. The 40 ms frame prints its time as
        /// 0.040 and its gaze rounded to 12.3 and 45.7. The second frame, passed false, keeps its
        /// time but leaves its gaze cells empty.
        /// </summary>
        [Theory]
        [InlineData(true, true, "Frame\tTime\tGazeX\tGazeY|0\t0.040\t12.3\t45.7|1\t1.500\t\t")]
        [InlineData(false, true, "Frame\tTime|0\t0.040|1\t1.500")]
        [InlineData(true, false, "Frame\tGazeX\tGazeY|0\t12.3\t45.7|1\t\t")]
        public void ReportHasOneLinePerFrameWithTheEnabledColumns(bool gaze, bool timestamp, string expected)
        {
            var writer = new StringWriter();
            using (var report = new RecordingReportWriter(writer, gaze, timestamp))
            {
                report.WriteFrame(TimeSpan.FromMilliseconds(40), true, 12.34, 45.67);
                report.WriteFrame(TimeSpan.FromSeconds(1.5), false, 0, 0);
                // Each newline becomes "|" and the trailing one is trimmed, so the whole report
                // compares as one line.
                Assert.Equal(expected, writer.ToString().Replace(Environment.NewLine, "|").TrimEnd('|'));
            }
        }

        [Fact]
        public void DynamicMarkerGrowsWhileTheGazeStaysWithinHalfTheMarkerSize()
        {
            var sizer = new GazeMarkerSizer();
            // From (100, 100), a gaze 8 pixels off in x and then 9 off in y grows the size by 2.5
            // each step. A gaze 11 pixels off in x drops it back to 20.
            Assert.Equal(20, sizer.Update(100, 100, 0.5, 20, 5));
            Assert.Equal(22.5, sizer.Update(108, 100, 0.5, 20, 5));
            Assert.Equal(25, sizer.Update(100, 109, 0.5, 20, 5));
            Assert.Equal(20, sizer.Update(111, 100, 0.5, 20, 5));
            // After Restart, the same point starts over at 20.
            sizer.Restart();
            Assert.Equal(20, sizer.Update(111, 100, 0.5, 20, 5));
        }
    }
}
