/*
 * Base class for an editable attribute database. Every read query is forwarded to the in-memory
 * DeltaAttributeDatabase in mAttributeDatabase. Edits are built as OperationResultBuilder steps
 * that mix in-memory changes with four abstract storage hooks a subclass supplies: open for edit,
 * persist, read and delete. Create and clone add the object to the in-memory database before
 * persisting it, and delete removes stored state before unloading. Batch begin and end report
 * success by default and can be overridden.
 */
using System;
using System.Collections.Generic;
using Carbon.Attributes;

namespace Carbon.Core.Pipeline.Attributes {

    public abstract class EditableAttributeDatabaseLiteBase : IEditableAttributeDatabaseLite
    {
        /// <summary>
        /// Starts null and every forwarding member dereferences it, so a subclass must assign it
        /// before any query or edit.
        /// </summary>
        protected DeltaAttributeDatabase mAttributeDatabase = null;

        public abstract OperationResult OpenForEdit(ObjectBase obj);
        protected abstract OperationResult PersistObjectState(ObjectBase obj);
        protected abstract OperationResult ReadObjectState<T>(Path<AttributePathSystem> objPath, out T obj) where T : ObjectBase;
        protected abstract OperationResult DeleteObjectState(ObjectBase obj);

        public bool IsLazyType(Type type)
        {
            return mAttributeDatabase.IsLazyType(type);
        }

        public ObjectBase LazyLoadObject(Suid objID, bool store)
        {
            return mAttributeDatabase.LazyLoadObject(objID, store);
        }

        public IEnumerable<Type> Types => mAttributeDatabase.Types;

        public IEnumerable<ObjectBase> GetAll()
        {
            return mAttributeDatabase.GetAll();
        }

        public IEnumerable<ObjectBase> GetAllStableOrder()
        {
            return mAttributeDatabase.GetAllStableOrder();
        }

        public IEnumerable<ObjectBase> GetAll(Type ofType, bool includeInheritedTypes = false)
        {
            return mAttributeDatabase.GetAll(ofType, includeInheritedTypes);
        }

        public IEnumerable<ObjectBase> GetAllStableOrder(Type ofType, bool includeInheritedTypes = false)
        {
            return mAttributeDatabase.GetAllStableOrder(ofType, includeInheritedTypes);
        }

        public IEnumerable<T> GetAll<T>(bool includeInheritedTypes = false) where T : ObjectBase
        {
            return mAttributeDatabase.GetAll<T>(includeInheritedTypes);
        }

        public IEnumerable<T> GetAllStableOrder<T>(bool includeInheritedTypes = false) where T : ObjectBase
        {
            return mAttributeDatabase.GetAllStableOrder<T>(includeInheritedTypes);
        }

        public ObjectBase GetObject(Suid objID)
        {
            return mAttributeDatabase.GetObject(objID);
        }

        public ObjectBase GetObject(string name)
        {
            return mAttributeDatabase.GetObject(name);
        }

        public T GetObject<T>(Suid objID) where T : ObjectBase
        {
            return mAttributeDatabase.GetObject<T>(objID);
        }

        public T GetObject<T>(string name) where T : ObjectBase
        {
            return mAttributeDatabase.GetObject<T>(name);
        }

        public OperationResult UpdateObject(ObjectBase obj)
        {
            OperationResultBuilder builder = new OperationResultBuilder();

            // The object is opened for edit before its state is persisted, so storage is made
            // ready before it is written. Both step results are gathered into the single result
            // returned.
            builder.Step(() => OpenForEdit(obj));
            builder.Step(() => PersistObjectState(obj));

            return builder.GetResult();
        }

        private OperationResult AddObjectToDatabase(ObjectBase obj)
        {
            OperationResultBuilder builder = new OperationResultBuilder();

            builder.Step( () =>
            {
                // Moves the object to the root directory for its runtime type, overwriting
                // whatever Directory it had.
                obj.Directory = AttributePathUtility.GetTypeRoot(obj.GetType());
                mAttributeDatabase.AddObject(obj, true);
            });
            return builder.GetResult();
        }

