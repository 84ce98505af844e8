/*
 * Reads objects stored as entries of a zip archive, for a DeltaAttributeDatabase. Each call opens
 * the archive afresh and disposes it before returning, so no handle stays open between loads.
 * LoadObjects takes every entry under Attributes/ ending in .txt, and LoadObject maps one object
 * path to one entry name. Both turn entry text into objects through AttributeSerializer.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Carbon.Core;

namespace Carbon.Attributes
{
    /// <summary>
    /// Loads the objects kept as entries of one zip archive: the object "/Foo/Bar" is the entry
    /// "Attributes/Foo/Bar.txt". The archive must be readable when objects are loaded.
    /// </summary>
    public class ArchiveAttributeObjectLoader : AttributeObjectLoader
    {
        private const string kEntryRoot = "Attributes/";
        private const string kEntryExtension = ".txt";

        private readonly string mArchivePath;

        public ArchiveAttributeObjectLoader(string archivePath)
        {
            mArchivePath = archivePath;
        }

        public override IEnumerable<ObjectBase> LoadObjects()
        {
            using (ZipArchive archive = ZipFile.OpenRead(mArchivePath))
            {
                // ToList runs the query inside the using block. A deferred query would read
                // entries only after the archive was disposed.
                return archive.Entries
                    .Where(entry => entry.FullName.StartsWith(kEntryRoot) && entry.FullName.EndsWith(kEntryExtension))
                    .Select(ReadEntry)
                    .ToList();
            }
        }

        public override ObjectBase LoadObject(Path<AttributePathSystem> objectPath)
        {
            using (ZipArchive archive = ZipFile.OpenRead(mArchivePath))
            {
                // Object paths start with '/', so "/Foo/Bar" becomes "Attributes/Foo/Bar.txt". A
                // missing entry gives null, which lets the delta database try its next loader.
                ZipArchiveEntry entry = archive.GetEntry("Attributes" + objectPath.Value + kEntryExtension);
                return entry == null ? null : ReadEntry(entry);
            }
        }

        private static ObjectBase ReadEntry(ZipArchiveEntry entry)
        {
            using (var streamReader = new StreamReader(entry.Open()))
            {
                return AttributeSerializer.Deserialize(streamReader);
            }
        }
    }
}
