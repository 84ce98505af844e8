// Stands in for the LitJson that the library was written against, whose JsonReader has an
// IgnoreExtraKeys setting that the served LitJson package lacks. The JSON text is read by that
// package.
extern alias LitJsonPackage;
using System.IO;

namespace LitJson
{
    /// <summary>
    /// Reads JSON from a text reader. With IgnoreExtraKeys, keys that match no property are
    /// skipped; without it they are an error.
    /// </summary>
    public class JsonReader
    {
        private readonly LitJsonPackage::LitJson.JsonReader mReader;

        public JsonReader(TextReader reader)
        {
            mReader = new LitJsonPackage::LitJson.JsonReader(reader);
        }

        public bool IgnoreExtraKeys { get; set; }

        internal LitJsonPackage::LitJson.JsonReader Reader
        {
            get { return mReader; }
        }
    }
}
