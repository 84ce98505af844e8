using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Carbon.Attributes;

namespace Carbon.Core.Pipeline.Attributes
{
    using AbsolutePath = Path<HostPathSystem>;
    using AttributePath = Path<Carbon.Attributes.AttributePathSystem>;

    /// <summary>
    /// An implementation of IEditableAttributeDatabase.
    /// </summary>
    public partial class EditableAttributeDatabase : IEditableAttributeDatabase, IDisposable
    {
        /// <summary>
        /// The type of object references.
        /// </summary>
        private static readonly Type kReferenceType = typeof(Reference);

        /// <summary>
        /// The wrapped AttributeDatabase.
        /// </summary>
        private SourceAttributeDatabase mAttributeDatabase;
        
        /// <summary>
        /// Keeps track of references to each object in the database.
        /// </summary>
        private Dictionary<Suid, Dictionary<Suid, int>> mReferencesList = new Dictionary<Suid, Dictionary<Suid, int>>();
        
        /// <summary>
        /// The config of this attribute set.
        /// </summary>
        private IAttributeSourceConfig mConfig;
        
        /// <summary>
        /// Stores a list of all registered directories in this attribute set.
        /// </summary>
        private SortedDictionary<AttributePath, List<ObjectBase>> mDirectoryIndex = new SortedDictionary<AttributePath, List<ObjectBase>>();

        /// <summary>
        /// Gets the attribute serializer associated with the attached attribute database.
        /// </summary>
        public AttributeSerializer Serializer
        {
            get { return mAttributeDatabase.Serializer; }
        }

        /// <summary>
        /// This object table's root path.
        /// </summary>
        public AbsolutePath RootPath
        {
            get { return mAttributeDatabase.RootPath; }
        }

        /// <summary>
        /// The list of attribute types known to this object table.
        /// </summary>
        public IEnumerable<Type> Types
        {
            get { return mAttributeDatabase.Types; }
        }

        /// <summary>
        /// Called whenver there is an object change.
        /// </summary>
        public event ObjectChangedEventHandler ObjectChanged;

        /// <summary>
        /// Clones an object and sets up the changes.
        /// </summary>
        /// <param name="obj">The object to clone.</param>
        /// <param name="newObjectPath">The name and path of the new object.</param>
        /// <param name="newObject">The new object on success.</param>
        /// <returns>The operation result.</returns>
        public OperationResult CloneObject(ObjectBase obj, AttributePath newObjectPath, out ObjectBase newObject)
        {
            // Bind all these things
            AttributePath objPath = GetObjectPath(obj);
            // The clone's files are written through a delayed wrapper so nothing reaches disk
            // until ExecuteDeferred, and Rollback can discard every staged write together.
            IFileOps fileOps = mConfig.Project.FileOps;
            // The source host path is resolved only when the object is listed in its parent's
            // directory index; otherwise, as when that directory is not indexed, it stays empty,
            // and the per-attribute file checks below look under an empty prefix.
            AbsolutePath objHostPath = mDirectoryIndex.TryGetValue(objPath.GetParent(), out var siblings) && siblings.Contains(obj) ? GetObjectHostPath(obj) : AbsolutePath.Empty;
            Type objType = obj.GetType();
            AttributePath objectDirectory = newObjectPath.GetParent();
            // The ID is derived from the root-relative host path of the destination directory plus
            // the source object's name and lowercased type name.
            Suid suid = Suid.Create(RootPath.Relativize(GetObjectHostPath(objectDirectory) + obj.Name + "." + objType.Name.ToLower()));
            
            // Suid lookup
            while (GetObject(suid) != null)
            {
                // The second argument asks Suid.Create for a fresh variant of the same path; the
                // loop continues until no loaded object already holds the ID.
                suid = Suid.Create(RootPath.Relativize(GetObjectHostPath(objectDirectory) + obj.Name + "." + objType.Name.ToLower()), true);
            }

            string filePath = RootPath + Resolve(AbsolutePath.Parse(ResolvePath(newObjectPath, true), PathStyle.Unix), PathStyle.Windows);

            // Check files
            if(File.Exists(filePath + ".yaml"))
            {
                // The out value is cleared before failing, so callers never receive a half-built
                // object.
                newObject = null;
                return new OperationResult(ActionId, false, "There is already an object at that path.");
            }
            
            // The actual clone
            newObject = MakeObject(objType, suid);
            newObject.Name = obj.Name;
            // Only non-null source overrides are copied; Parent is set after the copy, so the clone
            // sits in its new directory, and Name and ID are assigned explicitly around it.
            newObject.Overrides.CopyAllNonNull(obj.Overrides);
            newObject.Overrides.Parent = newObjectPath.GetParent();
            newObject.ID = suid;
            
            // Record the operations
            var deferred = fileOps.Delayed();
            try
            {
                deferred.WriteFile(mAttributeDatabase.Serializer.Serialize(newObject), filePath + TypeExtensions.PrimaryAttribExt);
                // Each attribute file is staged separately. Shared components and attributes with
                // no file of their own are skipped, since there is nothing per-object to copy.
                foreach (Type t in obj.attrib.Keys)
                {
                    object originalAttrib = obj.attrib[t];
                    if (mAttributeDatabase.GetComponentDataType(t) == ComponentDataType.Shared)
                        continue;
                    if (!File.Exists(objHostPath + ResolvePath("." + t.Name.ToLower() + ".yaml", false)))
                        continue;
                    if (mAttributeDatabase.Serializer.Store == AttributeSerializer.StorageMode.AllTextAssets)
                    {
                        // In all-text storage the attribute file is copied verbatim. Otherwise it
                        // is rebuilt below as a binary attribute object.
                        deferred.WriteFile(File.ReadAllText(objHostPath + ResolvePath("." + t.Name.ToLower() + ".yaml", false)), filePath + ResolvePath("." + t.Name.ToLower() + ".yaml", false));
                        continue;
                    }
                    AttributeSerializer.AttributeObject attribObj =
                        new AttributeSerializer.AttributeObject
                        {
                            Guid = suid, Type = t.Name,
                            Formatting = AttributeSerializer.SerializationStyle.Binary,
                        };
                    // This assumes every non-shared attribute in the other storage modes is a
                    // BinaryAttribute. Any other type throws here, and the catch rolls back all
                    // staged writes.
                    attribObj.BinaryContent = ((BinaryAttribute)Convert.ChangeType(originalAttrib, t)).GetBytes();
                    deferred.WriteFile(mAttributeDatabase.Serializer.SerializeAttributeObject(attribObj), filePath + ResolvePath("." + t.Name.ToLower() + ".yaml", false));
                }
                
                // The Add event is raised only after the staged writes have executed, so listeners
                // do not hear of a clone whose files failed to write.
                deferred.ExecuteDeferred(new OperationResult(ActionId, true));
                if (ObjectChanged != null)
                {
                    ObjectChanged(this, new ObjectChangedEventArgs()
                    {
                        Action = ObjectChangedAction.Add,
                        Database = this,
                        NewPath = newObjectPath,
                        Object = newObject,
                    });
                }

                return new OperationResult(ActionId, true, "", newObject, null);
            }
            catch (Exception e)
            {
                deferred.Rollback();
                return new OperationResult(ActionId, false, e.Message, null, e);
            }
        }

