using System;
using System.Collections.Generic;
using System.Reflection;
using Carbon.Core;

namespace Carbon.Attributes
{
    /// <summary>
    /// Loads the stored objects of one store for a DeltaAttributeDatabase, and knows the object
    /// types that the store can hold.
    /// </summary>
    public abstract class AttributeObjectLoader
    {
        private readonly List<Type> mTypes = new List<Type>();

        public IEnumerable<Type> Types
        {
            get { return mTypes; }
        }

        /// <summary>
        /// Registers the ObjectBase types of every loaded assembly.
        /// </summary>
        public void AddTypesFromAllLoadedAssemblies()
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (Type type in assembly.GetTypes())
                {
                    if (type.IsSubclassOf(typeof(ObjectBase)) && !type.IsAbstract && !mTypes.Contains(type))
                    {
                        mTypes.Add(type);
                    }
                }
            }
        }

        /// <summary>
        /// Every object the store holds, each of its own type.
        /// </summary>
        public abstract IEnumerable<ObjectBase> LoadObjects();

        /// <summary>
        /// The stored state of the object at objectPath, read afresh, or null when the store has
        /// none.
        /// </summary>
        public abstract ObjectBase LoadObject(Path<AttributePathSystem> objectPath);
    }
}
