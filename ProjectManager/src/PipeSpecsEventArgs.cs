/*
 * Carries the pipe-spec operation an event reports; the constructor sets it, and the property can
 * change it afterwards.
 */
using Autodesk.ProcessPower.PnPDataLinks;

namespace Autodesk.ProcessPower.ProjectManager
{
   public class PipeSpecsEventArgs
   {
      PipeSpecsOperation m_operationType;
      public PipeSpecsOperation OpertionType
      {
         get
         {
            return m_operationType;
         }
         set
         {
            m_operationType = value;
         }
      }
      public PipeSpecsEventArgs(PipeSpecsOperation operation)
      {
         m_operationType = operation;
      }
   }
}
