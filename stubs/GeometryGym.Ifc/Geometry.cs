// Replacement of the IFC library GeometryGym.Ifc, written from the exporter's calls (not the library): geometry,
// topology, profiles, styles and shape representations. Attributes are written in IFC4 / IFC4X3 order.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GeometryGym.Ifc
{
    public abstract class IfcRepresentationItem : StepEntity
    {
        protected IfcRepresentationItem(DatabaseIfc db) : base(db) { }
    }

    public abstract class IfcGeometricRepresentationItem : IfcRepresentationItem
    {
        protected IfcGeometricRepresentationItem(DatabaseIfc db) : base(db) { }
    }

    public class IfcCartesianPoint : IfcGeometricRepresentationItem
    {
        private readonly double[] _coordinates;
        public IfcCartesianPoint(DatabaseIfc db, double x, double y, double z) : base(db) { _coordinates = new[] { x, y, z }; }
        public IfcCartesianPoint(DatabaseIfc db, double x, double y) : base(db) { _coordinates = new[] { x, y }; }
        internal override string Arguments() { return Step.Reals(_coordinates); }
    }

    public class IfcDirection : IfcGeometricRepresentationItem
    {
        private readonly double[] _ratios;
        public IfcDirection(DatabaseIfc db, double x, double y, double z) : base(db) { _ratios = new[] { x, y, z }; }
        public IfcDirection(DatabaseIfc db, double x, double y) : base(db) { _ratios = new[] { x, y }; }
        internal override string Arguments() { return Step.Reals(_ratios); }
    }

    public abstract class IfcPlacement : IfcGeometricRepresentationItem
    {
        protected readonly IfcCartesianPoint _location;
        protected IfcPlacement(IfcCartesianPoint location) : base(location._db) { _location = location; }
    }

    /// <summary>Placement with Z axis (Axis) and X direction (RefDirection); unset axes are the world's.</summary>
    public class IfcAxis2Placement3D : IfcPlacement
    {
        public IfcAxis2Placement3D(IfcCartesianPoint location) : base(location) { }
        public IfcAxis2Placement3D(IfcCartesianPoint location, IfcDirection axis, IfcDirection refDirection) : base(location)
        {
            Axis = axis;
            RefDirection = refDirection;
        }
        public IfcDirection Axis { get; set; }
        public IfcDirection RefDirection { get; set; }
        internal override string Arguments() { return Step.Ref(_location) + "," + Step.Ref(Axis) + "," + Step.Ref(RefDirection); }
    }

    /// <summary>An axis through the database's origin point.</summary>
    public class IfcAxis1Placement : IfcPlacement
    {
        private readonly IfcDirection _axis;
        public IfcAxis1Placement(IfcDirection axis) : base(axis._db.Origin) { _axis = axis; }
        internal override string Arguments() { return Step.Ref(_location) + "," + Step.Ref(_axis); }
    }

    public class IfcAxis2Placement2D : IfcPlacement
    {
        public IfcAxis2Placement2D(IfcCartesianPoint location) : base(location) { }
        public IfcDirection RefDirection { get; set; }
        internal override string Arguments() { return Step.Ref(_location) + "," + Step.Ref(RefDirection); }
    }

    public abstract class IfcCurve : IfcGeometricRepresentationItem
    {
        protected IfcCurve(DatabaseIfc db) : base(db) { }
    }

    public class IfcPolyline : IfcCurve
    {
        private readonly List<IfcCartesianPoint> _points;
        public IfcPolyline(List<IfcCartesianPoint> points) : base(points[0]._db) { _points = new List<IfcCartesianPoint>(points); }
        public IfcPolyline(IfcCartesianPoint start, IfcCartesianPoint end) : this(new List<IfcCartesianPoint> { start, end }) { }
        /// <summary>Makes a new point for every coordinate triple.</summary>
        public IfcPolyline(DatabaseIfc db, List<Tuple<double, double, double>> points)
            : this(points.Select(p => new IfcCartesianPoint(db, p.Item1, p.Item2, p.Item3)).ToList()) { }
        internal override string Arguments() { return Step.Refs(_points); }
    }

    public abstract class IfcConic : IfcCurve
    {
        protected IfcConic(IfcAxis2Placement3D position) : base(position._db) { Position = position; }
        public IfcAxis2Placement3D Position { get; set; }
    }

    public class IfcCircle : IfcConic
    {
        private readonly double _radius;
        public IfcCircle(IfcAxis2Placement3D position, double radius) : base(position) { _radius = radius; }
        internal override string Arguments() { return Step.Ref(Position) + "," + Step.Real(_radius); }
    }

    public class IfcEllipse : IfcConic
    {
        private readonly double _semiAxis1, _semiAxis2;
        public IfcEllipse(IfcAxis2Placement3D position, double semiAxis1, double semiAxis2) : base(position)
        {
            _semiAxis1 = semiAxis1;
            _semiAxis2 = semiAxis2;
        }
        internal override string Arguments() { return Step.Ref(Position) + "," + Step.Real(_semiAxis1) + "," + Step.Real(_semiAxis2); }
    }

    /// <summary>A trimming value: here a point on the basis curve (a SELECT, not an entity).</summary>
    public class IfcTrimmingSelect
    {
        internal readonly IfcCartesianPoint _point;
        public IfcTrimmingSelect(IfcCartesianPoint point) { _point = point; }
    }

    public class IfcTrimmedCurve : IfcCurve
    {
        private readonly IfcConic _basis;
        private readonly IfcTrimmingSelect _trim1, _trim2;
        private readonly IfcTrimmingPreference _preference;
        public IfcTrimmedCurve(IfcConic basis, IfcTrimmingSelect trim1, IfcTrimmingSelect trim2, bool senseAgreement, IfcTrimmingPreference preference) : base(basis._db)
        {
            _basis = basis;
            _trim1 = trim1;
            _trim2 = trim2;
            SenseAgreement = senseAgreement;
            _preference = preference;
        }
        public bool SenseAgreement { get; private set; }
        internal override string Arguments()
        {
            return Step.Ref(_basis) + ",(" + Step.Ref(_trim1._point) + "),(" + Step.Ref(_trim2._point) + ")," + Step.Bool(SenseAgreement) + ",." + _preference + ".";
        }
    }

    public class IfcBSplineCurveWithKnots : IfcCurve
    {
        private readonly int _degree;
        private readonly List<IfcCartesianPoint> _points;
        private readonly List<int> _multiplicities;
        private readonly List<double> _knots;
        private readonly IfcKnotType _knotType;
        public IfcBSplineCurveWithKnots(int degree, IEnumerable<IfcCartesianPoint> controlPoints, IEnumerable<int> knotMultiplicities, IEnumerable<double> knots, IfcKnotType knotType)
            : base(controlPoints.First()._db)
        {
            _degree = degree;
            _points = controlPoints.ToList();
            _multiplicities = knotMultiplicities.ToList();
            _knots = knots.ToList();
            _knotType = knotType;
        }
        internal override string Arguments()
        {
            // This stub always writes the curve form as .UNSPECIFIED. and ClosedCurve and
            // SelfIntersect as .U., with no way to set them; in GeometryGym they are properties of
            // the curve.
            return _degree + "," + Step.Refs(_points) + ",.UNSPECIFIED.,.U.,.U.,(" + string.Join(",", _multiplicities) + ")," + Step.Reals(_knots) + ",." + _knotType + ".";
        }
    }

    public abstract class IfcProfileDef : StepEntity
    {
        protected readonly string _name;
        protected IfcProfileDef(DatabaseIfc db, string name) : base(db) { _name = name; }
        public IfcProfileTypeEnum ProfileType { get; set; }
    }

    public class IfcArbitraryClosedProfileDef : IfcProfileDef
    {
        private readonly IfcCurve _outerCurve;
        public IfcArbitraryClosedProfileDef(string name, IfcCurve outerCurve) : base(outerCurve._db, name) { _outerCurve = outerCurve; }
        internal override string Arguments() { return "." + ProfileType + ".," + Step.Text(_name) + "," + Step.Ref(_outerCurve); }
    }

    public class IfcCircleProfileDef : IfcProfileDef
    {
        private readonly double _radius;
        public IfcCircleProfileDef(DatabaseIfc db, string name, double radius) : base(db, name) { _radius = radius; }
        public IfcAxis2Placement2D Position { get; set; }
        internal override string Arguments() { return "." + ProfileType + ".," + Step.Text(_name) + "," + Step.Ref(Position) + "," + Step.Real(_radius); }
    }

    public abstract class IfcSolidModel : IfcGeometricRepresentationItem
    {
        protected IfcSolidModel(DatabaseIfc db) : base(db) { }
    }

    /// <summary>The profile swept by an angle (radians) about an axis in the profile's plane.</summary>
    public class IfcRevolvedAreaSolid : IfcSolidModel
    {
        private readonly IfcProfileDef _sweptArea;
        private readonly IfcAxis2Placement3D _position;
        private readonly IfcAxis1Placement _axis;
        private readonly double _angle;
        public IfcRevolvedAreaSolid(IfcProfileDef sweptArea, IfcAxis2Placement3D position, IfcAxis1Placement axis, double angle) : base(sweptArea._db)
        {
            _sweptArea = sweptArea;
            _position = position;
            _axis = axis;
            _angle = angle;
        }
        internal override string Arguments() { return Step.Ref(_sweptArea) + "," + Step.Ref(_position) + "," + Step.Ref(_axis) + "," + Step.Real(_angle); }
    }

    public class IfcSweptDiskSolid : IfcSolidModel
    {
        private readonly IfcCurve _directrix;
        private readonly double _radius;
        public IfcSweptDiskSolid(IfcCurve directrix, double radius) : base(directrix._db)
        {
            _directrix = directrix;
            _radius = radius;
        }
        /// <summary>
        /// This stub always writes InnerRadius, StartParam and EndParam as $; GeometryGym's
        /// IfcSweptDiskSolid can also carry an inner radius.
        /// </summary>
        internal override string Arguments() { return Step.Ref(_directrix) + "," + Step.Real(_radius) + ",$,$,$"; }
    }

    public class IfcFacetedBrep : IfcSolidModel
    {
        private readonly IfcClosedShell _outer;
        public IfcFacetedBrep(IfcClosedShell outer) : base(outer._db) { _outer = outer; }
        internal override string Arguments() { return Step.Ref(_outer); }
    }

    /// <summary>Named by the exporter only; this replacement builds no advanced B-reps.</summary>
    public abstract class IfcAdvancedBrep : IfcSolidModel
    {
        protected IfcAdvancedBrep(DatabaseIfc db) : base(db) { }
    }

    public class IfcVertexPoint : IfcRepresentationItem
    {
        private readonly IfcCartesianPoint _point;
        public IfcVertexPoint(IfcCartesianPoint point) : base(point._db) { _point = point; }
        internal override string Arguments() { return Step.Ref(_point); }
    }

    public class IfcPolyLoop : IfcRepresentationItem
    {
        private readonly List<IfcCartesianPoint> _polygon;
        public IfcPolyLoop(List<IfcCartesianPoint> polygon) : base(polygon[0]._db) { _polygon = new List<IfcCartesianPoint>(polygon); }
        internal override string Arguments() { return Step.Refs(_polygon); }
    }

    public class IfcFaceOuterBound : IfcRepresentationItem
    {
        private readonly IfcPolyLoop _bound;
        private readonly bool _orientation;
        public IfcFaceOuterBound(IfcPolyLoop bound, bool orientation) : base(bound._db)
        {
            _bound = bound;
            _orientation = orientation;
        }
        internal override string Arguments() { return Step.Ref(_bound) + "," + Step.Bool(_orientation); }
    }

    public class IfcFace : IfcRepresentationItem
    {
        private readonly IfcFaceOuterBound _bound;
        public IfcFace(IfcFaceOuterBound bound) : base(bound._db) { _bound = bound; }
        /// <summary>
        /// This stub holds and writes a single bound; an IFC face takes a set of bounds, which the
        /// library's IfcFace accepts.
        /// </summary>
        internal override string Arguments() { return "(" + Step.Ref(_bound) + ")"; }
    }

    /// <summary>Named by the exporter only; this replacement builds no advanced faces.</summary>
    public abstract class IfcAdvancedFace : IfcFace
    {
        protected IfcAdvancedFace(IfcFaceOuterBound bound) : base(bound) { }
    }

    public class IfcClosedShell : IfcRepresentationItem
    {
        private readonly List<IfcFace> _faces;
        public IfcClosedShell(List<IfcFace> faces) : base(faces[0]._db) { _faces = new List<IfcFace>(faces); }
        internal override string Arguments() { return Step.Refs(_faces); }
    }

    /// <summary>Colour with channels from 0 to 1.</summary>
    public class IfcColourRgb : StepEntity
    {
        private readonly double _red, _green, _blue;
        public IfcColourRgb(DatabaseIfc db, double red, double green, double blue) : base(db)
        {
            _red = red;
            _green = green;
            _blue = blue;
        }
        internal override string Arguments() { return "$," + Step.Real(_red) + "," + Step.Real(_green) + "," + Step.Real(_blue); }
    }

    public class IfcSurfaceStyleRendering : StepEntity
    {
        private readonly IfcColourRgb _colour;
        private double? _transparency;
        public IfcSurfaceStyleRendering(IfcColourRgb colour) : base(colour._db) { _colour = colour; }
        /// <summary>From 0 (opaque) to 1.</summary>
        public double Transparency { set { _transparency = value; } }
        internal override string Arguments()
        {
            // This stub writes every other rendering attribute as $ and the reflectance method as
            // .NOTDEFINED., and offers no way to set them.
            return Step.Ref(_colour) + "," + (_transparency.HasValue ? Step.Real(_transparency.Value) : "$") + ",$,$,$,$,$,$,.NOTDEFINED.";
        }
    }

    public class IfcSurfaceStyle : StepEntity
    {
        private readonly IfcSurfaceStyleRendering _rendering;
        public IfcSurfaceStyle(IfcSurfaceStyleRendering rendering) : base(rendering._db) { _rendering = rendering; }
        /// <summary>
        /// This stub always writes Name as $ and Side as .BOTH.; the library lets both be set.
        /// </summary>
        internal override string Arguments() { return "$,.BOTH.,(" + Step.Ref(_rendering) + ")"; }
    }

    public class IfcStyledItem : IfcRepresentationItem
    {
        private readonly IfcRepresentationItem _item;
        private readonly IfcSurfaceStyle _style;
        public IfcStyledItem(IfcRepresentationItem item, IfcSurfaceStyle style) : base(item._db)
        {
            _item = item;
            _style = style;
        }
        internal override string Arguments() { return Step.Ref(_item) + ",(" + Step.Ref(_style) + "),$"; }
    }

    /// <summary>One item in the database's 'Body' context, which is made on first use.</summary>
    public class IfcShapeRepresentation : StepEntity
    {
        private readonly IfcGeometricRepresentationSubContext _context;
        private readonly IfcGeometricRepresentationItem _item;
        public IfcShapeRepresentation(IfcGeometricRepresentationItem item, ShapeRepresentationType type) : base(item._db)
        {
            _context = item._db.BodyContext;
            _item = item;
            RepresentationIdentifier = "Body";
            RepresentationType = type.ToString();
        }
        public string RepresentationIdentifier { get; set; }
        public string RepresentationType { get; set; }
        internal override string Arguments()
        {
            return Step.Ref(_context) + "," + Step.Text(RepresentationIdentifier) + "," + Step.Text(RepresentationType) + ",(" + Step.Ref(_item) + ")";
        }
    }

    public class IfcProductDefinitionShape : StepEntity
    {
        private readonly List<IfcShapeRepresentation> _representations;
        public IfcProductDefinitionShape(List<IfcShapeRepresentation> representations) : base(representations[0]._db)
        {
            _representations = new List<IfcShapeRepresentation>(representations);
        }
        internal override string Arguments() { return "$,$," + Step.Refs(_representations); }
    }

    public class IfcLocalPlacement : StepEntity
    {
        private readonly IfcAxis2Placement3D _placement;
        public IfcLocalPlacement(IfcAxis2Placement3D placement) : base(placement._db) { _placement = placement; }
        internal override string Arguments() { return "$," + Step.Ref(_placement); }
    }

    public class IfcGeometricRepresentationContext : StepEntity
    {
        private readonly IfcAxis2Placement3D _worldCoordinateSystem;
        internal IfcGeometricRepresentationContext(IfcAxis2Placement3D worldCoordinateSystem) : base(worldCoordinateSystem._db)
        {
            _worldCoordinateSystem = worldCoordinateSystem;
        }
        internal override string Arguments() { return "$,'Model',3,1.E-05," + Step.Ref(_worldCoordinateSystem) + ",$"; }
    }

    public class IfcGeometricRepresentationSubContext : StepEntity
    {
        private readonly IfcGeometricRepresentationContext _parent;
        private readonly string _identifier;
        internal IfcGeometricRepresentationSubContext(IfcGeometricRepresentationContext parent, string identifier) : base(parent._db)
        {
            _parent = parent;
            _identifier = identifier;
        }
        internal override string Arguments() { return Step.Text(_identifier) + ",'Model',*,*,*,*," + Step.Ref(_parent) + ",$,.MODEL_VIEW.,$"; }
    }
}
