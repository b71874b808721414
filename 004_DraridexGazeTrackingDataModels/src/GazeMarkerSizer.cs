using System;

namespace Draridex.GazeTracking.DataModels
{
    /// <summary>
    /// The rule of the dynamic gaze marker size (front camera pixels). The gaze stays put while it
    /// is within half the configured marker size of where it came to rest; meanwhile the size grows
    /// from the configured size by the growing speed in pixels per second. A gaze farther away comes
    /// to rest there and starts again from the configured size.
    /// </summary>
    public sealed class GazeMarkerSizer
    {
        private bool _isResting;
        private double _restX;
        private double _restY;
        private double _size;

        /// <summary>
        /// Takes the next gaze position and the seconds since the previous one; returns the size.
        /// </summary>
        public double Update(double x, double y, double elapsedSeconds, int markerSize, int growingSpeed)
        {
            if (_isResting && (Math.Sqrt((x - _restX) * (x - _restX) + (y - _restY) * (y - _restY)) <= markerSize / 2.0))
            {
                _size += growingSpeed * elapsedSeconds;
            }
            else
            {
                _isResting = true;
                _restX = x;
                _restY = y;
                _size = markerSize;
            }

            return _size;
        }

        /// <summary>
        /// The next position comes to rest anew.
        /// </summary>
        public void Restart()
        {
            _isResting = false;
        }
    }
}
