/*
 * Keeps a named collection of PnPMap import/export settings. When the collection is bound to a
 * Project, it mirrors each map as an entry under /Project/ImportExportSettingsFiles in that
 * project's XML and writes the map to its own file in the project's settings directory. Add writes
 * the XML entry first, then the file, and rolls both back if the file write fails. Refresh
 * rebuilds the in-memory list from the XML entries. The whole collection can also be serialized
 * with XmlSerializer; a collection read back that way has no project and is only kept in memory.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

using Autodesk.AutoCAD.Interop;
using Autodesk.ProcessPower.Common;
using ACAI = Autodesk.AutoCAD.ApplicationServices;

namespace Autodesk.ProcessPower.ProjectManager
{
   [Serializable]
   public class PnPImportExportMapCollection : PnPGenericNamedCollection<PnPMap>
   {
      /// <summary>
      /// Project whose XML document holds the setting entries. It is null when the collection comes
      /// from the parameterless constructor, which is the one XmlSerializer uses.
      /// </summary>
      Project m_project = null;

      public PnPImportExportMapCollection(Project prj)
      {
         m_project = prj;
      }

      public PnPImportExportMapCollection() : base()
      {
      }

      /// <summary>
      /// With a project, the map is added only if AddSettingToProjectXml accepts it. When the
      /// project isn't loaded, or an entry with that name already exists, the map is dropped
      /// without an error.
      /// </summary>
      public override void Add(PnPMap item)
      {
         // A collection read back from XML has no project: the item is only kept in memory.
         if (m_project == null)
            base.Add(item);
         else if (AddSettingToProjectXml(item.Name, item.XmlFileName))
         {
            // The map joins the list before its file is written, so a failed write can be undone
            // through Remove(PnPMap), which also removes the XML entry just added.
            base.Add(item);

            try
            {
               // The path is the settings directory and the map's XmlFileName joined with a
               // backslash; only SystemException from the write is caught.
               string filename = m_project.ImportExportSettingsDirectory + "\\" + item.XmlFileName;
               item.ToXmlFile(filename);
            } catch (SystemException)
            {
               // something failed so remove this item
               // reverse the AddSettingToProject too
               this.Remove(item);
            }
         }
      }

      /// <summary>
      /// Removes the XML entry first, even if no map of that name is held in memory. The return
      /// value reports only the in-memory removal.
      /// </summary>
      public override bool Remove(string name)
      {
         RemoveSettingFromProjectXml(name);
         return base.Remove(name);
      }

      public override bool Remove(PnPMap item)
      {
         RemoveSettingFromProjectXml(item.Name);
         return base.Remove(item);
      }

      /// <summary>
      /// Calls base.Add directly so that reloaded maps don't get a second XML entry or rewritten
      /// files. A map is skipped when its own Name is already present. That name comes from the
      /// file, not from the entry. Any SystemException for one entry, such as a missing or
      /// malformed file, skips only that entry.
      /// </summary>
      public override void Refresh()
      {
         base.Refresh();

         StringCollection sc = GetSettingsFromProjectXml();
         foreach (string name in sc)
         {
            try
            {
               string filenamepath = GetResolvedSettingFromProjectXml(name);
               PnPMap map = PnPMap.FromXmlFile(filenamepath);
               if (!Contains(map.Name))
               {
                  base.Add(map);
               }
            } catch (SystemException)
            {
            }
         }
      }

      public void ToXmlFile(string filename)
      {
         StreamWriter stream = new StreamWriter(filename);
         ToXmlStreamWriter(stream);
         stream.Close();
      }

      public void ToXmlStream(Stream stream)
      {
         StreamWriter writer = new StreamWriter(stream);
         ToXmlStreamWriter(writer);
      }

      public void ToXmlStreamWriter(StreamWriter writer)
      {
         XmlSerializer serializer = new XmlSerializer(typeof(PnPImportExportMapCollection));
         serializer.Serialize(writer, this);
      }

      /// <summary>
      /// The reader is closed on both the success and the failure path, and any exception is
      /// rethrown to the caller.
      /// </summary>
      public static PnPImportExportMapCollection FromXmlFile(string filename)
      {
         StreamReader reader = new StreamReader(filename);
         PnPImportExportMapCollection coll = null;
         try
         {
            coll = FromXmlStreamReader(reader);
         } catch (Exception ex)
         {
            reader.Close();
            throw ex;
         }
         reader.Close();
         return coll;
      }

      /// <summary>
      /// Closing the StreamReader also closes the caller's stream, whether deserialization succeeds
      /// or fails.
      /// </summary>
      public static PnPImportExportMapCollection FromXmlStream(Stream stream)
      {
         StreamReader reader = new StreamReader(stream);
         PnPImportExportMapCollection coll = null;
         try
         {
            coll = FromXmlStreamReader(reader);
         } catch (Exception ex)
         {
            reader.Close();
            throw ex;
         }
         reader.Close();
         return coll;
      }

      /// <summary>
      /// The result is built by the parameterless constructor, so it has no project.
      /// </summary>
      public static PnPImportExportMapCollection FromXmlStreamReader(StreamReader reader)
      {
         XmlSerializer serializer = new XmlSerializer(typeof(PnPImportExportMapCollection));
         return (PnPImportExportMapCollection)serializer.Deserialize(reader);
      }

      /// <summary>
      /// Returns the "name" attribute of each child of the settings section, in document order. The
      /// result is empty when the project isn't loaded or the section is missing or has no
      /// children.
      /// </summary>
      internal StringCollection GetSettingsFromProjectXml()
      {
         StringCollection sc = new StringCollection();
         sc.Clear();

         if (m_project.Isloaded())
         {
            XmlNode node = m_project.SelectSingleNode("/Project/ImportExportSettingsFiles");
            if (node != null && node.HasChildNodes)
            {
               foreach (XmlNode sub in node.ChildNodes)
               {
                  string filename = sub.Attributes.GetNamedItem("name").Value;
                  sc.Add(filename);
               }
            }
         }
         return sc;
      }

      /// <summary>
      /// Resolves the entry against the project XML's directory. If no file exists there, it
      /// resolves again against the AutoCAD installation path and returns that result even if that
      /// file doesn't exist either. Returns null when no entry matches the name.
      /// </summary>
      internal string GetResolvedSettingFromProjectXml(string name)
      {
         // get the entry
         XmlNode linknode = GetSettingNodeInProjectXml(name);
         if (linknode != null)
         {
            // get the project directory
            string xmldir = Path.GetDirectoryName(m_project.ProjectXmlFile);

            // normalize the entry
            string normpath = FileHelper.ResolveFileName(xmldir, linknode);

            // use relative or curdir?
            if (!File.Exists(normpath))
            {
               AcadApplication autocad = (AcadApplication)ACAI.Application.AcadApplication;
               normpath = FileHelper.ResolveFileName(autocad.Path, linknode);
            }
            return normpath;
         }
         return null;
      }

      /// <summary>
      /// Returns false without changes when the project isn't loaded or the name is already listed,
      /// compared case-insensitively. Otherwise it creates the section under the document element
      /// if needed and appends an ImportExportSettingFile element. This only edits the in-memory
      /// XmlDocument and doesn't save it.
      /// </summary>
      private bool AddSettingToProjectXml(string name, string fileName)
      {
         if (!m_project.Isloaded())
         {
            return false;
         }

         // if it already exists then bail ..
         XmlNode linknode = GetSettingNodeInProjectXml(name);
         if (linknode != null)
         {
            return false;
         }

         // make sure this node exists
         XmlNode node = m_project.SelectSingleNode("/Project/ImportExportSettingsFiles");
         if (node == null)
         {
            node = m_project.CreateElement("ImportExportSettingsFiles");
            m_project.DocumentElement.AppendChild(node);
         }

         XmlNode new_node = m_project.CreateElement("ImportExportSettingFile");
         XmlAttribute new_attribute = m_project.CreateAttribute("name");
         new_attribute.Value = name;
         new_node.Attributes.Append(new_attribute);

         string dir = Path.GetDirectoryName(m_project.ProjectXmlFile);
         string filenamepath = m_project.ImportExportSettingsDirectory + "\\" + fileName;

         // FileHelper decides how the full path under the settings directory is stored on the
         // node, given the project XML directory.
         FileHelper.SetPathInXmlnode(m_project, dir, ref new_node, filenamepath);

         node.AppendChild(new_node);

         return true;
      }

      /// <summary>
      /// Removes only the first matching entry and reports whether one was found.
      /// </summary>
      private bool RemoveSettingFromProjectXml(string name)
      {
         XmlNode linknode = GetSettingNodeInProjectXml(name);
         if (linknode != null)
         {
            linknode.ParentNode.RemoveChild(linknode);
            return true;
         }
         return false;
      }

      /// <summary>
      /// Matching ignores case, so "Default" finds an entry named "DEFAULT". The first match in
      /// document order wins.
      /// </summary>
      private XmlNode GetSettingNodeInProjectXml(string name)
      {
         if (m_project.Isloaded())
         {
            XmlNode node = m_project.SelectSingleNode("/Project/ImportExportSettingsFiles");
            if (node != null && node.HasChildNodes)
            {
               foreach (XmlNode sub in node.ChildNodes)
               {
                  string filename = sub.Attributes.GetNamedItem("name").Value;
                  if (string.Compare(name, filename, true) == 0)
                  {
                     return sub;
                  }
               }
            }
         }
         return null;
      }
   }
}
