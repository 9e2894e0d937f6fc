/*
 * Json.NET converter that reads JSON into ServiceObject instances by walking the token stream
 * recursively: objects become ServiceObjects, arrays become lists of objects and scalar tokens
 * return their raw values. Property names that ServiceObject maps to a known type are deserialized
 * into that type instead. It only reads, since CanWrite is false and WriteJson does nothing.
 */
using System;
using System.Collections.Generic;
using DataModel.Data;
using DataModel.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DataModel.Common
{
    public class ServiceObjectConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
        }

        public override object ReadJson(JsonReader reader, Type objectType,
            object existingValue, JsonSerializer serializer)
        {
            return ReadValue(reader, serializer);
        }
        /// <summary>
        /// Scalar tokens whose value is taken straight from reader.Value, including null and
        /// undefined.
        /// </summary>
        internal static bool IsPrimitiveToken(JsonToken token)
        {
            switch (token)
            {
                case JsonToken.Integer:
                case JsonToken.Float:
                case JsonToken.String:
                case JsonToken.Boolean:
                case JsonToken.Null:
                case JsonToken.Undefined:
                case JsonToken.Date:
                case JsonToken.Bytes:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Dispatches on the current token; comments before a value are skipped first, and running
        /// out of input there throws.
        /// </summary>
        private object ReadValue(JsonReader reader, JsonSerializer serializer)
        {
            while (reader.TokenType == JsonToken.Comment)
            {
                if (!reader.Read())
                    throw new JsonSerializationException("Unexpected end when reading ExpandoObject.");
            }

            switch (reader.TokenType)
            {
                case JsonToken.StartObject:
                    return ReadObject(reader, serializer);
                case JsonToken.StartArray:
                    return ReadList(reader, serializer);
                default:
                    if (IsPrimitiveToken(reader.TokenType))
                        return reader.Value;
                    throw new JsonSerializationException("Unexpected token when converting ExpandoObject");

            }
        }

        /// <summary>
        /// Called with the reader on StartArray; each following value, nested objects and arrays
        /// included, is read recursively until EndArray, so [1,[2],{}] gives a list holding 1, a
        /// one-item list and a ServiceObject.
        /// </summary>
        private object ReadList(JsonReader reader, JsonSerializer serializer)
        {
            IList<object> list = new List<object>();
            while (reader.Read())
            {
                switch (reader.TokenType)
                {
                    case JsonToken.EndArray:
                        return list;
                    case JsonToken.Comment:
                        break;
                    default:
                        var value = ReadValue(reader, serializer);
                        list.Add(value);
                        break;
                }
            }
            throw new JsonSerializationException("Unexpected end when reading ExpandoObject.");
        }

        /// <summary>
        /// Called on StartObject; fills a ServiceObject entry by entry until EndObject and throws
        /// if input ends first.
        /// </summary>
        private object ReadObject(JsonReader reader, JsonSerializer serializer)
        {
            var expando = new ServiceObject();
            while (reader.Read())
            {
                switch (reader.TokenType)
                {
                    case JsonToken.PropertyName:
                        string propertyName = reader.Value.ToString();
                        // Advances from the property name to its value token before the value is
                        // read.
                        if (!reader.Read())
                            throw new JsonSerializationException("Unexpected end when reading ExpandoObject.");
                        object value;
                        // A name registered with a type other than object is loaded as a whole
                        // JSON object and populated into a new instance of that type, so such a
                        // value must be a JSON object and the type needs a parameterless
                        // constructor.
                        var type = ServiceObject.GetKnownType(propertyName);
                        if (type != typeof(object))
                        {
                            var jObject = JObject.Load(reader);
                            value = Activator.CreateInstance(type);
                            serializer.Populate(jObject.CreateReader(), value);
                        }
                        else
                            value = ReadValue(reader, serializer);
                        expando[propertyName] = value;
                        break;
                    case JsonToken.EndObject:
                        return expando;
                    case JsonToken.Comment:
                        break;
                }
            }

            throw new JsonSerializationException("Unexpected end when reading ExpandoObject.");
        }

        /// <summary>
        /// Only ServiceObject targets use this converter, not subclasses or other types.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(ServiceObject);
        }

        public override bool CanWrite
        {
            get { return false; }
        }
    }
}
