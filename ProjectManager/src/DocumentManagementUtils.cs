/*
 * Walks the relations between project files to decide which files go with a file during check-in
 * and check-out. Check-in collection recurses through related project files, keyed by numeric Id.
 * Check-out collection reads a single level of server associations, keyed by GUID with case
 * ignored. Each entry point first puts the starting item into its dictionary mapped to null, then
 * returns only the non-null values. SetProjectFileAssociations adds external-reference
 * associations before writing them to the server. The other methods resolve each association to
 * the project file and version on its other side, to find what still needs downloading.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.ProcessPower.PnPProjectManager;

namespace Autodesk.ProcessPower.ProjectManager
{
    public class DocumentManagementUtils
    {
        public static List<PnPProjectFile> CollectFilesForCheckIn(PnPProjectFile pitem)
        {
            // Keyed by project file Id; a null value marks a file that was visited but not
            // selected.
            Dictionary<int, PnPProjectFile> localpaths = new Dictionary<int, PnPProjectFile>();
            // Seeding the start item as null keeps the recursion from selecting it or re-entering
            // it through a cycle, and the null filter below keeps it out of the result.
            localpaths[pitem.Id] = null;

            CollectFilesForCheckIn(pitem, localpaths);

            List<PnPProjectFile> bckup = new List<PnPProjectFile>();
            foreach (PnPProjectFile p in localpaths.Values)
            {
                if (null != p)
                    bckup.Add(p);
            }
            return bckup;
        }

        /// <summary>
        /// Depth-first walk over SelectRelatedProjectFiles, sharing one dictionary across all
        /// levels, so each Id is tested once even when several paths reach it.
        /// </summary>
        private static void CollectFilesForCheckIn(PnPProjectFile pitem, Dictionary<int, PnPProjectFile> dwgset)
        {
            Project prj = pitem.OwnerProject;
            DocumentServer dserver = prj.OwnerPlantProject.DocumentService;

            List<Tuple<PnPProjectFile, string>> referenced = prj.SelectRelatedProjectFiles(pitem);
            foreach (Tuple<PnPProjectFile, string> it in referenced)
            {
                PnPProjectFile rf = it.Item1;
                if (!dwgset.ContainsKey(rf.Id))
                {
                    // Marks the file as visited before the server tests run, so a cycle back to it
                    // stops here.
                    dwgset[rf.Id] = null;
                    // && binds tighter than ||, so a file is selected either when the server has
                    // no DocFile for it, or when its local copy differs and CheckedOutByMe holds.
                    // For example, a file with no server entry is always selected, while a changed
                    // file that fails CheckedOutByMe stays null.
                    if (dserver.GetDocFile(rf) == null || !dserver.IsLocalFileTheSame(rf) && dserver.CheckedOutByMe(rf))
                    {
                        dwgset[rf.Id] = rf;
                        // Only selected files recurse, so relations reached through unchanged
                        // files are not followed.
                        CollectFilesForCheckIn(rf, dwgset);
                    }
                }
            }
        }

        public static List<ProjectFileAssociation> CollectFileAssociations(PnPProjectFile pitem, bool bRecursive)
        {
            // Delegates to the check-out collection using the latest server version.
            return CollectFilesForCheckOut(pitem, bRecursive);
        }

        /// <summary>
        /// Works like the check-out collection, but starts from a DocFile and part name the caller
        /// already has instead of deriving them from a project file.
        /// </summary>
        public static List<ProjectFileAssociation> CollectFileAssociations(DocFile dfile, PlantProject plantproj, string pname, string guid, bool recursive)
        {
            List<ProjectFileAssociation> bckup = new List<ProjectFileAssociation>();
            // Keys are GUIDs compared with case ignored, so the same GUID written in different
            // case counts once.
            Dictionary<string, ProjectFileAssociation> localpaths = new Dictionary<string, ProjectFileAssociation>(StringComparer.OrdinalIgnoreCase);
            // A null file or project, or an empty GUID, gives an empty list instead of an
            // exception.
            if (null == dfile || null == plantproj || String.IsNullOrEmpty(guid))
                return bckup;

            localpaths[guid] = null;

            CollectFilesForCheckOut(plantproj, pname, guid, dfile, localpaths, recursive);

            foreach (ProjectFileAssociation p in localpaths.Values)
            {
                if (null != p)
                    bckup.Add(p);
            }
            return bckup;
        }

        public static List<ProjectFileAssociation> CollectFilesForCheckOut(PnPProjectFile pitem)
        {
            return CollectFilesForCheckOut(pitem, null, true);
        }

        public static List<ProjectFileAssociation> CollectFilesForCheckOut(PnPProjectFile pitem, bool recursive)
        {
            return CollectFilesForCheckOut(pitem, null, recursive);
        }

        public static List<ProjectFileAssociation> CollectFilesForCheckOut(PnPProjectFile pitem, DocVersion ver)
        {
            return CollectFilesForCheckOut(pitem, ver, true);
        }

        /// <summary>
        /// Resolves the version and its DocFile, then gathers the associations of that file, keyed
        /// by the GUID of the related item.
        /// </summary>
        public static List<ProjectFileAssociation> CollectFilesForCheckOut(PnPProjectFile pitem, DocVersion ver, bool recursive)
        {
            List<ProjectFileAssociation> bckup = new List<ProjectFileAssociation>();
            Dictionary<string, ProjectFileAssociation> localpaths = new Dictionary<string, ProjectFileAssociation>(StringComparer.OrdinalIgnoreCase);
            Project prj = pitem.OwnerProject;
            PlantProject plantproj = prj.OwnerPlantProject;
            DocumentServer dserver = plantproj.DocumentService;
            // With no version given, the latest server version is used; if the item has no version
            // on the server, the result is empty.
            if (null == ver)
            {
                ver = dserver.GetLatestDocumentVersion(pitem);
                if (null == ver)
                    return bckup;
            }
            DocFile dfile = dserver.GetDocFile(pitem, ver);
            if (null == dfile)
                return bckup;
            // The part name and GUID are passed together to GetAssociations to identify the item.
            string pname = plantproj.ProjectPartName(prj);
            localpaths[pitem.Guid] = null;

            CollectFilesForCheckOut(plantproj, pname, pitem.Guid, dfile, localpaths, recursive);

            foreach (ProjectFileAssociation p in localpaths.Values)
            {
                if (null != p)
                    bckup.Add(p);
            }
            return bckup;
        }

        /// <summary>
        /// Reads the associations of docfile at its own version and records, for each one, the item
        /// on the far side; it does not recurse into those items.
        /// </summary>
        private static void CollectFilesForCheckOut(PlantProject prj, string pname, string guid, DocFile docfile, Dictionary<string, ProjectFileAssociation> fileset, bool recursive)
        {
            DocumentServer dserver = prj.DocumentService;
            ProjectFileAssociation[] assocs = dserver.GetAssociations(docfile, pname, guid, docfile.Version);
            foreach (ProjectFileAssociation assoc in assocs)
            {
                // When recursive is true, associations whose type is OPC (case ignored) are
                // skipped; when it is false, every association is kept.
                if (!(recursive && String.Compare(assoc.AssocType, "OPC", StringComparison.OrdinalIgnoreCase) == 0))
                {
                    string refguid = String.Empty;
                    string refpname = String.Empty;
                    DocFile refdwg = null;
                    // Whichever side is not the given GUID is treated as the related item: a match
                    // on ItemGuid1 takes side 2, and any other case takes side 1.
                    if (String.Compare(guid, assoc.ItemGuid1, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        refguid = assoc.ItemGuid2;
                        refpname = assoc.ProjectPartName2;
                        refdwg = assoc.Doc2;
                    }
                    else
                    {
                        refguid = assoc.ItemGuid1;
                        refpname = assoc.ProjectPartName1;
                        refdwg = assoc.Doc1;
                    }
                    // The first association seen for a related GUID is kept; later ones for the
                    // same GUID, and empty GUIDs, are ignored. Because the start GUID was seeded,
                    // a link back to the start item is also ignored.
                    if (!fileset.ContainsKey(refguid) && !String.IsNullOrEmpty(refguid))
                    {
                        fileset[refguid] = null;
                        fileset[refguid] = assoc;
                    }
                }
            }
        }

        /// <summary>
        /// Adds an association for each external reference of pf that has a server match, then
        /// writes the whole list. The caller's list is changed in place.
        /// </summary>
        public static void SetProjectFileAssociations(PnPProjectFile pf, List<ProjectFileAssociation> assoc, string comments, bool bDeleteOld)
        {
            Project prj = pf.OwnerProject;
            // Returns without writing if there is no owning project, no document server, or the
            // file is not under document control.
            if (null == prj)
                return;
            DocumentServer dserver = prj.OwnerPlantProject.DocumentService;
            if (null == dserver)
                return;
            if (dserver.IsUnderDocumentControl(pf))
            {
                string root = dserver.RootFolderName;
                // External references are matched only when the server reports a root folder name.
                if (!String.IsNullOrEmpty(root))
                {
                    //add external reference files for association
                    List<Tuple<string, string>> xrefs = prj.SelectExternalReferencedFiles(pf);
                    foreach (Tuple<string, string> u in xrefs)
                    {
                        string dwgpath = GetDocFilePathForLocalPath(prj, u.Item1);
                        if (!String.IsNullOrEmpty(dwgpath))
                        {
                            DocFile dfile = dserver.GetDocFileByServerPath(dwgpath);
                            if (null != dfile)
                            {
                                // The source file is item1 and the matched server file is doc2;
                                // Item2 of the xref tuple becomes the association type.
                                ProjectFileAssociation pfassoc = new ProjectFileAssociation(pf, null, null, null, dfile, null, u.Item2);
                                assoc.Add(pfassoc);
                            }
                        }
                    }
                }
                // The single | evaluates both operands, which gives the same result as || here.
                // With bDeleteOld set, SetAssociations is called even with an empty array.
                if (assoc.Count > 0 | bDeleteOld)
                    dserver.SetAssociations(pf, assoc.ToArray(), comments);
            }
        }

        /// <summary>
        /// Maps a local path to a server path. It takes the path relative to the project folder,
        /// appends it to the server project folder path, drops that string's first two characters,
        /// collapses the result against the temp directory, and prefixes the root folder name. Any
        /// exception gives null.
        /// </summary>
        private static string GetDocFilePathForLocalPath(Project prj, string filePath)
        {
            try
            {
                DocumentServer dserver = prj.OwnerPlantProject.DocumentService;
                String prjname = dserver.RootFolderName;

                String prjfldr = prj.OwnerPlantProject.ProjectFolderPath;
                // The trailing separator makes MakeRelativeUri treat the project folder as a
                // directory; without it, the last folder name would be treated as a file and would
                // appear in the relative result.
                Uri fldrUri = new Uri(prjfldr + Path.DirectorySeparatorChar);
                Uri pathUri = new Uri(filePath);
                // MakeRelativeUri escapes characters such as spaces, so they are unescaped back.
                string relativePath = Uri.UnescapeDataString(fldrUri.MakeRelativeUri(pathUri).OriginalString);

                DocFolder srvprjfldr = dserver.GetProjectFolder();
                string srvprj = srvprjfldr.Path;
                // For example, a relative path of Dwg/A.dwg under server folder S gives
                // S/Dwg/A.dwg, and the next line then removes its first two characters.
                string path = String.Format("{0}/{1}", srvprj, relativePath);
                path = path.Substring(2);
                path = path.Replace("/", "\\");

                // The temp directory only serves as a rooted base so GetFullPath can collapse '..'
                // segments; its prefix is cut away again afterwards.
                string dest = Path.GetTempPath();
                string desdir = Path.GetDirectoryName(dest);
                path = Path.Combine(desdir, path);
                path = Path.GetFullPath(path);
                path = path.Substring(desdir.Length);
                // The prefix cut leaves a leading backslash, so, for example, root R with
                // remainder \X\A.dwg becomes R/X/A.dwg.
                return String.Format("{0}{1}", prjname, path.Replace("\\", "/"));
            }
            catch {}
            return null;
        }

        /// <summary>
        /// Returns, for each association, the file on its other side when that file still needs
        /// downloading. guids is read to orient associations and is also appended to.
        /// </summary>
        public static List<RelatedCheckOutFile> CollectRelatedFilesNeedDownload(PnPProjectFile pitem, List<ProjectFileAssociation> associatedFiles, System.Collections.Specialized.StringCollection guids, 
                                                                                bool bUseHead, bool bExcludeExistsLocal)
        {
            List<RelatedCheckOutFile> bckup = new List<RelatedCheckOutFile>();
            Project prj = pitem.OwnerProject;
            if (null == prj)
                return bckup;
            PlantProject plantproj = prj.OwnerPlantProject;
            if (null == plantproj)
                return bckup;
            DocumentServer dserver = plantproj.DocumentService;
            if (null == dserver) 
                return bckup;
            foreach (ProjectFileAssociation assoc in associatedFiles)
            {
                string guid = String.Empty;
                string prjpname = String.Empty;
                DocFile dfile = null;
                //obtain related dwg file
                if (String.Compare(assoc.ItemGuid1, pitem.Guid, StringComparison.OrdinalIgnoreCase) == 0 ||
                    guids.Contains(assoc.ItemGuid1))
                { //item1 == m_item --> get item2
                    guid = assoc.ItemGuid2;
                    prjpname = assoc.ProjectPartName2;
                    dfile = assoc.Doc2;
                }
                else
                { //get item 1
                    guid = assoc.ItemGuid1;
                    prjpname = assoc.ProjectPartName1;
                    dfile = assoc.Doc1;
                }
                DocVersion ver = dfile.Version;

                // ProjectParts is indexed by part name; relpf is null when no project file with
                // that GUID exists in the part.
                Project constrprj = plantproj.ProjectParts[prjpname];
                PnPProjectFile relpf = constrprj.GetProjectItem(guid) as PnPProjectFile;
                RelatedCheckOutFile rfile = null;
                if (null != relpf)
                {
                    bool bLocalOut = dserver.CheckedOutByMe(relpf);
                    // Files that pass CheckedOutByMe are skipped and are not added to guids.
                    if (bLocalOut)
                        continue;

                    String localpath = prj.GetLocalResolvedFilePath(relpf);
                    // With bExcludeExistsLocal, any file already present at its resolved path is
                    // skipped, whatever its version.
                    if (bExcludeExistsLocal && Autodesk.ProcessPower.Common.FileExistsChecker.FileExists(localpath, 3000))
                        continue;

                    // bUseHead compares against the server's current file instead of the
                    // associated version, and skips files whose head revision is already local,
                    // even when others have them checked out.
                    if (bUseHead)
                    {
                        dfile = dserver.GetDocFile(relpf);
                        ver = dfile.Version;
                        //do not exclude as checked out by others 
                        if (dserver.HaveHeadRevision(relpf))
                            continue;
                    }
                    else
                    {
                        // Otherwise, the file from the association is compared with the local copy
                        // and skipped when they match.
                        if (dserver.IsLocalFileTheSame(dfile, localpath))
                            continue;
                    }
                    rfile = new RelatedCheckOutFile(localpath, dfile, ver, relpf, assoc.AssocType, false);
                }
                else
                {
                    // With no local project file, the server file name is used as the path, the
                    // project file is null and the last flag is true.
                    rfile = new RelatedCheckOutFile(dfile.Name, dfile, ver, null, assoc.AssocType, true);
                }

                // Only returned files reach this line, so skipped GUIDs are never added;
                // duplicates are not checked.
                guids.Add(guid);
                bckup.Add(rfile);
            }
            return bckup;
        }

        /// <summary>
        /// Counts the related files whose local copy is not the associated version. It appends to
        /// pfiles and docVersions in step, so the same index in both lists refers to one file.
        /// </summary>
        public static int CollectRelatedRevisionsNeedDownload(PnPProjectFile pitem, List<ProjectFileAssociation> associatedFiles, List<PnPProjectFile> pfiles, List<DocVersion> docVersions)
        {
            int count = 0;
            List<Tuple<PnPProjectFile, DocVersion>> tups = ExtractRelatedVersions(pitem, associatedFiles);
            if (tups.Count == 0)
                return count;

            DocumentServer dserver = pitem.OwnerProject.OwnerPlantProject.DocumentService;
            foreach (Tuple<PnPProjectFile, DocVersion> tp in tups)
            {
                PnPProjectFile relpf    = tp.Item1;
                DocVersion docver       = tp.Item2;
                // A related item with no local project file is counted as well, which adds null to
                // pfiles.
                if (null == relpf || !dserver.IsLocalFileTheSameVersion(docver, relpf.ResolvedFilePath))
                {
                    count++;
                    pfiles.Add(relpf);
                    docVersions.Add(docver);
                }
            }
            return count;
        }

        /// <summary>
        /// Pairs the project file on each association's other side with the version of that side's
        /// DocFile; the project file is null when its part has no such GUID. Only the start item's
        /// GUID decides which side is the other one.
        /// </summary>
        public static List<Tuple<PnPProjectFile, DocVersion>> ExtractRelatedVersions(PnPProjectFile pitem, List<ProjectFileAssociation> associatedFiles)
        {
            List<Tuple<PnPProjectFile, DocVersion>> tuples = new List<Tuple<PnPProjectFile, DocVersion>>();
            if (null == associatedFiles)
                return tuples;
            Project prj = pitem.OwnerProject;
            if (null == prj)
                return tuples;
            PlantProject plantproj = prj.OwnerPlantProject;
            if (null == plantproj)
                return tuples;
            DocumentServer dserver = plantproj.DocumentService;
            if (null == dserver) 
                return tuples;
            foreach (ProjectFileAssociation assoc in associatedFiles)
            {
                string guid = String.Empty;
                string prjpname = String.Empty;
                DocFile dfile = null;
                if (String.Compare(assoc.ItemGuid1, pitem.Guid, StringComparison.OrdinalIgnoreCase) == 0)
                { //item1 == m_item --> get item2
                    guid = assoc.ItemGuid2;
                    prjpname = assoc.ProjectPartName2;
                    dfile = assoc.Doc2;
                }
                else
                { //get item 1
                    guid = assoc.ItemGuid1;
                    prjpname = assoc.ProjectPartName1;
                    dfile = assoc.Doc1;
                }
                // The version comes from the associated DocFile, not from the server head.
                DocVersion ver = dfile.Version;
                Project constrprj = plantproj.ProjectParts[prjpname];
                PnPProjectFile relpf = constrprj.GetProjectItem(guid) as PnPProjectFile;
                tuples.Add(new Tuple<PnPProjectFile,DocVersion>(relpf, ver));
            }
            return tuples;
        }
    }
}
