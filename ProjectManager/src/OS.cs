/*
 * Reports 64-bit by checking that pointers are eight bytes wide, which reflects the running
 * process.
 */
using System;
using System.ComponentModel;

namespace Autodesk.ProcessPower.ProjectManager
{
   [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
   public class OS
   {
      public static bool IsOS64Bits()
      {
         return IntPtr.Size == 8;
      }
   }
}
