/*
 * Picks the concrete message type for JSON from a ServiceType type name, else from whether
 * RequestID is present.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Reflection;
using DataModel.Data;
using Newtonsoft.Json;
using DataModel.Model;

namespace DataModel.Common
{
    public class ServiceMessageConverter : JsonCreationConverter<ServiceMessage>
    {
        protected override Type GetType(Type objectType, JObject jObject)
        {
            if (FieldExists("ServiceType", jObject))
            {
                // Type.GetType needs a name it can resolve from here, such as an
                // assembly-qualified one.
                var type = Type.GetType(jObject["ServiceType"].ToString());
                // Unresolved or non-ServiceMessage names return null, making the base converter
                // throw.
                if (type == null || !typeof(ServiceMessage).GetTypeInfo().IsAssignableFrom(type.GetTypeInfo()))
                    return null;
                return type;
            }
            if (FieldExists("RequestID", jObject))
                return typeof(ServiceDynamicResponse);
            else
                return typeof(ServiceDynamicRequest);
        }
    }
}
