/*
 * Marks file playback as the source, keyed by its type's full name. It holds no resources;
 * VideoChannel's player does the playing, so running changes are ignored.
 */
using System;
using Draridex.Framework.Properties;

namespace Draridex.Framework
{
    public class VideoFileChannelTarget : ChannelTarget
    {
        public VideoFileChannelTarget() :
            base(Resources.VideoFileChannelTargetName, typeof(VideoFileChannelTarget).FullName)
        {
        }

        protected override void Dispose(bool isDisposing)
        {
            if (!_isDisposed)
            {
                _isDisposed = true;
            }
        }

        protected override void OnIsRunningChanged(Boolean isRunning)
        {
        }

        private Boolean _isDisposed;
    }
}
