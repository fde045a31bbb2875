/*
 * Caches project part factories by part name in a static dictionary that all callers share, and
 * fills it on demand. On a cache miss, GetFactory and IsEnlisted read the part registry XML from
 * the vertical install path. They resolve the part's factory type from a named assembly or by type
 * name, build it with its parameterless constructor, and enlist it. Callers can also call Enlist
 * directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Reflection;
using Autodesk.ProcessPower.Common;
using Autodesk.ProcessPower.ProjectManager;

namespace Autodesk.ProcessPower.PlantInstance
{
    public class PnPProjectPartFactoryRegistry
    {
        /// <summary>
        /// Keyed by part name; Dictionary.Add throws on a duplicate key, so enlisting the same name
        /// twice raises an exception in Enlist.
        /// </summary>
        static Dictionary<string, PnPProjectPartFactory> m_reg
            = new Dictionary<string, PnPProjectPartFactory>();

        // Loads from the register file and enlists the project part factory
        static private bool LoadFromPartRegistryFile(string partName)
        {
            // Read the ProjectPartRegistry.xml file
            // ProjectPartRegistry.xml should never be in localized directories,
            // because it is not localized
            string FileName = RegUtils.GetAcadVerticalPath("ProjectPartRegistry.xml");

            // When the file is missing, a message box is shown and false is returned; nothing is
            // cached, so the next lookup checks the file again.
            if (!File.Exists(FileName))
            {
                string XmlNotFoundMessage  = string.Format(
                    ProjectManager.LocalResources.IDS_PROJECT_XML_NOTFOUND,
                    FileName);
                MessageBox.Show(XmlNotFoundMessage,
                               LocalResources.IDS_PROJECT_XML_NOTFOUND_TITLE);
                return false;
            }

            PnPProjectPartRegistry registry
                = PnPProjectPartRegistry.FromXmlFile(FileName);

            if (registry.Contains(partName))
            {
                ConstructorInfo ci = null;
                PnPProjectPartType ppt = registry[partName];
                string partname        = ppt.Name;
                string assemblyname    = ppt.AssemblyFile;
                Type type              = null;

                // If the assembly is not fully qualified
                // construct the assembly file with full path
                // to the AutoCAD install folder
                if (!string.IsNullOrEmpty(ppt.AssemblyFile))
                {
                    // Any failure to load the assembly or find the type is swallowed and leaves
                    // type null, which makes the method return false below.
                    assemblyname = RegUtils.GetAcadVerticalPath(assemblyname);
                    try
                    {
                        Assembly a = Assembly.LoadFrom(assemblyname);
                        type = a.GetType(ppt.FactoryType);
                    }
                    catch
                    {
                        ;
                    }
                }
                else
                {
                    // Type.GetType only searches the calling assembly and mscorlib unless the name
                    // is assembly-qualified.
                    type = Type.GetType(ppt.FactoryType);
                }
                object o = null;
                if (type == null)
                {
                    return false;
                }

                // Only a public parameterless constructor is used; without one, o stays null, the
                // cast yields null and nothing is enlisted.
                ci = type.GetConstructor(Type.EmptyTypes);

                if (ci != null)
                {
                    o = ci.Invoke(null);
                }
                PnPProjectPartFactory factory = null;
                // A non-factory object makes the cast throw InvalidCastException, which is ignored
                // and leaves factory null.
                try
                {
                    // try to cast the object into a project part factory -- if it's not
                    // really a factory, 
                    // it will throw an exception which is ignored
                    factory = (PnPProjectPartFactory)o;
                }
                catch (Exception)
                {
                }
                if (factory != null)
                {
                    PnPProjectPartFactoryRegistry.Enlist(ppt.Name, factory);
                    return true;
                }
            }

            return false;
        }

        public static void Enlist(string strName, PnPProjectPartFactory factory)
        {
            // Empty names and null factories are ignored without error.
            if (string.IsNullOrEmpty(strName) || factory == null) return;
            m_reg.Add(strName, factory);
        }

        public static PnPProjectPartFactory GetFactory(string strName)
        {
            if (string.IsNullOrEmpty(strName))
                return null;

            if (m_reg.ContainsKey(strName))
                return m_reg[strName];

            // Each miss rereads and parses the XML file, so a name absent from the registry costs
            // a file read on every lookup.
            if (LoadFromPartRegistryFile(strName))
                return m_reg[strName];

            return null;
        }

        public static bool IsEnlisted(string strName)
        {
            if (string.IsNullOrEmpty(strName))
                return false;

            if (m_reg.ContainsKey(strName))
                return true;

            // Loading here enlists the factory as a side effect, so a later GetFactory finds it in
            // the cache.
            if (LoadFromPartRegistryFile(strName))
                if (m_reg.ContainsKey(strName))
                    return true;

            return false;
        }

    }
}
