/*
 * Tests the local file operations against real files in a new temp folder for each test instance.
 * PathOf makes a host path in that folder. That path is also passed straight to File methods, so
 * it converts to a string. Each operation returns an OperationResult that converts to bool, and
 * the failures tested here come back as UnspecifiedError results, not exceptions.
 */
using System.IO;
using Carbon.Core;
using Carbon.Core.Pipeline;
using Xunit;

namespace Carbon.Tests
{
    public class LocalFileOpsTests
    {
        private readonly string mFolder = TempFolder.Create();
        private readonly LocalFileOps mFileOps = new LocalFileOps();

        private Path<HostPathSystem> PathOf(string name)
        {
            return new Path<HostPathSystem>(System.IO.Path.Combine(mFolder, name));
        }

        [Fact]
        public void WriteFileWritesReadOnlyAndNewFiles()
        {
            File.WriteAllText(PathOf("a.txt"), "old");
            File.SetAttributes(PathOf("a.txt"), FileAttributes.ReadOnly);

            // Writing over a read-only file succeeds and replaces its text.
            Assert.True(mFileOps.WriteFile("new", PathOf("a.txt")));
            Assert.Equal("new", File.ReadAllText(PathOf("a.txt")));

            Assert.True(mFileOps.WriteFile("new", PathOf("missing.txt")));
            Assert.Equal("new", File.ReadAllText(PathOf("missing.txt")));
            // A missing parent folder is not created, so the write fails.
            Assert.Equal(OperationResultCode.UnspecifiedError, mFileOps.WriteFile("new", PathOf("none/b.txt")).Code);
        }

        [Fact]
        public void MoveCopyAndDelete()
        {
            File.WriteAllText(PathOf("a.txt"), "text");

            Assert.True(mFileOps.MoveFile(PathOf("a.txt"), PathOf("b.txt")));
            Assert.True(mFileOps.CopyFile(PathOf("b.txt"), PathOf("c.txt")));
            Assert.False(File.Exists(PathOf("a.txt")));
            Assert.Equal("text", File.ReadAllText(PathOf("c.txt")));

            Assert.True(mFileOps.DeleteFile(PathOf("b.txt")));
            // Deleting a file that is already gone is reported as a failure.
            Assert.Equal(OperationResultCode.UnspecifiedError, mFileOps.DeleteFile(PathOf("b.txt")).Code);
        }

        [Fact]
        public void ResolveFileOrDirectory()
        {
            File.WriteAllText(PathOf("a.txt"), "text");
            Directory.CreateDirectory(PathOf("dir"));

            // An existing file resolves to its own path, and a directory resolves to a path that
            // CheckIsDirectory accepts. A name that exists as neither resolves to null.
            Assert.Equal(PathOf("a.txt").Value, mFileOps.ResolveFileOrDirectory(PathOf("a.txt")).Value);
            Assert.False(mFileOps.CheckIsDirectory(PathOf("a.txt")));
            Assert.True(mFileOps.CheckIsDirectory(mFileOps.ResolveFileOrDirectory(PathOf("dir"))));
            Assert.Null(mFileOps.ResolveFileOrDirectory(PathOf("none")));
        }
    }
}
