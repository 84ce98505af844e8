/*
 * Tests the editable database that stores each object as a text file under a source folder, and
 * the layering of delta databases. Open builds a database over the temp folder with a fresh delta
 * database and local file operations, so a second Open sees only what reached disk. The tests
 * check several things: lookup by ID and name, clones taking the stored state, external objects
 * having their references rebound, a delete failing when its file is gone, and a layer hiding base
 * objects it replaces or unloads.
 */
using System.IO;
using System.Linq;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Pipeline;
using Carbon.Core.Pipeline.Attributes;
using Xunit;

namespace Carbon.Tests
{
    public class SourceDatabaseTests
    {
        private readonly string mFolder = TempFolder.Create();

        private EditableSourceAttributeDatabaseLite Open()
        {
            return new EditableSourceAttributeDatabaseLite(Host.APath(mFolder), new DeltaAttributeDatabase(), new LocalFileOps());
        }

        [Fact]
        public void ObjectsAreStoredAndFoundByASecondDatabase()
        {
            var database = Open();
            Assert.True(database.CreateObject("Tank", out Unit tank));
            tank.Health = 5;
            Assert.True(database.UpdateObject(tank));
            // The clone is made after Health 5 was saved, so the copy stores 5 as well.
            Assert.True(database.CloneObject(tank, "Tank2", out Unit copy));
            Assert.True(database.CreateObject("Scout", out Unit scout));
            Assert.True(database.DeleteObject(scout));

            var reopened = Open();

            // Scout is missing because its delete removed its file. The stable order lists Tank
            // before Tank2.
            Assert.Equal(new[] { "/Unit/Tank", "/Unit/Tank2" }, reopened.GetAllStableOrder<Unit>().Select(u => u.Path.Value));
            Assert.Equal(5, reopened.GetObject<Unit>(tank._ID).Health);
            // Objects are found by ID or by name, through both the generic and the plain
            // GetObject.
            Assert.Equal(5, reopened.GetObject<Unit>("Tank2").Health);
            Assert.Equal(copy._ID, reopened.GetObject("Tank2")._ID);
            Assert.Null(reopened.GetObject(scout._ID));
            // Each object is stored as its name plus .txt, in a folder named after its type.
            Assert.True(File.Exists(System.IO.Path.Combine(mFolder, "Unit", "Tank.txt")));
        }

        [Fact]
        public void CloneTakesTheStoredStateNotUnsavedEdits()
        {
            var database = Open();
            database.CreateObject("Tank", out Unit tank);
            // Health is changed only in memory, with no UpdateObject.
            tank.Health = 9;

            Assert.True(database.CloneObject(tank, "Copy", out Unit copy));

            // The clone is read from the stored state, so Health is 0 rather than 9, and it gets
            // an ID of its own.
            Assert.Equal(0, copy.Health);
            Assert.NotEqual(tank._ID, copy._ID);
        }

        [Fact]
        public void CloneExternalObjectResolvesReferencesAgainstThisDatabase()
        {
            var database = Open();
            database.CreateObject("Goal", out Unit goal);
            // The external Target is a separate Unit that only shares goal's ID.
            var external = new Unit { _ID = Suid.NewSuid(), Name = "Ext", Target = new Unit { _ID = goal._ID, Name = "OtherGoal" } };

            Assert.True(database.CloneExternalObject(external, "Imported", out Unit imported));

            // After import, Target is this database's goal object itself, matched by ID. The new
            // object is stored under its new name.
            Assert.Same(goal, imported.Target);
            Assert.Same(imported, database.GetObject<Unit>("Imported"));
        }

        [Fact]
        public void DeletingAnObjectWhoseFileIsMissingFailsAndKeepsIt()
        {
            var database = Open();
            database.CreateObject("Tank", out Unit tank);
            // The file is removed outside the database, so the object still exists in memory but
            // not on disk.
            File.Delete(System.IO.Path.Combine(mFolder, "Unit", "Tank.txt"));

            OperationResult result = database.DeleteObject(tank);
            // The delete fails with UnspecifiedError and a message naming the file, and the object
            // stays in the database.
            Assert.Equal(OperationResultCode.UnspecifiedError, result.Code);
            Assert.Contains("Tank.txt", result.ErrorMessage);
            Assert.Same(tank, database.GetObject(tank._ID));
        }

        [Fact]
        public void LayerHidesBaseObjectsItReplacesOrUnloads()
        {
            var baseDatabase = new DeltaAttributeDatabase();
            // Objects added straight to the base database need a Directory, here the root for
            // their type.
            var kept = new Unit { _ID = Suid.NewSuid(), Name = "Kept", Directory = AttributePathUtility.GetTypeRoot(typeof(Unit)) };
            var replaced = new Unit { _ID = Suid.NewSuid(), Name = "Replaced", Directory = kept.Directory };
            var unloaded = new Unit { _ID = Suid.NewSuid(), Name = "Unloaded", Directory = kept.Directory };
            baseDatabase.AddObject(kept, false);
            baseDatabase.AddObject(replaced, false);
            baseDatabase.AddObject(unloaded, false);

            var layer = new DeltaAttributeDatabase();
            // The layer falls back to baseDatabase for objects it does not hold. No loaders are
            // given.
            layer.SetupAutoLoad(baseDatabase, new AttributeObjectLoader[0]);
            // The clone keeps the same ID, so adding it to the layer overrides the base object
            // with Health 3.
            var replacement = (Unit)replaced.Clone();
            replacement.Health = 3;
            layer.AddObject(replacement, false);
            // Unloading in the layer hides the base object from the layer only. The base database
            // itself is not changed.
            layer.UnloadObject(unloaded);

            Assert.Equal(new[] { "Kept", "Replaced" }, layer.GetAllStableOrder().Select(o => o.Name));
            // An object the layer does not override comes back as the base instance itself.
            Assert.Same(kept, layer.GetObject(kept._ID));
            Assert.Equal(3, layer.GetObject<Unit>(replaced._ID).Health);
            Assert.Null(layer.GetObject(unloaded._ID));
        }
    }
}
