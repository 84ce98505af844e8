/*
 * Declares the editing side of an attribute database: mapping attribute paths to host paths,
 * creating, cloning, moving and removing objects and directories, tracking references between
 * objects, and announcing changes. Several edits come with a Can check that returns an
 * OperationResult instead of acting. EditableAttributeDatabase implements it and raises
 * ObjectChanged after adding, cloning, moving or removing an object.
 */
using System;
using System.Collections.Generic;
using Carbon.Attributes;

namespace Carbon.Core.Pipeline.Attributes
{
    using AbsolutePath = Path<HostPathSystem>;
    using AttributePath = Path<Carbon.Attributes.AttributePathSystem>;

    public interface IEditableAttributeDatabase : IAttributeDatabase
    {
        ICollection<AttributePath> Directories { get; }

        event ObjectChangedEventHandler ObjectChanged;
        
        AbsolutePath RootPath { get; }
        AbsolutePath GetDirectoryHostPath(AttributePath directory);
        AbsolutePath GetObjectHostPath(AttributePath objectPath);
        AbsolutePath GetObjectHostPath(ObjectBase obj);

        AttributePath GetTypeRoot(Type objType);

        AttributePath SplitTypeRoot(AttributePath path);

        Type GetPathType(AttributePath path);

        AttributePath GetObjectPath(ObjectBase obj);
        OperationResult ValidateObjectName(string name);
        OperationResult ValidateComponent(string component);

        /// <summary>
        /// The shown implementation appends the first number from zero that has no .yaml or .asset
        /// file there; with item0.yaml present, item gives item1.
        /// </summary>
        AttributePath ConstructUnusedPath(AttributePath objectDirectory, string objName, string tag = "");

        OperationResult CreateObject(Type objType, AttributePath objectDirectory, string name, out ObjectBase newObject);
        OperationResult CreateObject<T>(AttributePath objectDirectory, string name, out T newObject) where T : ObjectBase;

        /// <summary>
        /// The shown implementation treats this argument as the clone's full path and places the
        /// clone in that path's parent.
        /// </summary>
        OperationResult CloneObject(ObjectBase obj, AttributePath newObjectDirectory, out ObjectBase newObject);
        OperationResult CloneObject<T>(T obj, AttributePath newObjectDirectory, out T newObject) where T : ObjectBase;

        OperationResult OpenForEdit(ObjectBase obj);
        OperationResult WriteModifiedObject(ObjectBase obj);
        OperationResult MoveObject(ObjectBase obj, AttributePath newObjectPath);

        OperationResult RemoveObject(ObjectBase obj);

        OperationResult CanOpenForEdit(ObjectBase obj);
        OperationResult CanWriteModifiedObject(ObjectBase obj);
        OperationResult CanMoveObject(ObjectBase obj, AttributePath newObjectPath);
        
        ICollection<ObjectBase> ListDirectory(AttributePath directory, bool recursive = false);
        OperationResult CreateDirectory(AttributePath directory);
        OperationResult MoveDirectory(AttributePath directory, AttributePath newDirectory);
        OperationResult RemoveDirectory(AttributePath directory);
        OperationResult CanCreateDirectory(AttributePath directory);
        OperationResult CanMoveDirectory(AttributePath directory, AttributePath newDirectory);
        OperationResult CanRemoveDirectory(AttributePath directory);

        /// <summary>
        /// For a loaded target the count skips the target itself and entries of zero; otherwise it
        /// is every recorded referencer.
        /// </summary>
        int GetReferencerCount(Suid id);
        ICollection<ObjectBase> GetReferencers(ObjectBase obj);
        
        /// <summary>
        /// Reference counts are updated while whichRef still holds its old value, then the value is
        /// replaced.
        /// </summary>
        void ChangeReference(ObjectBase host, Reference whichRef, Suid newReferenceID);

        void NotifyObjectModified(ObjectBase obj);

        void Close();
    }
}
