using System;
using System.Collections.Generic;

namespace Draridex.GazeTracking.DataModels
{
    /// <summary>
    /// The plain numbers of a CalibrationSample (which holds a WPF Point), for the code that names
    /// no WPF type: the mapping and the .calibration file.
    /// </summary>
    public sealed class CalibrationSampleValues
    {
        public int Id { get; set; }
        public double OriginX { get; set; }
        public double OriginY { get; set; }
        public bool EnabledX { get; set; }
        public bool EnabledY { get; set; }
        public CalibrationSamplePoint[] Points { get; set; }
    }

    /// <summary>
    /// Maps an eye position (eye camera pixels) to a front camera position (pixels). Each axis is
    /// fitted by least squares to the samples enabled for it (EnabledX, EnabledY), a sample being
    /// the mean eye position of its points and its Origin: a second-order polynomial (1, u, v, uv,
    /// u^2, v^2) of the eye position relative to the samples' eye centre (u, v, scaled to about 1)
    /// with six samples or more, an affine one (1, u, v) with three to five or when the samples
    /// hardly determine the second-order terms (e.g. all points on two rows, two columns or one
    /// ellipse), which the eye's pixel noise would then fix. Fewer than three samples, or samples
    /// on one line, give no mapping.
    /// </summary>
    public sealed class CalibrationMapping
    {
        public const int MinimumSampleCount = 3;
        private const int QuadraticSampleCount = 6;

        private readonly double _eyeCenterX;
        private readonly double _eyeCenterY;
        private readonly double _scale;
        private readonly double[] _xCoefficients;
        private readonly double[] _yCoefficients;

        private CalibrationMapping(double eyeCenterX, double eyeCenterY, double scale, double[] xCoefficients, double[] yCoefficients)
        {
            _eyeCenterX = eyeCenterX;
            _eyeCenterY = eyeCenterY;
            _scale = scale;
            _xCoefficients = xCoefficients;
            _yCoefficients = yCoefficients;
        }

        /// <summary>
        /// The mean eye position of the samples used (enabled for either axis).
        /// </summary>
        public double EyeCenterX
        {
            get { return _eyeCenterX; }
        }

        public double EyeCenterY
        {
            get { return _eyeCenterY; }
        }

        /// <summary>
        /// Returns null when the samples are not enough for a mapping.
        /// </summary>
        public static CalibrationMapping Compute(IList<CalibrationSampleValues> samples)
        {
            var used = new List<CalibrationSampleValues>();
            var eyeX = new List<double>();
            var eyeY = new List<double>();
            foreach (var sample in samples)
            {
                if ((sample.EnabledX || sample.EnabledY) && (sample.Points != null) && (0 < sample.Points.Length))
                {
                    double x = 0, y = 0;
                    foreach (var point in sample.Points)
                    {
                        x += point.XEye;
                        y += point.YEye;
                    }

                    used.Add(sample);
                    eyeX.Add(x / sample.Points.Length);
                    eyeY.Add(y / sample.Points.Length);
                }
            }

            if (used.Count < MinimumSampleCount)
            {
                return null;
            }

            double centerX = 0, centerY = 0, spread = 0;
            for (var i = 0; i < used.Count; i++)
            {
                centerX += eyeX[i] / used.Count;
                centerY += eyeY[i] / used.Count;
            }

            for (var i = 0; i < used.Count; i++)
            {
                spread += ((eyeX[i] - centerX) * (eyeX[i] - centerX) + (eyeY[i] - centerY) * (eyeY[i] - centerY)) / used.Count;
            }

            var scale = (0 < spread) ? Math.Sqrt(spread) : 1;
            var xTerms = new List<double[]>();
            var yTerms = new List<double[]>();
            var xTargets = new List<double>();
            var yTargets = new List<double>();
            for (var i = 0; i < used.Count; i++)
            {
                var terms = Terms((eyeX[i] - centerX) / scale, (eyeY[i] - centerY) / scale);
                if (used[i].EnabledX)
                {
                    xTerms.Add(terms);
                    xTargets.Add(used[i].OriginX);
                }

                if (used[i].EnabledY)
                {
                    yTerms.Add(terms);
                    yTargets.Add(used[i].OriginY);
                }
            }

            var xCoefficients = Fit(xTerms, xTargets);
            var yCoefficients = Fit(yTerms, yTargets);
            return ((xCoefficients != null) && (yCoefficients != null)) ? new CalibrationMapping(centerX, centerY, scale, xCoefficients, yCoefficients) : null;
        }

