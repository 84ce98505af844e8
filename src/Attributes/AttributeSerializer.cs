using System.IO;
using LitJson;

namespace Carbon.Attributes
{
    /// <summary>
    /// Keeps an object as a pretty-printed JSON file that carries its type, so it is read back as
    /// that type; keys of properties that no longer exist are skipped on read.
    /// </summary>
    public static class AttributeSerializer
    {
        /// <summary>
        /// Creates the folders the file needs.
        /// </summary>
        public static void Serialize(ObjectBase obj, string filePath)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            using (var streamWriter = new StreamWriter(filePath))
            {
                JsonMapper.ToJson(obj, new JsonWriter(streamWriter) { TypeHint = true, PrettyPrint = true });
            }
        }

        public static ObjectBase Deserialize(string filePath)
        {
            using (var streamReader = new StreamReader(filePath))
            {
                return Deserialize(streamReader);
            }
        }

        internal static ObjectBase Deserialize(TextReader textReader)
        {
            return JsonMapper.ToObject<ObjectBase>(new JsonReader(textReader) { IgnoreExtraKeys = true });
        }
    }
}
