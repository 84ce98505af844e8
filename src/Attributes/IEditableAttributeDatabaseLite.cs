/*
 * Contract for an attribute database whose objects can also be changed. Each edit returns an
 * OperationResult, creation and cloning hand back the new object through an out parameter, and the
 * batch calls bracket a group of edits.
 */
using Carbon.Attributes;

namespace Carbon.Core.Pipeline.Attributes
{
    public interface IEditableAttributeDatabaseLite : IAttributeDatabase
    {
        OperationResult OpenForEdit(ObjectBase obj);
        OperationResult UpdateObject(ObjectBase obj);
        OperationResult CreateObject<T>(string name, out T newObject) where T : ObjectBase;
        OperationResult CloneObject<T>(T prototypeObject, string name, out T newObject) where T : ObjectBase;
        OperationResult CloneExternalObject<T>(T prototypeObject, string name, out T newObject) where T : ObjectBase;
        OperationResult DeleteObject(ObjectBase obj);
        OperationResult BeginBatchOperation();
        OperationResult EndBatchOperation();
    }
}
