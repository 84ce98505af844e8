/*
 * The read side of an attribute database: lazy reloading from stored state, the known types, and
 * lookups of objects by ID or by name. Listing and lookup methods each come in untyped and typed
 * forms, and the listings also come in a StableOrder form.
 */
using System;
using System.Collections.Generic;

namespace Carbon.Attributes
{
    /// <summary>
    /// Read access to the objects of an attribute database.
    /// </summary>
    public interface IAttributeDatabase
    {
        bool IsLazyType(Type type);
        ObjectBase LazyLoadObject(Suid objID, bool store);
        IEnumerable<Type> Types { get; }

        IEnumerable<ObjectBase> GetAll();
        IEnumerable<ObjectBase> GetAllStableOrder();
        /// <summary>
        /// In DeltaAttributeDatabase, false matches the exact runtime type only and true also
        /// matches derived types.
        /// </summary>
        IEnumerable<ObjectBase> GetAll(Type ofType, bool includeInheritedTypes = false);
        IEnumerable<ObjectBase> GetAllStableOrder(Type ofType, bool includeInheritedTypes = false);
        IEnumerable<T> GetAll<T>(bool includeInheritedTypes = false) where T : ObjectBase;
        IEnumerable<T> GetAllStableOrder<T>(bool includeInheritedTypes = false) where T : ObjectBase;

        ObjectBase GetObject(Suid objID);
        ObjectBase GetObject(string name);
        T GetObject<T>(Suid objID) where T : ObjectBase;
        T GetObject<T>(string name) where T : ObjectBase;
    }
}
