using System.Linq;
using System.Reflection;

namespace Carbon.Attributes
{
    public static class AttributeDatabaseUtility
    {
        /// <summary>
        /// Points each reference that obj holds (an ObjectBase-typed property) at the object of
        /// database with the same ID, or at null when database has none.
        /// </summary>
        public static void ResolveReferencesForObject(IAttributeDatabase database, ObjectBase obj)
        {
            foreach (PropertyInfo property in obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.CanWrite && property.GetValue(obj) is ObjectBase reference)
                {
                    ObjectBase resolved = database.GetAll(property.PropertyType, true)
                        .FirstOrDefault(candidate => candidate._ID.Equals(reference._ID));
                    property.SetValue(obj, resolved);
                }
            }
        }
    }
}
