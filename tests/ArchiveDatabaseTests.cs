/*
 * Tests an editable attribute database that stores objects as entries of a zip archive, each test
 * starting from a new empty archive in its own temp folder. Open builds a database over that
 * archive. EntryNames reads the entry names straight from disk, so a test can see exactly when an
 * edit has been written. The tests check four things: single edits are written at once, batched
 * edits wait for the batch calls, repeated updates keep one entry, and clone or delete of an
 * object with no entry fails with a message.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Pipeline;
using Carbon.Core.Pipeline.Attributes;
using Xunit;

namespace Carbon.Tests
{
    public class ArchiveDatabaseTests
    {
        private readonly string mArchivePath = System.IO.Path.Combine(TempFolder.Create(), "attributes.zip");

        public ArchiveDatabaseTests()
        {
            // Creating and then disposing an archive leaves a valid zip with no entries, so the
            // first Open finds an empty archive rather than a missing file.
            ZipFile.Open(mArchivePath, ZipArchiveMode.Create).Dispose();
        }

        private EditableArchiveAttributeDatabaseLite Open()
        {
            // Each call builds a new database with a fresh delta database over the same file, so a
            // second database sees only what was written to the archive.
            return new EditableArchiveAttributeDatabaseLite(new Path<HostPathSystem>(mArchivePath), new DeltaAttributeDatabase());
        }

        /// <summary>
        /// The entries on disk, read while a batch may hold the archive open.
        /// </summary>
        private string[] EntryNames()
        {
            using (var stream = new FileStream(mArchivePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var archive = new ZipArchive(stream, ZipArchiveMode.Read))
            {
                // Sorting by name keeps the comparisons independent of the order entries were
                // stored in. For example, Scout is listed before Tank at the end of the batch
                // test.
                return archive.Entries.Select(entry => entry.FullName).OrderBy(name => name).ToArray();
            }
        }

        [Fact]
        public void EditsOutsideABatchReachTheArchiveAtOnce()
        {
            var database = Open();
            Assert.True(database.CreateObject("Tank", out Unit tank));
            tank.Health = 7;
            Assert.True(database.UpdateObject(tank));
            Assert.True(database.CreateObject("Scout", out Unit scout));
            Assert.True(database.DeleteObject(scout));

            // Only Tank is left, because Scout's create and delete both reached the archive at
            // once. Entries are named Attributes/, then the type name, then the object name with
            // .txt.
            Assert.Equal(new[] { "Attributes/Unit/Tank.txt" }, EntryNames());
            // A second database reading the archive gets Health 7, which shows that the update was
            // written, not just kept in memory.
            Unit stored = Open().GetAll<Unit>().Single();
            Assert.Equal(tank._ID, stored._ID);
            Assert.Equal(7, stored.Health);
            Assert.Equal("/Unit/Tank", stored.Path.Value);
        }

        [Fact]
        public void BatchEditsReachTheArchiveWhenTheBatchEnds()
        {
            var database = Open();
            Assert.True(database.BeginBatchOperation());
            database.CreateObject("Tank", out Unit tank);
            // While the batch is open, the created object has not reached the disk yet.
            Assert.Empty(EntryNames());

            // A second BeginBatchOperation inside the open batch still returns true, and by then
            // the pending Tank entry is on disk.
            Assert.True(database.BeginBatchOperation());
            Assert.Equal(new[] { "Attributes/Unit/Tank.txt" }, EntryNames());

            database.CreateObject("Scout", out Unit scout);
            // EndBatchOperation writes the Scout created after that second call, leaving both
            // entries.
            Assert.True(database.EndBatchOperation());
            Assert.Equal(new[] { "Attributes/Unit/Scout.txt", "Attributes/Unit/Tank.txt" }, EntryNames());
        }

        [Fact]
        public void UpdatingWritesOneEntry()
        {
            var database = Open();
            database.CreateObject("Tank", out Unit tank);
            // Two updates of one object replace its entry rather than adding a second one.
            database.UpdateObject(tank);
            database.UpdateObject(tank);

            Assert.Equal(new[] { "Attributes/Unit/Tank.txt" }, EntryNames());
        }

        [Fact]
        public void CloneAndDeleteOfAnObjectWithNoEntryFail()
        {
            var database = Open();
            // The ghost has an ID, name and type root but was never created through the database,
            // so the archive holds no entry for it.
            var ghost = new Unit { _ID = Suid.NewSuid(), Name = "Ghost", Directory = AttributePathUtility.GetTypeRoot(typeof(Unit)) };

            OperationResult clone = database.CloneObject(ghost, "Copy", out Unit copy);
            // Both calls report InternalError with the same message instead of throwing.
            Assert.Equal(OperationResultCode.InternalError, clone.Code);
            Assert.Equal("Archive entry not found.", clone.ErrorMessage);
            OperationResult delete = database.DeleteObject(ghost);
            Assert.Equal(OperationResultCode.InternalError, delete.Code);
            Assert.Equal("Archive entry not found.", delete.ErrorMessage);

            // The failed calls leave no batch open: a single edit still reaches the archive at once.
            database.CreateObject("Tank", out Unit tank);
            Assert.Equal(new[] { "Attributes/Unit/Tank.txt" }, EntryNames());
        }
    }
}
