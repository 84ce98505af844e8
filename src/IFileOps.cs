using System.IO;

namespace Carbon.Core.Pipeline
{
    using AbsolutePath = Path<HostPathSystem>;

    public interface IFileOps
    {
        OperationResult Connect             (   );
        /// <summary>
        /// Paths are absolute host paths. When called through a delayed instance these calls are
        /// staged rather than run immediately.
        /// </summary>
        OperationResult WriteFile           ( string content, AbsolutePath fileFullPath );                        // Write entire string to file
        OperationResult MoveFile            ( AbsolutePath originFullPath, AbsolutePath destinationFullPath );    // Move file
        OperationResult DeleteFile          ( AbsolutePath fileFullPath     );                                    // Delete existing file
        OperationResult OpenFileForEdit     ( AbsolutePath fileFullPath     );                                    // Checkout file
        OperationResult CopyFile            ( AbsolutePath originFullPath, AbsolutePath destinationFullPath );    // Copy file
        AbsolutePath    ResolveFileOrDirectory ( AbsolutePath fullPath      );                                    // The path if a file or directory is there, else null
        bool            CheckIsDirectory    ( AbsolutePath fullPath         );                                    // Whether a directory is there
    }
}
