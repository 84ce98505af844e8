using Carbon.Attributes;
using Carbon.Core;
using Carbon.Versionable;
using System.Collections.Generic;

namespace Carbon.Core.Pipeline
{
	/// <summary>
	/// Holds the source, archive and local-archive locations of the attribute data, and opens
	/// databases over them.
	/// </summary>
	public class AttributeRuntimeDataConfig
	{
		private Path<HostPathSystem> mSourcePath;
		private Path<HostPathSystem> mArchivePath;
		private Path<HostPathSystem> mArchiveLocalPath;

		public Path<HostPathSystem> SourcePath
		{
			get { return mSourcePath; }
			set { mSourcePath = value; }
		}

		public Path<HostPathSystem> ArchivePath
		{
			get { return mArchivePath; }
			set { mArchivePath = value; }
		}

		public Path<HostPathSystem> ArchiveLocalPath
		{
			get { return mArchiveLocalPath; }
			set { mArchiveLocalPath = value; }
		}

		/// <summary>
		/// Builds a database with the source attributes bound to the archived data files under
		/// SourcePath "/data". Expansions are disabled while the attributes are updated.
		/// </summary>
		public IAttributeDatabase OpenArchiveWithLocalChanges(
			bool postprocessAttributes = true,
			IEnumerable<IDatabasePostProcessor> postProcessors = null)
		{
			// @note THIS IS NOT GOING TO BE USED IN THE RUNTIME EXECUTABLE
			// This function is used when we want to get an attributes database that simulates what the
			// game runtime would see. Basically the source attributes, but the archived files.
			IAttributeDatabase sourceDB = this.OpenSource(postProcessors);
			Path<HostPathSystem> localArchiveVFS = Host.SPath(mSourcePath + @"/data");
			// The copy skips post-processing here; post-processing is applied by the database
			// returned below.
			using (EditableAttributeDatabase sourceDBCopy = new EditableAttributeDatabase(sourceDB, 
				postprocessAttributes:false))
			{
				new RuntimeDataBinding(sourceDBCopy, localArchiveVFS)
					.UpdateAttributes(allowExpansions:false);

				// "Casually" steal the existing attribute from the source db. This avoids extraneous memory copies and the like.
				return new PoofyAttributeDatabase(sourceDBCopy, postprocessAttributes, postProcessors);
			}
		}

		public IAttributeDatabase OpenSource(IEnumerable<IDatabasePostProcessor> postProcessors = null)
		{
			// Only import attributes are post-processed, and no name binding is done.
			var sourceDB = new AssemblingAttributeDatabase(mSourcePath, onlyPostProccessImportAttributes:true, postProcessors:postProcessors);
			return sourceDB; // Import attributes post-processed, but do not name bind
		}

		public IAttributeDatabase OpenArchive(IEnumerable<IDatabasePostProcessor> postProcessors = null)
		{
			var archiveDB = new AssemblingAttributeDatabase(mArchivePath, postProcessors: postProcessors);
			return archiveDB;
		}
	}
}
