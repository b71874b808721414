/*
 * A render endpoint wrapper that adds only a constructor to AudioDevice.
 */
namespace Gazelle.Clr
{
  public class AudioRenderDevice : AudioDevice
  {
    internal AudioRenderDevice(long device) : base(device)
    {
    }
  }
}