        public OperationResult CreateObject<T>(string name, out T newObject) where T : ObjectBase
        {
            // Captured by the step lambdas: the first step assigns it and the later steps read it.
            T retval = null;
            OperationResultBuilder builder = new OperationResultBuilder();

            builder.Step(() =>
            {
                // Activator.CreateInstance needs a public parameterless constructor on T. The new
                // object gets a fresh Suid and the requested name.
                retval = (T)Activator.CreateInstance(typeof(T));
                retval._ID = Suid.NewSuid();
                retval.Name = name;
            });

            builder.Step(() => AddObjectToDatabase(retval));
            builder.Step(() => PersistObjectState(retval));

            // Receives whatever retval holds after the steps, which is null if the construction
            // step never assigned it.
            newObject = retval;

            return builder.GetResult();
        }

        public OperationResult CloneObject<T>(T prototypeObject, string name, out T newObject) where T : ObjectBase
        {
            T retval = null;
            OperationResultBuilder builder = new OperationResultBuilder();

            // The copy is built through ReadObjectState from the prototype's Path, not from the
            // prototype instance itself.
            builder.Step(() => ReadObjectState<T>(prototypeObject.Path, out retval));

            builder.Step(() =>
            {
                // Only the ID and name are replaced; every other field keeps the value
                // ReadObjectState produced.
                retval._ID = Suid.NewSuid();
                retval.Name = name;
            });

            builder.Step(() => AddObjectToDatabase(retval));
            builder.Step(() => PersistObjectState(retval));

            newObject = retval;

            return builder.GetResult();
        }

        public OperationResult CloneExternalObject<T>(T prototypeObject, string name, out T newObject) where T : ObjectBase
        {
            // The list pool is set up before any step and cleared after all of them, bracketing
            // the whole clone.
            mAttributeDatabase.InitListPool();

             //Clone the object
            T retval = null;
            OperationResultBuilder builder = new OperationResultBuilder();

            // Unlike CloneObject, this copies the in-memory prototype through its own Clone
            // method.
            builder.Step( () => retval = (T)prototypeObject.Clone() as T);

            builder.Step(() =>
            {
                retval._ID = Suid.NewSuid();
                retval.Name = name;
                // AddObjectToDatabase then resets Directory from obj.GetType(), so an instance of
                // a subtype ends up under its runtime type's root, not typeof(T)'s.
                retval.Directory = AttributePathUtility.GetTypeRoot(typeof(T));
            });

            builder.Step(() => AddObjectToDatabase(retval));

            builder.Step(() =>
            {
                // References are resolved after the object has joined the database and before its
                // state is persisted, so the persisted state reflects the resolved references.
                AttributeDatabaseUtility.ResolveReferencesForObject(this, retval);
            });

            builder.Step(() => PersistObjectState(retval));
            
            newObject = retval;
            mAttributeDatabase.ClearListPool();

            return builder.GetResult();
        }

        public OperationResult DeleteObject(ObjectBase obj)
        {
            OperationResultBuilder builder = new OperationResultBuilder();

            // Stored state is deleted first, then the object is unloaded from the in-memory
            // database.
            builder.Step( () => DeleteObjectState(obj));
            builder.Step( () => { mAttributeDatabase.UnloadObject(obj); } );

            return builder.GetResult();
        }

        /// <summary>
        /// Does nothing and reports success unless a subclass overrides it; EndBatchOperation
        /// behaves the same way.
        /// </summary>
        public virtual OperationResult BeginBatchOperation()
        {
            return OperationResult.SimpleSuccess;
        }

        public virtual OperationResult EndBatchOperation()
        {
            return OperationResult.SimpleSuccess;
        }
    }
}
