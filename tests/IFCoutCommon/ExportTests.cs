/*
 * Tests that feed shapes, curves, meshes and part properties into IFCExport through AddPart and
 * check the IFC entities it writes. Each test builds an export and passes it to IfcFile, which
 * writes, reads back and parses the file. The test then follows references from a representation's
 * items or from entities of a given type down through their argument lists. It asserts geometry
 * values, shared points, property sets and colour styling. The helpers build points and vectors,
 * read polylines as coordinate arrays, compare them within a tolerance, and build parts from
 * name/value pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GeometryGym.Ifc;
using IFCoutCommon;
using Xunit;
using static Tests.IFCoutCommon.IfcFile;

namespace Tests.IFCoutCommon
{
    public class ExportTests
    {
        static PointXYZ P(double x, double y, double z) { return new PointXYZ(x, y, z); }
        static VectorXYZ V(double x, double y, double z) { return new VectorXYZ(x, y, z); }

        /// <summary>
        /// Reads the polyline's first argument, its list of point references, and resolves each
        /// reference to its coordinates, so a polyline comes back as one array per point.
        /// </summary>
        static double[][] Polyline(IfcFile file, string reference)
        {
            return List(file.Args(reference)[0]).Select(file.Coords).ToArray();
        }

        /// <summary>
        /// Compares the counts first, so the loop never indexes past the end of actual; each
        /// coordinate must then match within 1e-9 to allow for trigonometric rounding.
        /// </summary>
        static void Near(double[][] expected, double[][] actual)
        {
            Assert.Equal(expected.Length, actual.Length);
            for (int i = 0; i < expected.Length; i++)
                Assert.Equal(expected[i], actual[i], (a, b) => Math.Abs(a - b) < 1e-9);
        }

        [Fact]
        public void EachShapeBecomesItsSolidWithTheGivenDimensions()
        {
            IFCExport export = new IFCExport();
            // With a null tag and the last flag false, only the shapes matter here; the torus has
            // a negative angle on purpose.
            export.AddPart(new Plant3DPartData(), null, false,
                new IFCTorus { MajorRadius = 100, MinorRadius = 20, Angle = -Math.PI / 2, Center = P(1, 2, 3), ReferenceAxis = V(0, 0, 1), AxisOfSymmetry = V(1, 0, 0) },
                new IFCCone { BaseCenter = P(0, 0, 500), AxisOfSymmetry = V(0, 0, 1), ReferenceAxis = V(1, 0, 0), Radius = 50, HalfAngle = Math.Atan(0.5), Length = 100 },
                new IFCCone { BaseCenter = P(0, 0, 700), AxisOfSymmetry = V(0, 0, 1), ReferenceAxis = V(1, 0, 0), Radius = 50, HalfAngle = Math.Atan(0.25), Length = 100 },
                new IFCSphere { Center = P(0, 0, 900), Radius = 30 },
                new IFCCylinder { startPt = P(0, 0, 0), endPt = P(0, 0, 400), Radius = 25 });
            IfcFile file = new IfcFile(export);

            // The torus, both cones and the sphere are revolved solids, in the order they were
            // added; the cylinder is listed separately as an advanced swept solid.
            List<string> revolved = file.Items("SweptSolid");
            Assert.Equal(4, revolved.Count);
            Assert.All(revolved, s => Assert.Equal("IFCREVOLVEDAREASOLID", file.Type(s)));
            // Revolved solid arguments used below: [0] is the profile, [1] the placement and [3]
            // the angle.
            List<string> torus = file.Args(revolved[0]);
            // For the circle profile, [2] is its 2D position and [3] its radius.
            List<string> circle = file.Args(torus[0]);
            // The profile circle takes the minor radius (20) and sits at the major radius (100)
            // off the revolve axis.
            Assert.Equal(20, Real(circle[3]));
            Assert.Equal(new[] { 0.0, 100 }, file.Coords(file.Args(circle[2])[0]));
            Assert.Equal(new[] { 1.0, 2, 3 }, file.Coords(file.Args(torus[1])[0]));
            // The torus angle of -π/2 comes out as +π/2.
            Assert.Equal(Math.PI / 2, Real(torus[3]));

            // Profiles in the revolve's frame (x along the axis): a full cone is the triangle base centre, base rim, apex
            // (its top rim pt3 falls on the apex); a truncated one adds the top rim at radius 50 - 100 * 0.25.
            List<string> cone = file.Args(revolved[1]);
            // With HalfAngle = atan(0.5) and Length 100 the top radius is 50 - 100 * 0.5 = 0, so
            // pt3 repeats the apex (100, 0, 0); the fifth point closes the loop back to the base
            // centre.
            Near(new[] { new[] { 0.0, 0, 0 }, new[] { 0.0, 50, 0 }, new[] { 100.0, 0, 0 }, new[] { 100.0, 0, 0 }, new[] { 0.0, 0, 0 } }, Polyline(file, file.Args(cone[0])[2]));
            // The revolve is placed at the cone's base centre.
            Assert.Equal(new[] { 0.0, 0, 500 }, file.Coords(file.Args(cone[1])[0]));
            // Cones and spheres are revolved through a full turn.
            Assert.Equal(2 * Math.PI, Real(cone[3]));
            Near(new[] { new[] { 0.0, 0, 0 }, new[] { 0.0, 50, 0 }, new[] { 100.0, 25, 0 }, new[] { 100.0, 0, 0 }, new[] { 0.0, 0, 0 } },
                Polyline(file, file.Args(file.Args(revolved[2])[0])[2]));

            List<string> sphere = file.Args(revolved[3]);
            // The sphere's profile is a half circle in the revolve's frame.
            double[][] half = Polyline(file, file.Args(sphere[0])[2]);
            // Every point but the last lies at the radius of 30, to nine decimal places.
            Assert.All(half.Take(half.Length - 1), p => Assert.Equal(30, Math.Sqrt(p.Sum(c => c * c)), 9));
            // The last point repeats the first, which closes the half circle across the axis.
            Assert.Equal(half[0], half[half.Length - 1]);
            Assert.Equal(new[] { 0.0, 0, 900 }, file.Coords(file.Args(sphere[1])[0]));

            // The cylinder is the single swept disk: its argument [0] is the directrix and [1] the
            // radius.
            List<string> disk = file.Args(file.Items("AdvancedSweptSolid").Single());
            Assert.Equal(25, Real(disk[1]));
            // The directrix runs straight from startPt to endPt.
            Assert.Equal(new[] { new[] { 0.0, 0, 0 }, new[] { 0.0, 0, 400 } }, Polyline(file, disk[0]));
        }

        [Fact]
        public void CurvesAndSurfaceEdgesBecomeTheirIfcCurves()
        {
            // The surface gets one edge of each kind, so the test can see the order in which the
            // edge kinds are written.
            IFCNurbSurface surface = new IFCNurbSurface();
            surface.nurbCurves.Add(new IFCNurbCurve { degree = 2, ControlPoints = { P(0, 0, 0), P(5, 10, 0), P(10, 0, 0) }, uKnots = { 0, 0, 0, 1, 1, 1 } });
            surface.arcCurves.Add(new CEArc { Pt1 = P(0, 0, 0), Pt2 = P(0, 5, 0), Pt3 = P(-5, 0, 0), Normal = V(0, 0, 1) });
            surface.circleCurves.Add(new CECircle { Center = P(0, 0, 9), Normal = V(0, 0, 1), Radius = 7 });
            surface.lineCurves.Add(new CELine { StartPt = P(0, 0, 0), EndPt = P(30, 40, 0) });
            IFCExport export = new IFCExport();
            export.AddPart(new Plant3DPartData(), null, false,
                new CELine { StartPt = P(1, 2, 3), EndPt = P(4, 5, 6) },
                new CECircle { Center = P(0, 0, 0), Normal = V(0, 0, 1), Radius = 15 },
                new CEArc { Pt1 = P(0, 0, 0), Pt2 = P(10, 0, 0), Pt3 = P(0, 10, 0), Normal = V(0, 0, 1) },
                new CEEllipse { Center = P(0, 0, 0), MajorAxis = V(40, 0, 0), MinorAxis = V(0, 20, 0) },
                surface);
            IfcFile file = new IfcFile(export);

            List<string> curves = file.Items("Curve3D");
            // The four free curves come first, in AddPart order. The surface's edges follow in the
            // order NURBS, arc, circle, line, whatever order they were filled in.
            Assert.Equal(new[] { "IFCPOLYLINE", "IFCCIRCLE", "IFCTRIMMEDCURVE", "IFCELLIPSE", "IFCBSPLINECURVEWITHKNOTS", "IFCTRIMMEDCURVE", "IFCCIRCLE", "IFCPOLYLINE" },
                curves.Select(file.Type));
            Assert.Equal(new[] { new[] { 1.0, 2, 3 }, new[] { 4.0, 5, 6 } }, Polyline(file, curves[0]));
            List<string> circle = file.Args(curves[1]);
            Assert.Equal(15, Real(circle[1]));
            // Skip(1) drops the placement's location; what remains is the axis (0,0,1) from Normal
            // and the reference direction (1,0,0).
            Assert.Equal(new[] { new[] { 0.0, 0, 1 }, new[] { 1.0, 0, 0 } }, file.Args(circle[0]).Skip(1).Select(file.Coords));
            List<string> arc = file.Args(curves[2]);
            // The arc's basis circle has radius 10, the distance from Pt1 to Pt2, so Pt1 serves as
            // the centre.
            Assert.Equal(10, Real(file.Args(arc[0])[1]));
            // The trims are one-point lists holding Pt2 and Pt3, the arc's start and end.
            Assert.Equal(new[] { new[] { 10.0, 0, 0 }, new[] { 0.0, 10, 0 } }, new[] { arc[1], arc[2] }.Select(t => file.Coords(List(t)[0])));
            // The ellipse lies in the plane of its axes: normal = major x minor, X direction = major axis.
            List<string> ellipse = file.Args(curves[3]);
            Assert.Equal(new[] { 40.0, 20 }, new[] { Real(ellipse[1]), Real(ellipse[2]) });
            // The normal is not normalised: (40,0,0) x (0,20,0) = (0, 0, 40 * 20) = (0, 0, 800).
            Assert.Equal(new[] { new[] { 0.0, 0, 800 }, new[] { 40.0, 0, 0 } }, file.Args(ellipse[0]).Skip(1).Select(file.Coords));

            List<string> spline = file.Args(curves[4]);
            // The knots 0,0,0,1,1,1 are written as distinct values (0., 1.) with multiplicities
            // (3, 3); the degree is written as an integer.
            Assert.Equal(new[] { "2", "(3,3)", "(0.,1.)" }, new[] { spline[0], spline[5], spline[6] });
            // All three control points are written.
            Assert.Equal(3, List(spline[1]).Count);
            // The surface arc's basis circle radius is 5, the distance from its Pt1 (0,0,0) to its
            // Pt2 (0,5,0).
            Assert.Equal(5, Real(file.Args(file.Args(curves[5])[0])[1]));
            // The surface circle keeps its radius of 7.
            Assert.Equal(7, Real(file.Args(curves[6])[1]));
            // A surface's straight edge runs from its start to its end point.
            Assert.Equal(new[] { new[] { 0.0, 0, 0 }, new[] { 30.0, 40, 0 } }, Polyline(file, curves[7]));
        }

        [Fact]
        public void TrianglesBecomeFacesAndSharedPointsAreWrittenOnce()
        {
            // Two triangles share the edge from (10,0,0) to (0,10,5); the third entry has four
            // points.
            IFCTessellate mesh = new IFCTessellate();
            mesh._AllPoints.Add(new List<PointXYZ> { P(10, 0, 0), P(10, 10, 0), P(0, 10, 5) });
            mesh._AllPoints.Add(new List<PointXYZ> { P(10, 0, 0), P(0, 10, 5), P(0, 0, 5) });
            mesh._AllPoints.Add(new List<PointXYZ> { P(10, 0, 0), P(10, 10, 0), P(0, 10, 5), P(0, 0, 5) });
            IFCExport export = new IFCExport();
            export.AddPart(new Plant3DPartData(), null, false, mesh);
            // The release is set to IFC4, so IfcFile must be told to expect that schema instead of
            // its default.
            export.SetRelease(ReleaseVersion.IFC4);
            IfcFile file = new IfcFile(export, "IFC4");

            // Path from the Brep item to its shell, then to the shell's list of faces.
            List<string> faces = List(file.Args(file.Args(file.Items("Brep").Single())[0])[0]);
            // Each face leads to its first bound, that bound's loop, and the loop's list of point
            // references.
            List<List<string>> loops = faces.Select(f => List(file.Args(file.Args(List(file.Args(f)[0])[0])[0])[0])).ToList();
            // Only the two three-point entries become faces; the four-point entry adds none.
            Assert.Equal(2, loops.Count);
            // The shared corners (10,0,0) and (0,10,5) are the same point references in both
            // loops: items 0 and 2 of the first loop, items 0 and 1 of the second.
            Assert.Equal(new[] { loops[0][0], loops[0][2] }, new[] { loops[1][0], loops[1][1] });
            List<string> points = file.All("IFCCARTESIANPOINT").Select(i => file.Args(i)[0]).ToList();
            // Each distinct coordinate appears in exactly one IFCCARTESIANPOINT, so shared points
            // are written only once.
            foreach (string xyz in new[] { "(10.,0.,0.)", "(10.,10.,0.)", "(0.,10.,5.)", "(0.,0.,5.)" })
                Assert.Single(points, xyz);
        }

        [Fact]
        public void PointsWhoseCoordinatesDifferGetTheirOwnCartesianPoints()
        {
            IFCExport export = new IFCExport();
            export.AddPart(new Plant3DPartData(), null, false, new CELine { StartPt = P(200, 150, 500), EndPt = P(300, 500, 200) },
                new CELine { StartPt = P(60, 479, 0), EndPt = P(70, 173, 0) });
            IfcFile file = new IfcFile(export);

            List<string> curves = file.Items("Curve3D");
            // Both lines must keep their own coordinates, even though two of their points collide
            // by hash.
            Assert.Equal(new[] { new[] { 200.0, 150, 500 }, new[] { 300.0, 500, 200 } }, Polyline(file, curves[0]));
            // These two points have the same hash code.
            Assert.Equal(new[] { new[] { 60.0, 479, 0 }, new[] { 70.0, 173, 0 } }, Polyline(file, curves[1]));
        }

        /// <summary>
        /// Every part is a Pipe with Red 255, which shows up as the Color value '255,0,0'. The
        /// arguments alternate name, value, so an odd count runs past the end of the array.
        /// </summary>
        static Plant3DPartData Part(params string[] namesAndValues)
        {
            Plant3DPartData part = new Plant3DPartData { PnPClassName = "Pipe", Red = 255 };
            for (int i = 0; i < namesAndValues.Length; i += 2)
            {
                part.PropNames.Add(namesAndValues[i]);
                part.PropValues.Add(namesAndValues[i + 1]);
            }
            return part;
        }

        /// <summary>
        /// Single throws unless the file holds exactly one property relation.
        /// </summary>
        static Dictionary<string, string> OnlySet(IfcFile file, out string setName)
        {
            return file.Properties(file.All("IFCRELDEFINESBYPROPERTIES").Single(), out setName);
        }

        [Fact]
        public void ClassPropertySetHoldsTheNamedValuesLayerAndColour()
        {
            IFCExport export = new IFCExport();
            // The whitespace-only Spec value is dropped from the set.
            export.AddPart(Part("Size", "4", "LAYER", "P-01", "Spec", "  "), null, false);
            IfcFile file = new IfcFile(export);

            string setName;
            Dictionary<string, string> props = OnlySet(file, out setName);
            // With no tag, the set is named after the part's class name.
            Assert.Equal("'Pipe'", setName);
            Assert.Equal(new Dictionary<string, string>
            {
                { "'Size'", "IFCLABEL('4')" }, { "'LAYER'", "IFCLABEL('P-01')" }, { "'Color'", "IFCLABEL('255,0,0')" }
            }, props);
        }

        [Fact]
        public void TaggedPropertySetTakesTheGuidAndTheElementName()
        {
            // Properties whose names start with "BOM: " are left out, and the underscore in WSA_ID
            // becomes a space.
            Plant3DPartData part = Part("NAME", "Plate A", "BOM: NAME", "left out", "WSA_ID", "7");
            part.PnPGuid = "c0000000-0000-0000-0000-000000000041";
            IFCExport export = new IFCExport();
            // The tag becomes the set's name, and the set also carries PnPClassName.
            export.AddPart(part, "PLATE", false);
            IfcFile file = new IfcFile(export);

            List<string> element = file.Args(file.All("IFCBUILDINGELEMENTPROXY").Single());
            // The element's Name attribute (argument [2]) takes the NAME property's value.
            Assert.Equal("'Plate A'", element[2]);
            string setName;
            Dictionary<string, string> props = OnlySet(file, out setName);
            Assert.Equal("'PLATE'", setName);
            Assert.Equal(new[] { "'PnPClassName'", "'NAME'", "'WSA ID'", "'LAYER'", "'Color'" }, props.Keys);
            // The part has no LAYER property, so LAYER is written as unset ($).
            Assert.Equal("$", props["'LAYER'"]);
        }

        [Fact]
        public void CadPropertySetsHoldLayerColourAndEachXdataApplication()
        {
            Plant3DPartData part = Part("LAYER", "0");
            part.XDATAListCol.Add(new XDATAList { AppName = "APP1", PropValues = { "v1", "v2" } });
            IFCExport export = new IFCExport();
            // With the last flag true, the CAD tag gives a set holding only LAYER and Color,
            // followed by one set per XDATA application.
            export.AddPart(part, "CAD", true);
            IfcFile file = new IfcFile(export);

            string name0, name1;
            List<int> relations = file.All("IFCRELDEFINESBYPROPERTIES");
            Assert.Equal(new Dictionary<string, string> { { "'LAYER'", "IFCLABEL('0')" }, { "'Color'", "IFCLABEL('255,0,0')" } }, file.Properties(relations[0], out name0));
            // Each XDATA value becomes both the name and the value of its property, and the set is
            // named after AppName.
            Assert.Equal(new Dictionary<string, string> { { "'v1'", "IFCLABEL('v1')" }, { "'v2'", "IFCLABEL('v2')" } }, file.Properties(relations[1], out name1));
            Assert.Equal(new[] { "'CAD'", "'APP1'" }, new[] { name0, name1 });
            // The element's name is 'v2', the application's last value.
            Assert.Equal("'v2'", file.Args(file.All("IFCBUILDINGELEMENTPROXY").Single())[2]);
        }

        [Theory]
        [InlineData(null, false)]
        [InlineData("PLATE", false)]
        [InlineData("CAD", true)]
        public void FreeEditionStopsPropertiesAfterATenthOfTheParts(string tag, bool acad)
        {
            IFCExport export = new IFCExport();
            // The same tag and flag are used for all 20 parts, so each row of the theory counts
            // the limit for one kind of set.
            for (int i = 0; i < 20; i++)
                export.AddPart(Part("LAYER", "0"), tag, acad);
            IfcFile file = new IfcFile(export);

            // 20 parts give a limit of 2: parts 0 to 2 get their set, the rest none.
            List<int> elements = file.All("IFCBUILDINGELEMENTPROXY");
            // A relation's argument [4] is its list of related objects; each holds one element,
            // mapped here to that element's position in the file.
            Assert.Equal(new[] { 0, 1, 2 }, file.All("IFCRELDEFINESBYPROPERTIES").Select(r => elements.IndexOf(Id(List(file.Args(r)[4]).Single()))));
        }

        [Fact]
        public void ColourIsStyledOnShapesOfTheFirstTenthOfPartsAndNotOnBlack()
        {
            IFCExport export = new IFCExport();
            Plant3DPartData insulation = Part();
            // A transparency of 40 is expected to come out as 0.4 on the rendering.
            insulation.Transparency = 40;
            // parts[2] has no colour set, so it is black and gets no style.
            Plant3DPartData[] parts = { Part(), insulation, new Plant3DPartData(), Part() };
            for (int i = 0; i < 40; i++)
                export.AddPart(i < parts.Length ? parts[i] : Part(), null, false, new IFCCylinder { startPt = P(0, 0, i), endPt = P(0, 0, i + 1), Radius = 1 },
                    new BrepSimpleClone { _IsInsulation = i == 1, GREEN = 255 });
            IfcFile file = new IfcFile(export);

            // 40 parts give a limit of 4: parts 0 to 3 may be coloured, but part 2 is black.
            List<string> disks = file.Items("AdvancedSweptSolid");
            List<List<string>> styled = file.All("IFCSTYLEDITEM").Select(file.Args).ToList();
            Assert.Equal(new[] { 0, 1, 3 }, styled.Select(s => disks.IndexOf(s[0])));
            // A styled item's argument [1] lists its styles; from the first, argument [2] lists
            // its sub-styles, and the first of these is the rendering.
            List<string>[] renderings = styled.Select(s => file.Args(List(file.Args(List(s[1])[0])[2])[0])).ToArray();
            // The colour arguments are an unset name, then RGB in 0..1: the red parts give 1,0,0
            // and the insulation part gives the clone's green, 0,1,0.
            Assert.Equal(new[] { "$,1.,0.,0.", "$,0.,1.,0.", "$,1.,0.,0." }, renderings.Select(r => string.Join(",", file.Args(r[0]))));
            // Only the insulation part has a transparency; the other renderings leave it unset.
            Assert.Equal(new[] { "$", "0.4", "$" }, renderings.Select(r => r[1]));
        }
    }
}
