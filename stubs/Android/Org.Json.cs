// Stand-in for Mono.Android's Org.Json.JSONObject (and Xamarin.Android.Net's AndroidClientHandler), over System.Text.Json.
using System.Text.Json.Nodes;

namespace Org.Json
{
    public class JSONObject : Java.Lang.Object
    {
        private readonly JsonObject json;

        public JSONObject(string json) : this(JsonNode.Parse(json).AsObject())
        {
        }

        private JSONObject(JsonObject json)
        {
            this.json = json;
        }

        public bool IsNull(string name) => json[name] == null;

        /// <summary>
        /// An object or array value throws here; Android's getString instead returns the string
        /// form of any value present.
        /// </summary>
        public string GetString(string name) => json[name] is JsonValue value ? value.ToString() : throw new JSONException($"No value for {name}");

        public JSONObject GetJSONObject(string name) => json[name] is JsonObject value ? new JSONObject(value) : throw new JSONException($"No JSONObject for {name}");

        public override string ToString() => json.ToJsonString();
    }

    public class JSONException : Java.Lang.Throwable
    {
        public JSONException(string message) : base(message)
        {
        }
    }
}

namespace Xamarin.Android.Net
{
    public class AndroidClientHandler : System.Net.Http.HttpClientHandler
    {
    }
}
