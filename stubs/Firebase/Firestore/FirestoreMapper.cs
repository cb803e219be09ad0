// Stand-in for Plugin.Firebase.Firestore's object mapping: [FirestoreProperty] properties to and from document fields.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace Plugin.Firebase.Firestore
{
    internal static class FirestoreMapper
    {
        private static readonly ConcurrentDictionary<Type, List<(string Field, PropertyInfo Property)>> Mapped = new ConcurrentDictionary<Type, List<(string, PropertyInfo)>>();

        /// <summary>The [FirestoreProperty] properties of the type and its bases; a field named again in a
        /// subclass is taken from the subclass.</summary>
        private static List<(string Field, PropertyInfo Property)> MappedProperties(Type type)
        {
            return Mapped.GetOrAdd(type, t =>
            {
                var list = new List<(string, PropertyInfo)>();
                for (var current = t; current != null; current = current.BaseType)
                {
                    foreach (var property in current.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var attribute = property.GetCustomAttribute<FirestorePropertyAttribute>();
                        if (attribute != null && !list.Any(p => p.Item1 == attribute.PropertyName))
                            list.Add((attribute.PropertyName, property));
                    }
                }
                return list;
            });
        }

        internal static JObject ToFields(object obj)
        {
            var fields = new JObject();
            foreach (var (field, property) in MappedProperties(obj.GetType()))
                fields[field] = ToValue(property.GetValue(obj));
            return fields;
        }

        internal static JToken ToValue(object value)
        {
            switch (value)
            {
                case null:
                    return JValue.CreateNull();
                case string or bool or double or float or decimal:
                    return new JValue(value);
                case Enum e:
                    return new JValue(Convert.ToInt64(e));
                case int or long or short or byte or uint or ushort or sbyte:
                    return new JValue(Convert.ToInt64(value));
                case IDictionary dictionary:
                    var map = new JObject();
                    foreach (DictionaryEntry entry in dictionary)
                        map[entry.Key.ToString()] = ToValue(entry.Value);
                    return map;
                case IEnumerable list:
                    return new JArray(list.Cast<object>().Select(ToValue));
                // Any other type becomes a map of its [FirestoreProperty] fields, so a
                // DateTimeOffset is written as an empty map; the SDK stores it as a timestamp.
                default:
                    return ToFields(value);
            }
        }

        internal static object FromFields(JObject fields, Type type)
        {
            var obj = Activator.CreateInstance(type, nonPublic: true);
            foreach (var (field, property) in MappedProperties(type))
            {
                if (property.CanWrite && fields.TryGetValue(field, out var token) && token.Type != JTokenType.Null)
                    property.SetValue(obj, FromValue(token, property.PropertyType));
            }
            return obj;
        }

        private static object FromValue(JToken token, Type type)
        {
            if (token.Type == JTokenType.Null)
                return null;
            if (type == typeof(object))
                return token.ToObject<object>();
            if (type == typeof(string) || type.IsPrimitive || type.IsEnum || type == typeof(decimal))
                return token.ToObject(type);
            if (type.IsGenericType && token is JObject map && type.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                var dictionary = (IDictionary)Activator.CreateInstance(type);
                var valueType = type.GetGenericArguments()[1];
                foreach (var entry in map)
                    dictionary[entry.Key] = FromValue(entry.Value, valueType);
                return dictionary;
            }
            if (type.IsGenericType && token is JArray array)
            {
                var itemType = type.GetGenericArguments()[0];
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(itemType));
                foreach (var item in array)
                    list.Add(FromValue(item, itemType));
                return list;
            }
            if (token is JObject nested)
                return FromFields(nested, type);
            throw new InvalidCastException("Field value " + token.Type + " does not map to " + type.Name);
        }
    }
}
