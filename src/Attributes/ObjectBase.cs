using Carbon.Core;

namespace Carbon.Attributes
{
    /// <summary>
    /// An object of an attribute database. Types derived from it keep their attribute values in
    /// public properties; an ObjectBase-typed property refers to another object.
    /// </summary>
    public class ObjectBase
    {
        public Suid _ID { get; set; }

        public string Name { get; set; }

        public Path<AttributePathSystem> Directory { get; set; }

        /// <summary>
        /// The directory, then the name, as "/Foo/Bar".
        /// </summary>
        public Path<AttributePathSystem> Path
        {
            get { return this.Directory + "/" + this.Name; }
        }

        /// <summary>
        /// A shallow copy: references to other objects are shared with this one.
        /// </summary>
        public ObjectBase Clone()
        {
            return (ObjectBase)this.MemberwiseClone();
        }
    }
}
