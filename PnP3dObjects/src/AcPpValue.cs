/*
 * Mirrors a 24-byte native value as a sequential struct. Its copy-assignment and destruction take
 * raw pointers and forward to native routines that do the actual work.
 */
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using System.Runtime.CompilerServices;
using Autodesk.AutoCAD.Runtime;

[StructLayout(LayoutKind.Sequential, Size = 24), NativeCppClass()]
internal partial struct AcPpValue
{
    private long m_Exemplar;
    #region special functions Creator Destructor etc.
    [SpecialName]
    public static unsafe void op_Assign(AcPpValue* destination, AcPpValue* source)
    {
        AcPpValue_Wrapper_CopyAssign(destination, source);
    }

    [SpecialName]
    public static unsafe void Dtor(AcPpValue* target)
    {
        AcPpValue_Wrapper_Destruct(target);
    }
    #endregion
}
