using System.Runtime.InteropServices;

namespace std
{
    [StructLayout(LayoutKind.Sequential, Size = 16)] internal struct OpaqueBlock77Size16 { private long _value; }
    [StructLayout(LayoutKind.Sequential, Size = 16)] internal struct OpaqueBlock81Size16 { private long _value; }
    [StructLayout(LayoutKind.Sequential, Size = 16)] internal struct OpaqueBlock89Size16 { private long _value; }
    [StructLayout(LayoutKind.Sequential, Size = 64)] internal struct OpaqueBlock59Size64 { private long _value; }
    [StructLayout(LayoutKind.Sequential, Size = 64)] internal struct OpaqueBlock61Size64 { private long _value; }
    [StructLayout(LayoutKind.Sequential, Size = 64)] internal struct OpaqueBlock64Size64 { private long _value; }
    [StructLayout(LayoutKind.Sequential, Size = 64)] internal struct OpaqueBlock67Size64 { private long _value; }
    [StructLayout(LayoutKind.Sequential, Size = 64)] internal struct OpaqueBlock70Size64 { private long _value; }
    [StructLayout(LayoutKind.Sequential, Size = 64)] internal struct OpaqueBlock71Size64 { private long _value; }
}
