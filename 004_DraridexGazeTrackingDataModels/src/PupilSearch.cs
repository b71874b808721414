using System;

namespace Draridex.GazeTracking.DataModels
{
    /// <summary>
    /// A pupil found in an eye camera frame, in frame pixels: its centre, the full lengths of its
    /// ellipse's axes (Width along Angle, Height across it) and Angle, the direction of the Width
    /// axis in degrees, clockwise from the x axis (y points down), in (-90, 90].
    /// </summary>
    public sealed class PupilSearchResult
    {
        public double X { get; }
        public double Y { get; }
        public double Width { get; }
        public double Height { get; }
        public double Angle { get; }

        public PupilSearchResult(double x, double y, double width, double height, double angle)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
            Angle = angle;
        }
    }

    /// <summary>
    /// Searches the dark pupil in a Bgr32 frame. It names no WPF type, so it also runs where WPF
    /// does not.
    /// </summary>
    public static class PupilSearch
    {
        /// <summary>
        /// A pixel is dark when its brightness is below minimum + DarkFraction * (mean - minimum)
        /// of the searched region.
        /// </summary>
        public const double DarkFraction = 0.3;

        /// <summary>
        /// A region whose mean brightness (0..255) exceeds its minimum by less than this holds no
        /// pupil.
        /// </summary>
        public const int MinimumContrast = 20;

        /// <summary>
        /// The largest dark blob is a pupil only with at least this many pixels.
        /// </summary>
        public const int MinimumPupilArea = 12;

        /// <summary>
        /// Returns the largest 4-connected blob of dark pixels inside the region (the whole frame
        /// when the region is empty or outside the frame; a region partly outside is cut to the
        /// frame) as an ellipse with the blob's centroid and second moments, or null when there is
        /// none (a blink).
        /// </summary>
        public static PupilSearchResult Find(byte[] frameData, int frameWidth, int frameHeight, int frameStride, int roiX, int roiY, int roiWidth, int roiHeight)
        {
            int left = 0, top = 0, right = frameWidth, bottom = frameHeight;
            if ((0 < roiWidth) && (0 < roiHeight) && (roiX < frameWidth) && (roiY < frameHeight) &&
                (0 < roiX + roiWidth) && (0 < roiY + roiHeight))
            {
                left = Math.Max(roiX, 0);
                top = Math.Max(roiY, 0);
                right = Math.Min(roiX + roiWidth, frameWidth);
                bottom = Math.Min(roiY + roiHeight, frameHeight);
            }

            var width = right - left;
            var height = bottom - top;
            if ((frameData == null) || (width <= 0) || (height <= 0))
            {
                return null;
            }

            var brightness = new int[width * height];
            long sum = 0;
            var minimum = 255;
            for (var y = 0; y < height; y++)
            {
                var offset = (top + y) * frameStride + left * 4;
                for (var x = 0; x < width; x++, offset += 4)
                {
                    var value = (frameData[offset] + frameData[offset + 1] + frameData[offset + 2]) / 3;
                    brightness[y * width + x] = value;
                    sum += value;
                    minimum = Math.Min(minimum, value);
                }
            }

            var mean = (double)sum / brightness.Length;
            if (mean - minimum < MinimumContrast)
            {
                return null;
            }

            var threshold = minimum + DarkFraction * (mean - minimum);
            var dark = new bool[brightness.Length];
            for (var i = 0; i < brightness.Length; i++)
            {
                dark[i] = brightness[i] < threshold;
            }

            // Flood fill from each dark pixel not yet taken; a pixel is cleared when it is pushed,
            // so the stack never holds more than every pixel once.
            var stack = new int[brightness.Length];
            long bestCount = 0;
            double bestX = 0, bestY = 0, bestXX = 0, bestYY = 0, bestXY = 0;
            for (var start = 0; start < dark.Length; start++)
            {
                if (!dark[start])
                {
                    continue;
                }

                dark[start] = false;
                var count = 0;
                stack[count++] = start;
                long n = 0, sx = 0, sy = 0, sxx = 0, syy = 0, sxy = 0;
                while (0 < count)
                {
                    var i = stack[--count];
                    long x = i % width, y = i / width;
                    n++;
                    sx += x;
                    sy += y;
                    sxx += x * x;
                    syy += y * y;
                    sxy += x * y;
                    if ((0 < x) && dark[i - 1]) { dark[i - 1] = false; stack[count++] = i - 1; }
                    if ((x < width - 1) && dark[i + 1]) { dark[i + 1] = false; stack[count++] = i + 1; }
                    if ((0 < y) && dark[i - width]) { dark[i - width] = false; stack[count++] = i - width; }
                    if ((y < height - 1) && dark[i + width]) { dark[i + width] = false; stack[count++] = i + width; }
                }

                if (bestCount < n)
                {
                    bestCount = n;
                    bestX = sx;
                    bestY = sy;
                    bestXX = sxx;
                    bestYY = syy;
                    bestXY = sxy;
                }
            }

            if (bestCount < MinimumPupilArea)
            {
                return null;
            }

            // Centroid and covariance; a filled ellipse has the variance a^2 / 4 along a semi-axis
            // of length a, so each full axis is 4 * sqrt(eigenvalue).
            var cx = bestX / bestCount;
            var cy = bestY / bestCount;
            var mxx = bestXX / bestCount - cx * cx;
            var myy = bestYY / bestCount - cy * cy;
            var mxy = bestXY / bestCount - cx * cy;
            var half = Math.Sqrt((mxx - myy) * (mxx - myy) / 4 + mxy * mxy);
            var major = (mxx + myy) / 2 + half;
            var minor = Math.Max((mxx + myy) / 2 - half, 0);
            var angle = 0.5 * Math.Atan2(2 * mxy, mxx - myy) * 180 / Math.PI;
            if (angle <= -90)
            {
                angle += 180;
            }

            // Pixel x covers x..x+1, so its centre is at x + 0.5.
            return new PupilSearchResult(left + cx + 0.5, top + cy + 0.5, 4 * Math.Sqrt(major), 4 * Math.Sqrt(minor), angle);
        }
    }
}