        /// <summary>
        /// The object type must have a public constructor taking a Suid. If the created instance is
        /// not an ObjectBase, null is returned instead of throwing.
        /// </summary>
        private static ObjectBase MakeObject(Type objectType, Suid suid)
        {
            return Activator.CreateInstance(objectType, suid) as ObjectBase;
        }

        /// <summary>
        /// Returns an array whose element type is taken from a property typed either as an array or
        /// as a generic with exactly one type argument. Single() throws on any other shape.
        /// </summary>
        private static Array CreateTypedReferenceArray(PropertyInfo property, int length = 0)
        {
            var propType = property.PropertyType;
            var elementType = propType.IsArray ? propType.GetElementType() : propType.GenericTypeArguments.Single();
            return Array.CreateInstance(elementType, length);
        }

        /// <summary>
        /// Creates a new object.
        /// </summary>
        /// <param name="objType">The type of the object.</param>
        /// <param name="objectDirectory">The directory in which to create the object.</param>
        /// <param name="name">The name of the object.</param>
        /// <param name="newObject">The object on success.</param>
        /// <returns>The operation result.</returns>
        public OperationResult CreateObject(Type objType, AttributePath objectDirectory, string name, out ObjectBase newObject)
        {
            // The placeholder instance with a null ID ensures the out parameter is set even when
            // name validation fails.
            newObject = MakeObject(objType, Suid.Null);
            
            var validateResult = ValidateObjectName(name);
            if(validateResult.IsFailure)
                return validateResult;

            // Generate the guid
            AbsolutePath unresolvedRoot = GetDirectoryHostPath(objectDirectory);
            AbsolutePath objHostPath = ResolvePath(unresolvedRoot, true);
            // The ID comes from the resolved host path of the directory joined with the name and
            // lowercased type, and is regenerated until it is unused.
            Suid suid = Suid.Create(RootPath.Relativize(objHostPath + name + "." + objType.Name.ToLower()));
            while (GetObject(suid) != null)
            {
                suid = Suid.Create(RootPath.Relativize(objHostPath + name + "." + objType.Name.ToLower()), true);
            }

            // Create the object
            newObject = MakeObject(objType, suid);
            newObject.Name = name;
            newObject.Overrides.Parent = objectDirectory;
            newObject.ID = suid;

            // Record the add
            if (ObjectChanged != null)
            {
                ObjectChanged(this, new ObjectChangedEventArgs()
                {
                    Action = ObjectChangedAction.Add,
                    Database = this,
                    NewPath = objectDirectory.Combine(name),
                    Object = newObject,
                });
            }
            return new OperationResult(ActionId, true);
        }

        /// <summary>
        /// Creates a new object of the target type at the config-determined default location with the specified name.
        /// </summary>
        /// <typeparam name="T">The type of the object.</typeparam>
        /// <param name="objectDirectory">The directory in which to create the new object.</param>
        /// <param name="name">The name of the object.</param>
        /// <param name="newObject">The object on success.</param>
        /// <returns>The operation result.</returns>
        public OperationResult CreateObject<T>(AttributePath objectDirectory, string name, out T newObject) where T : ObjectBase
        {
            // If the created object is not a T, newObject is null even though the result may
            // report success.
            var ret = CreateObject(typeof (T), objectDirectory, name, out var @new);
            newObject = @new as T;
            return ret;
        }

        /// <summary>
        /// Clones an object.
        /// </summary>
        /// <typeparam name="T">The type of the object.</typeparam>
        /// <param name="obj">The object to clone.</param>
        /// <param name="newObjectPath">The name and path of the new object.</param>
        /// <param name="newObject">The new object on success.</param>
        /// <returns>The operation result.</returns>
        public OperationResult CloneObject<T>(T obj, AttributePath newObjectPath, out T newObject) where T : ObjectBase
        {
            var ret = CloneObject(obj, newObjectPath, out var newObj);
            newObject = newObj as T;
            return ret;
        }

        /// <summary>
        /// Opens an object for editing.
        /// </summary>
        /// <param name="obj">The target object.</param>
        /// <returns>The operation result.</returns>
        public OperationResult OpenForEdit(ObjectBase obj)
        {
            return new OperationResult(ActionId, true);
        }

