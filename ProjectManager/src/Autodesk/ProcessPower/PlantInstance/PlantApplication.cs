using System;
using System.Text;
using System.ComponentModel;
using System.Diagnostics;

using Autodesk.ProcessPower.ProjectManager;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.ProcessPower.PlantInstance
{
    /// <summary>
    /// Gateway class to repository of the Current project object and its 
    /// predefined project parts.
    /// </summary>
    public class PlantApplication
    {
        private PlantApplication() { }

        // Current project object.
        private static PlantProject s_currentProject = null;

        /// <summary>
        /// Current project object reference.
        /// </summary>
        public static PlantProject CurrentProject
        {
            get 
            { 
                return s_currentProject; 
            }
        }

        /// <summary>
        /// This function sets the current project cached reference. Client 
        /// functions call this method to close the cached current project 
        /// before branching to the new project.
        /// </summary>
        /// <param name="value">PlantProject</param>
        /// <param name="bCloseCurrent">bool</param>
        public static void SetCurrentProject(PlantProject value,
                                             bool bCloseCurrent)
        {
            // Write current project full file pathname to the registry
            if (value != null)
                WriteProjectPathToRegistry(value.FileName);

            //Notify listeners
            if((s_currentProject != null) && (s_currentProject != value)) 
                FireCurrentProjectToBeClosed();

            // Close the old project
            if ((bCloseCurrent) && 
                (s_currentProject != null) && 
                (s_currentProject != value))
            {
                s_currentProject.Close();
                //Notify listeners
                FireCurrentProjectClosed();
                // Delete project path in the registry 
                if (value == null)                    
                    WriteProjectPathToRegistry(string.Empty);
            }

            // Set a new current project cached object
            SetCurrentProject(value);

            // Make sure all Load/Open only events are done in TimestampScope
            // block, which prevents those to affect the project's dirty flag
            using (new ProjectTimestampScope(s_currentProject))
            {
                if (s_currentProject != null)
                {
                    // Notify listeners
                    FireCurrentProjectOpened();
                }
            }
        }

        /// <summary>
        /// This is called during quit event so that it does whatever clean 
        /// up in the instance that is needed before shutting down, like 
        /// clearing out a cache of data, closing files, etc.
        /// </summary>
        public static void OnQuit()
        {
            if (s_currentProject == null) return;

            // Notify listeners
            FireCurrentProjectToBeClosed();

            try
            {
                // perform the close of current project
                s_currentProject.Close();
            }
            catch (System.Exception ex)
            {
                LogExceptionMessage(ex);
            }

            s_currentProject = null;

            // Notify listeners
            FireCurrentProjectClosed();
        }

        /// <summary>
        /// This internal method sets the project cached reference, and notifies 
        /// any listeners. This is exposed only to the internal application 
        /// components.
        /// </summary>
        /// <param name="value">PlantProject</param>
        [ Browsable(false) ]
        [ EditorBrowsable(EditorBrowsableState.Never) ]
        public static void SetCurrentProject(PlantProject value)
        {
            if (s_currentProject == value) return;

            s_currentProject = value;

            FireProjectModified();
        }

        /// <summary>
        /// This internal method directly calls the ProjectModified event.
        /// </summary>
        public static void FireProjectModified()
        {
            if (CurrentProjectModifiedEvent == null) return;

            try
            {
                // Notify Listeners
                CurrentProjectModifiedEvent();
                
            }
            catch (System.Exception ex)
            {
                LogExceptionMessage(ex);
            }
        }

        /// <summary>
        /// This function returns the project part of the given type
        /// that is associated with the current project object.
        /// </summary>
        /// <param name="sPartType"></param>
        /// <returns></returns>
        public static Project ProjectPart(string sPartType)
        {
            Project prjPart = null;
            if (s_currentProject == null)
                return prjPart;
            if (s_currentProject.ProjectParts.Contains(sPartType))
            {
                prjPart = s_currentProject.ProjectParts[sPartType];
            }

            return prjPart;
        }

        /// <summary>
        /// Current project to be closed event publisher
        /// </summary>
        public delegate void CurrentProjectToBeClosedEventHandler();
        public static event CurrentProjectToBeClosedEventHandler
            CurrentProjectToBeClosedEvent;

        /// <summary>
        /// Current project closed event publisher
        /// </summary>
        public delegate void CurrentProjectClosedEventHandler();
        public static event CurrentProjectClosedEventHandler
            CurrentProjectClosedEvent;

        /// <summary>
        /// Current project opened event publisher
        /// </summary>
        public delegate void CurrentProjectOpenedEventHandler();
        public static event CurrentProjectOpenedEventHandler
            CurrentProjectOpenedEvent;

        /// <summary>
        /// Delegates to assembly listeners the current project modified event
        /// </summary>
        public delegate void CurrentProjectModifiedEventHandler();
        public static event CurrentProjectModifiedEventHandler
            CurrentProjectModifiedEvent;

        /// <summary>
        /// An interface for clients to notify assembly listeners.
        /// </summary>
        [ Browsable(false) ]
        [ EditorBrowsable(EditorBrowsableState.Never) ]
        public static void FireCurrentProjectToBeClosed()
        {
            if (CurrentProjectToBeClosedEvent == null) return;

            try
            {
                // Notify listeners
                CurrentProjectToBeClosedEvent();
            }
            catch (System.Exception ex)
            {
                LogExceptionMessage(ex);
            }
        }

        /// <summary>
        /// An interface for clients to notify assembly listeners.
        /// </summary>
        [ Browsable(false) ]
        [ EditorBrowsable(EditorBrowsableState.Never) ]
        public static void FireCurrentProjectClosed()
        {
            if (CurrentProjectClosedEvent == null) return;

            try
            {
                // Notify listeners
                CurrentProjectClosedEvent();
            }
            catch (System.Exception ex)
            {
                LogExceptionMessage(ex);
            }
        }

        /// <summary>
        /// An interface for clients to notify assembly listeners.
        /// </summary>
        [ Browsable(false) ]
        [ EditorBrowsable(EditorBrowsableState.Never) ]
        public static void FireCurrentProjectOpened()
        {
            if (CurrentProjectOpenedEvent == null) return;

            try
            {
                // Notify listeners
                CurrentProjectOpenedEvent();
            }
            catch(System.Exception ex)
            {
                LogExceptionMessage(ex);
            }
        }
        
        private static string BuildExceptionMessage(
            System.Exception ex)
        {
            StringBuilder log = new StringBuilder();
            log.Append(
                string.Format(
                    "CAUGHT EXCEPTION:\n{0}", 
                    ex.Message));
            log.Append(
                string.Format(
                    "\nCAUGHT AT:\n{0}", 
                    ex.StackTrace));
            if (ex.InnerException != null)
            {
                System.Exception innerEx = ex.InnerException;
                log.Append(
                    string.Format(
                        "\nINNER EXCEPTION:\n{0}", 
                        innerEx.Message));
                log.Append(
                    string.Format(
                        "\nINNER AT:\n{0}", 
                        innerEx.StackTrace));
            }
            return log.ToString();
        }

        static void LogExceptionMessage(System.Exception ex)
        {
#if LOG_EXECPTION
            Console.WriteLine(BuildExceptionMessage(ex));
#endif
        }

        static private void WriteProjectPathToRegistry(string projpath)
        {

            if (projpath == null)
                return;

            // Current process running AutoCAD
            Process currentProcess = Process.GetCurrentProcess();
            // Current process Id
            string sPid = currentProcess.Id.ToString();

            string strKey = HostApplicationServices.Current.UserRegistryProductRootKey;
            // strKey should be equal to 
            // "Software\Autodesk\AutoCAD\R18.0\local\ACAD-YourMachine:409"
            // 
            // We amend that with 
            //    "\ProcessPower\CurrentProject"
            // 
            strKey += "\\ProcessPower\\CurrentProject";

            // Its sub items will be:
            // ACAD PID 
            // Path to the opened project
            // Value of the default that points to 
            // the first(and the only) opened project path
            using (RegistryKey projectRegKey = 
                Autodesk.AutoCAD.Runtime.Registry.CurrentUser.CreateSubKey(
                    strKey))
            {
                // Write project path under the current process id
                if (!string.IsNullOrEmpty(projpath))
                {
                    projectRegKey.SetValue(sPid, projpath);
                }

                // Setting the value for the default registry key,
                // to point to the project path.
                projectRegKey.SetValue(null, projpath);

                // Clean values referring to the ACAD processes not opened any longer
                Process[] acadProcs = Process.GetProcessesByName("acad");
                foreach (string subKeyValueName in projectRegKey.GetValueNames())
                {
                    if (!string.IsNullOrEmpty(subKeyValueName))
                    {
                        bool isRunning = false;
                        for (int i = 0; i < acadProcs.Length; i++)
                        {
                            string acadPid = acadProcs[i].Id.ToString();
                            if (acadPid == subKeyValueName)
                            {
                                isRunning = true;
                                break;
                            }
                        }
                        if (!isRunning)
                        {
                            //Delete non-exist ACAD(s) information from registry
                            projectRegKey.DeleteValue(subKeyValueName);
                        }
                    }
                }
            }
        }
    }
}
