/*
 * A plain record that pairs a related file's path with its DocFile, DocVersion, project file
 * entry, association type and new-file flag. Only code in this assembly can construct it, but
 * every field is public and writable.
 */
using System;
using Autodesk.ProcessPower.Common;

namespace Autodesk.ProcessPower.ProjectManager
{
   /// <summary>
   /// This is the helper class that implements the functionality for a RelatedFileEntry.
   /// </summary>
   public class RelatedCheckOutFile
   {
      internal RelatedCheckOutFile(string filepath, DocFile file, DocVersion version, PnPProjectFile pfile, string assoctype, bool isnew)
      {
         FileName = filepath;
         File = file;
         Version = version;
         ProjectFile = pfile;
         Assoctype = assoctype;
         IsNew = isnew;
      }

      public string FileName;
      public DocFile File;
      public DocVersion Version;
      public PnPProjectFile ProjectFile;
      public string Assoctype;
      public bool IsNew;
   }
}