        /// <summary>
        /// Moves an object from one directory to another.
        /// </summary>
        /// <param name="obj">The object to move.</param>
        /// <param name="newObjectPath">The new path of the object.</param>
        /// <returns>The operation result.</returns>
        public OperationResult MoveObject(ObjectBase obj, AttributePath newObjectPath)
        {
            AttributePath originPath = GetObjectPath(obj);
            Type objectType = obj.GetType();
            // This path is built from the type's root, so origin and destination must both lie
            // under the same type root.
            string filePath = RootPath + Resolve(AbsolutePath.Parse(ResolvePath(objectType, true), PathStyle.Unix), PathStyle.Windows);

            IFileOps hostOps = mConfig.Project.FileOps;
            IFileOps fileOps = hostOps.Delayed();
            bool moved = false;
            try
            {
                // The primary and binary files are always staged for moving; per-attribute files
                // are moved only when they exist and are not shared.
                fileOps.MoveFile(filePath + ResolvePath(EscapePath(originPath) + TypeExtensions.PrimaryAttribExt, false),
                    filePath + ResolvePath(EscapePath(newObjectPath) + TypeExtensions.PrimaryAttribExt, false));
                fileOps.MoveFile(filePath + ResolvePath(EscapePath(originPath) + BinaryAttribute.BinAttribExt, false),
                    filePath + ResolvePath(EscapePath(newObjectPath) + BinaryAttribute.BinAttribExt, false));
                foreach(Type t in obj.attrib.Keys)
                {
                    if(mAttributeDatabase.GetComponentDataType(t) == ComponentDataType.Shared || !File.Exists(filePath + ResolvePath(EscapePath(originPath) + "." + t.Name.ToLower() + ".yaml", false)))
                        continue;
                    
                    fileOps.MoveFile(filePath + ResolveObjectPath(originPath, "."+t.Name.ToLower() + ".yaml", false),
                        filePath + ResolveObjectPath(newObjectPath, "." + t.Name.ToLower() + ".yaml", false));
                }
                
                moved = true;
                return new OperationResult(ActionId, true);
            }
            catch(Exception e)
            {
                // Rollback runs first, and ExecuteDeferred in the finally block still runs
                // afterwards. The Move event fires only when every move was staged.
                fileOps.Rollback();
                return new OperationResult(ActionId, false, e.Message, null, e);
            } finally
            {
                fileOps.ExecuteDeferred(new OperationResult(ActionId, true));
                if (moved && ObjectChanged != null)
                {
                    ObjectChanged(this, new ObjectChangedEventArgs()
                    {
                        Action = ObjectChangedAction.Move,
                        Database = this,
                        NewPath = newObjectPath,
                        OldPath = originPath,
                        Object = obj,
                    });
                }
            }
        }

        /// <summary>
        /// Removes an object.
        /// </summary>
        /// <param name="obj">The object to remove.</param>
        /// <returns>The operation result.</returns>
        public OperationResult RemoveObject(ObjectBase obj)
        {
            AttributePath objPath = GetObjectPath(obj);
            Type objectType = obj.GetType();
            string filePath = RootPath + Resolve(AbsolutePath.Parse(ResolvePath(objectType, true), PathStyle.Unix), PathStyle.Windows);

            IFileOps hostOps = mConfig.Project.FileOps;
            IFileOps fileOps = hostOps.Delayed();
            try
            {
                // The extra .asset, meta and binary-attribute cleanup runs only when the
                // serializer format is Unknown.
                if(Serializer.Format == AttributeSerializer.SerializationStyle.Unknown)
                {
                    fileOps.DeleteFile(filePath + ResolvePath(EscapePath(objPath) + ".asset", false));
                    fileOps.DeleteFile(filePath + ResolvePath(EscapePath(objPath) + ".asset" +
                        AttributeDatabase.UnityMetaSubExt, false));
                    fileOps.DeleteFile(filePath + ResolvePath(EscapePath(objPath) + BinaryAttribute.BinAttribExt, false));
                    YamlAttributeObject attribData;
                    if(Serializer.TryLoad(RootPath, filePath + ResolvePath(EscapePath(objPath) + ".asset", false), out attribData))
                    {
                        // The indexer throws if the loaded asset has no attribute entry named
                        // after the object's type; the catch then rolls back all staged deletes.
                        Carbon.Attributes.AttributeSerializer.AttributeInfo entry = attribData.Attributes[objectType.Name];
                        switch (entry.Format)
                        {
                            case AttributeSerializer.SerializationStyle.Binary:
                                fileOps.DeleteFile(AbsolutePath.Parse(filePath + "/" + entry.Path,PathStyle.Windows)); 
                                break;
                            case AttributeSerializer.SerializationStyle.Text:
                            {
                                var type = mAttributeDatabase.GetAttributeType(entry.Type);
                                // If the stored type name no longer resolves, the raw entry path
                                // is used as the file suffix instead.
                                var attribName = type == null ? entry.Path : type.Name.ToLower() + ".yaml";

                                fileOps.DeleteFile(filePath + ResolveObjectPath(objPath, "." + attribName, false));
                                break;
                            }
                        }
                    }
                    fileOps.DeleteFile(filePath + ResolvePath(EscapePath(objPath) + TypeExtensions.MetaFileSuffix, false));
                }

                fileOps.DeleteFile(filePath + ResolvePath(EscapePath(objPath) + TypeExtensions.PrimaryAttribExt, false));
                fileOps.DeleteFile(filePath + ResolvePath(EscapePath(objPath) + BinaryAttribute.BinAttribExt, false));
                foreach(Type t in obj.attrib.Keys)
                {
                    if(mAttributeDatabase.GetComponentDataType(t) == ComponentDataType.Shared || !File.Exists(filePath + ResolvePath(EscapePath(objPath) + "." + t.Name.ToLower() + ".yaml", false)))
                        continue;
                    if (mAttributeDatabase.Serializer.Store == AttributeSerializer.StorageMode.AllTextAssets)
                    {
                        // The shared-type and file-existence checks here repeat the guard above,
                        // so in this branch the file is always deleted.
                        if (mAttributeDatabase.GetComponentDataType(t) == ComponentDataType.Shared) continue;
                        if(File.Exists(filePath + ResolvePath(EscapePath(objPath) + "." + t.Name.ToLower() + ".yaml", false))) fileOps.DeleteFile(filePath + ResolvePath(EscapePath(objPath) + "." + t.Name.ToLower() + ".yaml", false));
                        continue;
                    }
                    // In other storage modes the attribute object is loaded manually to find its
                    // separate binary and text file paths, and both are staged for deletion.
                    AttributeSerializer.AttributeObject obj2 = mAttributeDatabase.Serializer.LoadAttributeObject(filePath + ResolvePath(EscapePath(objPath) + ".asset", false), mAttributeDatabase.Serializer.Format | AttributeSerializer.SerializationStyle.ManualLoad);
                    fileOps.DeleteFile(obj2.GetBinFilePath(mAttributeDatabase.Serializer));
                    fileOps.DeleteFile(obj2.GetTextFilePath(mAttributeDatabase.Serializer));
                }

                // The index entry is removed before the Remove event is raised, so listeners
                // already see the directory without the object.
                RemoveObjectFromIndex(obj);
                if (ObjectChanged != null)
                {
                    ObjectChanged(this, new ObjectChangedEventArgs()
                    {
                        Action = ObjectChangedAction.Remove,
                        Database = this,
                        OldPath = objPath,
                        Object = obj,
                    });
                }
                return new OperationResult(ActionId, true);
            }   
            catch (Exception e)
            {
                fileOps.Rollback();
                return new OperationResult(ActionId, false, e.Message, null, e);
            } finally
            {
                fileOps.ExecuteDeferred(new OperationResult(ActionId, true));
            }
        }

