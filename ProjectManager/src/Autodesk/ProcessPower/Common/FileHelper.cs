using System;
using System.IO;
using System.Xml;

namespace Autodesk.ProcessPower.Common
{
    /// <summary>
    /// A path kept in three forms: absolute, relative to a base folder, and UNC. In project XML a
    /// file node carries them as the attributes fileName, relativeFileName and uncFileName, a
    /// directory node as directoryName, relativeDirectoryName and uncDirectoryName. Paths read
    /// from XML may use either separator.
    /// </summary>
    public class FileHelper
    {
        private readonly string m_fileName;
        private readonly string m_relativeFileName;
        private readonly string m_uncFileName;

        public FileHelper(string baseDir, string path)
        {
            m_fileName = Absolute(baseDir, path);
            m_relativeFileName = RelativePathTo(baseDir, m_fileName);
            m_uncFileName = ShareCollection.PathToUnc(m_fileName);
        }

        public string FileName
        {
            get { return m_fileName; }
        }

        public string RelativeFileName
        {
            get { return m_relativeFileName; }
        }

        public string UNCFileName
        {
            get { return m_uncFileName; }
        }

        public static string ResolveFileName(string baseDir, XmlNode node)
        {
            return Resolve(baseDir, node, "relativeFileName", "fileName", "uncFileName", File.Exists);
        }

        public static string ResolveDirectoryName(string baseDir, XmlNode node)
        {
            return Resolve(baseDir, node, "relativeDirectoryName", "directoryName", "uncDirectoryName", Directory.Exists);
        }

        public static void SetPathInXmlnode(XmlDocument doc, string baseDir, ref XmlNode node, string file)
        {
            SetPath(doc, baseDir, node, file, "relativeFileName", "fileName", "uncFileName");
        }

        public static void SetDirectoryInXmlnode(XmlDocument doc, string baseDir, ref XmlNode node, string dir)
        {
            SetPath(doc, baseDir, node, dir, "relativeDirectoryName", "directoryName", "uncDirectoryName");
        }

        /// <summary>
        /// The path of toPath seen from the folder fromDir, e.g. "C:\P" and "C:\P\Dwg\A.dwg" give
        /// "Dwg\A.dwg" (with this system's separator). A path on another root is returned whole.
        /// </summary>
        public static string RelativePathTo(string fromDir, string toPath)
        {
            if (string.IsNullOrEmpty(fromDir) || string.IsNullOrEmpty(toPath))
                return Normalize(toPath);
            string[] from = Absolute(null, fromDir).TrimEnd(Path.DirectorySeparatorChar).Split(Path.DirectorySeparatorChar);
            string[] to = Absolute(fromDir, toPath).Split(Path.DirectorySeparatorChar);
            int common = 0;
            while (common < from.Length && common < to.Length
                   && string.Equals(from[common], to[common], StringComparison.OrdinalIgnoreCase))
                common++;
            if (common == 0)
                return Absolute(fromDir, toPath);
            string[] parts = new string[from.Length - common + to.Length - common];
            for (int i = 0; i < from.Length - common; i++)
                parts[i] = "..";
            Array.Copy(to, common, parts, from.Length - common, to.Length - common);
            return string.Join(Path.DirectorySeparatorChar.ToString(), parts);
        }

        /// <summary>
        /// The first stored form that exists on disk (relative, then absolute, then UNC); when none
        /// exists, or the disk is not to be probed, the first stored form. Absolute and UNC forms
        /// found missing are noted in the common file area. Null for a missing node.
        /// </summary>
        private static string Resolve(string baseDir, XmlNode node, string relAttr, string absAttr, string uncAttr,
                                      Func<string, bool> exists)
        {
            if (node == null)
                return null;
            string[] stored = { Attribute(node, relAttr), Attribute(node, absAttr), Attribute(node, uncAttr) };
            string first = null;
            foreach (string s in stored)
            {
                if (string.IsNullOrEmpty(s))
                    continue;
                string path = Absolute(baseDir, s);
                if (first == null)
                    first = path;
                if (!CommonFileArea.Area.CollectingResolvedPaths || exists(path))
                    return path;
            }
            if (first != null)
            {
                CommonFileArea.Area.AddUnresolvedPath(stored[1]);
                CommonFileArea.Area.AddUnresolvedPath(stored[2]);
            }
            return first ?? string.Empty;
        }

        private static void SetPath(XmlDocument doc, string baseDir, XmlNode node, string path,
                                    string relAttr, string absAttr, string uncAttr)
        {
            string abs = string.IsNullOrEmpty(path) ? string.Empty : Absolute(baseDir, path);
            SetAttribute(doc, node, absAttr, abs);
            SetAttribute(doc, node, relAttr, abs.Length == 0 ? string.Empty : RelativePathTo(baseDir, abs));
            SetAttribute(doc, node, uncAttr, ShareCollection.PathToUnc(abs));
        }

        private static string Attribute(XmlNode node, string name)
        {
            XmlAttribute attr = node.Attributes == null ? null : node.Attributes[name];
            return attr == null ? null : attr.Value.Trim();
        }

        private static void SetAttribute(XmlDocument doc, XmlNode node, string name, string value)
        {
            XmlAttribute attr = node.Attributes[name];
            if (attr == null)
            {
                attr = doc.CreateAttribute(name);
                node.Attributes.Append(attr);
            }
            attr.Value = value;
        }

        private static string Normalize(string path)
        {
            if (string.IsNullOrEmpty(path) || path.StartsWith(@"\\"))
                return path;
            return path.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
        }

        private static string Absolute(string baseDir, string path)
        {
            path = Normalize(path);
            if (path.StartsWith(@"\\"))
                return path;
            if (!Path.IsPathRooted(path) && !string.IsNullOrEmpty(baseDir))
                path = Path.Combine(Normalize(baseDir), path);
            return Path.GetFullPath(path);
        }
    }
}
