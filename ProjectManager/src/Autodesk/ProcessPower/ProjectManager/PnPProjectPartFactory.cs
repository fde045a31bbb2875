namespace Autodesk.ProcessPower.ProjectManager
{
    /// <summary>
    /// Makes the project part of one part name: a new part on disk from a template part
    /// (CreateProject), or an empty part that is then loaded from its file (CreateInstance).
    /// </summary>
    public interface PnPProjectPartFactory
    {
        Project CreateProject(CreateProjectSettings settings);
        Project CreateInstance();
    }
}
