/*
 * Picks the YPReference subtype for JSON: a Color field means a colour reference, else a Text
 * field a text reference, else an image reference.
 */
using System;
using Newtonsoft.Json.Linq;
using DataModel.Model;

namespace DataModel.Common
{
    public class YPReferenceConverter : JsonCreationConverter<YPReference>
    {
        protected override Type GetType(Type objectType, JObject jObject)
        {
            if (FieldExists("Color", jObject))
                return typeof(YPColorReference);
            if (FieldExists("Text", jObject))
                return typeof(YPTextReference);
            return typeof(YPImageReference);
        }
    }
}
