namespace Draridex.GazeTracking.DataModels
{
    /// <summary>
    /// Values are fixed explicitly because the integer form may be stored or exchanged.
    /// </summary>
    public enum GazePositionMarkerSizeMode : int
    {
        Dynamic = 0,
        Fixed = 1,
    }

    public enum GazeTrackingMode : int
    {
        Tracking = 0,
        Recording = 1,
        Calibration = 2,
    }
}
