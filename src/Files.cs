/*
 * Provides two implementations of the IFileOps file-operation interface. NullFileOps reports
 * success for every change without touching disk, yet answers existence and directory queries from
 * the real file system. LocalFileOps performs each change on the local file system and clears the
 * target file's attributes to Normal before deleting, moving or editing it. Its change methods
 * catch every exception and return an UnspecifiedError result, while its query methods return
 * plain values and catch nothing.
 */
using System;
using System.IO;

namespace Carbon.Core.Pipeline
{
    /// <summary>
    /// Every change method returns SimpleSuccess without acting, so callers see success even though
    /// nothing on disk changes.
    /// </summary>
    public class NullFileOps : IFileOps
    {
        public OperationResult Connect()
        {
            return OperationResult.SimpleSuccess;
        }

        public OperationResult WriteFile(string content, Path<HostPathSystem> fileFullPath)
        {
            return OperationResult.SimpleSuccess;
        }

        public OperationResult MoveFile(Path<HostPathSystem> originFullPath, Path<HostPathSystem> destinationFullPath)
        {
            return OperationResult.SimpleSuccess;
        }

        public OperationResult DeleteFile(Path<HostPathSystem> fileFullPath)
        {
            return OperationResult.SimpleSuccess;
        }

        public OperationResult OpenFileForEdit(Path<HostPathSystem> fileFullPath)
        {
            return OperationResult.SimpleSuccess;
        }

        public OperationResult CopyFile(Path<HostPathSystem> originFullPath, Path<HostPathSystem> destinationFullPath)
        {
            return OperationResult.SimpleSuccess;
        }

        /// <summary>
        /// Lookups read the disk as it is; only changes are skipped.
        /// </summary>
        public Path<HostPathSystem> ResolveFileOrDirectory(Path<HostPathSystem> fullPath)
        {
            // Returns the given path object unchanged when a file or directory exists there, and
            // null otherwise.
            return File.Exists(fullPath.Value) || Directory.Exists(fullPath.Value) ? fullPath : null;
        }

        public bool CheckIsDirectory(Path<HostPathSystem> fullPath)
        {
            return Directory.Exists(fullPath.Value);
        }
    }
    public class LocalFileOps : IFileOps
    {
        public OperationResult Connect()
        {
            //This never "connects" and so is always valid
            return OperationResult.SimpleSuccess;
        }

        public OperationResult DeleteFile(Path<HostPathSystem> fileFullPath)
        {
            try
            {
                // Resetting attributes to Normal clears read-only, which would otherwise make
                // File.Delete throw. SetAttributes itself throws on a missing file, so deleting an
                // absent file yields an error result.
                File.SetAttributes(fileFullPath.Value, FileAttributes.Normal);
                File.Delete(fileFullPath.Value);
                return OperationResult.SimpleSuccess;
            }
            catch (Exception e)
            {
                // Any exception, whatever its kind, becomes an UnspecifiedError result carrying
                // that exception.
                return OperationResult.FromException(OperationResultCode.UnspecifiedError, e);
            }
        }

        public OperationResult MoveFile(Path<HostPathSystem> originFullPath, Path<HostPathSystem> destinationFullPath)
        {
            try
            {
                // Only the origin's attributes are reset, so the moved file arrives with Normal
                // attributes. A missing origin fails here, before the move is attempted.
                File.SetAttributes(originFullPath.Value, FileAttributes.Normal);
                File.Move(originFullPath.Value, destinationFullPath.Value);
                return OperationResult.SimpleSuccess;
            }
            catch (Exception e)
            {
                return OperationResult.FromException(OperationResultCode.UnspecifiedError, e);
            }
        }

        public OperationResult OpenFileForEdit(Path<HostPathSystem> fileFullPath)
        {
            try
            {
                // Locally, opening for edit only makes the file writable; a missing file throws
                // and comes back as an error result.
                File.SetAttributes(fileFullPath.Value, FileAttributes.Normal);
                return OperationResult.SimpleSuccess;
            }
            catch (Exception e)
            {
                return OperationResult.FromException(OperationResultCode.UnspecifiedError, e);
            }
        }

        public OperationResult CopyFile(Path<HostPathSystem> originFullPath, Path<HostPathSystem> destinationFullPath)
        {
            try
            {
                // Fails if the destination already exists, as MoveFile does.
                File.Copy(originFullPath.Value, destinationFullPath.Value);
                return OperationResult.SimpleSuccess;
            }
            catch (Exception e)
            {
                return OperationResult.FromException(OperationResultCode.UnspecifiedError, e);
            }
        }

        public Path<HostPathSystem> ResolveFileOrDirectory(Path<HostPathSystem> fullPath)
        {
            // Same lookup as NullFileOps: the path itself when a file or directory exists, null
            // when neither does.
            return File.Exists(fullPath.Value) || Directory.Exists(fullPath.Value) ? fullPath : null;
        }

        public bool CheckIsDirectory(Path<HostPathSystem> fullPath)
        {
            return Directory.Exists(fullPath.Value);
        }

        public OperationResult WriteFile(string content, Path<HostPathSystem> fileFullPath)
        {
            try
            {
                // An existing file is made writable first; a missing file is created.
                if (File.Exists(fileFullPath.Value))
                {
                    File.SetAttributes(fileFullPath.Value, FileAttributes.Normal);
                }
                // Replaces the whole file content. A missing parent directory throws, and that is
                // returned as an error result.
                File.WriteAllText(fileFullPath.Value, content);
                return OperationResult.SimpleSuccess;
            }
            catch (Exception e)
            {
                return OperationResult.FromException(OperationResultCode.UnspecifiedError, e);
            }
        }
    }
}
