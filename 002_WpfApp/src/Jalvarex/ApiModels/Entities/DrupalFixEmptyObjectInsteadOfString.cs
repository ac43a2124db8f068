/*
 * Accepts a JSON string as is and turns null or any other token into null, so a text property
 * tolerates an empty object or another shape from the server. Read errors are swallowed and also
 * yield null, and writing passes the value through JToken unchanged.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Jalvarex.ApiModels.Entities
{
    public class DrupalFixEmptyObjectInsteadOfString : JsonConverter
    {
        // ReSharper disable once AssignNullToNotNullAttribute
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) =>
            JToken.FromObject(value).WriteTo(writer);

        public override object ReadJson(JsonReader reader, Type objectType,
            object existingValue, JsonSerializer serializer)
        {
            try
            {
                if (reader.TokenType == JsonToken.Null)
                {
                    // ReSharper disable once ExpressionIsAlwaysNull
                    return null;
                }

                if (reader.TokenType == JsonToken.String)
                {
                    return (string)JToken.ReadFrom(reader);
                }

                // Skip reads past the entire token, e.g. {} or [1,2], leaving the reader on the
                // next property.
                reader.Skip();
                // ReSharper disable once ExpressionIsAlwaysNull
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public override bool CanConvert(Type objectType) => true;
    }
}
