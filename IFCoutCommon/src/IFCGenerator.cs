/*
 * Builds IFC geometry and property sets with the GeometryGym library from part data and shape
 * descriptions: tori, cones, spheres, cylinders, NURBS-surface edge curves, tessellations, lines,
 * circles, arcs and ellipses. Each builder turns its primitive into an IFC solid or curve and
 * routes every coordinate through GetPointFromList, so equal points share one IfcCartesianPoint
 * cached in pointsDict. AddShape wraps a finished item in a shape representation, styles it with
 * the part's colour when enabled and appends it to ShapeArray. The SetProperties variants attach
 * the current part's names and values to an element as property sets. Set creates the
 * mode-specific helper, and _db, pointsDict, ShapeArray and _currentPart are shared state that
 * callers must fill before building.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using GeometryGym.Ifc;

namespace IFCoutCommon
{
    /// <summary>
    /// Holds the shared IFC database, point cache, current part and output list that all the
    /// builder and property methods read and write.
    /// </summary>
    internal class IFCGenerator
    {
        /// <summary>
        /// Turns on the colour styling step in AddShape; while false, no item gets a surface style.
        /// </summary>
        protected bool m_bShowColor = false;
        /// <summary>
        /// Count of parts added so far, compared against the free-mode limit derived from
        /// NumOFEntities.
        /// </summary>
        protected int _iNumAdded = 0;
        protected List<List<PointXYZ>> AllPoints;
        protected List<int> AllPointsIndexes;
        /// <summary>
        /// Indexed point list read by the integer overload of GetPointFromList; it is separate from
        /// the pointsDict cache.
        /// </summary>
        protected List<IfcCartesianPoint> cartpts;
        /// <summary>
        /// Cache from coordinate to IFC point; all coordinate-based builders look up and insert
        /// here, so it must be created before any shape is built.
        /// </summary>
        protected Dictionary<PointXYZ, IfcCartesianPoint> pointsDict;
        /// <summary>
        /// Helper used when Set is called with a nonzero mode.
        /// </summary>
        private IfcUtils_ADVS _IfcUtils_ADVS = null;
        /// <summary>
        /// Helper used when Set is called with mode 0.
        /// </summary>
        private IfcUtils _IfcUtils = null;
        /// <summary>
        /// Mode chosen in Set; 0 selects IfcUtils, any other value selects IfcUtils_ADVS.
        /// </summary>
        private int _imode = 0;
        private string _sFile = "";
        /// <summary>
        /// Representation type last chosen; the curve export in SetFacesFromNurbSurface switches it
        /// to BoundingBox before each AddShape call.
        /// </summary>
        protected ShapeRepresentationType shaprep = ShapeRepresentationType.SolidModel;
        protected double PI = Math.PI;
        /// <summary>
        /// Part whose class name, property lists, layer, GUID, colour and transparency the property
        /// and colour methods read.
        /// </summary>
        protected Plant3DPartData _currentPart = new Plant3DPartData();
        /// <summary>
        /// Free mode; when true, properties and colours are limited to about the first tenth of
        /// NumOFEntities.
        /// </summary>
        protected bool _IsFree = false;
        protected DatabaseIfc _db;
        protected ReleaseVersion _ReleaseVersion = ReleaseVersion.IFC4X3;
        /// <summary>
        /// Holds the property relation most recently created by a SetProperties variant; each
        /// successful call overwrites it.
        /// </summary>
        protected IfcProductDefinitionShape _rep = null;
        protected IfcBuilding _building = null;
        protected IfcProject _project = null;
        protected IfcRelDefinesByProperties _prop = null;
        /// <summary>
        /// Counter exposed through GetCount.
        /// </summary>
        internal Int32 _iCounter = 0;
        /// <summary>
        /// Total entity count used only to derive the free-mode limit of NumOFEntities * 10 / 100.
        /// </summary>
        private int NumOFEntities = 0;
        public string csMessage = "";
        protected string SolidModel = "SweptSolid";
        /// <summary>
        /// Output list that AddShape appends to; while it is null, AddShape does nothing.
        /// </summary>
        protected List<IfcShapeRepresentation> ShapeArray = null;

        /// <summary>
        /// Number of decimals Prec rounds to; with 5, 1.2345678 becomes 1.23457.
        /// </summary>
        protected int RoundVal = 5;
        /// <summary>
        /// Incremented once per AddShape call that gets past the null checks.
        /// </summary>
        protected int identifier = 1;
        protected bool _bCombineSolids = false;
        protected List<IfcSolidModel> _AllSolidsUnion;
        protected List<IfcSolidModel> _AllSolidsSubtract;
        protected IfcAdvancedBrep _PlanesAdvancedBrep = null;
        protected StringCollection entNames = null;
        protected BrepSimpleClone _brepSimpleClone = new BrepSimpleClone();
        protected string sFile = "";
        protected IFCUnits _IFCUnits = IFCUnits.Millimetre;
        protected const string CurrentVersion = "IFCout / IFCout Cloud version 2025.02.19";

        public int GetCount()
        {
            return _iCounter;
        }

        public void SetFilePath(string s)
        {
            sFile = s;
        }
        /// <summary>
        /// Math.Round with no mode rounds halves to the nearest even digit, so with RoundVal 5 the
        /// value 0.123455 becomes 0.12346 and 0.123465 becomes 0.12346.
        /// </summary>
        protected double Prec(double d)
        {
            return Math.Round(d, RoundVal);
        }
        /// <summary>
        /// Rounds each component separately; no normalisation is done, so a rounded unit vector may
        /// no longer have length exactly 1.
        /// </summary>
        protected VectorXYZ PrecV(VectorXYZ vec)
        {
            return new VectorXYZ(Prec(vec.x), Prec(vec.y), Prec(vec.z));
        }
        /// <summary>
        /// Fixed sample count of 15, independent of any input.
        /// </summary>
        protected int GetNumPoints()
        {
            return 15;
        }
        public void SetNumOFEntities(int num)
        {
            NumOFEntities = num;
        }
        public void SetFree(bool b)
        {
            _IsFree = b;
        }
        /// <summary>
        /// Builds one property set named after PnPClassName, pairing each entry of PropNames with
        /// the value at the same index in PropValues. The set is created only if at least one pair
        /// has a non-blank value; then LAYER and an "R,G,B" Color string are appended and the set
        /// is related to the element. Any exception is swallowed, leaving _prop as it was.
        /// </summary>
        protected void SetProperties(IfcElement element)
        {
            if (_IsFree)
            {
                // Integer arithmetic: 250 entities give a limit of 25, so properties are skipped
                // once _iNumAdded reaches 26; with fewer than 10 entities the limit is 0 and every
                // part after the first is skipped.
                int cnt = NumOFEntities * 10 / 100;
                if (_iNumAdded > cnt)
                {
                    return;
                }
            }
            string name = _currentPart.PnPClassName;
            int nc = 0;

            var ifcList = new List<IfcProperty>();

            foreach (string sn in _currentPart.PropNames)
            {
                // PropValues may be shorter than PropNames; names past its end, or with blank
                // values, are skipped, while nc still advances to keep the pairing by index.
                if (_currentPart.PropValues.Count > nc && _currentPart.PropValues[nc].Trim().Length > 0)
                {
                    String str = _currentPart.PropValues[nc];
                    // Values longer than 150 characters are cut to their first 149.
                    if (_currentPart.PropValues[nc].Length > 150)
                        str = _currentPart.PropValues[nc].Substring(0, 149);
                    ifcList.Add(new IfcPropertySingleValue(_db, sn, str));
                }
                nc++;
            }
            try
            {
                if (ifcList.Count > 0)
                {
                    IfcPropertySet props = new IfcPropertySet(name, ifcList);
                    props.AddProperty(new IfcPropertySingleValue(_db, "LAYER", _currentPart.Find("LAYER")));
                    // Colour is written as three decimal channels joined by commas, for example
                    // red 255, green 128, blue 0 gives "255,128,0".
                    props.AddProperty(new IfcPropertySingleValue(_db, "Color", _currentPart.Red.ToString() + "," + _currentPart.Green.ToString() + "," + _currentPart.Blue.ToString()));
                    // Overwrites any relation stored by an earlier call.
                    _prop = new IfcRelDefinesByProperties(element, props);
                    _prop.Name = name;
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Builds a property set named by tag and, depending on the tag, copies one property into
        /// element.Name. It also carries a GUID over from PnPGuid. Unlike the other overload, LAYER
        /// and Color are added even when no part property has a value. Any exception, including one
        /// from parsing the GUID, abandons the whole set.
        /// </summary>
        protected void SetProperties(IfcElement element, String tag)
        {
            if (_IsFree)
            {
                int cnt = NumOFEntities * 10 / 100;
                if (_iNumAdded > cnt)
                {
                    return;
                }
            }
            try
            {
                // A non-blank PnPGuid that is not valid Guid text makes the constructor throw, so
                // the catch below skips every property for this element.
                if (_currentPart.PnPGuid.Trim().Length > 0)
                {
                    element.Guid = new Guid(_currentPart.PnPGuid);
                }
                // The first entry is always PnPClassName, added before the part's own properties.
                IfcPropertySet properties = new IfcPropertySet(_db, tag);
                properties.AddProperty(new IfcPropertySingleValue(_db, "PnPClassName", _currentPart.PnPClassName));

                bool bSpecial = false;
                // Tag and property-name tests use ToUpper, so they ignore case: "SpecialPart" and
                // "SPECIALPART" both match.
                if(tag.ToUpper().Equals("SPECIALPART"))
                {
                    bSpecial = true;
                }
                // Same index pairing as the untagged overload: a name without a matching non-blank
                // value is dropped.
                for (int i = 0; i < _currentPart.PropNames.Count; i++)
                {
                    String s = _currentPart.PropNames[i];
                    if (_currentPart.PropValues.Count > i && _currentPart.PropValues[i].Trim().Length > 0)
                    {
                        String str = _currentPart.PropValues[i];
                        if (str.Length > 150)
                            str = _currentPart.PropValues[i].Substring(0, 149);

                        // The name rules run in PropNames order, so if several matching names have
                        // values, the last one processed sets element.Name.
                        if (bSpecial)
                        {
                            if(s.ToUpper().Equals("BLOCK NAME"))
                            {
                                element.Name = str;
                            }
                        }

                        if (tag.ToUpper().Equals("PLATE"))
                        {
                            if (s.ToUpper().Equals("NAME"))
                            {
                                element.Name = str;
                            }
                        }
                        // For plates, "BOM: NAME" is left out of the set altogether; continue
                        // skips the add below.
                        if (tag.ToUpper().Equals("PLATE"))
                        {
                            if (s.ToUpper().Equals("BOM: NAME"))
                            {
                                continue;
                            }
                        }
                        // For beams, "BOM: NAME" supplies the element name and is still added as a
                        // property.
                        if (tag.ToUpper().Equals("BEAM"))
                        {
                            if (s.ToUpper().Equals("BOM: NAME"))
                            {
                                element.Name = str;
                            }
                        }
                        if (tag.ToUpper().Equals("BOLT"))
                        {
                            if (s.ToUpper().Equals("NAME"))
                            {
                                element.Name = str;
                            }
                        }
                        // Names starting with "WSA_" or "WSA " have every underscore replaced by a
                        // space, so "WSA_PART_ID" is stored as "WSA PART ID"; other names are kept
                        // as given.
                        if (s.ToUpper().StartsWith("WSA_") || s.ToUpper().StartsWith("WSA "))
                        {
                            string ss = s.Replace("_", " ");
                            if (s.Contains("ID"))
                            {
                                properties.AddProperty(new IfcPropertySingleValue(_db, ss, str));
                            }
                            else
                            {
                                properties.AddProperty(new IfcPropertySingleValue(_db, ss, str));
                            }
                        }
                        else
                        {
                            properties.AddProperty(new IfcPropertySingleValue(_db, s, str));
                        }
                    }
                }
                // These two entries come after the part's properties, so a part property called
                // LAYER or Color appears before them in the same set.
                properties.AddProperty(new IfcPropertySingleValue(_db, "LAYER", _currentPart.Find("LAYER")));
                properties.AddProperty(new IfcPropertySingleValue(_db, "Color", _currentPart.Red.ToString() + "," + _currentPart.Green.ToString() + "," + _currentPart.Blue.ToString()));
                // Replaces any earlier relation held in _prop.
                _prop = new IfcRelDefinesByProperties(element, properties);
                return;
            }
            catch
            {
            }
        }
        /// <summary>
        /// Setter assigns only when the reference differs; the result is the same as a plain
        /// assignment.
        /// </summary>
        internal IfcUtils_ADVS IfcUtils_ADVS
        {
            get { return _IfcUtils_ADVS; }
            set
            {
                if (_IfcUtils_ADVS != value)
                {
                    _IfcUtils_ADVS = value;
                }
            }
        }
        internal IfcUtils IfcUtils
        {
            get { return _IfcUtils; }
            set
            {
                if (_IfcUtils != value)
                {
                    _IfcUtils = value;
                }
            }
        }
        /// <summary>
        /// Only the helper for the chosen mode is created; the other field keeps whatever value it
        /// held before.
        /// </summary>
        internal void Set(int imode, ReleaseVersion release, String sFile, bool bShowColor)
        {
            _imode = imode;
            _sFile = sFile;
            _ReleaseVersion = release;
            if (_imode == 0)
            {
                // Mode 0 builds the plain helper; any other mode value reaches the ADVS branch.
                _IfcUtils = new IfcUtils(_ReleaseVersion, _sFile, bShowColor);
            }
            else
            {
                _IfcUtils_ADVS = new IfcUtils_ADVS(_ReleaseVersion, _sFile, bShowColor);
            }
        }
        /// <summary>
        /// Points are shared through pointsDict, keyed on the point, so equal coordinates reuse
        /// one IfcCartesianPoint. pointsDict must be created before the first call.
        /// </summary>
        protected void GetPointFromList(ref IfcCartesianPoint cpt, PointXYZ pt0)
        {
            // A miss creates the point in _db and caches it; a hit returns the cached instance, so
            // many entities can end up referencing the same point.
            if (!pointsDict.TryGetValue(pt0, out cpt))
            {
                cpt = new IfcCartesianPoint(_db, pt0.x, pt0.y, pt0.z);
                pointsDict.Add(pt0, cpt);
            }
        }
        /// <summary>
        /// Returns null both when CreateTorus yields null and when it throws.
        /// </summary>
        protected IfcSolidModel DoSingleTorus(IFCTorus torus)
        {
            try
            {
                IfcRevolvedAreaSolid solid = CreateTorus(torus);
                if (solid != null) return solid;
            }
            catch
            {

            }
            return null;
        }
        /// <summary>
        /// Cones with an absolute Length of 1 or less come back as null from CreateCone and
        /// therefore null here.
        /// </summary>
        protected IfcSolidModel DoSingleCone(IFCCone cone)
        {
            try
            {
                IfcRevolvedAreaSolid solid = CreateCone(cone);
                if (solid != null) return solid;
            }
            catch
            {

            }
            return null;
        }
        /// <summary>
        /// Revolves a closed polyline profile a full turn (2π) about the local x axis of a
        /// placement at pt1. That placement takes zaxis as its z direction and xaxis as its
        /// reference direction. Placement values are rounded with Prec, while the profile points
        /// are used exactly as given.
        /// </summary>
        protected IfcRevolvedAreaSolid GetRevolvedSolid(VectorXYZ xaxis, VectorXYZ zaxis, List<PointXYZ> Profile, PointXYZ pt1)
        {
            double angle = 2 * PI;

            List<IfcCartesianPoint> cartpts = new List<IfcCartesianPoint>();
            foreach (var point in Profile)
            {
                IfcCartesianPoint cpt = null;
                GetPointFromList(ref cpt, new PointXYZ(point.x, point.y, point.z));
                cartpts.Add(cpt);
            }
            // The profile points are cached before this check, so they stay in pointsDict and _db
            // even when null is returned for fewer than three points.
            if (Profile.Count < 3)
                return null;

            IfcDirection ifcdir3 = new IfcDirection(_db, Prec(zaxis.x), Prec(zaxis.y), Prec(zaxis.z));
            IfcDirection ifcdir2 = new IfcDirection(_db, Prec(xaxis.x), Prec(xaxis.y), Prec(xaxis.z));
            IfcCartesianPoint cadpt1 = null;
            GetPointFromList(ref cadpt1, new PointXYZ(Prec(pt1.x), Prec(pt1.y), Prec(pt1.z)));

            IfcAxis2Placement3D ax3d = new IfcAxis2Placement3D(cadpt1, ifcdir3, ifcdir2);
            IfcAxis1Placement ifcax1 = new IfcAxis1Placement(new IfcDirection(_db, 1, 0, 0));
            IfcPolyline pol2 = new IfcPolyline(cartpts);
            // The profile is a polyline through the points in order, marked as an area profile so
            // it is swept as a filled region.
            IfcArbitraryClosedProfileDef ifccp = new IfcArbitraryClosedProfileDef("pol2",pol2);
            ifccp.ProfileType = IfcProfileTypeEnum.AREA;
            return new IfcRevolvedAreaSolid(ifccp, ax3d, ifcax1, angle);
        }

        protected void ExportHalfCylinder(IFCHalfCylinder cy)
        {

        }
        protected void ExportExternalSurface(IFCExternalSurface extsur)
        {

        }
        /// <summary>
        /// Emits each curve stored on the surface as its own Curve3D shape through AddShape,
        /// handling NURBS, arc, circle and line curves in that order. The faces list is passed
        /// through but not changed here.
        /// </summary>
        protected void SetFacesFromNurbSurface(IFCNurbSurface ns, ref List<IfcAdvancedFace> faces)
        {
            // c is reset to 0 before and after counting each knot value, so it holds the
            // multiplicity of one value at a time.
            int c = 0;
            foreach (IFCNurbCurve nc in ns.nurbCurves)
            {
                int degree = nc.degree;
                List<IfcCartesianPoint> lstpts = new List<IfcCartesianPoint>();
                foreach(PointXYZ pt in nc.ControlPoints)
                {
                    IfcCartesianPoint cpt = null;
                    GetPointFromList(ref cpt, new PointXYZ(pt.x, pt.y, pt.z));
                    lstpts.Add(cpt);
                }
                List<Int32> kntmults = new List<Int32>();
                // Knots are reduced to distinct values, a knot within 0.001 of one already kept
                // counting as that one, and each value's multiplicity is counted with the same
                // tolerance. Example: knots 0,0,0,1,1,1 give unique values {0,1} with
                // multiplicities {3,3}.
                HashSet<Double> knotsUnique = new HashSet<double>();
                foreach (var val in nc.uKnots)
                    if (!knotsUnique.Any(k => Math.Abs(k - val) < 0.001))
                        knotsUnique.Add(val);
                c = 0;
                foreach (var val in knotsUnique)
                {
                    foreach (var val2 in nc.uKnots)
                    {
                        if (Math.Abs(val - val2) < 0.001)
                        {
                            c++;
                        }
                    }
                    kntmults.Add(c);
                    c = 0;
                }

                Double cnd = nc.StartPt.DistanceTo(nc.EndPt);
                IfcCartesianPoint startpt = null;
                GetPointFromList(ref startpt, new PointXYZ(nc.StartPt.x, nc.StartPt.y, nc.StartPt.z));
                IfcCartesianPoint endpt = null;
                GetPointFromList(ref endpt, new PointXYZ(nc.EndPt.x, nc.EndPt.y, nc.EndPt.z));
                IfcVertexPoint vps = new IfcVertexPoint(startpt);
                IfcVertexPoint vpe = new IfcVertexPoint(endpt);
                // The knot type is left unspecified, so only the multiplicity and value lists
                // describe the knot vector.
                IfcKnotType knttp = IfcKnotType.UNSPECIFIED;
                
                // Control points come from the shared cache, so a control point equal to any
                // earlier point reuses that IFC point.
                IfcBSplineCurveWithKnots ifcbline = new IfcBSplineCurveWithKnots(degree, lstpts, kntmults, knotsUnique, knttp);

                shaprep = ShapeRepresentationType.BoundingBox;
                AddShape(ifcbline, "Curve3D");
            }

            // Each arc becomes a circle centred on Pt1, with Normal as its axis and
            // CalculatedRadius as its radius, trimmed between the cartesian points Pt2 and Pt3.
            foreach(CEArc ra in ns.arcCurves)
            {
                IfcCartesianPoint pt0 = null;
                GetPointFromList(ref pt0, new PointXYZ(ra.Pt1.x, ra.Pt1.y, ra.Pt1.z)); 
                IfcCartesianPoint pt1 = null;
                GetPointFromList(ref pt1, new PointXYZ(ra.Pt2.x, ra.Pt2.y, ra.Pt2.z));
                IfcCartesianPoint pt2 = null;
                GetPointFromList(ref pt2, new PointXYZ(ra.Pt3.x, ra.Pt3.y, ra.Pt3.z));
                IfcAxis2Placement3D ifcaxis2 = new IfcAxis2Placement3D(pt0);
                ifcaxis2.Axis = new IfcDirection(_db, ra.Normal.x, ra.Normal.y, ra.Normal.z);
                IfcCircle ifcCir = new IfcCircle(ifcaxis2, ra.CalculatedRadius);
                ifcCir.Position = ifcaxis2;
                bool bSense = false;
                PointXYZ pt1c = new PointXYZ(ra.Pt2.x, ra.Pt2.y, ra.Pt2.z);
                PointXYZ pt2c = new PointXYZ(ra.Pt3.x, ra.Pt3.y, ra.Pt3.z);
                IfcCartesianPoint spt = null;
                GetPointFromList(ref spt, new PointXYZ(pt1c.x, pt1c.y, pt1c.z));
                IfcCartesianPoint ept = null;
                GetPointFromList(ref ept, new PointXYZ(pt2c.x, pt2c.y, pt2c.z));
                IfcVertexPoint vps = new IfcVertexPoint(spt);
                IfcVertexPoint vpe = new IfcVertexPoint(ept);
                IfcTrimmingSelect info1 = new IfcTrimmingSelect(pt1);
                IfcTrimmingSelect info2 = new IfcTrimmingSelect(pt2);
                // The curve is built with sense false first; if the created curve reports
                // SenseAgreement false, it is rebuilt with the flag inverted to true.
                IfcTrimmedCurve tc = new IfcTrimmedCurve(ifcCir, info1, info2, bSense, IfcTrimmingPreference.CARTESIAN);
                if (!tc.SenseAgreement)
                {
                    tc = new IfcTrimmedCurve(ifcCir, info1, info2, !bSense, IfcTrimmingPreference.CARTESIAN);
                }
                shaprep = ShapeRepresentationType.BoundingBox;
                AddShape(tc, "Curve3D");
            }
            // Circles are exported whole, centred on Center with Normal as the axis, and no
            // trimming is applied.
            foreach (CECircle c0 in ns.circleCurves)
            {
                PointXYZ pt0 = new PointXYZ(c0.Center.x, c0.Center.y, c0.Center.z);
                IfcCartesianPoint spt = null;
                GetPointFromList(ref spt, new PointXYZ(pt0.x, pt0.y, pt0.z));
                IfcVertexPoint vp0 = new IfcVertexPoint(spt);
                IfcAxis2Placement3D ifcaxis2 = new IfcAxis2Placement3D(spt);
                ifcaxis2.Axis = new IfcDirection(_db, c0.Normal.x, c0.Normal.y, c0.Normal.z);
                IfcCircle ifcCir = new IfcCircle(ifcaxis2, c0.Radius);
                ifcCir.Position = ifcaxis2;
                shaprep = ShapeRepresentationType.BoundingBox;
                AddShape(ifcCir, "Curve3D");
            }
            // Each line becomes a two-point polyline from StartPt to EndPt.
            foreach (CELine le in ns.lineCurves)
            {
                PointXYZ pt0 = new PointXYZ(le.StartPt.x, le.StartPt.y, le.StartPt.z);
                PointXYZ pt1 = new PointXYZ(le.EndPt.x, le.EndPt.y, le.EndPt.z);
                IfcCartesianPoint spt = null;
                GetPointFromList(ref spt, new PointXYZ(pt0.x, pt0.y, pt0.z));
                IfcCartesianPoint ept = null;
                GetPointFromList(ref ept, new PointXYZ(pt1.x, pt1.y, pt1.z));
                IfcPolyline ifcLine = new IfcPolyline(spt, ept);
                shaprep = ShapeRepresentationType.BoundingBox;
                AddShape(ifcLine, "Curve3D");
            }
        }
        /// <summary>
        /// Builds a cone as a revolved profile placed at conebase, passing AxisOfSymmetry as the x
        /// direction and ReferenceAxis as the z direction to GetRevolvedSolid. Cones whose absolute
        /// Length is 1 or less return null.
        /// </summary>
        protected IfcRevolvedAreaSolid CreateCone(IFCCone cone)
        {
            PointXYZ pt1c = cone.BaseCenter;
            if (Math.Abs(cone.Length) > 1)
            {
                double dlen = cone.apexLength;
                double dangle = Math.Tan(cone.HalfAngle);
                double dradius = cone.Radius;

                double tdiff = Math.Abs(cone.totalLength - cone.apexLength);
                bool bSpecial = false;
                // If totalLength is above 1, pt3 is added to the profile, giving five points instead
                // of four. Both versions start and end at the default PointXYZ, which closes the
                // outline.
                if (cone.totalLength > 1)
                {
                    bSpecial = true;
                }
                List<PointXYZ> prof = new List<PointXYZ>();
                if (!bSpecial)
                {
                    prof.Add(new PointXYZ());
                    prof.Add(cone.pt1);
                    prof.Add(cone.pt4);
                    prof.Add(new PointXYZ());
                }
                else
                {
                    prof.Add(new PointXYZ());
                    prof.Add(cone.pt1);
                    prof.Add(cone.pt3);
                    prof.Add(cone.pt4);
                    prof.Add(new PointXYZ());
                }
                // Both profiles have at least four points, so the three-point minimum in
                // GetRevolvedSolid is met.
                return GetRevolvedSolid(cone.AxisOfSymmetry, cone.ReferenceAxis, prof, cone.conebase);
            }
            else
                return null;
        }

        /// <summary>
        /// Revolves the sample points, closed by repeating the first one, a full turn about the
        /// local x axis of a default-oriented placement at Center. An empty sample list or any
        /// exception gives null.
        /// </summary>
        protected IfcRevolvedAreaSolid CreateSphere(IFCSphere sphere)
        {
            try
            {
                List<IfcCartesianPoint> lpts = new List<IfcCartesianPoint>();
                if (sphere.SamplePoints.Count == 0)
                    return null;
                foreach(PointXYZ pt in sphere.SamplePoints)
                {
                    IfcCartesianPoint cpt = null;
                    GetPointFromList(ref cpt, new PointXYZ(pt.x, pt.y, pt.z));
                    lpts.Add(cpt);
                }
                IfcCartesianPoint cptcl = null;
                // Appending the first sample point again closes the polyline, so three samples
                // yield a four-point outline.
                GetPointFromList(ref cptcl, new PointXYZ(sphere.SamplePoints[0].x, sphere.SamplePoints[0].y, sphere.SamplePoints[0].z));
                lpts.Add(cptcl);
                IfcPolyline pline = new IfcPolyline(lpts);
                IfcArbitraryClosedProfileDef ifccp = new IfcArbitraryClosedProfileDef("pol2", pline);
                IfcCartesianPoint pts0 = null;
                GetPointFromList(ref pts0, new PointXYZ(sphere.Center.x, sphere.Center.y, sphere.Center.z));
                IfcAxis2Placement3D ax3d = new IfcAxis2Placement3D(pts0);
                IfcAxis1Placement ifcax1 = new IfcAxis1Placement(new IfcDirection(_db, 1, 0, 0));
                // PI * 2 is a full revolution, so the profile sweeps all the way around.
                return new IfcRevolvedAreaSolid(ifccp, ax3d, ifcax1, PI * 2);
            }
            catch
            {
                return null;
            }
        }
        protected IfcSolidModel DoSingleSphere(IFCSphere sphere)
        {
            try
            {
                IfcRevolvedAreaSolid solid = CreateSphere(sphere);
                if (solid != null) return solid;
            }
            catch
            {

            }
            return null;
        }
        /// <summary>
        /// Start and end points at zero distance give null. Otherwise, for example, start (0,0,0),
        /// end (0,0,100) and radius 25 give a swept disk of radius 25 along a 100-unit segment.
        /// </summary>
        protected IfcSolidModel CreateCylinder(IFCCylinder cy)
        {
            if (cy.startPt.DistanceTo(cy.endPt) > 0)
            {
                return GetExtrusion(cy);
            }
            else
                return null;
        }
        /// <summary>
        /// pl keeps its incoming value when curve is not a CELine.
        /// </summary>
        protected void SetLine(ref IfcPolyline pl,CECurve curve)
        {
            CELine cel = curve as CELine;
            if (cel != null)
            {
                IfcCartesianPoint pt0 = null;
                GetPointFromList(ref pt0, new PointXYZ(cel.StartPt.x, cel.StartPt.y, cel.StartPt.z));
                IfcCartesianPoint pt1 = null;
                GetPointFromList(ref pt1, new PointXYZ(cel.EndPt.x, cel.EndPt.y, cel.EndPt.z));
                pl = new IfcPolyline(pt0, pt1);
            }
        }

        /// <summary>
        /// Places the circle at Center with Normal as its axis and Perp as its reference direction;
        /// c1 is unchanged when curve is not a CECircle.
        /// </summary>
        protected void SetCircle(ref IfcCircle c1, CECurve curve)
        {
            CECircle cec = curve as CECircle;
            if (cec !=null)
            {
                VectorXYZ vx = new VectorXYZ(cec.Normal.x, cec.Normal.y, cec.Normal.z);
                VectorXYZ vy = new VectorXYZ(cec.Perp.x, cec.Perp.y, cec.Perp.z);
                IfcCartesianPoint pt0 = null;
                GetPointFromList(ref pt0, new PointXYZ(cec.Center.x, cec.Center.y, cec.Center.z));
                IfcAxis2Placement3D ax3d = new IfcAxis2Placement3D(pt0, new IfcDirection(_db, cec.Normal.x, cec.Normal.y, cec.Normal.z), new IfcDirection(_db, vy.x, vy.y, vy.z));
                c1 = new IfcCircle(ax3d, cec.Radius);
            }
        }

        /// <summary>
        /// Same construction as the arc loop in SetFacesFromNurbSurface: circle about Pt1, trimmed
        /// from Pt2 to Pt3, with the sense flag flipped if the first build disagrees.
        /// </summary>
        protected void SetArc(ref IfcTrimmedCurve tc, CECurve curve)
        {
            CEArc ceArc = curve as CEArc;
            if (ceArc != null) {
                IfcCartesianPoint ptc = null;
                GetPointFromList(ref ptc, new PointXYZ(ceArc.Pt1.x, ceArc.Pt1.y, ceArc.Pt1.z));
                IfcAxis2Placement3D ax3d = new IfcAxis2Placement3D(ptc);
                ax3d.Axis = new IfcDirection(_db, ceArc.Normal.x, ceArc.Normal.y, ceArc.Normal.z);
                IfcCircle cir = new IfcCircle(ax3d, ceArc.CalculatedRadius);
                cir.Position = ax3d;

                IfcCartesianPoint pt1 = null;
                GetPointFromList(ref pt1, new PointXYZ(ceArc.Pt2.x, ceArc.Pt2.y, ceArc.Pt2.z));
                IfcCartesianPoint pt2 = null;
                GetPointFromList(ref pt2, new PointXYZ(ceArc.Pt3.x, ceArc.Pt3.y, ceArc.Pt3.z));

                bool bSense = false;
                IfcTrimmingSelect info1 = new IfcTrimmingSelect(pt1);
                IfcTrimmingSelect info2 = new IfcTrimmingSelect(pt2);
                tc = new IfcTrimmedCurve(cir, info1, info2, bSense, IfcTrimmingPreference.CARTESIAN);
                if (!tc.SenseAgreement)
                {
                    tc = new IfcTrimmedCurve(cir, info1, info2, !bSense, IfcTrimmingPreference.CARTESIAN);
                }
            }
        }

        /// <summary>
        /// The ellipse axis is MajorAxis × MinorAxis and the reference direction is MajorAxis; for
        /// example, major (1,0,0) and minor (0,1,0) give axis (0,0,1). c1 is unchanged for other
        /// curve types.
        /// </summary>
        protected void SetEllipse(ref IfcEllipse c1, CECurve curve)
        {
            CEEllipse cec = curve as CEEllipse;
            if (cec != null)
            {
                VectorXYZ vx = new VectorXYZ(cec.MajorAxis.x, cec.MajorAxis.y, cec.MajorAxis.z);
                VectorXYZ vy = new VectorXYZ(cec.MinorAxis.x, cec.MinorAxis.y, cec.MinorAxis.z);
                VectorXYZ vz = vx.CrossProduct(vy);
                IfcCartesianPoint pt0 = null;
                GetPointFromList(ref pt0, new PointXYZ(cec.Center.x, cec.Center.y, cec.Center.z));
                IfcAxis2Placement3D ax3d = new IfcAxis2Placement3D(pt0, new IfcDirection(_db, vz.x, vz.y, vz.z), new IfcDirection(_db, vx.x, vx.y, vx.z));
                c1 = new IfcEllipse(ax3d, cec.MajorRadius, cec.MinorRadius);
            }
        }
        /// <summary>
        /// Returns null when CreateCylinder yields null or throws.
        /// </summary>
        protected IfcSolidModel DoSingleCylinder(IFCCylinder cy)
        {
            try
            {
                IfcSolidModel solid = CreateCylinder(cy);
                if (solid != null) return solid;
            }
            catch
            {

            }
            return null;
        }
        /// <summary>
        /// Sweeps a disk of cy.Radius along the straight segment from startPt to endPt; a radius of
        /// zero or less gives null.
        /// </summary>
        protected IfcSolidModel GetExtrusion(IFCCylinder cy)
        {
            var pointlist = new List<Tuple<double, double, double>>
            {
                new Tuple<double, double, double>(cy.startPt.x, cy.startPt.y, cy.startPt.z),
                new Tuple<double, double, double>( cy.endPt.x, cy.endPt.y, cy.endPt.z )
            };
            if (cy.Radius > 0 && pointlist.Count > 1)
            {
                return new IfcSweptDiskSolid(new IfcPolyline(_db, pointlist), cy.Radius);
            }
            return null;
        }

        /// <summary>
        /// Sweeps a circle of MinorRadius, offset by MajorRadius from the revolution axis, through
        /// the torus angle about the local x axis of a placement at Center. That final placement
        /// takes ReferenceAxis as its z direction and AxisOfSymmetry as its reference direction.
        /// </summary>
        protected IfcRevolvedAreaSolid CreateTorus(IFCTorus torus)
        {
            double majorradius = torus.MajorRadius;
            double minorradius = torus.MinorRadius;
            PointXYZ pt1 = torus.Center;
            VectorXYZ vec1 = torus.ReferenceAxis;
            VectorXYZ vec2 = torus.AxisOfSymmetry;

            // Create center point for reference points
            IfcCartesianPoint cartcen = null;
            GetPointFromList(ref cartcen, new PointXYZ(pt1.x, pt1.y, pt1.z));

            // Create 3D axis to later create offset & rotation 
            IfcAxis2Placement3D ax3d = new IfcAxis2Placement3D(cartcen);
            ax3d.Axis = new IfcDirection(_db, vec2.x, vec2.y, vec2.z);
            ax3d.RefDirection = new IfcDirection(_db, vec1.x, vec1.y, vec1.z);
            IfcCircle cir = new IfcCircle(ax3d, majorradius);
            cir.Position = ax3d;

            // Get Angle & Checking value
            double ddAngle = 0 - torus.Angle;    // 실제 시계방향이 마이너스 각도 

            // 각도가 1.5보다 크고 1.58보다 작으면 직각으로 설정하여 그래프 겹치지 않도록 조절.
            if ((ddAngle > 1.5) && (ddAngle < 1.58))
            {
                // Example: Angle -1.55 gives ddAngle 1.55, which becomes π/2 ≈ 1.5708; Angle -1.6
                // stays at 1.6.
                ddAngle = Math.PI / 2;
            }

            double displace = majorradius;
            // A full torus overrides whatever angle was computed above with 2π.
            if (torus.FullTorus)
            {
                ddAngle = 2 * Math.PI;
            }

            // Collapse all point using set rounding digit
            IfcDirection ifcdir3 = new IfcDirection(_db, Prec(vec2.x), Prec(vec2.y), Prec(vec2.z));
            IfcDirection ifcdir2 = new IfcDirection(_db, Prec(vec1.x), Prec(vec1.y), Prec(vec1.z));
            IfcCartesianPoint cadpt1 = null;
            GetPointFromList(ref cadpt1, new PointXYZ(Prec(pt1.x), Prec(pt1.y), Prec(pt1.z)));

            // create circle profile & contour 3d reference information
            IfcAxis2Placement3D ax3d2 = new IfcAxis2Placement3D(cadpt1, ifcdir2, ifcdir3);
            IfcAxis1Placement ifcax1 = new IfcAxis1Placement(new IfcDirection(_db, 1, 0, 0));
            IfcCircleProfileDef ifccp = new IfcCircleProfileDef(_db, "Default", minorradius);
            // The profile circle's centre is moved to (0, MajorRadius); for example, major 100 and
            // minor 10 give a tube of radius 10 whose centre is 100 from the axis.
            IfcAxis2Placement2D axPlace2 = new IfcAxis2Placement2D(new IfcCartesianPoint(_db, Prec(0.0), Prec(displace)));
            axPlace2.RefDirection = new IfcDirection(_db, 1, 0);
            ifccp.Position = axPlace2;

            // create final solid
            return new IfcRevolvedAreaSolid(ifccp, ax3d2, ifcax1, ddAngle);
        }

        /// <summary>
        /// Fetches a point by position from cartpts. An out-of-range or negative index, or a null
        /// list, leaves cpt as it was passed in, because the range check or the catch stops the
        /// assignment.
        /// </summary>
        protected void GetPointFromList(ref IfcCartesianPoint cpt,int index)
        {
            try
            {
                if (cartpts.Count > index)
                {
                    cpt = cartpts[index];
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Attaches a surface style to the item. Insulation parts with a transparency above 0 take
        /// their RGB from _brepSimpleClone and have Transparency scaled from percent, so 40 becomes
        /// 0.4. Other parts use the part's own RGB. Channels are divided by 255, so 128 becomes
        /// about 0.502.
        /// </summary>
        private void SetColor(IfcGeometricRepresentationItem model)
        {
            IfcSurfaceStyleRendering ssr;
            IfcSurfaceStyle ss;
            if (_currentPart.Transparency > 0 && _brepSimpleClone._IsInsulation)
            {
                ssr = new IfcSurfaceStyleRendering(new IfcColourRgb(_db, _brepSimpleClone.RED / 255.0, _brepSimpleClone.GREEN / 255.0, _brepSimpleClone.BLUE / 255.0));
                ssr.Transparency = _currentPart.Transparency / 100.0;
                ss = new IfcSurfaceStyle(ssr);
                IfcStyledItem si = new IfcStyledItem(model, ss);
            }
            else
            {
                ss = new IfcSurfaceStyle(new IfcSurfaceStyleRendering(new IfcColourRgb(_db, _currentPart.Red / 255.0, _currentPart.Green / 255.0, _currentPart.Blue / 255.0)));
                IfcStyledItem si = new IfcStyledItem(model, ss);
            }
        }
        /// <summary>
        /// Wraps the item in a Body shape representation of type stype and appends it to
        /// ShapeArray. A null ShapeArray or null item returns at once, and an exception anywhere
        /// skips the append.
        /// </summary>
        protected void AddShape(IfcGeometricRepresentationItem model, String stype)
        {
            if (ShapeArray == null)
            {
                return;
            }
            if (model == null)
                return;
            try
            {
                IfcShapeRepresentation shp = new IfcShapeRepresentation(model, ShapeRepresentationType.SolidModel);
                shp.RepresentationType = stype;
                shp.RepresentationIdentifier = "Body";//typically Body
                identifier++;
                if (m_bShowColor)
                {
                    // A colour of 0,0,0 counts as unset, so black parts get no style.
                    if (_currentPart.Red > 0 || _currentPart.Green > 0 || _currentPart.Blue > 0)
                    {
                        if (_IsFree)
                        {
                            int cnt = NumOFEntities * 10 / 100;
                            // Free mode styles only while _iNumAdded is below the tenth limit;
                            // with 250 entities that is while fewer than 25 parts have been added.
                            if (_iNumAdded < cnt)
                            {
                                SetColor(model);
                            }
                        }
                        else
                        {
                            SetColor(model);
                        }
                    }
                }
                ShapeArray.Add(shp);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Converts each triangle of the tessellation into a face with a single outer bound.
        /// Polygons with any other point count still have their points cached but add no face.
        /// </summary>
        protected void DoTesselate(IFCTessellate tesel, ref List<IfcFace> faces)
        {
            for (int i = 0; i < tesel._AllPoints.Count; i++)
            {
                List<PointXYZ> lstp = tesel._AllPoints[i];
                List<IfcCartesianPoint> cps = new List<IfcCartesianPoint>();
                bool bValid = true;
                for (int j = 0; j < lstp.Count; j++)
                {
                    PointXYZ pt = lstp[j];
                    IfcCartesianPoint cpt = null;
                    GetPointFromList(ref cpt, new PointXYZ(pt.x, pt.y, pt.z));
                    cps.Add(cpt);
                }
                int npts = lstp.Count;
                if (bValid&&lstp.Count == 3)
                {
                    IfcFace f1 = new IfcFace(new IfcFaceOuterBound(new IfcPolyLoop(cps), true));
                    faces.Add(f1);
                }
            }
        }
        /// <summary>
        /// Writes a property set named by tag with only LAYER and Color. Then, for each XDATA
        /// entry, it adds a set named after the entry's AppName in which every value is stored as
        /// both the property name and the value. Any exception stops the remaining sets.
        /// </summary>
        protected void SetPropertiesAcad(IfcElement element, String tag)
        {
            if (_IsFree)
            {
                int cnt = NumOFEntities * 10 / 100;
                if (_iNumAdded > cnt)
                {
                    return;
                }
            }
            try
            {
                string name = _currentPart.PnPClassName;

                IfcPropertySet properties = new IfcPropertySet(_db, tag);
                properties.AddProperty(new IfcPropertySingleValue(_db, "LAYER", _currentPart.Find("LAYER")));
                properties.AddProperty(new IfcPropertySingleValue(_db, "Color", _currentPart.Red.ToString() + "," + _currentPart.Green.ToString() + "," + _currentPart.Blue.ToString()));
                _prop = new IfcRelDefinesByProperties(element, properties);
                if (_currentPart.XDATAListCol.Count > 0)
                {
                    foreach (XDATAList xdata in _currentPart.XDATAListCol)
                    {
                        var ifcList = new List<IfcProperty>();
                        string sappName = xdata.AppName;

                        foreach (var value in xdata.PropValues)
                        {
                            // Each value overwrites element.Name, so the element ends up named
                            // after the last value of the last XDATA entry.
                            element.Name = value;
                            ifcList.Add(new IfcPropertySingleValue(_db, value, value));
                        }
                        IfcPropertySet props = new IfcPropertySet(sappName, ifcList);
                        // _prop is overwritten for each XDATA entry, so it ends up holding only
                        // the last relation created.
                        _prop = new IfcRelDefinesByProperties(element, props);
                    }
                }
            }
            catch
            {
            }
        }
    }
}
