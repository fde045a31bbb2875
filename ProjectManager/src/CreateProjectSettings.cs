/*
 * Holds the settings for creating a project: name, description, project folder, drawing folder,
 * database link, template project and owning plant project. Each value sits in a private field
 * behind a read/write property, and the setters store values exactly as given, with no checks on
 * null, empty or duplicate values. The class has no other logic, so any validation must happen
 * where these settings are read.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.ProcessPower.PlantProjectDatabase;
using Autodesk.ProcessPower.PnPDataLinks;
using Autodesk.ProcessPower.PnPProjectStandards;
using Autodesk.ProcessPower.ProjectManager.Errors;

namespace Autodesk.ProcessPower.ProjectManager
{
   public class CreateProjectSettings
   {
      private string m_name;
      private string m_desc;
      private string m_prjdir;
      private string m_dwgdir;
      /// <summary>
      /// Database connection settings for the new project; null until a caller assigns one.
      /// </summary>
      private Autodesk.ProcessPower.DataObjects.PnPDatabaseLink m_link;
      /// <summary>
      /// Existing project to base the new one on; null when none is given.
      /// </summary>
      private Project m_template;
      private PlantProject m_owner;

      /// <summary>
      /// The three reference fields are set to null here, and the four string fields are never
      /// assigned, so they are also null until set.
      /// </summary>
      public CreateProjectSettings()
      {
         this.m_link = null;
         this.m_template = null;
         this.m_owner = null;
      }

      public string Name
      {
         get
         {
            return this.m_name;
         }

         set
         {
            this.m_name = value;
         }
      }

      public string Description
      {
         get
         {
            return this.m_desc;
         }

         set
         {
            this.m_desc = value;
         }
      }

      public string ProjectFolder
      {
         get
         {
            return this.m_prjdir;
         }

         set
         {
            this.m_prjdir = value;
         }
      }

      public string DrawingFolder
      {
         get
         {
            return this.m_dwgdir;
         }

         set
         {
            this.m_dwgdir = value;
         }
      }

      public Autodesk.ProcessPower.DataObjects.PnPDatabaseLink DatabaseLink
      {
         get
         {
            return this.m_link;
         }

         set
         {
            this.m_link = value;
         }
      }

      public Project Template
      {
         get
         {
            return this.m_template;
         }

         set
         {
            this.m_template = value;
         }
      }

      public PlantProject Owner
      {
         get
         {
            return this.m_owner;
         }

         set
         {
            this.m_owner = value;
         }
      }
   }
}
