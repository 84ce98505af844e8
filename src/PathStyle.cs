namespace Carbon.Core.Pipeline
{
    /// <summary>
    /// Separator style used when parsing or rendering a path.
    /// </summary>
    public enum PathStyle
    {
        /// <summary>Windows-style path separated by backslashes.</summary>
        Windows = 0,

        /// <summary>Unix-style path separated by forward slashes.</summary>
        Unix = 1,

        /// <summary>URL-style path separated by forward slashes.</summary>
        Url = 2,
    }
}
