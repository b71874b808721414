/*
 * A placeholder target meaning no input; it holds no resources, so disposal only sets a flag and
 * IsRunning changes are ignored.
 */
using Draridex.Framework.Properties;

namespace Draridex.Framework
{
  public class NoneChannelTarget : ChannelTarget
  {
    private bool _isDisposed;

    public NoneChannelTarget() : base(Resources.NoneChannelTargetName, typeof(NoneChannelTarget).FullName) { }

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
