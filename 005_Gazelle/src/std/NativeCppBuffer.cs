/*
 * Mirrors a 24-byte native container so it can be copied and released through NativeMethods; only
 * the first eight bytes are named, and Size pads the rest.
 */
namespace std
{
  [global::System.Runtime.CompilerServices.NativeCppClass]
  [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Sequential, Size = 24)]
  internal struct NativeCppBuffer
  {
    private long _value;
    public static unsafe void CopyConstruct(NativeCppBuffer* destination, NativeCppBuffer* source)
    {
      if (destination != null)
      {
        global::NativeMethods.AssignNativeContainer(destination, source);
      }
    }
    public static unsafe void Destruct(NativeCppBuffer* buffer)
    {
      // Passes buffer on unchecked, unlike CopyConstruct, which skips a null destination.
      global::NativeMethods.ReleaseNativeContainer(buffer);
    }
  }
}
