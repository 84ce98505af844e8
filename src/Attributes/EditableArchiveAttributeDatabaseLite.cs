/*
 * Stores each attribute object as a pretty-printed JSON text entry inside one zip archive on disk,
 * and at construction layers that archive over a base database in a DeltaAttributeDatabase and
 * loads it. Persist, read and delete all work on one open archive held in shared fields. When a
 * batch is already open they reuse it; otherwise each call opens the archive and closes it again.
 * Calling BeginBatchOperation before many edits and EndBatchOperation after them therefore groups
 * the edits into one open and one write-out of the file.
 */
using System;
using System.IO;
using System.IO.Compression;
using Carbon.Attributes;
using JetBrains.Annotations;

namespace Carbon.Core.Pipeline.Attributes
{
    public sealed class EditableArchiveAttributeDatabaseLite : EditableAttributeDatabaseLiteBase
    {
        private readonly ArchiveAttributeObjectLoader mArchiveAttributeObjectLoader;
        private readonly string mArchivePath;

        /// <summary>
        /// Set only by BeginBatchOperation and cleared by EndBatchOperation or a failed begin; the
        /// archive field alone decides whether a batch is in progress.
        /// </summary>
        private FileStream mCurrentArchiveStream;
        private ZipArchive mCurrentArchive;

        public EditableArchiveAttributeDatabaseLite([NotNull] Path<HostPathSystem> path, [NotNull] IAttributeDatabase baseAttributes)
        {
            mArchivePath = path.Value;
            mArchiveAttributeObjectLoader = new ArchiveAttributeObjectLoader(mArchivePath);
            mArchiveAttributeObjectLoader.AddTypesFromAllLoadedAssemblies();

            mAttributeDatabase = new DeltaAttributeDatabase();
            mAttributeDatabase.SetupAutoLoad(baseAttributes, new[] { mArchiveAttributeObjectLoader });
            mAttributeDatabase.Load();
        }

