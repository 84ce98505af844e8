using System;
using System.Collections.Generic;
using Carbon.Attributes;
using Carbon.Core.Pipeline.Attributes;

namespace Carbon.Core.Pipeline
{
    using AbsolutePath = Path<HostPathSystem>;

    /// <summary>
    /// Represents the configuration of a source folder (a tree within a project).
    /// </summary>
    public interface IAttributeSourceConfig
    {
        /// <summary>
        /// The string ID of this attribute source.
        /// </summary>
        string ID { get; }

        /// <summary>
        /// The configuration of the project containing this attribute source.
        /// </summary>
        ICarbonProjectConfig Project { get; }

        /// <summary>
        /// The configuration of the parent attribute source, for children. This cannot be null; the default for root attribute sources is the common attributes.
        /// </summary>
        IAttributeSourceConfig Parent { get; }

        /// <summary>
        /// A read-only collection of child attribute sources, for referencing sources. This cannot be null, and it will be read-only.
        /// </summary>
        IReadOnlyDictionary<string, IAttributeSourceConfig> Children { get; }
    
        /// <summary>
        /// The path to the source directory for this particular attribute source, or the negation if this config has no source.
        /// </summary>
        AbsolutePath SourcePath { get; }
    
        /// <summary>
        /// Load problems are reported through both out collections rather than thrown.
        /// </summary>
        IEditableAttributeDatabase OpenEditable(out ICollection<Exception> setupErrors, out ICollection<AttributeLoadFailure> failedToLoad);
    }
}
