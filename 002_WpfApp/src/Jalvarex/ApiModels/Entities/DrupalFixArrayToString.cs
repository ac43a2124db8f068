/*
 * Reads a JSON value that may come as a string, an array of strings or any other shape, and hands
 * back either a string or null. Arrays are joined with ';', empty arrays and JSON nulls become
 * null, and other tokens are skipped. Any exception during the read is swallowed and yields null,
 * while writing passes the value through JToken.FromObject.
 */
using System;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Jalvarex.ApiModels.Entities
{
    public class DrupalFixArrayToString : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) =>
            // ReSharper disable once AssignNullToNotNullAttribute
            JToken.FromObject(value).WriteTo(writer);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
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

                if (reader.TokenType == JsonToken.StartArray)
                {
                    var array = (JArray)JToken.ReadFrom(reader);
                    if (array.Count == 0)
                    {
                        return null;
                    }
                    else
                    {
                        // Appends each element followed by ';', then drops the final ';':
                        // ["a","b"] builds "a;b;" and returns "a;b".
                        return array
                            .Aggregate(new StringBuilder(),
                                (sb, s) => sb.Append((string) s).Append(';'),
                                sb => sb.Remove(sb.Length - 1, 1).ToString());
                    }
                }

                // Skip consumes the whole unexpected token, an object with all its children
                // included, so the reader stays aligned for the next property.
                reader.Skip();
                // ReSharper disable once ExpressionIsAlwaysNull
                return null;
            }
            catch (Exception)
            {
                // An element that cannot be cast to string lands here and also reads as null.
                return null;
            }
        }

        public override bool CanConvert(Type objectType) => true;
    }
}
