using System;
using System.Collections.Generic;
using GeometryGym.Ifc;

namespace IFCoutCommon
{
    /// <summary>
    /// The data of one exported plant part: class, GUID, properties as parallel name/value lists, colour (0-255),
    /// transparency (percent) and the XDATA of the CAD host.
    /// </summary>
    public class Plant3DPartData
    {
        public string PnPClassName = "";
        public string PnPGuid = "";
        public List<string> PropNames = new List<string>();
        public List<string> PropValues = new List<string>();
        public int Red;
        public int Green;
        public int Blue;
        public int Transparency;
        public List<XDATAList> XDATAListCol = new List<XDATAList>();

        /// <summary>The value of the named property (name compared without case), or null.</summary>
        public string Find(string name)
        {
            int i = PropNames.FindIndex(s => string.Equals(s, name, StringComparison.OrdinalIgnoreCase));
            return i >= 0 && i < PropValues.Count ? PropValues[i] : null;
        }
    }

    /// <summary>The values one application stored in a CAD entity's XDATA.</summary>
    public class XDATAList
    {
        public string AppName = "";
        public List<string> PropValues = new List<string>();
    }

    /// <summary>What the exporter reads of a cloned B-rep: whether it is insulation, and the insulation colour (0-255).</summary>
    public class BrepSimpleClone
    {
        public bool _IsInsulation;
        public int RED;
        public int GREEN;
        public int BLUE;
    }

    public enum IFCUnits
    {
        Millimetre
    }

    /// <summary>Standard-mode helper: keeps the release, output file and colour setting it is made with.</summary>
    internal class IfcUtils
    {
        internal readonly ReleaseVersion Release;
        internal readonly string File;
        internal readonly bool ShowColor;

        internal IfcUtils(ReleaseVersion release, string file, bool showColor)
        {
            Release = release;
            File = file;
            ShowColor = showColor;
        }
    }

    /// <summary>"ADVS"-mode helper: keeps the release, output file and colour setting it is made with.</summary>
    internal class IfcUtils_ADVS : IfcUtils
    {
        internal IfcUtils_ADVS(ReleaseVersion release, string file, bool showColor) : base(release, file, showColor)
        {
        }
    }
}
