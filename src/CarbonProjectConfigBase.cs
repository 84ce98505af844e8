/*
 * Holds the project's directory and file paths and finds the project root by walking up from
 * candidate directories until one contains the signature file. Initialize must succeed before
 * FileOps or UnityProject is read, because it sets ProjectDir and installs the getters behind
 * those two properties. Derived classes fill in the other paths through the protected setters and
 * supply file operations through CreateFileOps. The default CreateUnityProject builds on FileOps,
 * ProjectDir and UnityProjectDir, so those must be usable when it runs.
 */
using Carbon.Core.Referencing;
using System;
using System.Collections.Generic;
using System.IO;

namespace Carbon.Core.Pipeline
{
    public abstract class CarbonProjectConfigBase : ICarbonProjectConfig
    {
        /// <summary>
        /// Marker file that CanonicalFindProjectDir looks for; the folder that holds it becomes
        /// ProjectDir.
        /// </summary>
        protected const string kCarbonProjectSignatureFile = "carbonproject.xml";

        private IFileOps mFileOps;
        private UnityProject mUnityProject;

        private Path<HostPathSystem> mProjectDir;
        private Path<HostPathSystem> mSourceDir;
        private Path<HostPathSystem> mUnityProjectDir;
        private Path<HostPathSystem> mUnityProjectAssetsDir;
        private Path<HostPathSystem> mAssetBundleManifestPath;
        private Path<HostPathSystem> mAssetBoneLookupFilePath;

        private Path<HostPathSystem> mAudioProjectFilePath;
        private Path<HostPathSystem> mAudioTagFilePath;

        private IAttributeSourceConfig mCommonAttributes;

        /// <summary>
        /// Assigned only by a successful Initialize; until then both getters are null.
        /// </summary>
        private LazyGetter<IFileOps> mFileOpsGetter;
        private LazyGetter<UnityProject> mUnityProjectGetter;
        private IReadOnlyDictionary<string, IAttributeSourceConfig> mAttributes;

        public Path<HostPathSystem> ProjectDir
        {
            get { return mProjectDir; }
            protected set { mProjectDir = value; }
        }

        public Path<HostPathSystem> SourceDir
        {
            get { return mSourceDir; }
            protected set { mSourceDir = value; }
        }

        public Path<HostPathSystem> UnityProjectDir
        {
            get { return mUnityProjectDir; }
            protected set { mUnityProjectDir = value; }
        }

        public Path<HostPathSystem> UnityProjectAssetsDir
        {
            get { return mUnityProjectAssetsDir; }
            protected set { mUnityProjectAssetsDir = value; }
        }

        public Path<HostPathSystem> AssetBundleManifestPath
        {
            get { return mAssetBundleManifestPath; }
            protected set { mAssetBundleManifestPath = value; }
        }

        public Path<HostPathSystem> AssetBoneLookupFilePath
        {
            get { return mAssetBoneLookupFilePath; }
            protected set { mAssetBoneLookupFilePath = value; }
        }

        public Path<HostPathSystem> AudioProjectFilePath
        {
            get { return mAudioProjectFilePath; }
            protected set { mAudioProjectFilePath = value; }
        }

        public Path<HostPathSystem> AudioTagFilePath
        {
            get { return mAudioTagFilePath; }
            protected set { mAudioTagFilePath = value; }
        }

        public IAttributeSourceConfig CommonAttributes
        {
            get { return mCommonAttributes; }
            protected set { mCommonAttributes = value; }
        }

        public IFileOps FileOps
        {
            // Invoking the getter before Initialize has succeeded throws, because the delegate is
            // still null.
            get { return mFileOpsGetter(); }
        }

        public UnityProject UnityProject
        {
            get { return mUnityProjectGetter(); }
        }

        public IReadOnlyDictionary<string, IAttributeSourceConfig> Attributes
        {
            get { return mAttributes; }
            protected set { mAttributes = value; }
        }

        /// <summary>
        /// Derived classes should override this method to construct the framework wrapper around UnityEditor's project wrapper.
        /// This can avoid performance cost of constructing such framework that is not needed by certain entry points.
        /// </summary>
        /// <returns>The fleshed out UnityProject</returns>
        protected virtual UnityProject CreateUnityProject()
        {
            // The assets root is UnityProjectDir joined with "Assets", not ProjectDir; FileOps is
            // read here, so its getter must already be installed.
            return new UnityProject(
                this.FileOps,
                this.ProjectDir,
                this.UnityProjectDir + "Assets");
        }

        protected abstract IFileOps CreateFileOps();

        public virtual bool Initialize(string searchStartDir = null, string fallbackDir = null)
        {
            // Returning before the getters are created leaves FileOps and UnityProject unusable
            // after a failed search.
            bool result = this.CanonicalFindProjectDir(searchStartDir, fallbackDir);
            if (result == false)
            {
                return false;
            }

            // Create the file ops interface
            mFileOpsGetter = PreemptiveCachedGetter.Create(this.CreateFileOps);
            // This getter is installed second because the default CreateUnityProject reads FileOps
            // through the first one.
            mUnityProjectGetter = PreemptiveCachedGetter.Create(this.CreateUnityProject);

            return true;
        }

        protected bool CanonicalFindProjectDir(string searchStartDir = null, string fallbackDir = null)
        {
            Path<HostPathSystem> binaryDir = Host.RootDirectory;
            // The candidates are tried in order: the host root directory, then searchStartDir,
            // then fallbackDir, and a null argument is skipped. For example, if the binary is in
            // C:\proj\bin and carbonproject.xml is in C:\proj, ProjectDir becomes C:\proj and both
            // arguments are ignored.
            String signatureDir = FindParentFolderContainingFile(binaryDir.ToAbsolute(), kCarbonProjectSignatureFile)
                ?? FindParentFolderContainingFile(searchStartDir, kCarbonProjectSignatureFile)
                ?? FindParentFolderContainingFile(fallbackDir, kCarbonProjectSignatureFile);

            if (signatureDir == null)
            {
                return false;
            }

            // Only ProjectDir is set here; the other paths are left to derived classes.
            this.ProjectDir = Host.APath(signatureDir);
            return true;
        }

        private static String FindParentFolderContainingFile(String initialPath, String fileName)
        {
            if (initialPath == null)
            {
                return null;
            }
            String currentDir = initialPath;

            // The loop checks the current folder and then each parent in turn. An empty start path
            // skips the loop and returns null.
            while (currentDir.Length > 0)
            {
                String filePath = Path.Combine(currentDir, fileName);
                if (File.Exists(filePath))
                {
                    return currentDir;
                }

                DirectoryInfo parentDir = Directory.GetParent(currentDir);
                // Directory.GetParent returns null above the filesystem root, which ends the
                // search with no match.
                if (parentDir == null)
                {
                    return null;
                }
                // FullName is absolute, so a relative start path is returned as given only if the
                // file sits in that first folder.
                currentDir = parentDir.FullName;
            }

            return null;
        }
    }
}
