using System;

namespace Carbon.Core
{
    /// <summary>
    /// A path in the path system TPathSystem, kept as its text. Adding a string appends it as it
    /// is, so a folder path that others append to ends with its separator.
    /// </summary>
    public class Path<TPathSystem>
    {
        public Path(string value)
        {
            this.Value = value;
        }

        /// <summary>
        /// For JSON reading, which fills Value.
        /// </summary>
        private Path()
        {
        }

        public string Value { get; private set; }

        public override string ToString()
        {
            return this.Value;
        }

        public static implicit operator string(Path<TPathSystem> path)
        {
            return path?.Value;
        }

        public static Path<TPathSystem> operator +(Path<TPathSystem> path, string text)
        {
            return new Path<TPathSystem>(path.Value + text);
        }

        public bool StartsWith(string prefix)
        {
            return this.Value.StartsWith(prefix, StringComparison.Ordinal);
        }

        public bool EndsWith(string suffix)
        {
            return this.Value.EndsWith(suffix, StringComparison.Ordinal);
        }

        public Path<TPathSystem> Replace(string oldValue, string newValue)
        {
            return new Path<TPathSystem>(this.Value.Replace(oldValue, newValue));
        }

        /// <summary>
        /// The path made absolute against the current directory, in the host's form.
        /// </summary>
        public string ToAbsolute()
        {
            return System.IO.Path.GetFullPath(this.Value);
        }
    }

    /// <summary>
    /// Paths on the host's file system.
    /// </summary>
    public sealed class HostPathSystem
    {
    }

    /// <summary>
    /// Paths in the virtual file system of a project, relative to its root, with '/' separators.
    /// </summary>
    public sealed class VfsPathSystem
    {
    }
}
