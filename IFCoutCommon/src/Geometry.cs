using System;

namespace IFCoutCommon
{
    /// <summary>
    /// A point in model space (millimetres). Equal coordinates give equal points and equal hash codes, and the hash
    /// mixes all bits of each coordinate; the generator shares one IfcCartesianPoint per point.
    /// </summary>
    public class PointXYZ
    {
        public double x;
        public double y;
        public double z;

        public PointXYZ()
        {
        }
        public PointXYZ(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
        public double DistanceTo(PointXYZ pt)
        {
            return Math.Sqrt((pt.x - x) * (pt.x - x) + (pt.y - y) * (pt.y - y) + (pt.z - z) * (pt.z - z));
        }
        public override bool Equals(object obj)
        {
            PointXYZ pt = obj as PointXYZ;
            return pt != null && pt.x == x && pt.y == y && pt.z == z;
        }
        public override int GetHashCode()
        {
            // Adding 0.0 turns -0.0 into 0.0, so both give the hash of the same coordinate. Whole numbers differ only in
            // their high bits, so each coordinate's high half is folded onto its low half before the multiply spreads it.
            unchecked
            {
                ulong h = 0;
                foreach (double c in new[] { x, y, z })
                {
                    h ^= (ulong)BitConverter.DoubleToInt64Bits(c + 0.0);
                    h = (h ^ (h >> 32)) * 0x9E3779B97F4A7C15;
                }
                return (int)(h >> 32);
            }
        }
    }

    public class VectorXYZ
    {
        public double x;
        public double y;
        public double z;

        public VectorXYZ(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
        public double Length
        {
            get { return Math.Sqrt(x * x + y * y + z * z); }
        }
        public VectorXYZ CrossProduct(VectorXYZ v)
        {
            return new VectorXYZ(y * v.z - z * v.y, z * v.x - x * v.z, x * v.y - y * v.x);
        }
        public VectorXYZ Normalize()
        {
            double len = Length;
            return new VectorXYZ(x / len, y / len, z / len);
        }
        /// <summary>
        /// A unit vector perpendicular to this one, by the arbitrary-axis rule of CAD entity coordinate systems:
        /// world Y × this for vectors close to the Z axis, otherwise world Z × this.
        /// </summary>
        public VectorXYZ Perpendicular()
        {
            VectorXYZ n = Normalize();
            VectorXYZ w = Math.Abs(n.x) < 1.0 / 64 && Math.Abs(n.y) < 1.0 / 64 ? new VectorXYZ(0, 1, 0) : new VectorXYZ(0, 0, 1);
            return w.CrossProduct(n).Normalize();
        }
    }

    /// <summary>A curve taken from the CAD drawing.</summary>
    public abstract class CECurve
    {
    }

    public class CELine : CECurve
    {
        public PointXYZ StartPt;
        public PointXYZ EndPt;
    }

    public class CECircle : CECurve
    {
        public PointXYZ Center;
        public VectorXYZ Normal;
        public double Radius;

        /// <summary>The X direction in the circle's plane (perpendicular to Normal).</summary>
        public VectorXYZ Perp
        {
            get { return Normal.Perpendicular(); }
        }
    }

    /// <summary>Arc about Pt1 from Pt2 to Pt3, counter-clockwise about Normal.</summary>
    public class CEArc : CECurve
    {
        public PointXYZ Pt1;
        public PointXYZ Pt2;
        public PointXYZ Pt3;
        public VectorXYZ Normal;

        public double CalculatedRadius
        {
            get { return Pt1.DistanceTo(Pt2); }
        }
    }

    /// <summary>Ellipse given by its centre and two semi-axis vectors; the radii are their lengths.</summary>
    public class CEEllipse : CECurve
    {
        public PointXYZ Center;
        public VectorXYZ MajorAxis;
        public VectorXYZ MinorAxis;

        public double MajorRadius
        {
            get { return MajorAxis.Length; }
        }
        public double MinorRadius
        {
            get { return MinorAxis.Length; }
        }
    }
}
