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

    /// <summary>
    /// None and Preview are other names of Tracking, the idle mode.
    /// </summary>
    public enum GazeTrackingMode : int
    {
        Tracking = 0,
        Recording = 1,
        Calibration = 2,
        None = Tracking,
        Preview = Tracking,
    }
}