        /// <summary>
        /// Checks to see if the Suid in a reference-property is set to this object, and if so, clears it.
        /// </summary>
        /// <param name="host">The object to check references.</param>
        /// <param name="idToClear">The ID to check for and clear for in host.</param>
        private void ClearReference(ObjectBase host, Suid idToClear)
        {
            // The visitor returns true when it cleared a matching reference and false when it left
            // the value alone.
            AttributeAccess.InstanceVisitor visitor = (value, type, obj) =>
            {
                if(value is EditableReference<Suid> && ((EditableReference<Suid>)value).Value == idToClear)
                {
                    ((EditableReference<Suid>)value).Value = Suid.Null;
                    return true;
                }
                return false;
            };
            AttributeAccess.VisitObject(host, visitor);
        }

        /// <summary>
        /// Checks if an object can be opened for edit.
        /// </summary>
        /// <param name="obj">The target object.</param>
        /// <returns>An operation result. OperationResult.Success is true if this object can be opened for edit.</returns>
        public OperationResult CanOpenForEdit(ObjectBase obj)
        {
            return new OperationResult(ActionId, true);
        }

        /// <summary>
        /// Checks if an object can be moved.
        /// </summary>
        /// <param name="obj">The object to move.</param>
        /// <param name="newObjectPath">The new path of the object.</param>
        /// <returns>An operation result. OperationResult.Success is true if this object can be moved.</returns>
        public OperationResult CanMoveObject(ObjectBase obj, AttributePath newObjectPath)
        {
            // Unlike the other path helpers, this uses the type's root-path attribute directly as
            // the host base for the object.
            string filePath = RootPath + Resolve(obj.GetType().GetRootPathAttribute().Value, PathStyle.Windows);

            AttributePath start = GetObjectPath(obj), end = newObjectPath;
            if (!File.Exists(filePath + ResolvePath(EscapePath(start) + TypeExtensions.PrimaryAttribExt, false)))
                return new OperationResult(ActionId, false, "Origin object " + RootPath.MakeRelativeTo(filePath + ResolvePath(EscapePath(start) + TypeExtensions.PrimaryAttribExt, false)) + " not found.");
            var endObjName = filePath + ResolvePath(EscapePath(end) + TypeExtensions.PrimaryAttribExt, false);
            if(File.Exists(endObjName))
                return new OperationResult(ActionId, false, "Destination object " + RootPath.MakeRelativeTo(endObjName) + " already found.");
            return new OperationResult(ActionId, true);
        }

        /// <summary>
        /// Checks to make sure a path is not already used by a directory or file, and lists the problems if this is the case.
        /// </summary>
        /// <param name="directory">The path to check.</param>
        /// <param name="operation">The operation being performed, used in error messages.</param>
        /// <returns>An OperationResult representing the problems with this directory/file.</returns>
        private OperationResult CanAlterDirectoryIsFile(AttributePath directory, string operation)
        {
            // A directory counts as occupied by a file when a meta-suffixed file with its resolved
            // host path exists.
            string filePath = RootPath + Resolve(AbsolutePath.Parse(ResolvePath(directory, true), PathStyle.Unix), PathStyle.Windows) + TypeExtensions.MetaFileSuffix;
            if (File.Exists(filePath))
                return new OperationResult(ActionId, false, "Cannot " + operation + " path " + directory +
                                                           ": it is currently a file. Try deleting or moving the file.");
            return new OperationResult(ActionId, true);
        }

        /// <summary>
        /// Returns true if a path can be altered normally, and false if it shouldn't be edited (for file system usage).
        /// </summary>
        /// <param name="directory">The path to check.</param>
        /// <param name="operation">The operation being performed, used in error messages.</param>
        /// <returns>An OperationResult representing the problems with this directory/file.</returns>
        private OperationResult CanAlterIsNonTypeRoot(AttributePath directory, string operation)
        {
            string filePath = RootPath + Resolve(AbsolutePath.Parse(ResolvePath(directory, true), PathStyle.Unix), PathStyle.Windows);
            // The check fails only if the host directory exists, no references are tracked at all,
            // and the directory name does not resolve to a known attribute type. An unresolved
            // name falls back to BadType.
            if (Directory.Exists(filePath) && mReferencesList.Count == 0 && !mAttributeDatabase.AllTypes.Contains(mConfig.Project.UnityProject.TryGetTypeByName(directory.Name) ?? AttributeDatabase.BadType))
                return new OperationResult(ActionId, false,
                    "Cannot " + operation + " path, " + directory +
                    ": it is used by the filesystem and might be used by some referencers." + " Try moving what uses this directory and attempting to " + operation + " again.");
            return new OperationResult(ActionId, true);
        }
        
        /// <summary>
        /// Returns true if a path can be altered normally, and false if it shouldn't be edited.
        /// </summary>
        private OperationResult CanAlterFileIsDirectory(AttributePath file, string operation)
        {
            string filePath = RootPath + Resolve(AbsolutePath.Parse(ResolvePath(file, true), PathStyle.Unix), PathStyle.Windows);
            if (Directory.Exists(filePath))
                return new OperationResult(ActionId, false,
                    "Cannot " + operation + " file, " + file +
                    ": it is currently a directory. Try deleting or moving the directory.");
            return new OperationResult(ActionId, true);
        }
        
        /// <summary>
        /// Returns true if a path can be altered normally, and false if it shouldn't be edited.
        /// </summary>
        private OperationResult CanCreateFileAlreadyExists(AttributePath file, string operation)
        {
            string filePath = RootPath + Resolve(AbsolutePath.Parse(ResolvePath(file, true), PathStyle.Unix), PathStyle.Windows);
            if (File.Exists(filePath))
                return new OperationResult(ActionId, false,
                    "Cannot " + operation + " file, " + file +
                    ": it already is an asset with this path. Try overwriting this file.");
            return new OperationResult(ActionId, true);
        }

