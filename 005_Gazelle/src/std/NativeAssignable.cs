/*
 * Assigns one native object into another through NativeMethods, doing nothing when the destination
 * is null.
 */
namespace std
{
  [global::System.Runtime.CompilerServices.NativeCppClass]
  internal struct NativeAssignable
  {
    public static unsafe void CopyAssign(NativeAssignable* destination, NativeAssignable* source)
    {
      if (destination != null)
      {
        global::NativeMethods.AssignPointer(destination, source);
      }
    }
  }
}
