internal static unsafe class Module1
{
    internal static void aqf(long address, bool value) { }
    internal static void baq(long address, int value) { }
    internal static void AssignPointer(std.NativeAssignable* destination, std.NativeAssignable* source) { }
    internal static void AssignNativeContainer(std.NativeCppBuffer* destination, std.NativeCppBuffer* source) { }
    internal static void ReleaseNativeContainer(std.NativeCppBuffer* buffer) { }
}

internal static class NativeMethods
{
    internal static void SetCurrentFormat(long address, long format) { }
    internal static void SetIsRunning(long address, bool value) { }
}