        /// <inheritdoc />
        public void NotifyObjectModified(ObjectBase obj)
        {
            var oldModificationTimestamp = obj.ModificationTimestamp;
            // The timestamp is read from disk and compared with the one held on the object; only a
            // difference clears the cached attributes.
            var newModificationTimestamp =
                mConfig.Project.FileOps.GetModificationTimestamp(GetObjectHostPath(obj));

            // If the modification timestamp has changed, we might have stale data in the cache - clear it.
            if (oldModificationTimestamp != newModificationTimestamp)
            {
                // Only the in-memory attribute cache is cleared. The object stays registered and
                // indexed.
                obj.attrib.Clear();
            }
        }

        /// <summary>
        /// Changes a reference to point to a new object.
        /// </summary>
        /// <param name="host">The object containing the reference.</param>
        /// <param name="whichRef">The reference to change.</param>
        /// <param name="newReferenceID">The Suid of the object to point to.</param>
        public void ChangeReference(ObjectBase host, Reference whichRef, Suid newReferenceID)
        {
            // The count must be updated before the reference value is overwritten, because the old
            // target is read from whichRef.Value.
            RegisterReferenceChange(whichRef.Value, newReferenceID, host.ID);
            whichRef.Value = newReferenceID;
        }

        /// <summary>
        /// (Un)marks an object as having a reference to another.
        /// </summary>
        /// <param name="oldRef">The suid of the object to check for old references.</param>
        /// <param name="newRef">The suid of the object to check for new references.</param>
        /// <param name="host">The suid of the object to check for references to the oldRef and newRef objects.</param>
        private void RegisterReferenceChange(Suid oldRef, Suid newRef, Suid host)
        {
            if(mReferencesList.ContainsKey(oldRef))
            {
                // A count of 1 removes the host entry, and an emptied target entry is removed too,
                // so the table never holds zero counts from this path. Higher counts are
                // decremented by 1.
                if(mReferencesList[oldRef].ContainsKey(host) && mReferencesList[oldRef][host] == 1)
                {
                    mReferencesList[oldRef].Remove(host);
                    if(mReferencesList[oldRef].Count == 0)
                        mReferencesList.Remove(oldRef);
                } else if(mReferencesList[oldRef].ContainsKey(host))
                    mReferencesList[oldRef][host] -= 1;
            }
            // Unlike RegisterReferenceHelper, a Null newRef is counted here as well.
            if(!mReferencesList.ContainsKey(newRef)) mReferencesList.Add(newRef, new Dictionary<Suid,int>());
            if(!mReferencesList[newRef].ContainsKey(host)) mReferencesList[newRef].Add(host, 1);
            else mReferencesList[newRef][host] += 1;
        }

        /// <inheritdoc />
        public IEnumerable<Exception> AddTypesFromAllLoadedAssemblies()
        {
            return mAttributeDatabase.AddTypesFromAllLoadedAssemblies();
        }

        /// <summary>
        /// Loads all objects from YAML files and text asset files.
        /// </summary>
        public ICollection<AttributeLoadFailure> LoadObjects(bool postprocessAttributes)
        {
            var fails = mAttributeDatabase.LoadObjects(postprocessAttributes);
            // The index is built after loading so each object's parent path and references are
            // recorded. Calling this twice adds every object a second time.
            IndexLoadedObjects();
            return fails;
        }

        /// <summary>
        /// Indexes the loaded objects so that it is known where each object is within the folders.
        /// </summary>
        private void IndexLoadedObjects()
        {
            foreach(ObjectBase iter in GetAll())
            {
                AddObjectToIndex(iter);
            }
        }
        
        /// <summary>
        /// Adds an object to its parent's index.
        /// </summary>
        /// <param name="obj">The object to add to the directory's map.</param>
        internal void AddObjectToIndex(ObjectBase obj)
        {
            AttributePath objPath = GetObjectPath(obj);
            AttributePath parentPath = objPath.GetParent();
            // A missing parent directory gets an empty list on first use. Duplicate adds of the
            // same object are not prevented.
            if(!mDirectoryIndex.ContainsKey(parentPath))
                mDirectoryIndex.Add(parentPath, new List<ObjectBase>());
            mDirectoryIndex[parentPath].Add(obj);

            // Connect the objects to each other for references.
            RegisterReferences(obj, obj.GetType(), obj);
        }
        
        /// <summary>
        /// Fills in mReferencesList for the references held by obj.
        /// </summary>
        /// <param name="obj">The value to look for references in.</param>
        private void RegisterReferences(object obj, Type type, ObjectBase entry)
        {
            // Values that are not IEditableValueType contribute no references. Nested value types
            // are walked recursively, but every reference is counted against the top-level entry.
            IEditableValueType target = obj as IEditableValueType;
            if(target == null) return;
            for(int i = 0; i < target.Count; i++)
            {
                var iter = target[i];
                if(iter is Reference)
                {
                    RegisterReferenceHelper((Reference)iter, ((Reference)iter).Target, entry);
                }
                else if(iter is EditableArray<Reference>)
                {
                    EditableArray<Reference> arr = iter as EditableArray<Reference>;
                    foreach (var item in arr)
                    {
                        RegisterReferenceHelper(item, ((Reference)item).Target, entry);
                    }
                }
                else
                {
                    IEditableValueType recursiveType = iter as IEditableValueType;
                    if(recursiveType != null)
                        RegisterReferences(recursiveType, iter.GetType(), entry);
                }
            }
        }
        
        /// <summary>
        /// Registers a reference suid to an entry in mReferencesList.
        /// </summary>
        /// <param name="reference">The attribute in which the reference is discovered</param>
        /// <param name="suid">The reference suid</param>
        /// <param name="obj">The referencing object</param>
        private void RegisterReferenceHelper(Reference reference, Suid suid, ObjectBase obj)
        {
            // Null IDs are never recorded, so cleared references do not appear in the table.
            if(suid == Suid.Null) return;
            if(!mReferencesList.ContainsKey(suid))
                mReferencesList.Add(suid, new Dictionary<Suid,int>());
            if(!mReferencesList[suid].ContainsKey(obj.ID))
                mReferencesList[suid].Add(obj.ID, 0);
            mReferencesList[suid][obj.ID] += 1;
        }

        /// <summary>
        /// Returns a collection of loaded objects.
        /// </summary>
        /// <returns>An IEnumerable containing loaded objects.</returns>
        public IEnumerable<ObjectBase> GetAll()
        {
            return mAttributeDatabase.GetAll();
        }

