using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Autodesk.ProcessPower.Common;

namespace Autodesk.ProcessPower.PlantInstance
{
    /// <summary>
    /// One entry of ProjectPartRegistry.xml: part name, assembly file and factory type name, read
    /// by the factory registry.
    /// </summary>
    [Serializable]
    [XmlType("ProjectPartType", IncludeInSchema = false)]
    public class PnPProjectPartType : PnPCollectionItem
    {
        /// <summary>
        /// Empty by default so an entry with no assembly falls back to Type.GetType on FactoryType.
        /// </summary>
        private string m_assembly = string.Empty;
        private string m_facttype = null;

        public PnPProjectPartType()
        {
        }

        public PnPProjectPartType(string partName,
                                  string assembly,
                                  string ftype)
            : base(partName)
        {
            m_assembly = assembly;
            m_facttype = ftype;
        }

        /// <summary>
        /// The name of the assembly
        /// </summary>
        public string AssemblyFile
        {
            get
            {
                return m_assembly;
            }
            set
            {
                m_assembly = value;
            }
        }

        /// <summary>
        /// The type name of the factory to construct this project part
        /// </summary>
        public string FactoryType
        {
            get
            {
                return m_facttype;
            }
            set
            {
                m_facttype = value;
            }
        }
    }

    /// <summary>
    /// Named collection serialized as ProjectPartRegistry.xml; lookups by part name go through the
    /// base collection.
    /// </summary>
    [Serializable]
    [XmlType("ProjectPartRegistry", IncludeInSchema = false)]
    public class PnPProjectPartRegistry
        : PnPGenericNamedCollection<PnPProjectPartType>
    {
        public PnPProjectPartRegistry()
        {
        }

        /// <summary>
        /// Updates the assembly of an existing entry, or adds one whose factory type name equals
        /// the part name.
        /// </summary>
        private void Add(string type,
                         string assembly)
        {
            if (Contains(type))
            {
                this[type].AssemblyFile = assembly;
            }
            else
            {
                Add(new PnPProjectPartType(type, assembly, type));
            }
        }

        /// <summary>
        /// Gets an assembly file that can create this type.
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public string GetAssemblyFile(string type)
        {
            // Uses the collection indexer, so an unknown type name is left to whatever that
            // indexer does.
            return this[type].AssemblyFile;
        }

        /// <summary>
        /// Sets an assembly as the manager for the specified type.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="assembly"></param>
        public void SetAssembly(string type,
                                string assembly)
        {
            this[type].AssemblyFile = assembly;
        }

        /// <summary>
        /// ToXmlFile: serialize this instance as a xml file to the provided file name.
        /// </summary>
        /// <param name="filename">
        /// Output file name. If the file already exists it will be overwritten.
        /// </param>
        public void ToXmlFile(string filename)
        {
            // Writer is not closed if serialization throws.
            StreamWriter sw = new StreamWriter(filename);
            ToXmlStreamWriter(sw);
            sw.Close();
        }

        private void ToXmlStream(Stream stream)
        {
            // Closing this writer also closes the caller's stream.
            StreamWriter sw = new StreamWriter(stream);
            ToXmlStreamWriter(sw);
            sw.Close();
        }

        private void ToXmlStreamWriter(StreamWriter writer)
        {
            s_serializer.Serialize(writer, this);
        }

        /// <summary>
        /// Can Deserialize
        /// </summary>
        /// <returns>bool</returns>
        public static bool CanDeserialize(string filename)
        {
            StreamReader sr = null;
            try
            {
                sr = new StreamReader(filename);
                return CanDeserialize(sr);
            }
            catch
            {
                ;
            }
            finally
            {
                if (sr != null)
                    sr.Close();
            }
            return false;
        }

        /// <summary>
        /// Can Deserialize
        /// </summary>
        /// <param name="stream">
        /// Stream from which to load the serialized file.
        /// </param>
        /// <returns>bool</returns>
        static private bool CanDeserialize(Stream stream)
        {
            StreamReader sr = new StreamReader(stream);
            try
            {
                return CanDeserialize(sr);
            }
            catch
            {
                // The reader is only closed on failure; on success it stays open with the caller's
                // stream.
                sr.Close();
            }

            return false;
        }

        public static bool CanDeserialize(StreamReader reader)
        {
            XmlTextReader xr = new XmlTextReader(reader);
            // External entities and DTDs are not resolved while probing the file.
            xr.XmlResolver = null;
            return s_serializer.CanDeserialize(xr);
        }

        /// <summary>
        /// FromXmlFile: deserializes a specified file into an instance of PnPProjectPartRegistry.
        /// </summary>
        /// <param name="filename">
        /// Input file name of the serialized file.
        /// </param>
        /// <returns></returns>
        static public PnPProjectPartRegistry FromXmlFile(string filename)
        {
            // Constructor throws if the file does not exist; callers check File.Exists first.
            StreamReader sr = new StreamReader(filename);
            PnPProjectPartRegistry instance = null;
            try
            {
                instance = FromXmlStreamReader(sr);
            }
            catch (Exception x)
            {
                sr.Close();
                // Rethrowing with throw x resets the stack trace to this method.
                throw x;
            }
            sr.Close();
            return instance;
        }

        static public PnPProjectPartRegistry FromXmlStream(Stream stream)
        {
            StreamReader sr = new StreamReader(stream);
            PnPProjectPartRegistry instance = null;
            try
            {
                instance = FromXmlStreamReader(sr);
            }
            catch (Exception x)
            {
                sr.Close();
                throw x;
            }
            sr.Close();
            return instance;
        }

        static private PnPProjectPartRegistry FromXmlStreamReader(StreamReader reader)
        {
            return (PnPProjectPartRegistry)s_serializer.Deserialize(reader);
        }

        /// <summary>
        /// One serializer shared by all reads and writes, built once when the class is first used.
        /// </summary>
        internal static XmlSerializer s_serializer =
            new XmlSerializer(typeof(PnPProjectPartRegistry));
    }
}
