using System;

using Autodesk.ProcessPower.ProjectManager;

namespace Autodesk.ProcessPower.ProjectManager.Acquisition
{
    /// <summary>
    /// Describes the context in which to validation is being done. ProjectValidationOption is a bit-flag enumeration.
    /// 
    /// </summary>
    [Flags]
    public enum ValidationOptions
    {
        /// <summary>
        /// Indicates that the validation has no additional requirements.
        /// </summary>
        Default = 0,
        /// <summary>
        /// Indicates that the validation should require write permissions.
        /// </summary>
        Writable = 1
    }

    /// <summary>
    /// This interface is used to validate non-project entities. All
    /// Derived types may be acquired by the Validatable object.
    /// </summary>
    public interface IValidatable
    {
        /// <summary>
        /// Validates the state of the instance. The undelying check is done using
        /// dependency inversion with doc-server.
        /// 
        /// </summary>
        /// <param name="options"></param>
        /// <returns></returns>
        bool Validate(ValidationOptions options);
    }

    /// <summary>
    /// Implementers of this interface deal with datalink types (project information).
    /// 
    /// </summary>
    public interface IProjectValidatable
    {
        /// <summary>
        /// Validates the state of the instance based on
        /// state of the project it belongs to. Uses doc-server 
        /// dependency inversion.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="options"></param>
        /// <returns></returns>
        bool? Validate(Project context, ValidationOptions options);
    }
}
