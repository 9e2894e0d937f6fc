/*
 * Converts the closed DataChanges<T> types to and from a JSON object holding only the three list
 * properties named in Lists, read and written by reflection. The lists' items go through the given
 * serializer, so its settings and converters apply to them.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using DataModel.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DataModel.Common
{
    /// <summary>
    /// Writes and reads a DataChanges&lt;T&gt; as its lists of updated, removed and deleted items.
    /// </summary>
    public class DataChangesConverter : JsonConverter
    {
        private static readonly string[] Lists = { "UpdatedItems", "RemovedItems", "DeletedItems" };

        public override bool CanConvert(Type objectType)
        {
            return objectType.GetTypeInfo().IsGenericType && objectType.GetGenericTypeDefinition() == typeof(DataChanges<>);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var json = new JObject();
            foreach (var name in Lists)
            {
                var list = value.GetType().GetProperty(name).GetValue(value);
                // A null list is written as an explicit JSON null, so all three keys are present
                // in the output.
                json[name] = list == null ? JValue.CreateNull() : JToken.FromObject(list, serializer);
            }
            json.WriteTo(writer);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;
            var json = JObject.Load(reader);
            // Needs a parameterless constructor; lists missing or null in the JSON keep whatever
            // that constructor set, and other keys are ignored.
            var changes = Activator.CreateInstance(objectType);
            foreach (var name in Lists)
            {
                var property = objectType.GetProperty(name);
                if (json[name] != null && json[name].Type != JTokenType.Null)
                    property.SetValue(changes, json[name].ToObject(property.PropertyType, serializer));
            }
            return changes;
        }
    }
}
