namespace Autodesk.ProcessPower.ProjectManager
{
    /// <summary>
    /// The factory of the "Misc" project part, registered in ProjectPartRegistry.xml.
    /// </summary>
    public class MiscProjectFactory : PnPProjectPartFactory
    {
        public MiscProjectFactory()
        {
        }

        public Project CreateProject(CreateProjectSettings settings)
        {
            return MiscProject.Create(settings);
        }

        public Project CreateInstance()
        {
            return new MiscProject();
        }
    }
}
