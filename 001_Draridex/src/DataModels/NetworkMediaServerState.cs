namespace Draridex.DataModels
{
    /// <summary>
    /// What the last detection of the network media server found.
    /// </summary>
    public enum NetworkMediaServerState
    {
        NotFound = 0,
        OldVersion,
        Found,
    }
}
