// Stands in for the LitJson that the library was written against: the served LitJson package has
// no JsonIgnore attribute.
using System;

namespace LitJson
{
    /// <summary>
    /// Keeps a property out of JSON: out of writing with Write, out of reading with Read.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class JsonIgnore : Attribute
    {
        public const int Write = 1;
        public const int Read = 2;

        public JsonIgnore(int usage)
        {
            this.Usage = usage;
        }

        public int Usage { get; private set; }
    }
}
