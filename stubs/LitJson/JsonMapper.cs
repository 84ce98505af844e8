// Stands in for the LitJson that the library was written against: its JsonMapper takes the
// writer and reader of this folder, with their TypeHint and IgnoreExtraKeys settings, and honours
// JsonIgnore and JsonNumericalPrecision. Tokens are read and written by the served LitJson package.
extern alias LitJsonPackage;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using JsonToken = LitJsonPackage::LitJson.JsonToken;

namespace LitJson
{
    /// <summary>
    /// Maps objects to JSON and back. An object is mapped by its public properties that have a
    /// setter (a private one is filled on read); arrays and lists, enums (by name), strings,
    /// booleans and numbers are mapped as values.
    /// </summary>
    public static class JsonMapper
    {
        private const string kTypeKey = "__type";

        public static void ToJson(object obj, JsonWriter writer)
        {
            WriteValue(obj, typeof(object), writer, null);
        }

        public static T ToObject<T>(JsonReader reader)
        {
            reader.Reader.Read();
            return (T)ReadValue(typeof(T), reader);
        }

        private static IEnumerable<PropertyInfo> GetMappedProperties(Type type)
        {
            // Only properties with both a getter and a setter are mapped in this stub, whereas
            // LitJson also maps public fields.
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetGetMethod() != null && p.GetSetMethod(true) != null && p.GetIndexParameters().Length == 0);
        }

        private static bool IsIgnored(PropertyInfo property, int usage)
        {
            JsonIgnore ignore = property.GetCustomAttribute<JsonIgnore>();
            return ignore != null && (ignore.Usage & usage) != 0;
        }

        private static Type GetElementType(Type listType)
        {
            return listType.IsArray ? listType.GetElementType() : listType.GetGenericArguments()[0];
        }

        private static void WriteValue(object value, Type declaredType, JsonWriter writer, JsonNumericalPrecision precision)
        {
            var output = writer.Writer;
            Type type = value?.GetType();

            if (value == null)
            {
                output.Write((string)null);
            }
            else if (value is string text)
            {
                output.Write(text);
            }
            else if (value is bool flag)
            {
                output.Write(flag);
            }
            else if (type.IsEnum)
            {
                // This stub writes enums by name, and ReadValue parses them back by name, unlike
                // LitJson, which writes an enum as its underlying integer.
                output.Write(value.ToString());
            }
            else if (value is float || value is double || value is decimal)
            {
                // A float goes through decimal so that it keeps its own digits, not the double's.
                double number = value is float single ? (double)(decimal)single : Convert.ToDouble(value, CultureInfo.InvariantCulture);
                output.Write(precision == null ? number : Math.Round(number, precision.Digits));
            }
            else if (value is ulong large)
            {
                output.Write(large);
            }
            else if (type.IsPrimitive)
            {
                output.Write(Convert.ToInt64(value, CultureInfo.InvariantCulture));
            }
            else if (value is IList list)
            {
                Type elementType = GetElementType(type);
                output.WriteArrayStart();
                foreach (object item in list)
                {
                    WriteValue(item, elementType, writer, precision);
                }
                output.WriteArrayEnd();
            }
            else
            {
                output.WriteObjectStart();
                if (writer.TypeHint && type != declaredType)
                {
                    output.WritePropertyName(kTypeKey);
                    output.Write(type.FullName + ", " + type.Assembly.GetName().Name);
                }

                foreach (PropertyInfo property in GetMappedProperties(type))
                {
                    if (IsIgnored(property, JsonIgnore.Write))
                    {
                        continue;
                    }

                    output.WritePropertyName(property.Name);
                    WriteValue(property.GetValue(value), property.PropertyType, writer, property.GetCustomAttribute<JsonNumericalPrecision>());
                }
                output.WriteObjectEnd();
            }
        }

        /// <summary>
        /// Reads the value whose first token is the reader's current one.
        /// </summary>
        private static object ReadValue(Type type, JsonReader reader)
        {
            var input = reader.Reader;
            Type valueType = Nullable.GetUnderlyingType(type) ?? type;

            switch (input.Token)
            {
                case JsonToken.Null:
                    return null;
                case JsonToken.ArrayStart:
                    return ReadList(type, reader);
                case JsonToken.ObjectStart:
                    return ReadObject(type, reader);
                default:
                    if (valueType == typeof(object))
                    {
                        return input.Value;
                    }
                    if (valueType.IsEnum)
                    {
                        return Enum.Parse(valueType, (string)input.Value);
                    }
                    return Convert.ChangeType(input.Value, valueType, CultureInfo.InvariantCulture);
            }
        }

        private static object ReadList(Type type, JsonReader reader)
        {
            Type elementType = GetElementType(type);
            var items = new List<object>();
            while (reader.Reader.Read() && reader.Reader.Token != JsonToken.ArrayEnd)
            {
                items.Add(ReadValue(elementType, reader));
            }

            IList list = type.IsArray
                ? Array.CreateInstance(elementType, items.Count)
                : (IList)Activator.CreateInstance(type);
            for (int i = 0; i < items.Count; ++i)
            {
                if (type.IsArray)
                {
                    list[i] = items[i];
                }
                else
                {
                    list.Add(items[i]);
                }
            }
            return list;
        }

        /// <summary>
        /// A type name, written first by a writer with TypeHint, makes the object of that type.
        /// </summary>
        private static object ReadObject(Type type, JsonReader reader)
        {
            var input = reader.Reader;
            object obj = null;

            while (input.Read() && input.Token != JsonToken.ObjectEnd)
            {
                string key = (string)input.Value;
                input.Read();

                if (key == kTypeKey && obj == null)
                {
                    type = Type.GetType((string)input.Value, true);
                    continue;
                }

                obj = obj ?? Activator.CreateInstance(type, true);
                PropertyInfo property = GetMappedProperties(type).FirstOrDefault(p => p.Name == key);
                if (property == null && !reader.IgnoreExtraKeys)
                {
                    throw new LitJsonPackage::LitJson.JsonException($"{type.Name} has no property '{key}'.");
                }

                if (property == null || IsIgnored(property, JsonIgnore.Read))
                {
                    SkipValue(input);
                    continue;
                }

                property.SetValue(obj, ReadValue(property.PropertyType, reader));
            }

            return obj ?? Activator.CreateInstance(type, true);
        }

        private static void SkipValue(LitJsonPackage::LitJson.JsonReader input)
        {
            int depth = 0;
            do
            {
                if (input.Token == JsonToken.ObjectStart || input.Token == JsonToken.ArrayStart)
                {
                    ++depth;
                }
                else if (input.Token == JsonToken.ObjectEnd || input.Token == JsonToken.ArrayEnd)
                {
                    --depth;
                }
            }
            while (depth > 0 && input.Read());
        }
    }
}
