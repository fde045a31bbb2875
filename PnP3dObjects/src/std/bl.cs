/*
 * Declares an internal native C++ class struct in the std namespace; its SpecialName assignment
 * hook takes two pointers and has an empty body.
 */
namespace std
{
    using System.Runtime.ExceptionServices;
    using System.Runtime.CompilerServices;
    using Autodesk.AutoCAD.Runtime;

    [NativeCppClass()]
    internal struct bl
    {
        #region special functions Creator Destructor etc.
        [SpecialName]
        public static unsafe void op_Assign(bl* destination, bl* source)
        {
        }
        #endregion
    }
}
