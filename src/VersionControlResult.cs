using System.Collections.Generic;

namespace Carbon.Core
{
    /// <summary>
    /// What a version-control command gave: whether it succeeded, its error lines and its output
    /// lines.
    /// </summary>
    public class VersionControlResult
    {
        public bool Success { get; set; }
        public IEnumerable<string> Errors { get; set; }
        public IEnumerable<string> Output { get; set; }
    }
}
