namespace Draridex.Framework
{
    /// <summary>
    /// Stop halts capture and playback. Preview shows frames without forwarding them. Run also
    /// forwards frames to listeners. The other names are the pages' names for these three: the
    /// logic selection stops the channels, the channel selection previews them, a running logic
    /// runs them.
    /// </summary>
    public enum LogicStatus
    {
        Stop,
        Preview,
        Run,
        Startup = Stop,
        LogicSelection = Stop,
        Selected = Preview,
        ChannelSelection = Preview,
        Terminated = Preview,
        Running = Run,
    }
}
