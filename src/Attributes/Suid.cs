using System;

namespace Carbon.Attributes
{
    /// <summary>
    /// The unique ID of an object. Empty is no ID; a new ID is never Empty.
    /// </summary>
    public struct Suid : IEquatable<Suid>
    {
        public static readonly Suid Empty = new Suid();

        private Suid(long value)
        {
            this.Value = value;
        }

        public long Value { get; private set; }

        public static Suid NewSuid()
        {
            return new Suid(Random.Shared.NextInt64(1, long.MaxValue));
        }

        public bool Equals(Suid other)
        {
            return this.Value == other.Value;
        }

        public override bool Equals(object obj)
        {
            return obj is Suid other && this.Equals(other);
        }

        public override int GetHashCode()
        {
            return this.Value.GetHashCode();
        }

        public override string ToString()
        {
            return this.Value.ToString("x16");
        }
    }
}
