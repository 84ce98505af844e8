using System;
using System.IO;

namespace Carbon.Core
{
    /// <summary>
    /// The host the tools run on.
    /// </summary>
    public static class Host
    {
        /// <summary>
        /// The folder of the running binaries.
        /// </summary>
        public static Path<HostPathSystem> RootDirectory
        {
            get { return APath(AppContext.BaseDirectory); }
        }

        /// <summary>
        /// An absolute host path. The path of an existing folder ends with a separator, so that
        /// names can be appended to it.
        /// </summary>
        public static Path<HostPathSystem> APath(string path)
        {
            string fullPath = System.IO.Path.GetFullPath(path);
            if (Directory.Exists(fullPath) && !System.IO.Path.EndsInDirectorySeparator(fullPath))
            {
                fullPath += System.IO.Path.DirectorySeparatorChar;
            }
            return new Path<HostPathSystem>(fullPath);
        }

        /// <summary>
        /// A host path as it is given, with the host's separators.
        /// </summary>
        public static Path<HostPathSystem> SPath(string path)
        {
            return new Path<HostPathSystem>(path.Replace('\\', '/').Replace('/', System.IO.Path.DirectorySeparatorChar));
        }
    }
}
