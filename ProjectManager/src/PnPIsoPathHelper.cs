/*
 * Locates the Isometric folder next to the current plant project's file and lists its usable
 * subfolders. GetIsoPath returns null when there is no current project or the folder doesn't
 * exist, and otherwise returns the path ending in a backslash. GetIsoTypes keeps only the
 * subfolders that directly contain an IsoConfig.xml file and returns their bare folder names. For
 * example, a subfolder Isometric\Final with that file yields "Final".
 */
using System.IO;
using Autodesk.ProcessPower.PlantProjectDatabase;
using Autodesk.ProcessPower.PnPDataLinks;
using Autodesk.ProcessPower.ProjectManager.Base;
using System.Collections.Generic;
using Autodesk.ProcessPower.PlantInstance;

namespace Autodesk.ProcessPower.ProjectManager
{
   public static class PnPIsoPathHelper
   {
      public static string GetIsoPath()
      {
         PlantProject project = PlantApplication.CurrentProject;
         if(project == null)
         {
            return null;
         }
         
         string projectDataFolder = Path.GetDirectoryName(project.FileName);
         projectDataFolder += "\\Isometric\\";

         if (!Directory.Exists(projectDataFolder))
         {
            // There is no ISO folder in the project folder
            return null;
         }

         return projectDataFolder;
      }

      public static string[] GetIsoTypes()
      {
         List<string> listOfIso = new List<string>();

         string projectDataFolder = GetIsoPath();
         if(string.IsNullOrEmpty(projectDataFolder))
         {
            // Returns an empty array rather than null, so callers can iterate the result without a
            // check.
            return new string[0];
         }

         // Load only folders containing an IsoConfig.xml
         string[] folders = Directory.GetDirectories(projectDataFolder);
         foreach(string folder in folders)
         {
            string[] xmls = Directory.GetFiles(folder, "IsoConfig.xml");
            if(xmls.Length > 0)
            {
               listOfIso.Add(folder);
            }
         }

         // Copy to an array
         int numFolders = listOfIso.Count;
         string[] isoFolders = new string[numFolders];
         for(int i = 0; i < numFolders; i++)
         {
            // GetDirectories returns paths without a trailing separator, so GetFileName yields the
            // last folder name.
            isoFolders[i] = Path.GetFileName(listOfIso[i]);
         }

         return isoFolders;
      }
   }
}
