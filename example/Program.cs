/*
 * Runs one end-to-end pass in a single process and writes everything under the folder given as its
 * only argument. The project steps must run in order. The project is made current before its Misc
 * part is used, and both project and part are saved before PlantApplication.OnQuit. The reload
 * then reads Project.xml from the same folder and finds the drawing again by the guid it was given
 * when added. The 3D and IFC steps don't use the project. Their ports, pairs and connection are
 * owned by wrappers whose using blocks end before the model database is disposed.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.ProcessPower.DataLinks;
using Autodesk.ProcessPower.DataObjects;
using Autodesk.ProcessPower.PlantInstance;
using Autodesk.ProcessPower.PnP3dObjects;
using Autodesk.ProcessPower.ProjectManager;
using GeometryGym.Ifc;
using IFCoutCommon;

namespace Example
{
    /// <summary>
    /// Does the CAD host's part: makes a drawing, creates a plant project with the registered Misc part in the folder
    /// given, adds the drawing, sets and reads a drawing property, saves, closes and loads the project again; makes
    /// plant objects and a connection; writes an IFC file of two parts.
    /// </summary>
    internal static unsafe class Program
    {
        static int Main(string[] args)
        {
            // Exit code 2 means wrong arguments and 0 means success; any failure on the way ends
            // the run with an exception instead of a code.
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: Example.exe <project folder>");
                return 2;
            }
            string dir = Path.GetFullPath(args[0]);
            Directory.CreateDirectory(dir);

            // A plant project from a template that holds the part registered under "Misc" in ProjectPartRegistry.xml.
            PlantProject template = PlantProject.MakePlantProject(null);
            // The part is keyed "Misc" in the template, and the later plant.ProjectParts["Misc"]
            // lookup depends on CreateProject carrying the template's parts over under those
            // names.
            template.ProjectParts.Add("Misc", PnPProjectPartFactoryRegistry.GetFactory("Misc").CreateInstance());
            PlantProject plant = PlantProject.CreateProject("Example", "made by the example", dir, false,
                new Dictionary<string, string>(), new Dictionary<string, PnPDatabaseLink>(), template);
            PlantApplication.SetCurrentProject(plant, true);
            Project part = plant.ProjectParts["Misc"];
            Console.WriteLine("created {0} ({1}), version {2}.{3}, part {4}", plant.Name, plant.Description, plant.Version, plant.VersionMinor, part.ProjectXmlFile);

            // A drawing of the host, saved in the project's drawing folder and added to the project.
            string dwg = Path.Combine(dir, "Area1.dwg");
            // The database is only saved to disk and disposed; AddPnPDrawingFile is given the file
            // path, not this object.
            using (Database db = new Database(true, true))
                db.SaveAs(dwg, DwgVersion.Current);
            bool exists = false, illegalXrefs = false;
            // exists and illegalXrefs are ref flags the call may set and are not read afterwards;
            // the returned guid is the key that survives the reload.
            string guid = part.AddPnPDrawingFile(dwg, null, "Area 1", ref exists, ref illegalXrefs);
            DataLinksManager dlm = part.DataLinksManager;
            // Drawing ids come from a DataLinksManager, so after loading the id is fetched again
            // from the new part's manager by guid instead of being reused.
            int dwgId = dlm.GetDrawingId(guid);
            // Names and values are parallel collections: the first name gets the first value.
            dlm.SetDrawingProperties(dwgId, new StringCollection { "Title" }, new StringCollection { "Area one" });
            // First throws if no Title property comes back, so a missing property stops the run
            // instead of printing.
            Console.WriteLine("added drawing {0} as {1}; title set to '{2}'", Path.GetFileName(dwg), guid,
                dlm.GetDrawingProperties(dwgId).First(p => p.Key == "Title").Value);
            plant.Save(plant.FileName);
            part.Save();
            PlantApplication.OnQuit();

            // Load it again and print what was read.
            PlantProject loaded = PlantProject.LoadProject(Path.Combine(dir, "Project.xml"), true, "", "");
            PlantApplication.SetCurrentProject(loaded, true);
            Project again = loaded.ProjectParts["Misc"];
            int id = again.DataLinksManager.GetDrawingId(guid);
            Console.WriteLine("loaded {0} ({1}), version {2}.{3}, parts: {4}", loaded.Name, loaded.Description, loaded.Version,
                loaded.VersionMinor, string.Join(", ", loaded.ProjectParts.Cast<Project>().Select(p => loaded.ProjectPartName(p))));
            // Every line prints the title read through the single id looked up above, so each
            // shows the title of Area1.dwg.
            foreach (PnPProjectFile file in again.ProjectFiles)
                Console.WriteLine("  drawing {0}, title '{1}'", file.Name,
                    again.DataLinksManager.GetDrawingProperties(id).First(p => p.Key == "Title").Value);
            PlantApplication.OnQuit();

            // 3D plant objects: two pipes joined port to port.
            using (Database model = new Database(true, true))
            {
                // The pipes are kept only as native addresses cast to long, the form
                // Pair_Wrapper_Create takes; they are not wrapped by Wrap.
                long pipe1 = (long)PnP3dObjectsMgdUnsafeMethods.acppPnP3dPartCreate<AcPpDb3dPipe>((AcDbDatabase*)model.UnmanagedObject, PnP3dObjectsMgdUnsafeMethods.acppPnP3dCurrentVersion);
                long pipe2 = (long)PnP3dObjectsMgdUnsafeMethods.acppPnP3dPartCreate<AcPpDb3dPipe>((AcDbDatabase*)model.UnmanagedObject, PnP3dObjectsMgdUnsafeMethods.acppPnP3dCurrentVersion);
                // The usings unwind in reverse order, so the connection is released first and the
                // ports last.
                using (Port s1 = Wrap<Port>(PnP3dObjectsMgdUnsafeMethods.acppPnP3dPortCreate("S1", "BV")))
                using (Port s2 = Wrap<Port>(PnP3dObjectsMgdUnsafeMethods.acppPnP3dPortCreate("S2", "BV")))
                using (Pair pair1 = Wrap<Pair>(Pair.Pair_Wrapper_Create(pipe1, false, false)))
                using (Pair pair2 = Wrap<Pair>(Pair.Pair_Wrapper_Create(pipe2, false, false)))
                using (Connection connection = Wrap<Connection>(Connection.Connection_Wrapper_Create(false, false)))
                {
                    s2.EngagementLength = 12.5;
                    // The collection is indexed by port name below, so the two names must differ.
                    var ports = new PortCollection(new[] { s1, s2 });
                    foreach (Port p in ports)
                        Console.WriteLine("port {0}: end type {1}, engagement {2}", p.Name, p.EndType, p.EngagementLength);
                    // The ports are crossed: pipe1's pair gets S2 and pipe2's pair gets S1.
                    pair1.Port = ports["S2"];
                    pair2.Port = ports["S1"];
                    connection.Pair1 = pair1;
                    connection.Pair2 = pair2;
                    Console.WriteLine("connection {0} - {1}, external {2}", connection.ObjectId1, connection.ObjectId2, connection.IsExternal);
                }
            }

            // An IFC file of two parts, written by the exporter as the free edition.
            string ifc = Path.Combine(dir, "Example.ifc");
            IFCExport export = new IFCExport();
            export.SetFilePath(ifc);
            export.SetRelease(ReleaseVersion.IFC4);
            // The cylinder runs 1000 along Z with radius 50. The torus is a quarter turn (Angle
            // π/2) with major radius 150 and centre (150,0,1000). Its reference axis points 150
            // back to (0,0,1000), the cylinder's top end.
            export.AddPart(new Plant3DPartData { PnPClassName = "Pipe", Red = 200 }, null, false,
                new IFCCylinder { startPt = new PointXYZ(0, 0, 0), endPt = new PointXYZ(0, 0, 1000), Radius = 50 });
            export.AddPart(new Plant3DPartData { PnPClassName = "Elbow", Blue = 200 }, null, false,
                new IFCTorus { MajorRadius = 150, MinorRadius = 50, Angle = Math.PI / 2, Center = new PointXYZ(150, 0, 1000),
                               ReferenceAxis = new VectorXYZ(-1, 0, 0), AxisOfSymmetry = new VectorXYZ(0, 1, 0) });
            // The part count printed is Write's return value; the line count is taken by reading
            // the finished file back.
            Console.WriteLine("wrote {0} parts to {1} ({2} lines)", export.Write(), ifc, File.ReadAllLines(ifc).Length);
            return 0;
        }

        /// <summary>
        /// Passing true as autoDelete hands the native object to the wrapper, so disposing the
        /// wrapper deletes it.
        /// </summary>
        static T Wrap<T>(void* native) where T : DisposableWrapper
        {
            return (T)DisposableWrapper.Create(typeof(T), (IntPtr)native, true);
        }
    }
}
