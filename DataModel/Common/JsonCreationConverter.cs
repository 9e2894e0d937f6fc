/*
 * Base Json.NET converter for reading polymorphic JSON: ReadJson loads the JSON object, asks the
 * subclass's GetType for the concrete type, creates it with its parameterless constructor and
 * fills its properties from the same JSON. Writing is switched off, so serialization takes the
 * default path.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace DataModel.Common
{
	public abstract class JsonCreationConverter<T> : JsonConverter
	{
        protected abstract Type GetType(Type objectType, JObject jObject);

		public override bool CanConvert(Type objectType)
		{
			return true;
		}

		public override bool CanWrite
		{
			get { return false; }
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			throw new NotSupportedException();
		}

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Load JObject from stream
            JObject jObject = JObject.Load(reader);

            // Create target object based on JObject
            Type type = GetType(objectType, jObject);
            // A null type means the subclass could not resolve one; the ServiceType field, or
            // "Unknown" when it is absent, is reported in the exception.
            if (type == null)
            {
                var serviceType = "Unknown";
                if (FieldExists("ServiceType", jObject))
                    serviceType = jObject["ServiceType"].ToString();
                throw new Exceptions.UnknownServiceMessageException(serviceType);
            }
            var target = Activator.CreateInstance(type);

            // Populate the object properties
            serializer.Populate(jObject.CreateReader(), target);

            return target;
        }

        protected bool FieldExists(string fieldName, JObject jObject)
        {
            return jObject[fieldName] != null;
        }
    }
}
