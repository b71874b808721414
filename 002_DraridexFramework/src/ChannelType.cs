/*
 * Kind of media a channel carries; VideoChannel passes Video to its base.
 */
namespace Draridex.Framework
{
    public enum ChannelType
    {
        Audio,
        Video,
    }
}
