using System;
using System.Windows;
using Gazelle.Clr;

namespace Draridex.GazeTracking.DataModels
{
    public sealed partial class GazeTrackingLogic
    {
        public GazeTrackingLogic() : base(Resources.GazeTrackingLogicName, Resources.GazeTrackingLogicDescription, null)
        {
        }

        public void StartCalibration(Point position) { }
        public void StopCalibration() { }
        public void LoadCalibrationData(string fileName) { }
        public void AdjustGazePosition(Point delta) { }

        private void OnModeChanged(GazeTrackingMode oldMode, GazeTrackingMode newMode) { }
        private void EyeCameraChannelOnSelectedFormatChanged(VideoCaptureFormat selectedFormat) { }
        private void FrontCameraChannelOnSelectedFormatChanged(VideoCaptureFormat selectedFormat) { }
        private void abm() { }
    }

    internal struct GazeTrackingLogicImplementation { private long _value; }
}

namespace std
{
    internal struct cc { private long _value; }
}

internal static unsafe class Module1
{
    internal static void nx(Draridex.GazeTracking.DataModels.GazeTrackingLogicImplementation* implementation) { }
    internal static void delete(void* pointer, ulong size) { }
}
