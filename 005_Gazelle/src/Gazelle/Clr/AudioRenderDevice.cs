namespace Gazelle.Clr
{
    public class AudioRenderDevice : AudioDevice
    {
    }
}
