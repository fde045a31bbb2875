using System;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;

namespace Autodesk.ProcessPower.ProjectManager
{
    /// <summary>
    /// The XPath context of a project document: it carries the namespace prefixes the project
    /// registers; it defines no extension functions or variables.
    /// </summary>
    public class CustomContext : XsltContext
    {
        public CustomContext(NameTable table)
            : base(table)
        {
        }

        public override bool Whitespace
        {
            get { return true; }
        }

        public override bool PreserveWhitespace(XPathNavigator node)
        {
            return true;
        }

        public override int CompareDocument(string baseUri, string nextbaseUri)
        {
            return String.CompareOrdinal(baseUri, nextbaseUri);
        }

        public override IXsltContextFunction ResolveFunction(string prefix, string name, XPathResultType[] ArgTypes)
        {
            return null;
        }

        public override IXsltContextVariable ResolveVariable(string prefix, string name)
        {
            return null;
        }
    }
}
