using System;

namespace Carbon.Core.Referencing
{
    /// <summary>
    /// Gives a value that is made when it is first asked for.
    /// </summary>
    public delegate T LazyGetter<T>();

    public static class PreemptiveCachedGetter
    {
        /// <summary>
        /// A getter that makes the value with factory on its first call and gives the same value
        /// after.
        /// </summary>
        public static LazyGetter<T> Create<T>(Func<T> factory)
        {
            var value = new Lazy<T>(factory);
            return () => value.Value;
        }
    }
}