        public void Map(double eyeX, double eyeY, out double x, out double y)
        {
            var terms = Terms((eyeX - _eyeCenterX) / _scale, (eyeY - _eyeCenterY) / _scale);
            x = 0;
            y = 0;
            for (var i = 0; i < _xCoefficients.Length; i++)
            {
                x += _xCoefficients[i] * terms[i];
            }

            for (var i = 0; i < _yCoefficients.Length; i++)
            {
                y += _yCoefficients[i] * terms[i];
            }
        }

        private static double[] Terms(double u, double v)
        {
            return new[] { 1, u, v, u * v, u * u, v * v };
        }

        /// <summary>
        /// Solves the normal equations by Gauss-Jordan elimination with partial pivoting, with six
        /// terms when there are samples enough, else (or when they do not determine them) with three.
        /// </summary>
        private static double[] Fit(List<double[]> terms, List<double> targets)
        {
            for (var count = (QuadraticSampleCount <= terms.Count) ? 6 : 3; (3 <= count) && (MinimumSampleCount <= terms.Count); count -= 3)
            {
                var matrix = new double[count, count + 1];
                for (var k = 0; k < terms.Count; k++)
                {
                    for (var i = 0; i < count; i++)
                    {
                        for (var j = 0; j < count; j++)
                        {
                            matrix[i, j] += terms[k][i] * terms[k][j];
                        }

                        matrix[i, count] += terms[k][i] * targets[k];
                    }
                }

                var isSingular = false;
                for (var column = 0; (column < count) && !isSingular; column++)
                {
                    var pivot = column;
                    for (var row = column + 1; row < count; row++)
                    {
                        if (Math.Abs(matrix[pivot, column]) < Math.Abs(matrix[row, column]))
                        {
                            pivot = row;
                        }
                    }

                    // The terms are scaled to about 1, so a pivot this small relative to the sample
                    // count means the samples do not determine the term. A second-order term that
                    // varies over the samples by less than a tenth of their spread beyond what the
                    // terms before it give would be fixed by the eye's pixel noise alone.
                    isSingular = Math.Abs(matrix[pivot, column]) < ((column < 3) ? 1e-9 : 1e-2) * terms.Count;
                    for (var j = 0; (j <= count) && !isSingular; j++)
                    {
                        var swap = matrix[column, j];
                        matrix[column, j] = matrix[pivot, j];
                        matrix[pivot, j] = swap;
                    }

                    for (var row = 0; (row < count) && !isSingular; row++)
                    {
                        if (row != column)
                        {
                            var factor = matrix[row, column] / matrix[column, column];
                            for (var j = column; j <= count; j++)
                            {
                                matrix[row, j] -= factor * matrix[column, j];
                            }
                        }
                    }
                }

                if (!isSingular)
                {
                    var coefficients = new double[count];
                    for (var i = 0; i < count; i++)
                    {
                        coefficients[i] = matrix[i, count] / matrix[i, i];
                    }

                    return coefficients;
                }
            }

            return null;
        }
    }

    /// <summary>
    /// Samples the eye positions for one calibration point (screen position in front camera
    /// pixels). A sample farther than SteadyRadius (eye camera pixels) from the mean of the
    /// samples before it means the eye moved: the point starts again from it. RequiredSampleCount
    /// steady samples find the point; later samples are ignored.
    /// </summary>
    public sealed class CalibrationPointSampler
    {
        public const int RequiredSampleCount = 15;
        public const double SteadyRadius = 5.0;

        private readonly int _xScreen;
        private readonly int _yScreen;
        private readonly List<CalibrationSamplePoint> _points = new List<CalibrationSamplePoint>();
        private double _sumX;
        private double _sumY;

        public CalibrationPointSampler(int xScreen, int yScreen)
        {
            _xScreen = xScreen;
            _yScreen = yScreen;
        }

        public bool IsFound
        {
            get { return RequiredSampleCount <= _points.Count; }
        }

        public double Progress
        {
            get { return (double)_points.Count / RequiredSampleCount; }
        }

        /// <summary>
        /// Adds the eye position of a frame, time in milliseconds since the point started.
        /// </summary>
        public void Add(int time, double xEye, double yEye)
        {
            if (IsFound)
            {
                return;
            }

            if ((0 < _points.Count) &&
                (SteadyRadius < Math.Sqrt(Math.Pow(xEye - _sumX / _points.Count, 2) + Math.Pow(yEye - _sumY / _points.Count, 2))))
            {
                _points.Clear();
                _sumX = 0;
                _sumY = 0;
            }

            _sumX += xEye;
            _sumY += yEye;
            _points.Add(new CalibrationSamplePoint
            {
                Time = time,
                XEye = (int)Math.Round(xEye),
                YEye = (int)Math.Round(yEye),
                XScreen = _xScreen,
                YScreen = _yScreen,
            });
        }

        public CalibrationSamplePoint[] GetPoints()
        {
            return _points.ToArray();
        }
    }
}
