/*
 * Reads objects kept as one .txt file each under a folder, for a DeltaAttributeDatabase, turning
 * each file into an object through AttributeSerializer. LoadObjects walks the whole folder tree,
 * while LoadObject maps one object path to its file and reads it only if that file exists.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Carbon.Core;

namespace Carbon.Attributes
{
    /// <summary>
    /// Loads the objects kept one file each under a folder: the object "/Foo/Bar" is the file
    /// "Foo/Bar.txt" there.
    /// </summary>
    public class SourceAttributeObjectLoader : AttributeObjectLoader
    {
        private const string kObjectFileExtension = ".txt";

        private readonly string mFolder;

        public SourceAttributeObjectLoader(string folder)
        {
            mFolder = folder;
        }

        public Path<HostPathSystem> GetObjectHostPath(Path<AttributePathSystem> objectPath)
        {
            // The leading '/' is trimmed because Path.Combine treats a rooted second part as
            // replacing the folder. So "/Foo/Bar" under "Src" gives "Src/Foo/Bar.txt", in the
            // host's separators.
            return Host.SPath(System.IO.Path.Combine(mFolder, objectPath.Value.TrimStart('/') + kObjectFileExtension));
        }

        public override IEnumerable<ObjectBase> LoadObjects()
        {
            // Every subfolder is searched, so any .txt file anywhere under the folder is read as
            // an object. ToList reads them all at once.
            return Directory.EnumerateFiles(mFolder, "*" + kObjectFileExtension, SearchOption.AllDirectories)
                .Select(AttributeSerializer.Deserialize)
                .ToList();
        }

        public override ObjectBase LoadObject(Path<AttributePathSystem> objectPath)
        {
            string filePath = this.GetObjectHostPath(objectPath).Value;
            // A missing file gives null, which lets DeltaAttributeDatabase.LazyLoadObject move on
            // to its next loader.
            return File.Exists(filePath) ? AttributeSerializer.Deserialize(filePath) : null;
        }
    }
}
