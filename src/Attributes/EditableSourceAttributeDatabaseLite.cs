/*
 * Stores each attribute object as its own file in a source tree and, at construction, layers those
 * files over a base database in a DeltaAttributeDatabase and loads them. The source loader maps
 * object paths to host files. Opening for edit and deleting go through the injected IFileOps.
 * Persisting and reading call AttributeSerializer on the mapped host path.
 */
using Carbon.Attributes;
using JetBrains.Annotations;

namespace Carbon.Core.Pipeline.Attributes
{
    public class EditableSourceAttributeDatabaseLite : EditableAttributeDatabaseLiteBase
    {
        private readonly IFileOps mFileOps;
        private readonly SourceAttributeObjectLoader mSourceAttributeObjectLoader;

        public EditableSourceAttributeDatabaseLite([NotNull] Path<HostPathSystem> path, [NotNull] IAttributeDatabase baseAttributes, IFileOps fileOps)
        {
            mFileOps = fileOps;
            mSourceAttributeObjectLoader = new SourceAttributeObjectLoader(path.Value);
            mSourceAttributeObjectLoader.AddTypesFromAllLoadedAssemblies();

            mAttributeDatabase = new DeltaAttributeDatabase();
            mAttributeDatabase.SetupAutoLoad(baseAttributes, new[] { mSourceAttributeObjectLoader });
            mAttributeDatabase.Load();
        }

        public override OperationResult OpenForEdit(ObjectBase obj)
        {
            var path = GetHostPath(obj.Path);
            return mFileOps.OpenFileForEdit(path);
        }

        protected override OperationResult PersistObjectState(ObjectBase obj)
        {
            var builder = new OperationResultBuilder();

            // This uses the loader directly rather than GetHostPath, so overriding GetHostPath
            // changes open, read and delete but not where objects are written.
            var filePath = mSourceAttributeObjectLoader.GetObjectHostPath(obj.Path);
            builder.Step(() => AttributeSerializer.Serialize(obj, filePath.Value));

            return builder.GetResult();
        }

        protected override OperationResult ReadObjectState<T>(Path<AttributePathSystem> objPath, out T obj)
        {
            var builder = new OperationResultBuilder();

            var hostPath = GetHostPath(objPath);
            // A local receives the value because the lambda cannot capture the out parameter; obj
            // is default if the step fails before assigning.
            T newObj = default(T);
            // The result is cast through object so the code compiles for any T; a result not of
            // type T makes the cast throw.
            builder.Step(() => { newObj = (T)(object)AttributeSerializer.Deserialize(hostPath.Value); });
            obj = newObj;

            return builder.GetResult();
        }

        protected override OperationResult DeleteObjectState(ObjectBase obj)
        {
            var path = GetHostPath(obj.Path);
            return mFileOps.DeleteFile(path);
        }

        protected virtual Path<HostPathSystem> GetHostPath(Path<AttributePathSystem> attributePath)
        {
            return mSourceAttributeObjectLoader.GetObjectHostPath(attributePath);
        }
    }
}
