using System;
using System.Collections.Generic;
using System.Linq;

namespace Carbon.Attributes
{
    /// <summary>
    /// A layer of objects over a base database. Reads give the layer's objects and the base's
    /// objects that the layer has not replaced (by ID) or unloaded.
    /// </summary>
    public class DeltaAttributeDatabase : IAttributeDatabase
    {
        private IAttributeDatabase mBaseDatabase;
        private List<AttributeObjectLoader> mLoaders = new List<AttributeObjectLoader>();
        private readonly Dictionary<Suid, ObjectBase> mObjects = new Dictionary<Suid, ObjectBase>();
        private readonly HashSet<Suid> mUnloadedIDs = new HashSet<Suid>();

        /// <summary>
        /// The lists built by type lookups while a pool is set up, dropped when the layer changes.
        /// </summary>
        private Dictionary<(Type, bool), List<ObjectBase>> mListPool;

        public void SetupAutoLoad(IAttributeDatabase baseDatabase, IEnumerable<AttributeObjectLoader> loaders)
        {
            mBaseDatabase = baseDatabase;
            mLoaders = loaders.ToList();
        }

        /// <summary>
        /// Brings the objects that the loaders hold into the layer.
        /// </summary>
        public void Load()
        {
            foreach (AttributeObjectLoader loader in mLoaders)
            {
                foreach (ObjectBase obj in loader.LoadObjects())
                {
                    this.AddObject(obj, true);
                }
            }
        }

        /// <summary>
        /// With replaceExisting, an object of the layer with the same ID gives way to obj;
        /// without it, such an object is an error.
        /// </summary>
        public void AddObject(ObjectBase obj, bool replaceExisting)
        {
            if (!replaceExisting && mObjects.ContainsKey(obj._ID))
            {
                throw new ArgumentException($"An object with ID {obj._ID} is already loaded.", nameof(obj));
            }

            mObjects[obj._ID] = obj;
            mListPool?.Clear();
        }

        /// <summary>
        /// Takes the object out of the layer, and hides the base's object with the same ID.
        /// </summary>
        public void UnloadObject(ObjectBase obj)
        {
            mObjects.Remove(obj._ID);
            mUnloadedIDs.Add(obj._ID);
            mListPool?.Clear();
        }

        public void InitListPool()
        {
            mListPool = new Dictionary<(Type, bool), List<ObjectBase>>();
        }

        public void ClearListPool()
        {
            mListPool = null;
        }

        public IEnumerable<Type> Types
        {
            get { return mLoaders.SelectMany(loader => loader.Types).Concat(mBaseDatabase?.Types ?? Enumerable.Empty<Type>()).Distinct(); }
        }

        /// <summary>
        /// A lazy type is one whose objects a loader can load again from their stored state.
        /// </summary>
        public bool IsLazyType(Type type)
        {
            return mLoaders.Any(loader => loader.Types.Contains(type)) || (mBaseDatabase?.IsLazyType(type) ?? false);
        }

        /// <summary>
        /// Loads the stored state of the object with the ID afresh, and puts it in the layer when
        /// store is set; null when no such object is known.
        /// </summary>
        public ObjectBase LazyLoadObject(Suid objID, bool store)
        {
            ObjectBase current = this.GetObject(objID);
            if (current == null)
            {
                return null;
            }

            foreach (AttributeObjectLoader loader in mLoaders)
            {
                ObjectBase loaded = loader.LoadObject(current.Path);
                if (loaded != null)
                {
                    if (store)
                    {
                        this.AddObject(loaded, true);
                    }
                    return loaded;
                }
            }

            return mBaseDatabase?.LazyLoadObject(objID, store);
        }

        /// <summary>
        /// In no fixed order.
        /// </summary>
        public IEnumerable<ObjectBase> GetAll()
        {
            IEnumerable<ObjectBase> baseObjects = mBaseDatabase?.GetAll()
                .Where(obj => !mObjects.ContainsKey(obj._ID) && !mUnloadedIDs.Contains(obj._ID));
            return mObjects.Values.Concat(baseObjects ?? Enumerable.Empty<ObjectBase>()).ToList();
        }

        /// <summary>
        /// Ordered by path.
        /// </summary>
        public IEnumerable<ObjectBase> GetAllStableOrder()
        {
            return SortByPath(this.GetAll());
        }

        public IEnumerable<ObjectBase> GetAll(Type ofType, bool includeInheritedTypes = false)
        {
            if (mListPool != null && mListPool.TryGetValue((ofType, includeInheritedTypes), out List<ObjectBase> pooled))
            {
                return pooled;
            }

            List<ObjectBase> list = this.GetAll()
                .Where(obj => includeInheritedTypes ? ofType.IsInstanceOfType(obj) : obj.GetType() == ofType)
                .ToList();
            if (mListPool != null)
            {
                mListPool[(ofType, includeInheritedTypes)] = list;
            }
            return list;
        }

        public IEnumerable<ObjectBase> GetAllStableOrder(Type ofType, bool includeInheritedTypes = false)
        {
            return SortByPath(this.GetAll(ofType, includeInheritedTypes));
        }

        public IEnumerable<T> GetAll<T>(bool includeInheritedTypes = false) where T : ObjectBase
        {
            return this.GetAll(typeof(T), includeInheritedTypes).Cast<T>();
        }

        public IEnumerable<T> GetAllStableOrder<T>(bool includeInheritedTypes = false) where T : ObjectBase
        {
            return this.GetAllStableOrder(typeof(T), includeInheritedTypes).Cast<T>();
        }

        public ObjectBase GetObject(Suid objID)
        {
            if (mObjects.TryGetValue(objID, out ObjectBase obj))
            {
                return obj;
            }
            return mUnloadedIDs.Contains(objID) ? null : mBaseDatabase?.GetObject(objID);
        }

        public ObjectBase GetObject(string name)
        {
            return this.GetAll().FirstOrDefault(obj => obj.Name == name);
        }

        public T GetObject<T>(Suid objID) where T : ObjectBase
        {
            return this.GetObject(objID) as T;
        }

        public T GetObject<T>(string name) where T : ObjectBase
        {
            return (T)this.GetAll(typeof(T), true).FirstOrDefault(obj => obj.Name == name);
        }

        private static IEnumerable<ObjectBase> SortByPath(IEnumerable<ObjectBase> objects)
        {
            return objects.OrderBy(obj => obj.Path.Value, StringComparer.Ordinal).ToList();
        }
    }
}
