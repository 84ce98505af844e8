/*
 * Maps project-relative asset paths onto host files under the project root. Move, copy and delete
 * go through the supplied IFileOps, and a failed OperationResult becomes an
 * AttributeDatabaseException carrying the error message. The file-resolution helpers return null
 * for missing paths and directories. The resource helpers throw
 * UnityProjectAssetConsistencyException when a path is outside Resources, lacks the expected
 * extension, or has no asset.
 */
using Carbon.Attributes;
using Carbon.Core.Referencing;
using System;
using System.IO;

namespace Carbon.Core.Pipeline
{
	internal class UnityProjectAssetConsistencyException : UnityProjectException
	{
		/// <summary>
		/// Used by ResolveResourceToAsset when the mapped asset path does not exist; the message
		/// names that path.
		/// </summary>
		public UnityProjectAssetConsistencyException(
			Path<VfsPathSystem> fileName) : base($"Asset {fileName} does not exist")
		{
		}

		public UnityProjectAssetConsistencyException(string message) : base(message)
		{
		}

		public UnityProjectAssetConsistencyException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}

	public class UnityProject
	{
		private const String kMetaExtension = ".meta";

		/// <summary>
		/// This prefix is checked by GetAssetPathFromResourcePath and then replaced with the
		/// project's source directory.
		/// </summary>
		private static readonly Path<VfsPathSystem> kResourcesFolder = new Path<VfsPathSystem>("Resources/");

		private Path<HostPathSystem> mProjectRoot;
		private Path<HostPathSystem> mAssetsRoot;
		private IFileOps mFileOps;

		public UnityProject(IFileOps fileOps, Path<HostPathSystem> projectRoot, Path<HostPathSystem> assetsRoot)
		{
			mFileOps = fileOps;
			mProjectRoot = projectRoot;
			mAssetsRoot = assetsRoot;
		}

		public Path<HostPathSystem> ProjectRoot
		{
			get { return mProjectRoot; }
		}

		public bool AssetExists(Path<VfsPathSystem> assetPath)
		{
			// Asset paths are joined to the project root, not the assets root, so a path such as
			// Assets/Foo.asset resolves under the project directory.
			return mFileOps.ResolveFileOrDirectory(mProjectRoot + assetPath) != null;
		}

		public void MoveAsset(Path<VfsPathSystem> oldAssetPath, Path<VfsPathSystem> newAssetPath)
		{
			OperationResult moveResult = mFileOps.MoveFile(mProjectRoot + oldAssetPath, mProjectRoot + newAssetPath);
			if (!moveResult.Success)
			{
				throw new AttributeDatabaseException($"Could not move {oldAssetPath} to {newAssetPath}.", innerException: moveResult.ErrorMessage);
			}
		}

		public void CopyAsset(Path<VfsPathSystem> sourceAssetPath, Path<VfsPathSystem> destAssetPath)
		{
			OperationResult copyResult = mFileOps.CopyFile(mProjectRoot + sourceAssetPath, mProjectRoot + destAssetPath);
			if (!copyResult.Success)
			{
				throw new AttributeDatabaseException($"Could not copy {sourceAssetPath} to {destAssetPath}.", innerException: copyResult.ErrorMessage);
			}
		}

		public void DeleteAsset(Path<VfsPathSystem> assetPath)
		{
			OperationResult deleteResult = mFileOps.DeleteFile(mProjectRoot + assetPath);
			if (!deleteResult.Success)
			{
				throw new AttributeDatabaseException($"Could not delete {assetPath}.", innerException: deleteResult.ErrorMessage);
			}
		}

		public Path<HostPathSystem> ResolveAssetToFile(Path<VfsPathSystem> assetPath)
        {
            Path<HostPathSystem> maybeFile = mFileOps.ResolveFileOrDirectory(mProjectRoot + assetPath);

            // A directory counts as no file, so callers get null both for a missing path and for a
            // folder.
            if (maybeFile == null || mFileOps.CheckIsDirectory(maybeFile))
            {
                return null;
            }
            return maybeFile;
		}

		public Path<HostPathSystem> ResolveAssetToFile(Path<VfsPathSystem> assetPath, out Path<HostPathSystem> metaFilePath)
		{
			Path<HostPathSystem> resolvedPath = this.ResolveAssetToFile(assetPath);
			// The meta path is the file path plus ".meta", so Foo.asset gives Foo.asset.meta. When
			// no file resolves, both the result and metaFilePath are null.
			metaFilePath = resolvedPath == null || mFileOps.CheckIsDirectory(resolvedPath)
				? null
				: Host.SPath(resolvedPath + kMetaExtension);
			
			return resolvedPath;
		}

		public Path<VfsPathSystem> ResolveResourceToAsset(Path<VfsPathSystem> resourcePath, string expectedExtension = null)
		{
			Path<VfsPathSystem> assetPath = GetAssetPathFromResourcePath(resourcePath, expectedExtension);

			// Unlike ResolveAssetToFile, a missing asset throws here instead of returning null.
			if (!this.AssetExists(assetPath))
			{
				throw new UnityProjectAssetConsistencyException(assetPath);
			}
			
			return assetPath;
		}

		/// <summary>
		/// Maps a Resources path to the source directory, throwing when the path is outside the
		/// resources folder or, when an extension is given, does not end with it.
		/// </summary>
		public static Path<VfsPathSystem> GetAssetPathFromResourcePath(Path<VfsPathSystem> resourcePath, string extension)
		{
			if (!resourcePath.StartsWith(kResourcesFolder))
			{
				throw new UnityProjectAssetConsistencyException($"Path {resourcePath} is not a resource path.");
			}

			// The extension is passed without its dot, so "png" requires the path to end with
			// ".png"; a null extension skips the check.
			String extensionWithDot = extension == null ? null : '.' + extension;
			if (extensionWithDot != null && !resourcePath.EndsWith(extensionWithDot))
			{
				throw new UnityProjectAssetConsistencyException($"Unable to retrieve resource with the extension '{extension}'");
			}

			// This static method reads SourceDir from CarbonProject.Instance, so that global
			// project must be set up before it is called.
			return resourcePath.Replace(kResourcesFolder, CarbonProject.Instance.SourceDir);
		}
	}
}
