using System;
using System.Collections.Generic;
using System.Linq;
using GeometryGym.Ifc;

namespace IFCoutCommon
{
    /// <summary>
    /// The start of the exporter: collects plant parts with their shapes and writes them to one IFC file through
    /// IFCGenerator, always as the free edition (no licence can be had): colour only for the first tenth of the parts,
    /// properties for those and one part more. IFCGenerator is internal, so the class deriving from it is nested here.
    /// </summary>
    public class IFCExport
    {
        private readonly List<Tuple<Plant3DPartData, string, bool, object[]>> _parts = new List<Tuple<Plant3DPartData, string, bool, object[]>>();
        private string _file = "";
        private ReleaseVersion _release = ReleaseVersion.IFC4X3;

        public void SetFilePath(string s)
        {
            _file = s;
        }

        /// <summary>The IFC schema to write (IFC4X3 unless set).</summary>
        public void SetRelease(ReleaseVersion release)
        {
            _release = release;
        }

        /// <summary>
        /// Adds a part. Its property set: tag null gives the set named by the part's class; a tag with acad false
        /// gives the tagged set; a tag with acad true gives the layer/colour set and one set per XDATA application.
        /// Shapes: IFCTorus, IFCCone, IFCSphere, IFCCylinder, IFCTessellate, IFCNurbSurface, CELine, CECircle, CEArc,
        /// CEEllipse, IFCHalfCylinder, IFCExternalSurface; a BrepSimpleClone among them gives the insulation colour.
        /// </summary>
        public void AddPart(Plant3DPartData part, string tag, bool acad, params object[] shapes)
        {
            _parts.Add(Tuple.Create(part, tag, acad, shapes));
        }

        /// <summary>Writes all parts added so far to the file set by SetFilePath; returns the number of parts.</summary>
        public int Write()
        {
            Generator generator = new Generator();
            generator.SetFilePath(_file);
            return generator.Write(_parts, _release);
        }

        private class Generator : IFCGenerator
        {
            internal int Write(List<Tuple<Plant3DPartData, string, bool, object[]>> parts, ReleaseVersion release)
            {
                SetFree(true);
                SetNumOFEntities(parts.Count);
                m_bShowColor = true;
                Set(0, release, sFile, m_bShowColor);
                _db = new DatabaseIfc(_ReleaseVersion);
                _project = new IfcProject(_db, "Project");
                IfcLocalPlacement placement = new IfcLocalPlacement(new IfcAxis2Placement3D(new IfcCartesianPoint(_db, 0, 0, 0)));
                _building = new IfcBuilding(_db, "Building", placement);
                new IfcRelAggregates(_project, _building);
                pointsDict = new Dictionary<PointXYZ, IfcCartesianPoint>();
                List<IfcProduct> elements = new List<IfcProduct>();
                foreach (Tuple<Plant3DPartData, string, bool, object[]> part in parts)
                {
                    _currentPart = part.Item1;
                    _brepSimpleClone = part.Item4.OfType<BrepSimpleClone>().LastOrDefault() ?? new BrepSimpleClone();
                    ShapeArray = new List<IfcShapeRepresentation>();
                    foreach (object shape in part.Item4)
                        AddShapeOf(shape);
                    _rep = ShapeArray.Count > 0 ? new IfcProductDefinitionShape(ShapeArray) : null;
                    IfcBuildingElementProxy element = new IfcBuildingElementProxy(_db, _currentPart.PnPClassName, placement, _rep);
                    if (part.Item2 == null)
                        SetProperties(element);
                    else if (part.Item3)
                        SetPropertiesAcad(element, part.Item2);
                    else
                        SetProperties(element, part.Item2);
                    elements.Add(element);
                    _iNumAdded++;
                    _iCounter++;
                }
                if (elements.Count > 0)
                    new IfcRelContainedInSpatialStructure(_building, elements);
                _db.WriteFile(sFile);
                return GetCount();
            }

            private void AddShapeOf(object shape)
            {
                if (shape is IFCTorus)
                    AddShape(DoSingleTorus((IFCTorus)shape), "SweptSolid");
                else if (shape is IFCCone)
                    AddShape(DoSingleCone((IFCCone)shape), "SweptSolid");
                else if (shape is IFCSphere)
                    AddShape(DoSingleSphere((IFCSphere)shape), "SweptSolid");
                else if (shape is IFCCylinder)
                    AddShape(DoSingleCylinder((IFCCylinder)shape), "AdvancedSweptSolid");
                else if (shape is IFCTessellate)
                {
                    List<IfcFace> faces = new List<IfcFace>();
                    DoTesselate((IFCTessellate)shape, ref faces);
                    if (faces.Count > 0)
                        AddShape(new IfcFacetedBrep(new IfcClosedShell(faces)), "Brep");
                }
                else if (shape is IFCNurbSurface)
                {
                    List<IfcAdvancedFace> faces = new List<IfcAdvancedFace>();
                    SetFacesFromNurbSurface((IFCNurbSurface)shape, ref faces);
                }
                else if (shape is CECurve)
                {
                    IfcPolyline line = null;
                    IfcCircle circle = null;
                    IfcTrimmedCurve arc = null;
                    IfcEllipse ellipse = null;
                    SetLine(ref line, (CECurve)shape);
                    SetCircle(ref circle, (CECurve)shape);
                    SetArc(ref arc, (CECurve)shape);
                    SetEllipse(ref ellipse, (CECurve)shape);
                    AddShape((IfcGeometricRepresentationItem)line ?? (IfcGeometricRepresentationItem)circle ?? (IfcGeometricRepresentationItem)arc ?? ellipse, "Curve3D");
                }
                else if (shape is IFCHalfCylinder)
                    ExportHalfCylinder((IFCHalfCylinder)shape);
                else if (shape is IFCExternalSurface)
                    ExportExternalSurface((IFCExternalSurface)shape);
            }
        }
    }
}
