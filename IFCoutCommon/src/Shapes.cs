using System;
using System.Collections.Generic;

namespace IFCoutCommon
{
    /// <summary>Elbow torus: the tube revolved about AxisOfSymmetry through Center by Angle (radians).</summary>
    public class IFCTorus
    {
        public double MajorRadius;
        public double MinorRadius;
        public double Angle;
        public PointXYZ Center;
        public VectorXYZ ReferenceAxis;
        public VectorXYZ AxisOfSymmetry;
        public bool FullTorus;
    }

    /// <summary>
    /// Cone or truncated cone from its base circle (BaseCenter, Radius) along AxisOfSymmetry for Length, narrowing
    /// by HalfAngle. The profile points are in the revolve's frame: x along the axis, y radial.
    /// </summary>
    public class IFCCone
    {
        public PointXYZ BaseCenter;
        public VectorXYZ AxisOfSymmetry;
        public VectorXYZ ReferenceAxis;
        public double Radius;
        public double HalfAngle;
        public double Length;

        /// <summary>Distance from the base to the apex.</summary>
        public double apexLength
        {
            get { return Radius / Math.Tan(HalfAngle); }
        }
        /// <summary>Total length along the axis.</summary>
        public double totalLength
        {
            get { return Math.Abs(Length); }
        }
        /// <summary>Origin of the profile: the centre of the base.</summary>
        public PointXYZ conebase
        {
            get { return BaseCenter; }
        }
        /// <summary>Base rim.</summary>
        public PointXYZ pt1
        {
            get { return new PointXYZ(0, Radius, 0); }
        }
        /// <summary>Top rim (on the axis for a full cone).</summary>
        public PointXYZ pt3
        {
            get { return new PointXYZ(Length, Radius - totalLength * Math.Tan(HalfAngle), 0); }
        }
        /// <summary>Top centre, on the axis.</summary>
        public PointXYZ pt4
        {
            get { return new PointXYZ(Length, 0, 0); }
        }
    }

    /// <summary>Sphere; its profile is a half circle sampled in the revolve's frame (x along the axis).</summary>
    public class IFCSphere
    {
        private const int Segments = 16;
        public PointXYZ Center;
        public double Radius;

        public List<PointXYZ> SamplePoints
        {
            get
            {
                List<PointXYZ> pts = new List<PointXYZ>();
                for (int i = 0; i <= Segments; i++)
                {
                    double t = Math.PI * i / Segments;
                    pts.Add(new PointXYZ(Radius * Math.Cos(t), Radius * Math.Sin(t), 0));
                }
                return pts;
            }
        }
    }

    public class IFCCylinder
    {
        public PointXYZ startPt;
        public PointXYZ endPt;
        public double Radius;
    }

    public class IFCHalfCylinder
    {
    }

    public class IFCExternalSurface
    {
    }

    /// <summary>Faces given as point loops; the generator exports the triangles.</summary>
    public class IFCTessellate
    {
        public List<List<PointXYZ>> _AllPoints = new List<List<PointXYZ>>();
    }

    /// <summary>The boundary curves of a NURBS surface.</summary>
    public class IFCNurbSurface
    {
        public List<IFCNurbCurve> nurbCurves = new List<IFCNurbCurve>();
        public List<CEArc> arcCurves = new List<CEArc>();
        public List<CECircle> circleCurves = new List<CECircle>();
        public List<CELine> lineCurves = new List<CELine>();
    }

    /// <summary>Non-rational B-spline curve: degree, control points and the full knot vector.</summary>
    public class IFCNurbCurve
    {
        public int degree;
        public List<PointXYZ> ControlPoints = new List<PointXYZ>();
        public List<double> uKnots = new List<double>();

        public PointXYZ StartPt
        {
            get { return PointAt(uKnots[degree]); }
        }
        public PointXYZ EndPt
        {
            get { return PointAt(uKnots[ControlPoints.Count]); }
        }
        /// <summary>De Boor's algorithm.</summary>
        private PointXYZ PointAt(double u)
        {
            int span = degree;
            while (span < ControlPoints.Count - 1 && u >= uKnots[span + 1])
                span++;
            PointXYZ[] d = new PointXYZ[degree + 1];
            for (int j = 0; j <= degree; j++)
                d[j] = ControlPoints[j + span - degree];
            for (int r = 1; r <= degree; r++)
            {
                for (int j = degree; j >= r; j--)
                {
                    double lo = uKnots[j + span - degree], hi = uKnots[j + 1 + span - r];
                    double a = hi > lo ? (u - lo) / (hi - lo) : 0;
                    d[j] = new PointXYZ((1 - a) * d[j - 1].x + a * d[j].x, (1 - a) * d[j - 1].y + a * d[j].y, (1 - a) * d[j - 1].z + a * d[j].z);
                }
            }
            return d[degree];
        }
    }
}