        /// <summary>
        /// A begin while a batch is open first ends that batch, which commits its changes and
        /// ignores the end's result, so at most one handle on the file is ever held.
        /// </summary>
        public override OperationResult BeginBatchOperation()
        {
            if (IsBatchInProgress())
            {
                EndBatchOperation();
            }

            try
            {
                // OpenOrCreate creates a missing file empty, and Update mode treats an empty
                // stream as a new archive.
                mCurrentArchiveStream = new FileStream(mArchivePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
                mCurrentArchive = new ZipArchive(mCurrentArchiveStream, ZipArchiveMode.Update);
                return OperationResult.SimpleSuccess;
            }
            catch (Exception ex)
            {
                // A stream whose archive could not be read is closed, so no batch holds the file.
                mCurrentArchiveStream?.Dispose();
                mCurrentArchiveStream = null;
                return OperationResult.FromException(OperationResultCode.InternalError, ex);
            }
        }

        /// <summary>
        /// Safe to call with no batch open, because both disposals then do nothing and success is
        /// returned. The finally clears both fields even when disposal throws, so a failed end
        /// still leaves no batch in progress.
        /// </summary>
        public override OperationResult EndBatchOperation()
        {
            try
            {
                // The archive is disposed before its stream because disposing it writes the
                // central directory into that stream; the stream is closed even when that fails.
                try
                {
                    mCurrentArchive?.Dispose();
                }
                finally
                {
                    mCurrentArchiveStream?.Dispose();
                }
                return OperationResult.SimpleSuccess;
            }
            catch (Exception ex)
            {
                return OperationResult.FromException(OperationResultCode.InternalError, ex);
            }
            finally
            {
                mCurrentArchive = null;
                mCurrentArchiveStream = null;
            }
        }

        private bool IsBatchInProgress()
        {
            return mCurrentArchive != null;
        }

        /// <summary>
        /// Archive entries need no per-file checkout, so this returns success for any object.
        /// </summary>
        public override OperationResult OpenForEdit(ObjectBase obj)
        {
            return OperationResult.SimpleSuccess;
        }

        protected override OperationResult PersistObjectState(ObjectBase obj)
        {
            var builder = new OperationResultBuilder();
            // For an object path value "/Weapons/Sword" the entry name is
            // "Attributes/Weapons/Sword.txt"; read and delete build the same name.
            var entryPath = "Attributes" + obj.Path.Value + ".txt";
            var needEndBatch = false;

            if (!IsBatchInProgress())
            {
                needEndBatch = true;
                builder.Step(BeginBatchOperation);
                if (builder.AnyFailure)
                {
                    return builder.GetResult();
                }
            }

            var existingEntry = mCurrentArchive.GetEntry(entryPath);
            // A new entry replaces the old one instead of being written into it, so no tail of a
            // longer earlier text can survive.
            existingEntry?.Delete();

            // The writer is disposed here, before the batch ends, so its buffered text reaches the
            // entry before the archive writes it out.
            using (var entryStream = mCurrentArchive.CreateEntry(entryPath, CompressionLevel.Optimal).Open())
            using (var streamWriter = new StreamWriter(entryStream))
            {
                builder.Step(() => Serialize(obj, streamWriter));
            }

            // Only a batch opened by this call is closed; a batch the caller began stays open.
            if (needEndBatch)
            {
                builder.Step(EndBatchOperation, ignoreFailure: true);
            }

            return builder.GetResult();
        }

        protected override OperationResult ReadObjectState<T>(Path<AttributePathSystem> objPath, out T obj)
        {
            var builder = new OperationResultBuilder();
            var entryPath = "Attributes" + objPath.Value + ".txt";
            var needEndBatch = false;

            // The out value stays default when the archive, or the entry, is missing or cannot be
            // read.
            obj = default(T);
            if (!IsBatchInProgress())
            {
                needEndBatch = true;
                builder.Step(BeginBatchOperation);
                if (builder.AnyFailure)
                {
                    return builder.GetResult();
                }
            }

            var entry = mCurrentArchive.GetEntry(entryPath);
            // A local receives the value because a lambda cannot capture an out parameter.
            T newObj = default(T);
            if (entry != null)
            {
                using (var entryStream = entry.Open())
                using (var streamReader = new StreamReader(entryStream))
                {
                    builder.Step(() => Deserialize(out newObj, streamReader));
                }

                obj = newObj;
            }
            else
            {
                // A missing entry is recorded as a failed step rather than thrown, and obj stays
                // default.
                builder.Step(() => new OperationResult(OperationResultCode.InternalError, "Archive entry not found."));
            }

            if (needEndBatch)
            {
                builder.Step(EndBatchOperation, ignoreFailure: true);
            }

            return builder.GetResult();
        }

        protected override OperationResult DeleteObjectState(ObjectBase obj)
        {
            var builder = new OperationResultBuilder();
            var entryPath = "Attributes" + obj.Path.Value + ".txt";
            var needEndBatch = false;

            if (!IsBatchInProgress())
            {
                needEndBatch = true;
                builder.Step(BeginBatchOperation);
                if (builder.AnyFailure)
                {
                    return builder.GetResult();
                }
            }

            var entry = mCurrentArchive.GetEntry(entryPath);
            if (entry != null)
            {
                // Inside a caller's batch the removal reaches the file only when that batch ends.
                entry.Delete();
            }
            else
            {
                builder.Step(() => new OperationResult(OperationResultCode.InternalError, "Archive entry not found."));
            }

            if (needEndBatch)
            {
                builder.Step(EndBatchOperation, ignoreFailure: true);
            }

            return builder.GetResult();
        }

        private static void Serialize(object obj, StreamWriter streamWriter)
        {
            var jsonWriter = new LitJson.JsonWriter(streamWriter) { TypeHint = true, PrettyPrint = true };
            LitJson.JsonMapper.ToJson(obj, jsonWriter);
        }

        private static void Deserialize<T>(out T obj, StreamReader streamReader)
        {
            var jsonReader = new LitJson.JsonReader(streamReader) { IgnoreExtraKeys = true };
            obj = LitJson.JsonMapper.ToObject<T>(jsonReader);
        }
    }
}
