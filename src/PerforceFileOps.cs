using Carbon.Core;
using Carbon.Core.Scheduling;
using Carbon.Core.VersionControl;
using Carbon.Core.VersionControl.Perforce;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Carbon.Core.Pipeline
{
    /// <summary>
    /// File operations that go through Perforce before touching disk. Files checked out once are
    /// remembered for this instance.
    /// </summary>
    public class PerforceFileOps : IFileOps
    {
        /// <summary>
        /// <c>NOTE</c>: Synchronous operation
        /// </summary>
        /// <returns></returns>
        public OperationResult Connect()
        {
            // Connects only once; later calls return success without checking the connection
            // again.
            if (mVersionService != null)
            {
                return OperationResult.SimpleSuccess;
            }

            UnityProjectConfig config = new UnityProjectConfig(Host.RootDirectory);
            string workspace = config.PerforceWorkspace.Trim();

            var perforceConfig = new PerforceConfig(PerforceConfig.GetConfigPath(Host.RootDirectory), workspaceRoot: config.ProjectDir);
            var versionService = new PerforceVersionControlProvider(perforceConfig);

            // Play it safe and check the client first
            VersionControlResult setClientResult = versionService.SetClientSync(workspace);
            // The provider is stored only after the client is set, so a failed connect leaves the
            // instance unconnected.
            if (!setClientResult.Success)
            {
                return OperationResult.FromVersionControlResult(setClientResult);
            }

            mVersionService = versionService;
            mProjectConfig = config;
            return OperationResult.SimpleSuccess;
        }

        /// <summary>
        /// Deletes a file after opening it for edit.
        /// </summary>
        /// <param name="fileFullPath"></param>
        /// <returns></returns>
        public OperationResult DeleteFile(Path<HostPathSystem> fileFullPath)
        {
            // The delete step runs only if the checkout succeeded, because the builder skips steps
            // after a failure.
            var builder = new OperationResultBuilder();
            builder.BeginSubprocess();
            builder.Step(() => this.OpenFileForEdit(fileFullPath));
            builder.Step(() =>
            {
                try
                {
                    File.Delete(fileFullPath.ToAbsolute());
                }
                catch (Exception e)
                {
                    return OperationResult.FromException(OperationResultCode.UnspecifiedError, e);
                }
                return OperationResult.SimpleSuccess;
            });
            return builder.GetResult();
        }

        /// <summary>
        /// Unlike delete and write, a move performs no Perforce checkout. Any existing target is
        /// deleted first; a failure of either is returned as a failed result.
        /// </summary>
        public OperationResult MoveFile(Path<HostPathSystem> originFullPath, Path<HostPathSystem> targetFullPath)
        {
            try
            {
                if (File.Exists(targetFullPath.ToAbsolute()))
                {
                    File.Delete(targetFullPath.ToAbsolute());             
                }
                File.Move(originFullPath.ToAbsolute(), targetFullPath.ToAbsolute());
            }
            catch (Exception e)
            {
                return OperationResult.FromException(OperationResultCode.UnspecifiedError, e);
            }

            return OperationResult.SimpleSuccess;
        }

        private const String kNotOpenOnThisClientText = "not opened on this client";
        private const String kRevertedMoveText = "was move/delete, reverted";

        /// <summary>
        /// Opens the specified file for edit via Perforce.
        /// </summary>
        /// <param name="fileFullPath"></param>
        /// <returns>The result of the edit operation</returns>
        public OperationResult OpenFileForEdit(Path<HostPathSystem> fileFullPath)
        {
            // Don't stall the Perforce connection with checkouts
            this.KeepAliveConnection();

            // Update state to prevent redundant checkouts, it will only add files to the opened if we are in their current state
            if (!mFilesOpenForEdit.Contains(fileFullPath))
            {
                var context = new UnityProjectMetaContext(mProjectConfig);
                if (!context.TryLoadCache())
                {
                    return new OperationResult()
                    {
                        Code = OperationResultCode.UnspecifiedError,
                        ErrorMessage = "Unable to load the Unity asset cache. Check if the Unity editor is running. Most operations must be performed without the Unity editor running."
                    };
                }

                // Ensure the content is updated
                VersionControlResult syncResult = mVersionService.SyncSync(VersionDescriptor.CreateHead().SelectFromPath(fileFullPath));
                if (!syncResult.Success)
                {
                    return OperationResult.FromVersionControlResult(syncResult);
                }

                // p4 reconcile will handle things for us...
                //Reconcile instead of Add.
                VersionControlResult reconcileResult = mVersionService.ReconcileSync(fileFullPath);
                if (!reconcileResult.Success)
                {
                    return OperationResult.FromVersionControlResult(reconcileResult);
                }
                else
                {
                    bool storeInCache = false;
                    foreach (string line in reconcileResult.Output)
                    {
                        if (string.IsNullOrWhiteSpace(line))
                        {
                            continue;
                        }
                        // e.g. "... //depot/Project/Assets/Foo.asset#1 - deleted as c:\workspace\project\assets\foo.asset [edit]"
                        string trimmedLine = line.Trim();
                        // Parses reconcile lines such as "... //depot/x.asset#1 - deleted as
                        // c:\x.asset [edit]". The path text sits between "... " and " - deleted as
                        // ", or before the last "#" when that marker is missing.
                        if (trimmedLine.EndsWith("[edit]") && trimmedLine.StartsWith("... "))
                        {
                            int beginIndex = "... ".Length;
                            int endIndex = trimmedLine.LastIndexOf(" - deleted as ");
                            // Assuming the path is not something like D:/p4 space/blah/blah.asset#1 - deleted as D:/p4 space/blah/blah.asset [add]
                            if (endIndex < 0)
                            {
                                endIndex = trimmedLine.LastIndexOf("#");
                            }
                            String pathClause = trimmedLine.Substring(beginIndex, endIndex - beginIndex);
                            VersionPath versionPath = VersionPathCreator.Instance.Fabricate(pathClause);
                            // The asset cache is stored only if reconcile reported this exact
                            // absolute path as opened for edit.
                            if (versionPath.FileInfo.FullName == fileFullPath.ToAbsolute())
                            {
                                storeInCache = true;
                                break;
                            }
                        }
                    }

                    if (storeInCache)
                    {
                        context.StoreCache();
                    }
                }

                {
                    // If the sync operation occurred AFTER we performed an edit, we need to re-open it. We're just being nice by "peeking" at the file before hand,
                    VersionControlResult isOpenResult = mVersionService.IsOpenSync(fileFullPath);
                    if (!isOpenResult.Success)
                    {
                        return OperationResult.FromVersionControlResult(isOpenResult);
                    }

                    bool hasNoAssociatedOp = false;

                    // Attempt to checkout the file
                    VersionControlResult editResult = mVersionService.OpenForEditSync(fileFullPath);
                    if (!editResult.Success)
                    {
                        return OperationResult.FromVersionControlResult(editResult);
                    }

                    // This might be the status report, or it might actually be an error. Whatever.
                    hasNoAssociatedOp = editResult.Errors.Any((errorLine) => errorLine.Contains(PerforceFileOps.kNotOpenOnThisClientText));

                    if (hasNoAssociatedOp)
                    {
                        // Try and add the file. This can technically occur if the file is added, but then
                        // "removed" from perforce. So an add happens, but no open for edit. We can also enter
                        // the HasNoAssociatedOperation state if the move worked the first time around but not
                        // the second (or we never tried a move...), so we just try an add just in case it
                        // doesn't exist at all.
                        mVersionService.AddSync(fileFullPath);
                    }
                }

                // Marked as opened only once every step succeeded, so a failed call is tried again.
                mFilesOpenForEdit.Add(fileFullPath);
            }

            return OperationResult.SimpleSuccess;
        }

        /// <summary>
        /// Overwrites an existing file with the specified contents.
        /// </summary>
        /// <param name="fileFullPath"></param>
        /// <param name="content"></param>
        /// <returns>The result of the write operation</returns>
        public OperationResult WriteFile(string content, Path<HostPathSystem> fileFullPath)
        {
            var builder = new OperationResultBuilder();
            builder.BeginSubprocess();

            builder.Step(() => this.OpenFileForEdit(fileFullPath));
            builder.Step(() =>
            {
                try
                {
                    File.WriteAllText(fileFullPath.ToAbsolute(), content);
                }
                catch (Exception e)
                {
                    return OperationResult.FromException(OperationResultCode.UnspecifiedError, e);
                }

                return OperationResult.SimpleSuccess;
            });

            return builder.GetResult();
        }

        /// <summary>
        /// Requires Connect to have succeeded first; otherwise the version service is null.
        /// </summary>
        private void KeepAliveConnection()
        {
            mVersionService.InfoSync();
        }

        private PerforceVersionControlProvider mVersionService;
        private ICarbonProjectConfig mProjectConfig;
        private HashSet<Path<HostPathSystem>> mFilesOpenForEdit = new HashSet<Path<HostPathSystem>>();


    }
}
