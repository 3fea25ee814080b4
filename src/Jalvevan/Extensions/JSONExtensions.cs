using System;
using System.Collections;
using System.Reflection;
using UnityEngine;

namespace Jalvevan.Extensions
{
    public static class JSONExtensions
    {
        /// <summary>
        /// The object as a JSONObject, by reflection: null gives a null JSONObject, strings, chars,
        /// enums, dates and GUIDs give strings, bools and numbers their values, dictionaries objects,
        /// other collections arrays, and any other object an object of its public fields and
        /// readable public properties. Objects and arrays more than maxDepth levels down become
        /// null; a member that throws when read is left out. Reflection metadata and delegates
        /// give their names.
        /// </summary>
        public static JSONObject AsJSON(this object o, int maxDepth)
        {
            if (o == null)
            {
                return JSONObject.nullJO;
            }
            if (o is string || o is char || o is Enum || o is Guid || o is TimeSpan
                || o is Type || o is MemberInfo || o is Assembly || o is Module || o is Delegate)
            {
                return JSONObject.CreateStringObject(o.ToString());
            }
            if (o is DateTime)
            {
                return JSONObject.CreateStringObject(((DateTime)o).ToString("o"));
            }
            if (o is bool)
            {
                return JSONObject.Create((bool)o);
            }
            if (o is sbyte || o is byte || o is short || o is ushort || o is int || o is uint || o is long)
            {
                return JSONObject.Create(Convert.ToInt64(o));
            }
            if (o is ulong || o is float || o is double || o is decimal)
            {
                return JSONObject.Create(Convert.ToDouble(o));
            }
            if (maxDepth <= 0)
            {
                return JSONObject.nullJO;
            }

            if (o is IDictionary)
            {
                var dict = new JSONObject();
                foreach (DictionaryEntry entry in (IDictionary)o)
                {
                    dict.AddField(entry.Key.ToString(), entry.Value.AsJSON(maxDepth - 1));
                }
                return dict;
            }
            if (o is IEnumerable)
            {
                var array = JSONObject.Create(JSONObject.Type.ARRAY);
                foreach (object item in (IEnumerable)o)
                {
                    array.Add(item.AsJSON(maxDepth - 1));
                }
                return array;
            }

            var json = new JSONObject();
            Type type = o.GetType();
            foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                addMember(json, field.Name, () => field.GetValue(o), maxDepth - 1);
            }
            foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.GetGetMethod() != null && property.GetIndexParameters().Length == 0)
                {
                    addMember(json, property.Name, () => property.GetValue(o), maxDepth - 1);
                }
            }
            return json;
        }

        /// <summary>
        /// Adds the member's value, unless reading or converting it throws.
        /// </summary>
        private static void addMember(JSONObject json, string name, Func<object> read, int maxDepth)
        {
            JSONObject value;
            try
            {
                value = read().AsJSON(maxDepth);
            }
            catch (Exception)
            {
                return;
            }
            json.AddField(name, value);
        }

        /// <summary>
        /// A JSON array of JsonUtility objects read back; null for null or "". JsonUtility reads no
        /// top-level array, so the array is read as the field of a wrapping object.
        /// </summary>
        public static T[] getJsonArray<T>(this string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }
            return JsonUtility.FromJson<JsonArray<T>>("{\"items\":" + json + "}").items;
        }

        [Serializable]
        private class JsonArray<T>
        {
            public T[] items;
        }
    }
}
