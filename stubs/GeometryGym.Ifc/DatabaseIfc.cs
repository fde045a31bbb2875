// Replacement of the IFC library GeometryGym.Ifc, written from the exporter's calls (not the library): the database
// that keeps every entity made against it and writes them as an ISO 10303-21 (STEP) file, with the STEP encodings.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace GeometryGym.Ifc
{
    /// <summary>The IFC schema a file is written in; the name is the FILE_SCHEMA text.</summary>
    public enum ReleaseVersion { IFC4, IFC4X3 }
    public enum ShapeRepresentationType { SolidModel, BoundingBox }
    public enum IfcProfileTypeEnum { AREA }
    public enum IfcKnotType { UNSPECIFIED }
    public enum IfcTrimmingPreference { CARTESIAN }

    /// <summary>One IFC file: every entity registers itself here when it is made and is written in that order.</summary>
    public class DatabaseIfc
    {
        private readonly List<StepEntity> _entities = new List<StepEntity>();
        private IfcCartesianPoint _origin;
        private IfcGeometricRepresentationContext _context;
        private IfcGeometricRepresentationSubContext _body;

        public DatabaseIfc(ReleaseVersion release)
        {
            Release = release;
        }

        internal ReleaseVersion Release { get; }

        internal int Add(StepEntity entity)
        {
            _entities.Add(entity);
            return _entities.Count;
        }

        /// <summary>The shared origin point, for placements given no location.</summary>
        internal IfcCartesianPoint Origin
        {
            get { return _origin ?? (_origin = new IfcCartesianPoint(this, 0, 0, 0)); }
        }

        /// <summary>The 3D 'Model' context, made once, at the origin with precision 1e-5.</summary>
        internal IfcGeometricRepresentationContext Context
        {
            get { return _context ?? (_context = new IfcGeometricRepresentationContext(new IfcAxis2Placement3D(Origin))); }
        }

        /// <summary>The 'Body' sub-context of the model context, which every shape representation uses.</summary>
        internal IfcGeometricRepresentationSubContext BodyContext
        {
            get { return _body ?? (_body = new IfcGeometricRepresentationSubContext(Context, "Body")); }
        }

        public void WriteFile(string path)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("ISO-10303-21;\nHEADER;\nFILE_DESCRIPTION(('ViewDefinition [ReferenceView]'),'2;1');\n");
            sb.Append("FILE_NAME(" + Step.Text(Path.GetFileName(path)) + "," + Step.Text(DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture)) + ",(''),(''),'GeometryGym.Ifc replacement','IFCoutCommon','');\n");
            sb.Append("FILE_SCHEMA(('" + Release + "'));\nENDSEC;\nDATA;\n");
            foreach (StepEntity entity in _entities)
                sb.Append(entity.Ref + "=" + entity.GetType().Name.ToUpperInvariant() + "(" + entity.Arguments() + ");\n");
            sb.Append("ENDSEC;\nEND-ISO-10303-21;\n");
            File.WriteAllText(path, sb.ToString(), new UTF8Encoding(false));
        }
    }

    /// <summary>Base of every entity: registers in its database when made and writes its attributes in STEP form.</summary>
    public abstract class StepEntity
    {
        internal readonly DatabaseIfc _db;
        private readonly int _index;

        protected StepEntity(DatabaseIfc db)
        {
            _db = db;
            _index = db.Add(this);
        }

        internal string Ref
        {
            get { return "#" + _index; }
        }

        /// <summary>The attribute list between the parentheses of the entity's line.</summary>
        internal abstract string Arguments();
    }

    /// <summary>STEP encodings of attribute values (ISO 10303-21).</summary>
    internal static class Step
    {
        private const string GlobalIdChars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz_$";

        internal static string Ref(StepEntity e)
        {
            return e == null ? "$" : e.Ref;
        }

        internal static string Refs(IEnumerable<StepEntity> entities)
        {
            return "(" + string.Join(",", entities.Select(Ref)) + ")";
        }

        /// <summary>A real always carries a decimal point: 3 is "3.", 1E-05 is "1.E-05".</summary>
        internal static string Real(double d)
        {
            string s = d.ToString("R", CultureInfo.InvariantCulture);
            if (s.IndexOf('.') >= 0)
                return s;
            int e = s.IndexOf('E');
            return e < 0 ? s + "." : s.Insert(e, ".");
        }

        internal static string Reals(IEnumerable<double> values)
        {
            return "(" + string.Join(",", values.Select(Real)) + ")";
        }

        internal static string Bool(bool b)
        {
            return b ? ".T." : ".F.";
        }

        /// <summary>A quoted string: ' doubled, \ doubled, characters outside printable ASCII as \X2\hhhh\X0\; null is $.</summary>
        internal static string Text(string s)
        {
            if (s == null)
                return "$";
            StringBuilder sb = new StringBuilder("'");
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c >= 0x20 && c <= 0x7E)
                {
                    sb.Append(c == '\'' ? "''" : c == '\\' ? "\\\\" : c.ToString());
                    continue;
                }
                sb.Append("\\X2\\");
                for (; i < s.Length && (s[i] < 0x20 || s[i] > 0x7E); i++)
                    sb.Append(((int)s[i]).ToString("X4"));
                sb.Append("\\X0\\");
                i--;
            }
            return sb.Append('\'').ToString();
        }

        /// <summary>The 22-character IFC GlobalId: the GUID's 128 bits as base-64 digits, most significant first.</summary>
        internal static string GlobalId(Guid guid)
        {
            string hex = guid.ToString("N");
            ulong hi = Convert.ToUInt64(hex.Substring(0, 16), 16);
            ulong lo = Convert.ToUInt64(hex.Substring(16), 16);
            char[] chars = new char[22];
            for (int i = 21; i >= 0; i--)
            {
                chars[i] = GlobalIdChars[(int)(lo & 63)];
                lo = (lo >> 6) | (hi << 58);
                hi >>= 6;
            }
            return "'" + new string(chars) + "'";
        }
    }
}