        /// <summary>
        /// Returns a collection of loaded objects.
        /// </summary>
        /// <param name="ofType">The type of object to get.</param>
        /// <param name="includeInheritedTypes">Whether or not to include subtypes of the given type.</param>
        /// <returns>An IEnumerable containing loaded objects.</returns>
        public IEnumerable<ObjectBase> GetAll(Type ofType, bool includeInheritedTypes = false)
        {
            return mAttributeDatabase.GetAll().Where(entry => includeInheritedTypes ? ofType.IsInstanceOfType(entry) : entry.GetType() == ofType);
        }

        /// <summary>
        /// Returns a collection of loaded objects.
        /// </summary>
        /// <typeparam name="T">The type of object to get.</typeparam>
        /// <param name="includeInheritedTypes">Whether or not to include subtypes of the given type.</param>
        /// <returns>An IEnumerable containing loaded objects.</returns>
        public IEnumerable<T> GetAll<T>(bool includeInheritedTypes = false) where T : ObjectBase
        {
            return mAttributeDatabase.GetAll().Where(entry => includeInheritedTypes ? entry is T : entry.GetType() == typeof(T)).Cast<T>();
        }
        
        /// <summary>
        /// Returns a collection of loaded objects, sorted by name.
        /// </summary>
        /// <typeparam name="T">The type of object to get.</typeparam>
        /// <returns>An IEnumerable containing loaded objects.</returns>
        public IEnumerable<T> GetAllStableOrder<T>(bool includeInheritedTypes = false) where T : ObjectBase
        {
            return mAttributeDatabase.GetAll().Where(entry =>
                includeInheritedTypes
                    ? entry is T
                    : entry.GetType() ==
                      typeof(T)).Cast<T>().OrderBy(entry =>
                (GetObjectPath(entry).ToString() + entry.ToString().Substring(entry.ToString().IndexOf('(') + 1,
                     entry.ToString().Length - entry.ToString().IndexOf('(') - 2)).GetHashCode());
        }

        /// <summary>
        /// Returns a collection of loaded objects, sorted by name.
        /// </summary>
        public IEnumerable<ObjectBase> GetAllStableOrder()
        {
            // The order follows string hash codes, not names. .NET Framework string hashes are
            // stable only within one runtime configuration.
            return GetAll().OrderBy(entry => entry.ToString().GetHashCode());
        }
        
        /// <summary>
        /// Returns a collection of loaded objects, sorted by name.
        /// </summary>
        public IEnumerable<ObjectBase> GetAllStableOrder(Type ofType, bool includeInheritedTypes = false)
        {
            return GetAll(ofType, includeInheritedTypes).OrderBy(entry => (GetObjectPath(entry).ToString() + entry.ToString().Substring(entry.ToString().IndexOf('(') + 1, entry.ToString().Length - entry.ToString().IndexOf('(') - 2)).GetHashCode());
        }

        /// <summary>
        /// Returns the object corresponding to the supplied name.
        /// </summary>
        /// <param name="name">The name of the object.</param>
        /// <returns>A reference to the object with the supplied name, or null if it does not exist.</returns>
        public ObjectBase GetObject(string name)
        {
            // Returns the first match in store order when several objects share a name.
            return mAttributeDatabase.GetAll().FirstOrDefault(i => i.Name == name);
        }

        /// <summary>
        /// Returns the object corresponding to the supplied name and typearg.
        /// </summary>
        /// <typeparam name="T">The type to search for.</typeparam>
        /// <param name="name">The name of the object.</param>
        /// <returns>A reference to the object with the supplied name, or null if it does not exist.</returns>
        public T GetObject<T>(string name) where T : ObjectBase
        {
            // The type must match T exactly; subclasses of T are not returned.
            return mAttributeDatabase.GetAll().FirstOrDefault(i => i.Name == name && i.GetType().Equals(typeof(T))) as T;
        }
        
        /// <summary>
        /// Returns the object corresponding to the supplied suid.
        /// </summary>
        /// <param name="objID">The Suid of the object.</param>
        /// <returns>A reference to the object with the supplied Suid, or null if it does not exist.</returns>
        public ObjectBase GetObject(Suid objID)
        {
            if (mAttributeDatabase.TryGetObject(objID, out var obj))
                return obj;
            return null;
        }

        /// <summary>
        /// Returns the object corresponding to the supplied suid and typearg.
        /// </summary>
        /// <typeparam name="T">The type to search for.</typeparam>
        /// <param name="objID">The Suid of the object.</param>
        /// <returns>A reference to the object with the supplied Suid, or null if it does not exist.</returns>
        public T GetObject<T>(Suid objID) where T : ObjectBase
        {
            if (mAttributeDatabase.TryGetObject(objID, out var obj))
                return obj as T;
            return null;
        }

        /// <summary>
        /// Allows the closing of the binary cache and attribute database and their associated files, if applicable.
        /// </summary>
        public void Close()
        {
            mAttributeDatabase.Close();
        }

        /// <summary>
        /// Closes all files.
        /// </summary>
        void IDisposable.Dispose()
        {
            mAttributeDatabase.Dispose();
        }

        /// <summary>
        /// Returns the path of an object (with respect to workspace root), without extensions.
        /// </summary>
        /// <param name="obj">The target object.</param>
        /// <returns>The path of the object without extensions.</returns>
        public AttributePath GetObjectPath(ObjectBase obj)
        {
            return mConfig.Project.UnityProject.GetObjectPath(obj);
        }
        
        /// <summary>
        /// Checks if the supplied filename is valid.
        /// </summary>
        /// <param name="name">The filename to check for validity.</param>
        /// <returns>An operation result denoting whether or not the supplied filename is valid.</returns>
        public OperationResult ValidateObjectName(string name)
        {
            return ValidateComponent(name);
        }

        /// <summary>
        /// Checks if the supplied filename/directory name is valid.
        /// </summary>
        /// <param name="component">The object name or directory name to validate.</param>
        public OperationResult ValidateComponent(string component)
        {
            if(string.IsNullOrEmpty(component)) return new OperationResult(ActionId, false, "Object/directory name must be non-empty or null.");
            if(!mAttributeDatabase.CaseSensitive)
            {
                // When the database is case-insensitive, the index reported is that of the
                // lowercased name. For most characters this is the same position as in the
                // original name.
                var index = component.ToLower().IndexOfAny(mInvalidPathChars);
                if (index != -1)
                    return new OperationResult(ActionId, false,
                        "Cannot create object: Name component contains invalid character at index " + index + ".");
            } else if(component.IndexOfAny(mInvalidPathChars) != -1)
            {
                var index = component.ToLower().IndexOfAny(mInvalidPathChars);
                if(index != -1) return new OperationResult(ActionId, false, "Cannot create object: Name component contains invalid character at index " + index + ".");
            }
            return new OperationResult(ActionId, true);
        }

