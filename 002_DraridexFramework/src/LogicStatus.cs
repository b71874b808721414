namespace Draridex.Framework
{
    /// <summary>
    /// Stop halts capture and playback. Preview shows frames without forwarding them. Run also
    /// forwards frames to listeners.
    /// </summary>
    public enum LogicStatus
    {
        Stop,
        Preview,
        Run,
    }
}
