using System.IO;
using Carbon.Attributes;

namespace Carbon.Tests
{
    /// <summary>
    /// An object type of a caller's own, with a value and a reference to another object.
    /// </summary>
    public class Unit : ObjectBase
    {
        public int Health { get; set; }
        public ObjectBase Target { get; set; }
    }

    public static class TempFolder
    {
        public static string Create()
        {
            return Directory.CreateTempSubdirectory("carbon-tests-").FullName;
        }
    }
}
