// Stand-in for the CAD host's native drawing structs, in the global namespace as the libraries name them.
using System.Runtime.InteropServices;

/// <summary>The native drawing database: opaque; a Database's UnmanagedObject points at one.</summary>
[StructLayout(LayoutKind.Sequential, Size = 8)]
public struct AcDbDatabase { }

/// <summary>A native object id: its first 8 bytes are the id value.</summary>
[StructLayout(LayoutKind.Sequential)]
public struct AcDbObjectId
{
    public long Id;
}
