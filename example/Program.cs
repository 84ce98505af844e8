/*
 * Runs the library the way a caller would and prints each outcome. It finds the project (searching
 * from the first argument, if given) and returns 1 when none is found. It then works on Unity
 * assets: it checks one exists, copies it, resolves the copy to its file and .meta file, deletes
 * the copy and maps a resource path to an asset. Next it runs the same edit sequence on a
 * folder-backed and a zip-backed editable database. Last, it writes a level's metadata to JSON and
 * reads it back, then returns 0.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Pipeline;
using Carbon.Core.Pipeline.Attributes;
using LitJson;

namespace Carbon.Example
{
    /// <summary>
    /// An attribute object type of the example's own.
    /// </summary>
    public class Unit : ObjectBase
    {
        public int Health { get; set; }
    }

    /// <summary>
    /// Uses the library as a caller would, printing a line for each result.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var project = new CarbonProject();
            // With no argument, null is passed as the start folder and the base class chooses
            // where to search.
            if (!project.Initialize(args.Length > 0 ? args[0] : null))
            {
                Console.WriteLine("No carbonproject.xml found.");
                return 1;
            }
            Console.WriteLine($"Project found: {project.ProjectDir}");

            // Asset paths are virtual and project-relative with '/' separators, so the same
            // strings work on any host.
            UnityProject unity = project.UnityProject;
            var tank = new Path<VfsPathSystem>("Assets/Source/Units/Tank.asset");
            var copy = new Path<VfsPathSystem>("Assets/Source/Units/TankCopy.asset");
            Console.WriteLine($"Asset {tank} exists: {unity.AssetExists(tank)}");
            unity.CopyAsset(tank, copy);
            // The .meta path comes back through the out argument alongside the asset's own file.
            Path<HostPathSystem> copyFile = unity.ResolveAssetToFile(copy, out Path<HostPathSystem> copyMetaFile);
            Console.WriteLine($"Copied to {copyFile}, its .meta path {copyMetaFile}");
            unity.DeleteAsset(copy);
            Console.WriteLine($"Copy deleted, exists: {unity.AssetExists(copy)}");
            var resource = new Path<VfsPathSystem>("Resources/Units/Tank.asset");
            Console.WriteLine($"Resource {resource} is asset {unity.ResolveResourceToAsset(resource, "asset")}");

            // The source folder is the project folder with the relative SourceDir appended as
            // text, so the project folder has to end with its separator.
            Edit("Source database", new EditableSourceAttributeDatabaseLite(project.ProjectDir + project.SourceDir, new DeltaAttributeDatabase(), project.FileOps));
            string archivePath = Path.Combine(Directory.CreateTempSubdirectory("carbon-example-").FullName, "attributes.zip");
            // Creating and disposing the archive at once writes an empty but valid zip, so the
            // database is built on an archive that already exists.
            ZipFile.Open(archivePath, ZipArchiveMode.Create).Dispose();
            Edit("Archive database", new EditableArchiveAttributeDatabaseLite(Host.APath(archivePath), new DeltaAttributeDatabase()));

            var level = new LevelMetadataInfo(Suid.NewSuid(), false, false, "Canyon",
                new DisplayInfo("Canyon", "Two bases across a canyon", null, null, null, null, null, null, null, null), Suid.Empty,
                new HintCollectionInfo(null, false, 0.12345f), null, new[] { new LevelGameModeInfo(Suid.NewSuid(), 1) }, null, 1,
                Suid.Empty, 2, 2, true, null, null, null, null, null, null, 64, 64);
            var json = new StringWriter();
            JsonMapper.ToJson(level, new JsonWriter(json));
            Console.WriteLine($"Level written: {json}");
            LevelMetadataInfo read = JsonMapper.ToObject<LevelMetadataInfo>(new JsonReader(new StringReader(json.ToString())));
            Console.WriteLine($"Level read: {read.InternalName}, same level: {read == level}, hint weight {read.LevelSpecificHints.Weight}, {read.GameModes.Length} game mode");
            return 0;
        }

        /// <summary>
        /// Runs the same create, update, clone and delete calls against any editable database and
        /// prints each result code. The listing is taken between the two deletes.
        /// </summary>
        private static void Edit(string title, IEditableAttributeDatabaseLite database)
        {
            Console.WriteLine($"{title}: create Scout: {database.CreateObject("Scout", out Unit scout).Code}");
            // The change is made on the object handed back by CreateObject and only reaches the
            // database through the UpdateObject call after it.
            scout.Health = 40;
            Console.WriteLine($"{title}: update Scout: {database.UpdateObject(scout).Code}");
            Console.WriteLine($"{title}: clone Scout: {database.CloneObject(scout, "ScoutCopy", out Unit scoutCopy).Code}");
            Console.WriteLine($"{title}: delete Scout: {database.DeleteObject(scout).Code}");
            Console.WriteLine($"{title} holds: {string.Join(", ", database.GetAllStableOrder<Unit>().Select(u => $"{u.Path} (health {u.Health})"))}");
            Console.WriteLine($"{title}: delete ScoutCopy: {database.DeleteObject(scoutCopy).Code}");
        }
    }
}
