/*
 * A marker target meaning the channel reads from its InputFileName; it holds no resources, so
 * disposal only sets a flag.
 */
using Draridex.Framework.Properties;

namespace Draridex.Framework
{
  public class AudioFileChannelTarget : ChannelTarget
  {
    private bool _isDisposed;

    public AudioFileChannelTarget() : base(Resources.AudioFileChannelTargetName,
      typeof(AudioFileChannelTarget).FullName) { }

    protected override void Dispose(bool isDisposing)
    {
      if (!_isDisposed)
      {
        _isDisposed = true;
      }
    }

    protected override void OnIsRunningChanged(bool isRunning) { }
  }
}