        /// <summary>
        /// Checks if a directory can be created at the target path.
        /// </summary>
        /// <param name="directory">The path to check.</param>
        /// <returns>An operation result. OperationResult.Success is true if this path can have a directory created on it.</returns>
        public OperationResult CanCreateDirectory(AttributePath directory)
        {
            var v = CanAlterFileIsDirectory(directory, "create directory");
            return v.IsSuccess ? CanAlterDirectoryIsFile(directory, "create directory") : v;
        }

        /// <summary>
        /// Checks if a directory can be moved from one directory to another.
        /// </summary>
        /// <param name="directory">The path to the directory.</param>
        /// <param name="newDirectory">The path to the supposed destination.</param>
        /// <returns>An operation result. OperationResult.Success is true if the operation can complete.</returns>
        public OperationResult CanMoveDirectory(AttributePath directory, AttributePath newDirectory)
        {
            var c = CanAlterDirectoryIsFile(directory, "move directory");
            if (!c.IsSuccess) return c;
            c = CanAlterIsNonTypeRoot(directory, "move directory");
            return !c.IsSuccess ? c : CanAlterDirectoryIsFile(newDirectory, "move directory");
        }

        /// <summary>
        /// Checks if a directory can be removed.
        /// </summary>
        /// <param name="directory">The path to the directory.</param>
        /// <returns>An operation result. OperationResult.Success is true if the directory can be removed.</returns>
        public OperationResult CanRemoveDirectory(AttributePath directory)
        {
            var ret = CanAlterDirectoryIsFile(directory, "remove directory");
            if (!ret.IsSuccess)
                return ret;
            
            ret = CanAlterIsNonTypeRoot(directory, "remove directory");
            if (!ret.IsSuccess)
                return ret;

            AbsolutePath unresolvedRoot = GetDirectoryHostPath(directory);
            AbsolutePath dirPath = ResolvePath(unresolvedRoot, true);
            if(!Directory.Exists(dirPath)) return new OperationResult(ActionId, true);
            // Empty means no subdirectories and no files in the host directory, and a host
            // directory that does not exist counts as removable.
            if (Directory.GetDirectories(dirPath).Length == 0 && Directory.GetFiles(dirPath).Length == 0) return new OperationResult(ActionId, true);
            
            return new OperationResult(ActionId, false, "Cannot remove directory. This directory is not empty.");
        }

        /// <summary>
        /// Returns the number of objects referencing the object with the supplied reference ID.
        /// </summary>
        /// <param name="id">The reference ID of the target object.</param>
        /// <returns>The number of references the target object has.</returns>
        public int GetReferencerCount(Suid id)
        {
            var listContains = mReferencesList.ContainsKey(id);
            if(listContains && mAttributeDatabase.TryGetObject(id, out var obj))
            {
                var fileID = obj.ID;
                // Counts distinct referencing objects with a positive count, excluding
                // self-references. For example, entries {A:2, self:1, B:0} give 1.
                return mReferencesList[id].Where(entry => entry.Key != fileID).Aggregate(0, (i, pair) => (fileID != pair.Key && pair.Value > 0) ? ++i : i);
            }
            // If the target object is not loaded, the raw number of referencing hosts is returned,
            // including self-references and zero counts.
            return listContains ? mReferencesList[id].Count : 0;
        }

        /// <summary>
        /// Returns all objects referencing the supplied object.
        /// </summary>
        /// <param name="obj">The target object.</param>
        /// <returns>An IEnumerable containing all objects referencing the supplied object.</returns>
        public ICollection<ObjectBase> GetReferencers(ObjectBase obj)
        {
            List<ObjectBase> ret = new List<ObjectBase>();
            if(mReferencesList.ContainsKey(obj.ID))
            {
                if(GetObject(obj.ID) != null)
                    ret.AddRange(from keyValue in mReferencesList[obj.ID] where keyValue.Value > 0 && obj.ID != keyValue.Key select GetObject(keyValue.Key));
                else ret.AddRange(from keyValue in mReferencesList[obj.ID] where keyValue.Value > 0 select GetObject(keyValue.Key));
            }
            return ret;
        }
        
        /// <summary>
        /// List the objects and subdirectories within a target directory.
        /// </summary>
        /// <param name="directory">The directory to list.</param>
        /// <param name="recursive">Whether or not to recursively visit subdirectories as well.</param>
        /// <returns>The objects in the directory.</returns>
        public ICollection<ObjectBase> ListDirectory(AttributePath directory, bool recursive = false)
        {
            AttributePath directoryIndexPath = directory;
            if(mDirectoryIndex.ContainsKey(directoryIndexPath))
            {
                if(recursive)
                {
                    List<ObjectBase> values = new List<ObjectBase>();
                    values.AddRange(mDirectoryIndex[directoryIndexPath]);
                    foreach(AttributePath key in mDirectoryIndex.Keys)
                    {
                        // A prefix ending in a separator selects every descendant directory and no
                        // sibling such as "a/bc" of "a/b". The returned list is a new copy, while
                        // the non-recursive result is the live index list.
                        if(!key.Equals(directoryIndexPath) && key.ToString().StartsWith(directoryIndexPath.ToString() + "/"))
                            values.AddRange(mDirectoryIndex[key]);
                    }
                    return values;
                }
                return mDirectoryIndex[directoryIndexPath];
            }
            return new ObjectBase[] { };
        }

        /// <summary>
        /// All the directories in this workspace.
        /// </summary>
        public ICollection<AttributePath> Directories
        {
            get { return mDirectoryIndex.Keys; }
        }

