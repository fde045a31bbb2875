/*
 * Carries one flag saying whether the project is spec-driven; the constructor sets it, and the
 * property can change it afterwards.
 */
namespace Autodesk.ProcessPower.ProjectManager
{
   public class SpecDrivenPnIdProjectTypeEventArgs
   {
      bool m_bIsSpecDrivenProject;

      public bool IsSpecDrivenProject
      {
         get { return m_bIsSpecDrivenProject; }
         set { m_bIsSpecDrivenProject = value; }
      }

      public SpecDrivenPnIdProjectTypeEventArgs(bool bIsOn)
      {
         m_bIsSpecDrivenProject = bIsOn;
      }
   }
}
