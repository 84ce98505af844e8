// Stands in for the LitJson that the library was written against, whose JsonWriter has a TypeHint
// setting that the served LitJson package lacks. The JSON text is written by that package.
extern alias LitJsonPackage;
using System.IO;

namespace LitJson
{
    /// <summary>
    /// Writes JSON to a text writer. With TypeHint, an object whose type is not the declared one
    /// is written with its type name, so that it is read back as that type.
    /// </summary>
    public class JsonWriter
    {
        private readonly LitJsonPackage::LitJson.JsonWriter mWriter;

        public JsonWriter(TextWriter writer)
        {
            mWriter = new LitJsonPackage::LitJson.JsonWriter(writer);
        }

        public bool TypeHint { get; set; }

        public bool PrettyPrint
        {
            get { return mWriter.PrettyPrint; }
            set { mWriter.PrettyPrint = value; }
        }

        internal LitJsonPackage::LitJson.JsonWriter Writer
        {
            get { return mWriter; }
        }
    }
}