        /// <summary>
        /// Creates a directory at the target path.
        /// </summary>
        /// <param name="directory">The path of the directory to create.</param>
        /// <returns>An OperationResult representing the success or failure of the operation.</returns>
        public OperationResult CreateDirectory(AttributePath directory)
        {
            AbsolutePath unresolvedRoot = RootPath + Resolve(AbsolutePath.Parse(ResolvePath(directory, true),PathStyle.Unix), PathStyle.Windows);

            IFileOps hostOps = mConfig.Project.FileOps;
            IFileOps fileOps = hostOps.Delayed();
			try
            {
                // A new host directory is staged through OpenFileForEdit on its path, and the
                // index entry is added immediately, before the deferred operations execute.
                if(!Directory.Exists(unresolvedRoot.ToString()))
                    fileOps.OpenFileForEdit(unresolvedRoot);
                if(!mDirectoryIndex.ContainsKey(directory))
                    mDirectoryIndex.Add(directory, new List<ObjectBase>());

                return new OperationResult(ActionId, true);
            }
            catch( Exception e )
            {
                fileOps.Rollback();
                return new OperationResult( ActionId, false, e.Message, null, e );
            } finally
            {
                fileOps.ExecuteDeferred(new OperationResult(ActionId, true));
            }
        }

        /// <summary>
        /// Moves the target directory to the target new path. Directories that have type names are not moveable.
        /// </summary>
        /// <param name="directory">The original directory.</param>
        /// <param name="newDirectory">The new directory.</param>
        /// <returns>An OperationResult representing the success or failure of the operation.</returns>
        public OperationResult MoveDirectory(AttributePath directory, AttributePath newDirectory)
        {
            AbsolutePath originFullPath = RootPath + Resolve(AbsolutePath.Parse(ResolvePath(directory, true), PathStyle.Unix), PathStyle.Windows);
            AbsolutePath destinationFullPath = RootPath + Resolve(AbsolutePath.Parse(ResolvePath(newDirectory, true), PathStyle.Unix), PathStyle.Windows);
            
            IFileOps hostOps = mConfig.Project.FileOps;
            IFileOps fileOps = hostOps.Delayed();
			try
            {
                // The directory's meta file is moved first, then the directory itself. Both are
                // staged and run only at ExecuteDeferred.
                fileOps.MoveDirectory(originFullPath + TypeExtensions.MetaFileSuffix, destinationFullPath + TypeExtensions.MetaFileSuffix);
                fileOps.MoveDirectory(originFullPath, destinationFullPath);

                if(mDirectoryIndex.ContainsKey(directory))
                {
                    // Add throws if newDirectory is already indexed; the catch then rolls back.
                    mDirectoryIndex.Add(newDirectory, mDirectoryIndex[directory]);
                    mDirectoryIndex.Remove(directory);
                }
                // Child directory keys move with it, under the new prefix.
                foreach(var k in mDirectoryIndex.Keys.ToList())
                {
                    if(k.ToString().StartsWith(directory.ToString() + "/"))
                    {
                        mDirectoryIndex.Add(newDirectory.Combine(k.ToString().Substring(directory.ToString().Length + 1)), mDirectoryIndex[k]);
                        mDirectoryIndex.Remove(k);
                    }
                }

                return new OperationResult(ActionId, true);
			}
            catch (Exception e)
            {
                fileOps.Rollback();
                return new OperationResult(ActionId, false, e.Message, null, e);
            } finally
            {
                fileOps.ExecuteDeferred(new OperationResult(ActionId, true));
            }
        }

        /// <summary>
        /// Removes the target directory. Directories that have type names are not removeable.
        /// </summary>
        /// <param name="directory">The directory to remove.</param>
        /// <returns>An OperationResult representing the success or failure of the operation.</returns>
        public OperationResult RemoveDirectory(AttributePath directory)
        {
            IFileOps hostOps = mConfig.Project.FileOps;
            IFileOps fileOps = hostOps.Delayed();
            AbsolutePath unresolvedRoot = RootPath + Resolve(AbsolutePath.Parse(ResolvePath(directory, true),PathStyle.Unix), PathStyle.Windows);
			try
            {
			    fileOps.RemoveDirectory(unresolvedRoot);
                fileOps.DeleteFile(unresolvedRoot + TypeExtensions.MetaFileSuffix);

                if(mDirectoryIndex.ContainsKey(directory))
                    mDirectoryIndex.Remove(directory);
                foreach(var k in mDirectoryIndex.Keys.ToList())
                {
                    // Only keys below the directory match, so a sibling such as "a/bc" stays when
                    // "a/b" is removed.
                    if(k.ToString().StartsWith(directory.ToString() + "/"))
                        mDirectoryIndex.Remove(k);
                }
                return new OperationResult(ActionId, true);
            }
            catch (Exception e)
            {
                fileOps.Rollback();
                return new OperationResult(ActionId, false, e.Message, null, e);
            } finally
            {
                fileOps.ExecuteDeferred(new OperationResult(ActionId, true));
            }
        }
        
        public AttributePath ConstructUnusedPath(AttributePath objectDirectory, string objName, string tag = "")
        {
            AbsolutePath dir = mConfig.SourcePath.ToString() + "/";
            string path = Resolve(objectDirectory, PathStyle.Windows);

            int i;
            // Finds the lowest suffix starting at 0 with neither a .yaml nor an .asset file. For
            // example, with foo0 taken the result is foo1.
            for (i = 0; mConfig.Project.FileOps.Exists(dir + path + objName + tag + i + ".yaml") || mConfig.Project.FileOps.Exists(dir + path + objName + tag + i + ".asset"); i++)
            {
                // NULL
            }

            return objectDirectory.Combine(objName + tag + i);
        }

        public AttributePath ConstructNumberedUnusedPath(AttributePath objectDirectory, string objName, string tag = "")
        {
            AbsolutePath dir = mConfig.SourcePath.ToString() + "/";
            string path = Resolve(objectDirectory, PathStyle.Windows);

            int i;
            // Searches numbered sibling folders, shaped as the path plus " 1", " 2" and so on, for
            // the first one that does not hold objName plus tag.
            for (i = 1; mConfig.Project.FileOps.Exists(dir + path + " " + i + "\\" + objName + tag + ".yaml") || mConfig.Project.FileOps.Exists(dir + path + " " + i + "\\" + objName + tag + ".asset"); i++)
            {
                // NULL
            }

            // A numbered folder is used only when the plain name is already taken; otherwise the
            // plain path is returned.
            if (mConfig.Project.FileOps.Exists(dir + path + objName + tag + ".yaml") || mConfig.Project.FileOps.Exists(dir + path + objName + tag + ".asset")) return objectDirectory.Combine(" " + i).Combine(objName + tag);

            return objectDirectory.Combine(objName + tag);
        }
    }
}
