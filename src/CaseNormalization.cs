namespace Carbon.Core.Pipeline
{
    /// <summary>
    /// The case normalization strategy used before serializing an object.
    /// </summary>
    public enum CaseNormalization
    {
        /// <summary>
        /// Do not modify.
        /// </summary>
        Preserve,
                    
        /// <summary>
        /// Convert to lower-case.
        /// </summary>
        Lowercase,
                    
        /// <summary>
        /// Convert to the type dictated in the project's filesystem configuration.
        /// </summary>
        Filesystem,
    }
}
