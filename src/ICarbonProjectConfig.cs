using System.Collections.Generic;
using UnityProject = Carbon.Core.Pipeline.UnityProject;

namespace Carbon.Core.Pipeline
{
    using AbsolutePath = Path<HostPathSystem>;

    /// <summary>
    /// Project-scoped configuration.
    /// </summary>
    public interface ICarbonProjectConfig
    {
        /// <summary>
        /// The absolute host path of the project.
        /// </summary>
        AbsolutePath ProjectDir { get; }

        /// <summary>
        /// The source directory, if it exists.
        /// </summary>
        AbsolutePath SourceDir { get; }

        /// <summary>
        /// The Unity project directory, if it exists.
        /// </summary>
        AbsolutePath UnityProjectDir { get; }

        /// <summary>
        /// The Unity project assets directory, if it exists.
        /// </summary>
        AbsolutePath UnityProjectAssetsDir { get; }

        /// <summary>
        /// The file-operation backend used by every editing operation, including the delayed
        /// instances that stage and roll back changes.
        /// </summary>
        IFileOps FileOps { get; }
        UnityProject UnityProject { get; }
        IAttributeSourceConfig CommonAttributes { get; }
        IReadOnlyDictionary<string, IAttributeSourceConfig> Attributes { get; }

    }
}
