/*
 * Static helpers that tie drawings to the current plant project and its project parts. Most
 * drawing queries go through GetDatabase, which hands back the database of an open document or
 * reads the file into a side database. They then read PnPDrawingHintInfo inside an
 * OpenCloseTransaction, and its file type, version and project XML paths decide which part a
 * drawing belongs to and whether it needs migration. Membership checks cascade:
 * DoesDocumentBelongToCurrentProject tries each part through DoesMiscProjectContainDrawing and
 * DoesProjectContainDrawing, then falls back to DoesDrawingBelongToOtherProject. Other helpers add
 * and remove drawings through a part's DataLinksManager, rewrite hints and save, map version codes
 * to display strings, and move IEnumerable objects to and from XML elements.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using System.Data;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Linq;
using System.Collections.Specialized;
using System.Resources;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;
using BricsCadApp = Autodesk.AutoCAD.ApplicationServices.Application;
using Autodesk.AutoCAD.ApplicationServices;
using AcadApp = Autodesk.AutoCAD.Interop;
using Autodesk.AutoCAD.Interop.Common;
using Autodesk.AutoCAD.Colors;
using Autodesk.ProcessPower.Common;
using Autodesk.ProcessPower.PlantInstance;
using Autodesk.AutoCAD.Interop;
using Autodesk.ProcessPower.DataObjects.Synchronization;


namespace Autodesk.ProcessPower.ProjectManager
{
    /// <summary>
    /// Helper methods
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Always)]
    [Browsable(false)]
    public class PnPProjectUtils
    {
        /// <summary>
        /// Project version codes are plain strings. GetProjectNameVersionString,
        /// IsProjectVersion2009OrOlder and IsProjectVersionCurrent only test them for equality, so
        /// any new code has to be added to those methods as well.
        /// </summary>
        public static string PRJ_VERSION_0 = "0";
        public static string PRJ_VERSION_1 = "1";
        public static string PRJ_VERSION_2 = "2";
        public static string PRJ_VERSION_3 = "3";
        public static string PRJ_VERSION_4 = "4";
        public static string PRJ_VERSION_5 = "5";
        public static string PRJ_VERSION_6 = "6";
        public static string PRJ_VERSION_7 = "7";
        public static string PRJ_VERSION_8 = "8";
        public static string PRJ_VERSION_9 = "9";
        public static string PRJ_VERSION_10 = "91";
        public static string PRJ_VERSION_11 = "92";

        /// <summary>
        /// IsProjectVersionCurrent compares against this value with ordinal string equality, so
        /// moving it forward makes every older code report as not current.
        /// </summary>
        public static string PRJ_VERSION_CURRENT = PnPProjectUtils.PRJ_VERSION_11;

        /// <summary>
        /// Minor codes restart at "0" under each major version, so the same string means different
        /// things under different majors and only has meaning next to its major code.
        /// </summary>
        public static string PRJ_MINOR_VERSION_6_0 = "0";
        public static string PRJ_MINOR_VERSION_6_1 = "1";

        public static string PRJ_MINOR_VERSION_7_0 = "0";
        public static string PRJ_MINOR_VERSION_7_1 = "1";
        public static string PRJ_MINOR_VERSION_7_2 = "2";

        public static string PRJ_MINOR_VERSION_8_0 = "0";
        public static string PRJ_MINOR_VERSION_8_1 = "1";

        public static string PRJ_MINOR_VERSION_9_0 = "0";

        public static string PRJ_MINOR_VERSION_10_0 = "0";
        public static string PRJ_MINOR_VERSION_10_1 = "1";

        public static string PRJ_MINOR_VERSION_11_0 = "0";
        public static string PRJ_MINOR_VERSION_11_1 = "1";

        /// <summary>
        /// Pairs with PRJ_VERSION_CURRENT as the newest major and minor combination.
        /// </summary>
        public static string PRJ_MINOR_VERSION_CURRENT = PnPProjectUtils.PRJ_MINOR_VERSION_11_1;

        /// <summary>
        /// Drawing codes mirror the project codes but are also ordered with string.Compare, which
        /// compares character by character. "91" and "92" therefore sort after "9", and "92" stays
        /// the greatest. A two-digit code such as "10" would sort below "2" and break the ordered
        /// checks in IsDwgVersionRequireMigration and IsDwgVersionNewerThanCurrent.
        /// </summary>
        public static string DWG_VERSION_0 = "0";
        public static string DWG_VERSION_1 = "1";
        public static string DWG_VERSION_2 = "2";
        public static string DWG_VERSION_3 = "3";
        public static string DWG_VERSION_4 = "4";
        public static string DWG_VERSION_5 = "5";
        public static string DWG_VERSION_6 = "6";
        public static string DWG_VERSION_7 = "7";
        public static string DWG_VERSION_8 = "8";
        public static string DWG_VERSION_9 = "9";
        public static string DWG_VERSION_10 = "91";
        public static string DWG_VERSION_11 = "92";

        /// <summary>
        /// Serves as the threshold for both ordered drawing version checks and as the version
        /// GetDwgVersion assumes when a hint has none.
        /// </summary>
        public static string DWG_VERSION_CURRENT = PnPProjectUtils.DWG_VERSION_11;

        // render all drawings with these versions as DwgMigrationNotRequired
        public static string[] DWGOlderVersionsNoMigration = new string[] { PnPProjectUtils.DWG_VERSION_9, PnPProjectUtils.DWG_VERSION_10 };

        //don't allow document switch during migration
        public static bool MigrationInProgress = false;

        public static string DWGHIST_UNASSIGNED = "<Unassigned>";

        /// <summary>
        /// Gets the display name for a project version
        /// </summary>
        /// <param name="sPrjVersion"></param>
        /// <returns></returns>
        public static string GetProjectNameVersionString(string sPrjVersion)
        {
            // Each known code maps to a fixed display string through a chain of exact comparisons,
            // and the first equal branch returns. A null or unknown code passes through every
            // branch and ends at the empty string below, so callers can test the result with
            // string.IsNullOrEmpty.
            if (string.Compare(sPrjVersion, PnPProjectUtils.PRJ_VERSION_0) == 0)
            {
                return "2007";
            }
            else if (string.Compare(sPrjVersion, PnPProjectUtils.PRJ_VERSION_1) == 0)
            {
                return "2008";
            }
            else if (string.Compare(sPrjVersion, PnPProjectUtils.PRJ_VERSION_2) == 0)
            {
                return "2009";
            }
            else if (string.Compare(sPrjVersion, PnPProjectUtils.PRJ_VERSION_3) == 0)
            {
                return "2010";
            }
            else if (string.Compare(sPrjVersion, PnPProjectUtils.PRJ_VERSION_4) == 0)
            {
                return "2011";
            }
            else if (string.Compare(sPrjVersion, PnPProjectUtils.PRJ_VERSION_5) == 0)
            {
                return "2012";
            }
            else if (string.Compare(sPrjVersion, PnPProjectUtils.PRJ_VERSION_6) == 0)
            {
                return "2013";
            }
            else if (string.Compare(sPrjVersion, PnPProjectUtils.PRJ_VERSION_7) == 0)
            {
                return "2014";
            }
            else if (string.Compare(sPrjVersion, PnPProjectUtils.PRJ_VERSION_8) == 0)
            {
                return "2015";
            }
            else if (string.Compare(sPrjVersion, PnPProjectUtils.PRJ_VERSION_9) == 0)
            {
                return "2016";
            }
            else if (string.Compare(sPrjVersion, PnPProjectUtils.PRJ_VERSION_10) == 0)
            {
                return "2017";
            }
            else if (string.Compare(sPrjVersion, PnPProjectUtils.PRJ_VERSION_11) == 0)
            {
                return "2018";
            }

            // Reached for null, empty and unknown codes alike.
            return string.Empty;
        }

        /// <summary>
        /// Gets the project that the active document belongs to
        /// </summary>
        /// <returns></returns>
        public static Project GetProjectPartForCurrentDocument()
        {
            // Stays null when there is no current project or when any lookup throws, because the
            // empty catch below swallows every exception.
            Project retProj = null;

            try
            {
                if (PlantApplication.CurrentProject != null)
                {
                    // find the engine type for this document
                    string sDocType = PnPProjectUtils.GetActiveDocumentType();
                    // An empty file type, which also covers the case of no active document, skips
                    // the direct lookup and leaves retProj null for the fallbacks.
                    if (!string.IsNullOrEmpty(sDocType))
                    {
                        retProj = PlantApplication.ProjectPart(sDocType);
                    }

                    // if project not found, this is maybe a pnid document as no engine type was added
                    if (retProj == null)
                    {
                        // Each fallback runs only while retProj is still null. PnId is tried
                        // before AsFkCore, so when both parts exist, the PnId part is returned for
                        // every document whose type did not resolve.
                        retProj = PlantApplication.ProjectPart("PnId");
                    }

                    // if project not found, this is maybe a core document
                    if (retProj == null)
                    {
                        retProj = PlantApplication.ProjectPart("AsFkCore");
                    }
                }

            }
            catch
            { }

            return retProj;
        }

        /// <summary>
        /// Check if a project drawing belongs to the current project.
        /// </summary>
        /// <param name="oDoc">Document to check</param>
        /// <param name="sProjectPartName"></param>
        /// <param name="sOtherProject"></param>
        /// <returns></returns>
        public static DwgProject DoesDocumentBelongToCurrentProject(Autodesk.AutoCAD.ApplicationServices.Document oDoc, out string sProjectPartName, out string sOtherProject)
        {
            // Both outputs are cleared first, so every early return leaves them empty unless a
            // branch below fills one. Only eOk sets sProjectPartName, and only eDwgInOtherProject
            // sets sOtherProject.
            sProjectPartName = string.Empty;
            sOtherProject = string.Empty;

            // If the drawing is not open ignore it.
            if (oDoc == null)
            {
                return DwgProject.eDwgNotInProject;
            }

            // if document is not saved
            string dwgFilePath = oDoc.Name;
            // An unsaved drawing's Name holds only a file name with no folder, so it equals its
            // own Path.GetFileName (ignoring case) and returns eDwgNotSaved. A saved
            // "C:\Proj\A.dwg" gives "A.dwg", which differs, and the check goes on.
            if (string.Compare(Path.GetFileName(oDoc.Name), dwgFilePath, true) == 0) return DwgProject.eDwgNotSaved;

            // get current project
            PlantProject currentProject = PlantApplication.CurrentProject;
            if (currentProject == null) return DwgProject.eDwgNotInProject;

            // The document stays locked for both passes, because the helpers below read its
            // database and open transactions on it.
            using (DocumentLock docLock = oDoc.LockDocument())
            {
                // for each project part, and see if it belongs to this project part
                foreach (Project projectPart in currentProject.ProjectParts)
                {
                    // Reset for each part, so a misc part that does not match by path still falls
                    // through to the fingerprint check below.
                    DwgProject doesDwgBelongToProject = DwgProject.eDwgNotInProject;

                    if (null != projectPart)
                    {
                        // if the project is a misc project, look in the project collection only
                        if (projectPart is MiscProject)
                        {
                            // Misc parts are matched by path alone, against the stored file names
                            // of each misc item.
                            doesDwgBelongToProject = DoesMiscProjectContainDrawing(projectPart, oDoc.Name);
                            //check if OK, if so the drawing is in project, otherwise carry on
                            if (doesDwgBelongToProject == DwgProject.eOk)
                            {
                                sProjectPartName = "Misc";
                                return DwgProject.eOk;
                            }
                        }

                        // check if document belongs to this project
                        doesDwgBelongToProject = PnPProjectUtils.DoesProjectContainDrawing(projectPart, oDoc.Name, oDoc.Database.FingerprintGuid);
                        // eOk returns at once with the part name. A fingerprint match at a
                        // different path stops the scan with eDwgGUIDMatch before later parts or
                        // the other-project pass are tried, so the order of ProjectParts can
                        // decide the result.
                        if (DwgProject.eOk == doesDwgBelongToProject)
                        {
                            // The display name comes from the owning plant project rather than
                            // from the part object, and it is what callers receive in
                            // sProjectPartName.
                            sProjectPartName = projectPart.OwnerPlantProject.ProjectPartName(projectPart);
                            return DwgProject.eOk;
                        }
                        else if (doesDwgBelongToProject == DwgProject.eDwgGUIDMatch)
                        {
                            // project xml path is different, but fingerprint was found.
                            // not saving  anything in hint, cause then the migration file check would fail.
                            return DwgProject.eDwgGUIDMatch;
                        }
                    }
                }


                // check other projects to know who owns it
                foreach (Project projInThisPP in currentProject.ProjectParts)
                {
                    // This pass runs only when no part matched. The drawing's hint names a project
                    // XML, and the first part whose project file differs from it ends the scan
                    // with eDwgInOtherProject and the hint's project in sOtherProject.
                    if (projInThisPP != null && PnPProjectUtils.DoesDrawingBelongToOtherProject(projInThisPP, oDoc.Name, oDoc.Database, out sOtherProject))
                    {
                        return DwgProject.eDwgInOtherProject;
                    }
                }
            }

            // document does not belong to other project
            return DwgProject.eDwgNotInProject;
        }

        /// <summary>
        /// Check if a project drawing belongs to the current project.
        /// </summary>
        /// <param name="oDoc">Document to check</param>
        /// <returns>ErrorStatus</returns>
        public static DwgProject DoesCurrentDwgBelongtoCurrentProject(out string sProjectPartName, out string sOtherProject)
        {
            sProjectPartName = string.Empty;
            sOtherProject = string.Empty;

            // If the drawing is not open ignore it.
            Document oDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            // Unlike the document overload, a missing active document gives eNoDocument rather
            // than eDwgNotInProject, so callers can tell the two apart.
            if (oDoc == null)
            {
                return DwgProject.eNoDocument;
            }

            return PnPProjectUtils.DoesDocumentBelongToCurrentProject(oDoc, out sProjectPartName, out sOtherProject);
        }

        /// <summary>
        /// Retrieves the dwg from the project and see if the is in the same directory 
        /// </summary>
        /// <param name="prj"></param>
        /// <param name="dwgPath"></param>
        /// <param name="dwgGUID"></param>
        /// <returns></returns>
        public static DwgProject DoesProjectContainDrawing(Project prj, string dwgPath, string dwgGUID)
        {
            // Missing input is reported as no match rather than thrown. An empty fingerprint in
            // particular could never be looked up by GUID.
            if (prj == null || string.IsNullOrEmpty(dwgPath) || string.IsNullOrEmpty(dwgGUID)) return DwgProject.eDwgNoMatch;

            // The drawing is found by fingerprint GUID only, and the path checks below then choose
            // between eOk and eDwgGUIDMatch. If every path check fails, a found drawing still
            // yields eDwgGUIDMatch, and only an unknown GUID yields eDwgNoMatch.
            PnPProjectDrawing pDwg = prj.GetDwgFile(dwgGUID);

            if (pDwg != null)
            {
                // File names are compared first, ignoring case. A stored "A.dwg" against an opened
                // "...\B.dwg" returns eDwgGUIDMatch at once: the same drawing identity under a
                // different name.
                string dwgName = pDwg.Name;

                // fish out drawingName and compare, if not same return DwgGUIDMatch
                if (string.Compare(Path.GetFileName(dwgName), Path.GetFileName(dwgPath), true) != 0)
                {
                    return DwgProject.eDwgGUIDMatch;
                }

                // The checks run in order: relative path, full name, then absolute, universal and
                // resolved paths (only when no relative path is stored), and finally the UNC form.
                string relativeFile = pDwg.RelativeFileName;
                string projectDirectory = System.IO.Path.GetDirectoryName(prj.ProjectXmlFile);
                string dwgAbsolutePath = string.Empty;
                try
                {
                    // dwgAbsolutePath receives RelativePathTo's result. If that call throws, the
                    // catch leaves it empty, and the next check refuses an empty value, so a
                    // failure there cannot produce a match.
                    dwgAbsolutePath = FileHelper.RelativePathTo(projectDirectory, dwgPath);
                }
                catch
                { }

                //check if relative path is any of these relative paths
                if (string.Compare(relativeFile, dwgAbsolutePath, true) == 0 && dwgAbsolutePath != "")
                {
                    return DwgProject.eOk;
                }

                // simple comparison first.
                if (string.Compare(dwgName, dwgPath, true) == 0)
                {
                    // pDwg.Name is compared as a full path here, so this succeeds only when the
                    // stored name already holds the opened path.
                    return DwgProject.eOk;
                }


                // A drawing with a stored relative path that did not match skips these three
                // comparisons and goes straight to the UNC check.
                string abspath = pDwg.AbsoluteFileName;
                // if relative path is not used or not known or out to project, compare abs
                if (String.IsNullOrEmpty(relativeFile))
                {
                    if (String.Compare(dwgPath, abspath, true) == 0 || String.Compare(dwgPath, pDwg.UniversalFileName, true) == 0 || String.Compare(dwgPath, pDwg.ResolvedFilePath, true) == 0)
                    {
                        return DwgProject.eOk;
                    }
                }

                string sUsedPath = pDwg.UniversalFileName;
                if (!string.IsNullOrEmpty(sUsedPath))
                {
                    // The last check passes the opened path through ShareCollection.PathToUnc and
                    // compares the result with the stored universal name, ignoring case.
                    if (string.Compare(sUsedPath, ShareCollection.PathToUnc(dwgPath), true) == 0)
                    {
                        return DwgProject.eOk;
                    }
                }
            }

            // no match at all 
            return pDwg != null ? DwgProject.eDwgGUIDMatch : DwgProject.eDwgNoMatch;
        }

        /// <summary>
        /// Retrieves the misc drawing from the project and see if the is in the same directory 
        /// </summary>
        /// <param name="prj"></param>
        /// <param name="dwgPath"></param>
        /// <returns></returns>
        public static DwgProject DoesMiscProjectContainDrawing(Project prj, string dwgPath)
        {
            // Items are fetched with an empty type filter and then narrowed to misc items by the
            // cast below; other item kinds are ignored.
            List<PnPProjectItem> pItemList = prj.GetProjectItemsByType(string.Empty);
            foreach (PnPProjectItem pItem in pItemList)
            {
                PnPProjectMiscItem pMItem = pItem as PnPProjectMiscItem;
                if (pMItem != null)
                {
                    // The path counts as a match if it equals any of the four stored names, using
                    // an ordinal comparison that ignores case. The first matching item ends the
                    // loop.
                    if (0 == string.Compare(pMItem.AbsoluteFileName, dwgPath, StringComparison.OrdinalIgnoreCase) ||
                        0 == string.Compare(pMItem.UniversalFileName, dwgPath, StringComparison.OrdinalIgnoreCase) ||
                        0 == string.Compare(pMItem.RelativeFileName, dwgPath, StringComparison.OrdinalIgnoreCase) ||
                        0 == string.Compare(pMItem.ResolvedFilePath, dwgPath, StringComparison.OrdinalIgnoreCase))
                    {
                        return DwgProject.eOk;
                    }
                }
            }

            // Also returned when the part holds no misc items at all.
            return DwgProject.eDwgNoMatch;
        }

        /// <summary>
        /// Gets the project engine type from a drawing if it is open
        /// </summary>
        /// <param name="dwgPath"></param>
        /// <returns></returns>
        public static string GetProjectPartTypeFromDrawingFile(string dwgPath)
        {
            string projectPartType = string.Empty;

            // A null or empty path yields an empty type without touching any database.
            if (string.IsNullOrEmpty(dwgPath)) return projectPartType;

            bool isOpen = false;
            // isOpen tells whether the database belongs to an open document, which must not be
            // disposed here.
            Database db = GetDatabase(dwgPath, out isOpen);

            // A failed read gives a null database, which the Database overload turns into an empty
            // type.
            projectPartType = GetProjectPartTypeFromDrawingFile(db);

            // Only a side database read from disk is disposed. The database of an open document
            // stays with its document.
            if (!isOpen && db != null) db.Dispose();

            return projectPartType;
        }

        /// <summary>
        /// Check if current drawing is a Temporary Ortho drawing.
        /// </summary>
        /// <returns></returns>
        public static bool DoesCurrentDwgIsTempOrthoDwg()
        {
            Document oDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            // An unsaved or missing active document cannot be the ortho drawing.
            if (oDoc == null || string.IsNullOrEmpty(oDoc.Name)) return false;

            // Get ortho project.
            Project orthoProject = PlantApplication.ProjectPart("Ortho");
            // Without an Ortho part there is no folder to compare against, so the answer is false.
            if (orthoProject == null) return false;

            // Get Ortho project folder.
            string dwgDirectory = orthoProject.ProjectDwgDirectory;
            // The match is against one fixed file name inside the Ortho part's drawing folder,
            // compared with the document's full name ignoring case. A document with that file name
            // in another folder does not match.
            string dwgPath = dwgDirectory + "\\Orthographic View Selection.dwg";

            if (string.Compare(oDoc.Name, dwgPath, true) == 0)
                return true;

            return false;
        }

        /// <summary>
        /// Check if current drawing is a template.
        /// </summary>
        /// <returns></returns>
        public static bool IsCurrentDwgTemplate()
        {
            Document oDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            if (oDoc == null || string.IsNullOrEmpty(oDoc.Name))
                return false;

            // Get loaded plant templates.
            string templateExtension = Path.GetExtension(oDoc.Name);
            // Only the extension is checked, ignoring case, so every .dwt document counts whatever
            // its content. A ".DWT" name passes as well.
            if (string.Compare(templateExtension, ".dwt", true) == 0)
                return true;

            return false;
        }

        /// <summary>
        /// Gets the project enginee type from a loaded drawing
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public static string GetProjectPartTypeFromDrawingFile(Database db)
        {
            string projectPartType = string.Empty;

            if (db == null) return projectPartType;

            // An OpenCloseTransaction opens and closes objects directly instead of going through
            // the database's transaction manager, so it works on side databases as well as on open
            // documents.
            using (OpenCloseTransaction tr = new OpenCloseTransaction())
            {
                PnPDrawingHintInfo oHintInfo = new PnPDrawingHintInfo(tr, db);
                projectPartType = oHintInfo.FileType;
                // Committing closes the objects the hint read opened.
                tr.Commit();
            }

            return projectPartType;
        }

        /// <summary>
        /// Checks if the drawing saved version is the same or newer as the plant product
        /// </summary>
        /// <param name="dwgPath"></param>
        /// <returns></returns>
        public static bool DoesDrawingHaveVersion(string dwgPath)
        {
            bool bHasVersion = false;
            bool bIsOpen = false;

            Database sourceDwgDb = GetDatabase(dwgPath, out bIsOpen);
            // An unreadable or empty path reports no version.
            if (sourceDwgDb == null)
                return false;

            bHasVersion = DoesDrawingHaveVersion(sourceDwgDb);

            // Only a side database read from disk is disposed here; an open document keeps its
            // database.
            if (!bIsOpen)
                sourceDwgDb.Dispose();

            return bHasVersion;
        }

        /// <summary>
        /// Checks if the drawing saved version is the same or newer as the plant product
        /// </summary>
        /// <param name="dwgPath"></param>
        /// <returns></returns>
        public static bool DoesDrawingHaveVersion(Database db)
        {
            bool bHasVersion = false;

            if (db == null) return bHasVersion;

            using (OpenCloseTransaction tr = new OpenCloseTransaction())
            {
                PnPDrawingHintInfo oHintInfo = new PnPDrawingHintInfo(tr, db);
                // Any non-empty hint version counts. Its value is not compared with any version
                // code.
                if (!string.IsNullOrEmpty(oHintInfo.Version))
                {
                    bHasVersion = true;
                }
                tr.Commit();
            }

            return bHasVersion;
        }

        /// <summary>
        /// Loads the drawing through GetDatabase, delegates to the Database overload, and disposes
        /// only a side database it read. An unreadable file gives a null database, which the other
        /// overload reports as false with an empty sProject.
        /// </summary>
        public static bool DoesDrawingBelongToOtherProject(Project prj, string dwgPath, out string sProject)
        {
            sProject = "";

            if (String.IsNullOrEmpty(dwgPath))
                return false;

            bool bIsOpen = false;
            Database sourceDwgDb = GetDatabase(dwgPath, out bIsOpen);
            bool bHasProject = DoesDrawingBelongToOtherProject(prj, dwgPath, sourceDwgDb, out sProject);

            if (!bIsOpen && sourceDwgDb != null)
                sourceDwgDb.Dispose();

            return bHasProject;
        }

        /// <summary>
        /// Returns true when the hint's project XML differs from prj's project file (ignoring case)
        /// and the hint names some project. For example, a hint ProjectXML of "X.xml" against a prj
        /// file of "Y.xml" gives true, with sProject set to "X.xml" when no plant XML is stored. A
        /// hint with both values empty gives false.
        /// </summary>
        public static bool DoesDrawingBelongToOtherProject(Project prj, string dwgPath, Database db, out string sProject)
        {
            sProject = string.Empty;

            if (string.IsNullOrEmpty(dwgPath) || db == null || prj == null)
                return false;

            using (OpenCloseTransaction tr = new OpenCloseTransaction())
            {
                PnPDrawingHintInfo oHintInfo = new PnPDrawingHintInfo(tr, db);
                string plantProjectXML = oHintInfo.PlantProjectXML;
                string projectXML = oHintInfo.ProjectXML;
                tr.Commit();

                // An equal project XML means the drawing sits in this part, so the method falls
                // through to false with sProject left empty.
                if (string.Compare(projectXML, prj.ProjectXmlFile, true) != 0)
                {
                    //return the real project this belongs to
                    if (!string.IsNullOrEmpty(plantProjectXML))
                    {
                        // The plant-level XML is preferred when present, because it names the
                        // whole project rather than a single part.
                        sProject = plantProjectXML;
                    }
                    else
                    {
                        sProject = projectXML;
                    }
                    // When both hint values are empty, sProject is left empty and the method
                    // returns false, even though the paths differed.
                    if (!string.IsNullOrEmpty(plantProjectXML) || !string.IsNullOrEmpty(projectXML))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Gets the title of a drawing from the project database
        /// </summary>
        /// <param name="prj"></param>
        /// <param name="sDwgName"></param>
        /// <returns></returns>
        public static string GetDwgTitleFromProjectDataBase(Project prj, string sDwgName)
        {
            string sTitle = string.Empty;
            bool isOpen = false;

            // The DataLinksManager is only checked for presence. The title itself is read from the
            // drawing by the static GetTitleFromDrawing.
            if (prj == null || prj.DataLinksManager == null) return sTitle;

            Database oDwgDb = null;

            try
            {
                // Any exception from opening the drawing or reading its title is swallowed and
                // leaves the title empty.
                oDwgDb = PnPProjectUtils.GetDatabase(sDwgName, out isOpen);

                sTitle = Autodesk.ProcessPower.DataLinks.DataLinksManager.GetTitleFromDrawing(oDwgDb);
            }
            catch (System.Exception)
            {
            }
            finally
            {
                // isOpen stays false until GetDatabase sets it, so a side database is disposed
                // even when the title read throws, while an open document's database is left
                // alone.
                if (!isOpen && null != oDwgDb) oDwgDb.Dispose();
            }
            return sTitle;
        }

        /// <summary>
        /// Gets the project path from a drawing
        /// </summary>
        /// <param name="oDoc"></param>
        /// <returns></returns>
        public static string GetDwgProjectPath(Document oDoc)
        {
            // A null document gives an empty path without opening a transaction.
            if (oDoc == null) return string.Empty;

            string sPath = string.Empty;
            Database oDwgDb = oDoc.Database;

            using (OpenCloseTransaction tr = new OpenCloseTransaction())
            {
                PnPDrawingHintInfo hintInfo = new PnPDrawingHintInfo(tr, oDwgDb);
                if (hintInfo != null)
                {
                    // The plant-level project XML is returned here, not the part-level ProjectXML
                    // that DoesDrawingBelongToOtherProject compares.
                    sPath = hintInfo.PlantProjectXML;
                }

                tr.Commit();
            }

            return sPath;
        }


        /// <summary>
        /// check whether a given title already exists in the project
        /// checks drawings and other items in project
        /// returns filename if title found in project
        /// </summary>
        /// <param name="prj"></param>
        /// <param name="sDwgTitle"></param>
        /// <param name="sFileName"></param>
        /// <returns></returns>
        public static bool DoesDwgTitleExistInProject(Project prj, string sDwgTitle, out string sFileName)
        {
            sFileName = string.Empty;

            // Only drawings are searched, by passing the title to GetDwgByName. prj must not be
            // null, because it is used without a guard.
            PnPProjectDrawing dwg = prj.GetDwgByName(sDwgTitle);
            if (dwg == null) return false;

            // The found drawing's absolute file name is handed back so the caller can report which
            // file already uses the title.
            sFileName = dwg.AbsoluteFileName;

            return true;
        }

        /// <summary>
        /// re-loads all drawings and data tables in a project
        /// </summary>
        /// <param name="p"></param>
        public static bool FullLoadContent(Project p)
	{
		// Returns whatever Reload reports. p must not be null.
		return p.Reload();
	}

        /// <summary>
        /// Initialises new content from the project's own XML path, so the project must already
        /// know that path.
        /// </summary>
        public static bool InitialiseProjectContent(Project p)
        {
            return p.InitializeNewContent(p.ProjectXmlFile);
        }

        /// <summary>
        /// Reads with FileShare.Read, which lets other processes keep reading the file while it is
        /// being loaded.
        /// </summary>
        public static Database GetDatabase(string dwgPath, out bool isOpen)
        {
            return GetDatabase(dwgPath, FileShare.Read, out isOpen);
        }

        /// <summary>
        /// If drawign is already opened in AutoCAD/BricsCAD, then return existing database, else read file.
        /// Callre should dispose the returned database, it isn't opened otherwise.
        /// </summary>
        /// <param name="dwgPath"></param>
        /// <param name="fileShare"></param>
        /// <param name="isOpen"></param>
        /// <returns></returns>
        public static Database GetDatabase(string dwgPath, FileShare fileShare, out bool isOpen)
        {
            // isOpen is set before any return, so callers can always base their disposal decision
            // on it.
            isOpen = false;

            if (string.IsNullOrEmpty(dwgPath))
                return null;

            //use database of existing doc if open
            foreach (Document oDoc in Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager)
            {
                // Open documents are matched on full name, ignoring case. An open drawing is
                // returned as it is, and the caller must not dispose it.
                if (string.Compare(oDoc.Name, dwgPath, true) == 0)
                {
                    Database db = null;
                    try
                    {
                        db = oDoc.Database;
                    }
                    catch
                    {
                        // If the open document's database cannot be read, the method returns null
                        // with isOpen still false. It does not fall back to reading the file.
                        return null;
                    }
                    isOpen = true;
                    return db;
                }
            }

            //drawing is not open

            bool isDxf = dwgPath.ToLower().EndsWith(".dxf");

            // Database(false, true) creates a database with no default objects and no document
            // attached, which is the usual shape for a side database filled from a file.
            Database sourceDwgDb = new Database(false, true);
            try
            {
                if (isDxf)
                {
                    // Names ending in .dxf (in any case, since the path is lowered first) are
                    // imported with DxfIn. Everything else is read as DWG with the requested share
                    // mode and code page conversion allowed.
                    sourceDwgDb.DxfIn(dwgPath, null);
                }
                else
                {
                    sourceDwgDb.ReadDwgFile(dwgPath, fileShare, true, null);
                }
            }
            catch
            {
                // A failed read disposes the partly built database and returns null, so callers
                // see null rather than an exception.
                sourceDwgDb.Dispose();
                sourceDwgDb = null;
            }

            return sourceDwgDb;
        }


        /// <summary>
        /// True for the first three project codes only. Matching is by equality, so null or unknown
        /// codes give false.
        /// </summary>
        public static bool IsProjectVersion2009OrOlder(string version)
        {
            return version == PnPProjectUtils.PRJ_VERSION_0 ||
                version == PnPProjectUtils.PRJ_VERSION_1 ||
                version == PnPProjectUtils.PRJ_VERSION_2;
        }


        /// <summary>
        /// Ordinal equality with PRJ_VERSION_CURRENT, so both older and newer codes give false.
        /// </summary>
        public static bool IsProjectVersionCurrent(string version)
        {
            return version == PnPProjectUtils.PRJ_VERSION_CURRENT;
        }

        /// <summary>
        /// Reports true when the plant dictionary under the named objects dictionary holds style or
        /// 3D network entries but neither cache blob entry. A drawing with no such dictionary makes
        /// GetAt throw, and the empty catch then leaves the result false, as it does for any other
        /// failure.
        /// </summary>
        public static bool IsPlantDrawingWblocked(Document doc)
        {
            if (doc == null)
            {
                return false;
            }

            bool isWblocked = false;
            try
            {
                Database db = doc.Database;

                using (OpenCloseTransaction tr = new OpenCloseTransaction())
                {
                    DBDictionary nod = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
                    DBDictionary pnpdictionary = (DBDictionary)tr.GetObject(nod.GetAt("Autodesk_PNP"), OpenMode.ForRead);

                    if (pnpdictionary.Contains("PNP_STYLES") ||
                        pnpdictionary.Contains("PnP3dNetwork"))
                    {
                        if (!pnpdictionary.Contains("PNP_CACHEBLOB") &&
                            !pnpdictionary.Contains("PNP_CACHEBLOB2"))
                        {
                            isWblocked = true;
                        }
                    }

                    tr.Commit();
                }
            }
            catch
            {
            }

            return isWblocked;
        }

        /// <summary>
        /// Decides writability in two steps. First it tries to open the file for read-write with
        /// full sharing, and any failure, such as a missing file, denied access or a sharing
        /// conflict, marks it read-only. Then, if the file is open as a document, that document's
        /// IsReadOnly replaces the result and the document is returned in doc.
        /// </summary>
        public static bool IsDrawingReadOnly(string sFile, out Document doc)
        {
            doc = null;
            bool IsReadOnly = false;
            try
            {
                using (FileStream fs = new FileStream(sFile, FileMode.Open,
                                        FileAccess.ReadWrite, FileShare.ReadWrite))
                {
                    IsReadOnly = false;
                }
            }
            catch
            {
                IsReadOnly = true;
            }

            //how can we check if file is open 
            foreach (Document oDoc in Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager)
            {
                if (string.Compare(oDoc.Name, sFile, true) == 0)
                {
                    doc = oDoc;
                    // An open, writable document therefore reports false even when the probe above
                    // failed.
                    IsReadOnly = oDoc.IsReadOnly; //file is not writable, but still open 
                    break;
                }
            }

            return IsReadOnly;
        }

        /// <summary>
        /// Walks the folder tree depth first and checks each drawing's locally resolved path with
        /// IsDrawingReadOnly. Retval becomes true on any read-only item, but the walk stops at the
        /// first drawing found open as a document, which is returned in doc, so later items are not
        /// checked. doc is reset by each nested call, so it only holds a document when the walk
        /// stopped for one.
        /// </summary>
        public static bool IsFolderReadOnly(PnPProjectFolder folder, out Document doc)
        {
            bool Retval = false;
            doc = null;

            List<PnPProjectItem> itemList = folder.Children;
            foreach (PnPProjectItem item in itemList)
            {
                if (item is PnPProjectFolder)
                {
                    if (IsFolderReadOnly(item as PnPProjectFolder, out doc))
                        Retval = true;
                }
                else if (item is PnPProjectDrawing)
                {
                    PnPProjectDrawing drawing = item as PnPProjectDrawing;
                    string sPath = folder.OwnerProject.GetLocalResolvedFilePath(drawing);
                    if (IsDrawingReadOnly(sPath, out doc))
                        Retval = true;
                }

                if (doc != null)
                    break;
            }

            return Retval;
        }

        /// <summary>
        /// Gets version of product this drawing was last saved in by opening it
        /// </summary>
        /// <param name="dwgPath"></param>
        /// <returns></returns>
        public static string GetDwgVersion(string dwgPath)
        {
            bool isOpen = false;
            Database sourceDwgDb = GetDatabase(dwgPath, out isOpen);
            // Null here means the file could not be read, because the Database overload never
            // returns an empty version.
            if (sourceDwgDb == null)
                return null;

            string retVal = GetDwgVersion(sourceDwgDb);

            // Only a side database read from disk is disposed; an open document keeps its
            // database.
            if (!isOpen)
                sourceDwgDb.Dispose();

            return retVal;
        }


        /// <summary>
        /// Gets version of product this drawing was last saved in by opening it
        /// </summary>
        /// <param name="dwgPath"></param>
        /// <returns></returns>
        public static string GetDwgVersion(Database db)
        {
            string drawingVersion = string.Empty;
            using (OpenCloseTransaction tr = new OpenCloseTransaction())
            {
                PnPDrawingHintInfo oHintInfo = new PnPDrawingHintInfo(tr, db);
                // Read inside the transaction, because the hint opens dictionary objects that must
                // be open while its values are read.
                drawingVersion = oHintInfo.Version;

                // if drawing version is null, assume version is the current version
                // this is to handle new drawings or drawings saved without PP Hint
                if (string.IsNullOrEmpty(drawingVersion))
                {
                    drawingVersion = PnPProjectUtils.DWG_VERSION_CURRENT;
                }

                tr.Commit();
            }

            return drawingVersion;
        }

        /// <summary>
        /// Check if a drawing version is older than threshold version (2009 : Version 1)
        /// </summary>
        /// <param name="version"></param>
        /// <returns></returns>
        public static bool IsDwgVersionRequireMigration(string version)
        {
            bool drawingMigrationRequired = false;
            // Migration is needed for a non-empty code that sorts below DWG_VERSION_CURRENT and is
            // not listed in DWGOlderVersionsNoMigration. Examples: "8" sorts below "92" and gives
            // true, "9" sorts below but is listed and gives false, "91" is listed and gives false,
            // and "92" is equal and gives false.
            if (!String.IsNullOrEmpty(version) && string.Compare(version, PnPProjectUtils.DWG_VERSION_CURRENT) < 0)
            {
                drawingMigrationRequired = true;
                // The loop can only clear the flag, never set it, so a listed code that sorts at
                // or above the current code is unaffected.
                foreach (string item in PnPProjectUtils.DWGOlderVersionsNoMigration)
                {
                    if (string.Compare(version, item) == 0)
                    {
                        drawingMigrationRequired = false;
                        break; //manually did not want to migrate, out!
                    }
                }
            }
            return drawingMigrationRequired;
        }

        /// <summary>
        /// Check if a drawing version newer (2009 : Version 1)
        /// </summary>
        /// <param name="version"></param>
        /// <returns></returns>
        public static bool IsDwgVersionNewerThanCurrent(string version)
        {
            // Null gives false, and so does the empty string, because it sorts before every code.
            // "93" gives true, while "10" gives false because "1" sorts before "9".
            return version != null && string.Compare(version, PnPProjectUtils.DWG_VERSION_CURRENT) > 0;
        }

        /// <summary>
        /// Gets the display product name for a drawing version
        /// </summary>
        /// <param name="sDwgVersion"></param>
        /// <returns></returns>
        public static string GetDrawingVersionString(string sDwgVersion)
        {
            // Same mapping as GetProjectNameVersionString, applied to drawing codes. Unknown or
            // null codes fall through to the empty string.
            if (string.Compare(sDwgVersion, PnPProjectUtils.DWG_VERSION_0) == 0)
            {
                return "2007";
            }
            else if (string.Compare(sDwgVersion, PnPProjectUtils.DWG_VERSION_1) == 0)
            {
                return "2008";
            }
            else if (string.Compare(sDwgVersion, PnPProjectUtils.DWG_VERSION_2) == 0)
            {
                return "2009";
            }
            else if (string.Compare(sDwgVersion, PnPProjectUtils.DWG_VERSION_3) == 0)
            {
                return "2010";
            }
            else if (string.Compare(sDwgVersion, PnPProjectUtils.DWG_VERSION_4) == 0)
            {
                return "2011";
            }
            else if (string.Compare(sDwgVersion, PnPProjectUtils.DWG_VERSION_5) == 0)
            {
                return "2012";
            }
            else if (string.Compare(sDwgVersion, PnPProjectUtils.DWG_VERSION_6) == 0)
            {
                return "2013";
            }
            else if (string.Compare(sDwgVersion, PnPProjectUtils.DWG_VERSION_7) == 0)
            {
                return "2014";
            }
            else if (string.Compare(sDwgVersion, PnPProjectUtils.DWG_VERSION_8) == 0)
            {
                return "2015";
            }
            else if (string.Compare(sDwgVersion, PnPProjectUtils.DWG_VERSION_9) == 0)
            {
                return "2016";
            }
            else if (string.Compare(sDwgVersion, PnPProjectUtils.DWG_VERSION_10) == 0)
            {
                return "2017";
            }
            else if (string.Compare(sDwgVersion, PnPProjectUtils.DWG_VERSION_11) == 0)
            {
                return "2018";
            }

            return string.Empty;
        }

        /// <summary>
        /// Updates PP Hint, project name and filename with the ones passed in
        /// </summary>
        /// <param name="prj"></param>
        /// <param name="pdwg"></param>
        /// <returns></returns>
        public static bool UpdatePPHint(Project prj, PnPProjectDrawing pdwg)
        {
            DocumentCollection docCollection = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager;
            string sFile = string.Empty;

            if (String.IsNullOrEmpty(pdwg.Guid))
            {
                // if the drawing does not have a valid guid, don't do any thing.
                return false;
            }

            // The hint is written into the file at the resolved path, and an empty resolved path
            // gives up before anything is opened.
            sFile = pdwg.ResolvedFilePath;
            if (string.IsNullOrEmpty(sFile)) return false;

            Document oDoc = null;
            // A file that cannot be written aborts the update. When the file is open and writable,
            // oDoc comes back set and selects the in-editor branch below instead of a side
            // database.
            if (PnPProjectUtils.IsDrawingReadOnly(sFile, out oDoc))
                return false; //we should return a warning message at some time

            bool savingFromAutoCAD = false;
            if (oDoc != null)
                savingFromAutoCAD = true;

            bool bUpdated = false;
            string fileLockDir = string.Empty;

            // The owning plant project's name for this part is passed to WriteHintToDictionary as
            // fileLockDir.
            string parentProject = prj.OwnerPlantProject.ProjectPartName(prj);
            fileLockDir = parentProject;

            if (!savingFromAutoCAD)
            {
                // In the side-database branch, the file is read into a database that the using
                // block disposes, and it is saved over itself only when the hint changed.
                using (Database oDb = new Database(false, true))
                {
                    try
                    {
                        //we need to open it with AllowWrite so we can check it's size and save
                        oDb.ReadDwgFile(sFile, FileShare.ReadWrite, true, null);
                        using (OpenCloseTransaction tr = new OpenCloseTransaction())
                        {
                            // WriteHintToDictionary reports whether it changed the hint. Only a
                            // change triggers a save, so a drawing that is already up to date is
                            // not rewritten.
                            bUpdated = prj.WriteHintToDictionary(tr, oDb, pdwg.Guid, pdwg.AbsoluteFileName, fileLockDir);
                            tr.Commit();
                            if (bUpdated)
                            {
                                // Keeps the preview image the file already had instead of
                                // regenerating it on save.
                                oDb.RetainOriginalThumbnailBitmap = true;
                                // Saves in place in the AC1032 DWG format, replacing the file that
                                // was just read.
                                oDb.SaveAs(sFile, DwgVersion.AC1032);
                            }
                        }
                    }
                    catch (Autodesk.AutoCAD.Runtime.Exception acadEx)
                    {
                        // Runtime errors are written to the active editor only when some document
                        // is open. A missing file gets a formatted message and any other error
                        // gets its full text. Exception types other than the runtime one are not
                        // caught here and reach the caller.
                        if (docCollection.Count > 0)
                        {
                            Editor oEditor = docCollection.MdiActiveDocument.Editor;
                            if (acadEx.ErrorStatus == ErrorStatus.FileNotFound)
                            {
                                oEditor.WriteMessage(LocalResources.IDS_ERR_FILE_NOT_FOUND, sFile);
                            }
                            else
                            {
                                oEditor.WriteMessage(acadEx.ToString());
                            }
                        }
                    }
                }
            }
            else
            {
                // In the in-editor branch, the document is locked for the hint write. The save is
                // queued as a qsave command, which runs after this method returns rather than
                // inside it.
                Database oDb = oDoc.Database;
                using (DocumentLock docLock = oDoc.LockDocument())
                {
                    using (OpenCloseTransaction tr = new OpenCloseTransaction())
                    {
                        bUpdated = prj.WriteHintToDictionary(tr, oDb, pdwg.Guid, pdwg.AbsoluteFileName, fileLockDir);
                        tr.Commit();
                        if (bUpdated)
                        {
                            //save doc is latest way to save a drawing if it is open
                            oDoc.SendStringToExecute("_.qsave\n", true, false, false);
                        }
                    }
                }
            }

            // Returns true once the guards above pass, whether or not the hint changed or a save
            // happened. Only those guards return false.
            return true;
        }

        /// <summary>
        /// Gets the ProjectPart speciality of the active document
        /// </summary>
        /// <returns></returns>
        public static string GetActiveDocumentType()
        {
            // A missing active document yields an empty string through GetDocumentProjectPartType.
            Document activeDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            return GetDocumentProjectPartType(activeDoc);
        }

        /// <summary>
        /// Identifies the showed PnId specialty
        /// </summary>
        /// <returns></returns>
        public static string GetDocumentProjectPartType(Autodesk.AutoCAD.ApplicationServices.Document doc)
        {
            if (doc == null) return String.Empty;

            // The hint's file type is used when present. Otherwise a drawing listed in the Misc
            // part by path is typed "Misc".
            string projectPartType = GetDatabaseProjectPartType(doc.Database);
            if (string.IsNullOrEmpty(projectPartType))
            {
                Project miscProject = PlantApplication.ProjectPart("Misc");
                if (miscProject != null)
                {
                    DwgProject doesDwgBelongToProject = DwgProject.eDwgNotInProject;

                    doesDwgBelongToProject = PnPProjectUtils.DoesMiscProjectContainDrawing(miscProject, doc.Name);

                    //misc drawings don't save PP hints correctly, and therefore we don't read correctly into P&ID anymore, so we need to set this
                    if (doesDwgBelongToProject == DwgProject.eOk)
                        projectPartType = "Misc";
                }
            }
            // An empty result leaves the choice to callers such as
            // GetProjectPartForCurrentDocument, which then try their own fallback parts.
            return projectPartType;
        }

        /// <summary>
        /// Identifies the specialty of a database
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public static string GetDatabaseProjectPartType(Database db)
        {
            if (db == null) return String.Empty;

            string projectPartType = string.Empty;
            // The same hint read as GetProjectPartTypeFromDrawingFile(Database), which returns an
            // empty type for a null database.
            using (OpenCloseTransaction tr = new OpenCloseTransaction())
            {
                PnPDrawingHintInfo hint = new PnPDrawingHintInfo(tr, db);
                projectPartType = hint.FileType;
                tr.Commit();
            }

            return projectPartType;
        }

        /// <summary>
        /// Deserialises an element into T by writing the element alone to a memory stream and
        /// reading it back with an XmlSerializer whose root is the element's own name, so T's
        /// serialised shape must match the element's children. The stream uses the encoding of the
        /// owner document's leading XML declaration when the runtime knows it, and UTF-8 otherwise.
        /// Any failure, including a shape mismatch, returns null.
        /// </summary>
        internal static T XmlNodeToEnumerableObject<T>(XmlElement elem)
            where T : class, System.Collections.IEnumerable
        {
            // An element without a name could not give the serializer a root, so it returns null
            // straight away.
            if (elem == null || string.IsNullOrEmpty(elem.Name))
            {
                return null;
            }

            T oRetObject = null;
            MemoryStream xStream = null;
            try
            {
                System.Text.Encoding encoding = System.Text.Encoding.UTF8;
                XmlDeclaration declaration = null;
                if (elem.OwnerDocument != null)
                {
                    declaration = elem.OwnerDocument.FirstChild as System.Xml.XmlDeclaration;
                }

                if (declaration != null)
                {
                    try
                    {
                        // GetEncoding throws for unknown or empty names, and the catch then keeps
                        // UTF-8.
                        encoding = System.Text.Encoding.GetEncoding(declaration.Encoding);
                    }
                    catch { }
                }

                xStream = new MemoryStream();
                XmlTextWriter xtr = new XmlTextWriter(xStream, encoding);
                elem.WriteTo(xtr);
                xtr.Flush();

                // The stream has to be rewound, or the serializer would start reading at the end
                // of what was just written.
                xStream.Position = 0;
                // The root override lets T deserialise from an element whose name differs from T's
                // default root name.
                XmlRootAttribute xRoot = new XmlRootAttribute(elem.Name);
                XmlSerializer deserializer = new XmlSerializer(typeof(T), xRoot);
                oRetObject = deserializer.Deserialize(xStream) as T;
                xStream.Close();
            }
            catch (System.Exception)
            {
            }
            finally
            {
                if (xStream != null)
                {
                    xStream.Close();
                }
            }

            return oRetObject;
        }

        /// <summary>
        /// The reverse of XmlNodeToEnumerableObject. It serialises the object under a root named
        /// elemName, reloads the text into a new XmlDocument, and returns its document element with
        /// all attributes removed, which strips the namespace declarations the serializer puts on
        /// the root. The element belongs to that new document, so it has to be imported before it
        /// can be inserted into another one. Null input or any failure returns null.
        /// </summary>
        internal static XmlElement EnumerableObjectToXmlElement(System.Collections.IEnumerable enumObject, string elemName)
        {
            XmlElement oRetElement = null;
            if (enumObject == null) return oRetElement;

            MemoryStream xStream = null;
            try
            {
                XmlRootAttribute xRoot = new XmlRootAttribute(elemName);

                xStream = new MemoryStream();
                // The serializer is built from the runtime type rather than IEnumerable, so the
                // concrete collection type must be one XmlSerializer can handle.
                XmlSerializer serializer = new XmlSerializer(enumObject.GetType(), xRoot);
                serializer.Serialize(xStream, enumObject);

                xStream.Position = 0;

                XmlDocument oXmlDoc = new XmlDocument();
                oXmlDoc.Load(xStream);

                oRetElement = oXmlDoc.DocumentElement;
                if (oRetElement != null)
                {
                    oRetElement.RemoveAllAttributes();
                }
            }
            catch (System.Exception)
            {
            }
            finally
            {
                if(xStream!=null)
                {
                    xStream.Close();
                }
            }

            return oRetElement;
        }

        /// <summary>
        /// A missing node and a missing attribute both give an empty string, so an absent attribute
        /// cannot be told apart from an empty one. node must be a node that carries attributes,
        /// such as an element, because Attributes is used without a null check.
        /// </summary>
        public static string GetXmlAttributeValue(XmlNode node, string attname)
        {
            if (node == null) return string.Empty;

            XmlAttribute xAttr = node.Attributes[attname];
            if (xAttr == null) return string.Empty;

            return xAttr.Value;
        }

        /// <summary>
        /// Writes ovalue's ToString into the named attribute, updating it in place when it exists
        /// and otherwise appending a new one created by doc. Null values and values whose text is
        /// empty are skipped, so this never clears or removes an existing attribute. doc must be
        /// the document that owns node, or the append fails.
        /// </summary>
        public static void SetXmlAttributeValue(XmlDocument doc, XmlNode node,
            string name, object ovalue)
        {
            if (ovalue == null) return;
            string value = ovalue.ToString();
            if (string.IsNullOrEmpty(value)) return;
            XmlNode nItem = node.Attributes.GetNamedItem(name);
            if (nItem != null)
            {
                nItem.Value = value;
                return;
            }

            XmlAttribute attr = doc.CreateAttribute(name);
            attr.Value = value;
            node.Attributes.Append(attr);
        }

        /// <summary>
        /// Removes a drawing from the project part named by its own hint, looked up by fingerprint
        /// GUID. An unreadable file, a missing or unloaded part, or an empty GUID ends with false.
        /// The part's write time is refreshed only after a successful removal.
        /// </summary>
        public static bool RemoveDrawing(string dwgPath)
        {
            bool removed = false;
            Project projectPart = null;

            bool isOpen = false;
            Database dwg = GetDatabase(dwgPath, out isOpen);
            if (null != dwg)
            {
                // The GUID and part type are read before the side database is disposed on the next
                // lines, because neither can be read afterwards.
                string sGuid = dwg.FingerprintGuid;
                string sProjectPart = GetDatabaseProjectPartType(dwg);
                if (!isOpen) dwg.Dispose();
                projectPart = PlantApplication.ProjectPart(sProjectPart);

                if (null == projectPart || false == projectPart.Isloaded())
                    return false;

                if (string.IsNullOrEmpty(sGuid) == false)
                {
                    removed = projectPart.RemovePnPDrawingFile(sGuid);
                    if (removed)
                        projectPart.SetWriteTimeToCurrentUtc();
                }
            }

            return removed;
        }

        /// <summary>
        /// Registers a database with the part's DataLinksManager, then completes the matching
        /// project drawing record with its title, names, relative and UNC paths and rebuilt blank
        /// tags. Undo recording is off for the whole run and restored on every exit after it was
        /// turned off. If anything fails after AddDrawing has succeeded, the drawing is removed
        /// again, so no half-added entry remains. conflicts is passed through to AddDrawing.
        /// </summary>
        internal static bool AddDrawingToDataLinksManager(Project prj, Database db,
            string sTitle, string sFile, bool bMergeBlobAsNew, ref PnPSyncConflicts conflicts)
        {
            bool bAddDrawingCompleted= false;
            Autodesk.ProcessPower.DataLinks.DataLinksManager oDLMgr = null;

            if (prj == null || prj.Isloaded() == false) return false;

            // Holds the negation of UndoRecording and is later passed back to
            // DisableUndoRecording. A database that was recording gets false back and resumes
            // recording; one that was not recording stays off.
            bool bUndoEnabled = !db.UndoRecording;
            
            try
            {
                // turn off undo recording
                db.DisableUndoRecording(true);

                oDLMgr = prj.DataLinksManager;

                // Undo state is restored before this early return, because recording was already
                // switched off above.
                if (null == oDLMgr) { db.DisableUndoRecording(bUndoEnabled); return false; }

                string projectDirectory = System.IO.Path.GetDirectoryName(prj.ProjectXmlFile);
                // Paths are worked out before AddDrawing, so a failure here reaches the catch with
                // nothing to roll back.
                string projectRelativeFile = FileHelper.RelativePathTo(projectDirectory, sFile);
                string uncPath = ShareCollection.PathToUnc(sFile);

                // add drawing file into project
                oDLMgr.AddDrawing(db, sFile, true, bMergeBlobAsNew, ref conflicts);
                // Set right after AddDrawing so the catch knows whether it must call RemoveDrawing
                // to undo the addition.
                bAddDrawingCompleted = true;

                // The new record is found by the database's fingerprint GUID. If the lookup fails,
                // the exception below sends control into the rollback.
                PnPProjectDrawing pDwg = prj.GetDwgFile(db.FingerprintGuid);
                if (null != pDwg)
                {
                    //add blank tags
                    int iDrawingId = pDwg.Id;
                    // Blank tags are rebuilt for this record's id before the record is updated.
                    prj.RebuildBlankTags(iDrawingId);

                    bool bNeedSetTitle = false;
                    // A drawing without a title takes the given one, or the file name without
                    // extension when none is given.
                    if (String.IsNullOrEmpty(pDwg.Title))
                    {
                        bNeedSetTitle = true;
                    }
                    string sNewTitle = null;

                    if (bNeedSetTitle)
                    {
                        if (String.IsNullOrEmpty(sTitle))
                        {
                            sNewTitle = System.IO.Path.GetFileNameWithoutExtension(sFile);
                        }
                        else
                        {
                            sNewTitle = sTitle;
                        }
                    }
                    System.Collections.Specialized.StringCollection acproperties = new StringCollection();
                    System.Collections.Specialized.StringCollection customproperties = new StringCollection();
                    if (bNeedSetTitle)
                    {
                        pDwg.Title = sNewTitle;
                    }
                    // Name gets the bare file name, and the absolute, relative and UNC forms fill
                    // the fields that DoesProjectContainDrawing later compares.
                    pDwg.Name = System.IO.Path.GetFileName(sFile);
                    pDwg.AbsoluteFileName = sFile;
                    pDwg.RelativeFileName = projectRelativeFile;
                    pDwg.UniversalFileName = uncPath;
                    prj.UpdateProjectDrawing(pDwg, false);

                }
                else
                {
                    //this should never happen
                    //db.FingerPrintGuid was probably null and therefore we could not get back the same drawing we added?
                    throw new System.Exception("Cannot get drawing that was just added");
                }

            }
            catch (System.Exception)
            {
                if (bAddDrawingCompleted)
                {
                    // The rollback uses the Database overload of RemoveDrawing. oDLMgr is non-null
                    // here, because the flag is only set after oDLMgr was fetched and checked.
                    oDLMgr.RemoveDrawing(db);
                }
                db.DisableUndoRecording(bUndoEnabled);
                return false;
            }

            // re-enable undo recording
            db.DisableUndoRecording(bUndoEnabled);

            return true;
        }

        public static bool RemoveDrawingFromDataLinksManager(Project prj,
            string sGuid, string sFile)
        {
            try
            {
                if (prj == null || prj.Isloaded() == false)
                    return false;

                Autodesk.ProcessPower.DataLinks.DataLinksManager oDLMgr = prj.DataLinksManager;

                if (null == oDLMgr) return false;

                // don't remove item from project file if it is opened, as this will fail.
                // current drawing won't update tablets anymore, but that's an acceptable side effect
                foreach (Document oDoc in Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager)
                {
                    // Read-only documents, and documents without a fingerprint, are skipped, so
                    // those drawings go through the disk branch below.
                    if (!oDoc.IsReadOnly)
                    {
                        Database oDb = oDoc.Database;
                        if (oDb != null && false == string.IsNullOrEmpty(oDb.FingerprintGuid) && string.Compare(oDoc.Name, sFile, true) == 0)
                        {
                            bool bRemoveSucceeded = false;
                            using (oDoc.LockDocument())
                            {
                                try
                                {
                                    oDLMgr.RemoveDrawing(sGuid);
                                    prj.RemoveDrawingHistoryEntry(sGuid, true);
                                    prj.RemoveDrawingAutogenProperties(sGuid);
                                    prj.RemoveDrawingCustomProperties(sGuid);
                                }
                                catch (Autodesk.ProcessPower.DataLinks.DLException oDLExp)
                                {
                                    // Only the read-only DataLinks error produces a message. Every
                                    // DataLinks error returns false before the hint is touched,
                                    // and other exception types reach the outer catch.
                                    if (oDLExp.ErrorCode == Autodesk.ProcessPower.DataLinks.DLStatus.ReadOnlyException)
                                    {
                                        Editor oEditor = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
                                        oEditor.WriteMessage(LocalResources.IDS_ERR_DWG_CANNOT_REMOVE + "\n", sFile);
                                    }
                                    return false;
                                }

                                bRemoveSucceeded = true;

                                using (OpenCloseTransaction tr = new OpenCloseTransaction())
                                {
                                    // Undo recording is paused for the hint change only, using the
                                    // same negated flag pattern as AddDrawingToDataLinksManager.
                                    bool bUndoEnabled = !oDb.UndoRecording;
                                    oDb.DisableUndoRecording(true);
                                    PnPDrawingHintInfo hintInfo = new PnPDrawingHintInfo(tr, oDb);
                                    hintInfo.UpdateHint_OnDrawingRemovedFromProject();
                                    tr.Commit();
                                    oDb.DisableUndoRecording(bUndoEnabled);
                                }

                                // Saved through the COM document while the lock is still held, and
                                // only when the document has unsaved changes.
                                AcadDocument oAcadDoc = oDoc.GetAcadDocument() as AcadDocument;
                                if (oAcadDoc != null && !oAcadDoc.Saved)
                                    oAcadDoc.Save();
                            }
                            return bRemoveSucceeded;
                        }
                    }
                }

                // In the disk branch, the project records are removed first, so they are already
                // gone if the file update below throws and false is returned.
                oDLMgr.RemoveDrawing(sGuid);
                prj.RemoveDrawingHistoryEntry(sGuid, true);
                prj.RemoveDrawingAutogenProperties(sGuid);
                prj.RemoveDrawingCustomProperties(sGuid);
                // read dwg file to update it's hint dictionary
                if (!System.IO.File.Exists(sFile))
                    return true;

                using (Database dwgDb = new Database(false, true))
                {
                    // Read with FileShare.ReadWrite as in UpdatePPHint. The file is saved over
                    // itself only when the hint actually changed.
                    dwgDb.ReadDwgFile(sFile, System.IO.FileShare.ReadWrite, true, null);

                    using (OpenCloseTransaction tr = new OpenCloseTransaction())
                    {
                        PnPDrawingHintInfo hintInfo = new PnPDrawingHintInfo(tr, dwgDb);
                        bool bUpdated = hintInfo.UpdateHint_OnDrawingRemovedFromProject();
                        tr.Commit();
                        if (bUpdated)
                        {
                            dwgDb.RetainOriginalThumbnailBitmap = true;
                            dwgDb.SaveAs(sFile, DwgVersion.AC1032);
                        }
                    }
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Prompts for a file name until the user cancels or enters one not yet present in the
        /// part's drawing folder. It then creates the drawing from the part's template through the
        /// COM application, saves it there, registers it with the part, saves the part and queues a
        /// refresh. Returns true after creating one drawing, and false on cancel or when prjType
        /// names no part. With mustClose false, the new document stays open. An active document
        /// must exist, because its editor is used for the prompt.
        /// </summary>
        public static bool cchNewProjectDwgRun(string prjType, bool mustClose = true)
        {
            Editor oEditor = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            Project oMiscPrj = PlantApplication.ProjectPart(prjType);
            if (oMiscPrj != null)
            {
                AcadDocument oAcadDoc = null;
                AcadApplication oAcadApp = ((AcadApplication)Autodesk.AutoCAD.ApplicationServices.Application.AcadApplication);

                while (true)
                {
                    PromptStringOptions pso = new PromptStringOptions("\nFilename:");
                    PromptResult pr = oEditor.GetString(pso);
                    if (PromptStatus.OK != pr.Status)
                    {
                        break;
                    }

                    string sFileName = pr.StringResult.Trim();

                    // strip extension
                    if (sFileName.EndsWith(".dwg", true, null))
                    {
                        // A trailing .dwg in any case is cut off, so "Pump.DWG" becomes "Pump".
                        // The stem then builds the path and is passed to AddPnPDrawingFile.
                        sFileName = sFileName.Substring(0, sFileName.Length - 4);
                    }

                    string misclPath = System.IO.Path.Combine(oMiscPrj.ProjectDwgDirectory, sFileName + ".dwg");
                    // An existing file leads to a new prompt instead of being overwritten.
                    if (System.IO.File.Exists(misclPath) == true)
                    {
                        oEditor.WriteMessage("\nDrawing already exists");
                        continue;
                    }

                    string misclTemplate = oMiscPrj.DwtTemplateFile;

                    // obtain a new drawing

                    oAcadDoc = oAcadApp.Documents.Add(misclTemplate);

                    // The document is saved to its final path before it is registered, so
                    // AddPnPDrawingFile receives a file that exists on disk.
                    oAcadDoc.SaveAs(misclPath, System.Type.Missing, System.Type.Missing);

                    bool bFileHintUpdated = false;
                    bool bLayerTabUpdated = false;

                    // add layers
                    oMiscPrj.AddPnPDrawingFile(misclPath, string.Empty, sFileName, ref bFileHintUpdated, ref bLayerTabUpdated);
                    if (mustClose) oAcadDoc.Close(System.Type.Missing, System.Type.Missing);

                    oMiscPrj.Save();

                    // Queued on the active document, so the refresh runs after the current command
                    // ends rather than inside this call.
                    Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.SendStringToExecute("_.REFRESHPMESW\n", true, false, false);

                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Builds the lock path by appending ".lock" to the plant project's file name, so "P.xml"
        /// becomes "P.xml.lock". A null project throws ArgumentNullException and an empty file name
        /// throws InvalidOperationException, so a bare ".lock" is never returned.
        /// </summary>
        public static string GetProjectLockPath(PlantProject project)
        {
            if (project == null) throw new ArgumentNullException();
            if (string.IsNullOrEmpty(project.FileName)) throw new System.InvalidOperationException();

            return project.FileName + ".lock";
        }

        /// <summary>
        /// Refresh makes the FileInfo read the file's current attributes. Exceptions such as an
        /// invalid path return a DateTime of zero ticks. A missing file does not throw in FileInfo
        /// and yields its fixed placeholder time instead of zero ticks.
        /// </summary>
        public static System.DateTime GetFileLastWriteTimeUtc(string fname)
        {
            try
            {
                System.IO.FileInfo fi = new System.IO.FileInfo(fname);
                fi.Refresh();
                return fi.LastWriteTimeUtc;
            }
            catch
            {
                return new System.DateTime(0L);
            }
        }

        /// <summary>
        /// Stamps the file with the current UTC time and returns that same value, so callers can
        /// store exactly what was written. Errors from SetLastWriteTimeUtc, such as a missing file,
        /// reach the caller.
        /// </summary>
        public static System.DateTime SetFileWriteTimeToCurrentUtc(string fname)
        {
            System.DateTime time = System.DateTime.UtcNow;
            System.IO.File.SetLastWriteTimeUtc(fname, time);
            return time;
        }
    }
}
