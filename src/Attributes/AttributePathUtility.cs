using System;
using Carbon.Core;

namespace Carbon.Attributes
{
    public static class AttributePathUtility
    {
        /// <summary>
        /// The directory new objects of a type are placed under: one root per type, named after it.
        /// </summary>
        public static Path<AttributePathSystem> GetTypeRoot(Type type)
        {
            return new Path<AttributePathSystem>("/" + type.Name);
        }
    }
}
