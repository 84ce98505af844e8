/*
 * Tests project setup and Unity asset operations over a temp folder laid out as a project. The
 * layout has a carbonproject.xml naming Assets/Source/ as the source folder, one asset under
 * Assets/Source/Units, and an empty Tools/Bin folder. Initialize finds the project from a given
 * folder. The UnityProject it exposes maps virtual asset paths to host files, can check, copy,
 * move and delete assets, and resolves Resources paths to assets in the source folder.
 */
using System.IO;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Pipeline;
using Xunit;

namespace Carbon.Tests
{
    public class ProjectTests
    {
        private readonly string mRoot = TempFolder.Create();
        private readonly string mUnitsFolder;

        public ProjectTests()
        {
            // UnityProjectDir is left empty, and the first test then expects the Unity project
            // folder to be the project root.
            File.WriteAllText(System.IO.Path.Combine(mRoot, "carbonproject.xml"),
                "<CarbonProject><SourceDir>Assets/Source/</SourceDir><UnityProjectDir></UnityProjectDir></CarbonProject>");
            mUnitsFolder = Directory.CreateDirectory(System.IO.Path.Combine(mRoot, "Assets", "Source", "Units")).FullName;
            File.WriteAllText(System.IO.Path.Combine(mUnitsFolder, "Tank.asset"), "tank");
            Directory.CreateDirectory(System.IO.Path.Combine(mRoot, "Tools", "Bin"));
        }

        private static Path<VfsPathSystem> Asset(string path)
        {
            return new Path<VfsPathSystem>(path);
        }

        [Fact]
        public void ProjectIsFoundFromAFolderBelowIt()
        {
            var project = new CarbonProject();
            // Initialize gets Tools/Bin, two levels below the root, and still finds the project
            // file above it. A temp folder with no project file above it fails.
            Assert.True(project.Initialize(System.IO.Path.Combine(mRoot, "Tools", "Bin")));

            // Both directories come back with a trailing slash.
            Assert.Equal(mRoot + "/", project.ProjectDir.Value);
            Assert.Equal(mRoot + "/", project.UnityProjectDir.Value);
            Assert.IsType<LocalFileOps>(project.FileOps);
            // FileOps returns the same instance on every read.
            Assert.Same(project.FileOps, project.FileOps);

            Assert.False(new CarbonProject().Initialize(TempFolder.Create()));
        }

        [Fact]
        public void AssetsAreCheckedCopiedMovedResolvedAndDeleted()
        {
            var project = new CarbonProject();
            project.Initialize(mRoot);
            UnityProject unity = project.UnityProject;

            Assert.True(unity.AssetExists(Asset("Assets/Source/Units/Tank.asset")));
            Assert.False(unity.AssetExists(Asset("Assets/Source/Units/None.asset")));

            unity.CopyAsset(Asset("Assets/Source/Units/Tank.asset"), Asset("Assets/Source/Units/Copy.asset"));
            unity.MoveAsset(Asset("Assets/Source/Units/Copy.asset"), Asset("Assets/Source/Units/Moved.asset"));
            // The out parameter gives the asset's .meta file, which sits beside the resolved file.
            Path<HostPathSystem> file = unity.ResolveAssetToFile(Asset("Assets/Source/Units/Moved.asset"), out Path<HostPathSystem> metaFile);
            Assert.Equal(System.IO.Path.Combine(mUnitsFolder, "Moved.asset"), file.Value);
            Assert.Equal(file.Value + ".meta", metaFile.Value);
            Assert.Equal("tank", File.ReadAllText(file));

            // A folder path resolves to null, with a null meta path as well.
            Assert.Null(unity.ResolveAssetToFile(Asset("Assets/Source/Units"), out Path<HostPathSystem> directoryMeta));
            Assert.Null(directoryMeta);

            unity.DeleteAsset(Asset("Assets/Source/Units/Moved.asset"));
            Assert.False(unity.AssetExists(Asset("Assets/Source/Units/Moved.asset")));
            // Deleting an asset that is gone throws AttributeDatabaseException. Its inner
            // exception's message names the file.
            var failure = Assert.Throws<AttributeDatabaseException>(() => unity.DeleteAsset(Asset("Assets/Source/Units/Moved.asset")));
            Assert.Contains("Moved.asset", failure.InnerException.Message);
        }

        [Fact]
        public void ResourcesResolveToAssetsOfTheSourceFolder()
        {
            var project = new CarbonProject();
            project.Initialize(mRoot);

            // Resources/Units/Tank.asset maps to Assets/Source/Units/Tank.asset, whether the
            // extension argument is left out or given as asset.
            Assert.Equal("Assets/Source/Units/Tank.asset", project.UnityProject.ResolveResourceToAsset(Asset("Resources/Units/Tank.asset")).Value);
            Assert.Equal("Assets/Source/Units/Tank.asset", project.UnityProject.ResolveResourceToAsset(Asset("Resources/Units/Tank.asset"), "asset").Value);

            // A wrong extension, a path outside Resources and a resource with no asset each throw
            // a UnityProjectException or a subtype of it.
            Assert.ThrowsAny<UnityProjectException>(() => project.UnityProject.ResolveResourceToAsset(Asset("Resources/Units/Tank.asset"), "prefab"));
            Assert.ThrowsAny<UnityProjectException>(() => project.UnityProject.ResolveResourceToAsset(Asset("Other/Units/Tank.asset")));
            Assert.ThrowsAny<UnityProjectException>(() => project.UnityProject.ResolveResourceToAsset(Asset("Resources/Units/None.asset")));
        }
    }
}
