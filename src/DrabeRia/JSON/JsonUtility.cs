/*
 * Wraps Json.NET with one settings object shared by every call, turning its parse errors into
 * ClientApplicationException so callers catch a single library type.
 */
namespace DrabeRia.JSON
{
    using DrabeRia.Libs;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    /// <summary>
    ///     Serializes the library's messages to and from JSON.
    /// </summary>
    public class JsonUtility
    {
        private readonly JsonSerializerSettings settings;

        public JsonUtility() : this(null)
        {
        }

        public JsonUtility(JsonSerializerSettings settings)
        {
            // A null argument falls back to default Json.NET settings, so settings is never null.
            this.settings = settings ?? new JsonSerializerSettings();
        }

        public string Serialize(object value, Formatting formatting)
        {
            return JsonConvert.SerializeObject(value, formatting, this.settings);
        }

        public T Deserialize<T>(string json)
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(json, this.settings);
            }
            catch (JsonException exn)
            {
                // Only JsonException is wrapped, kept as the inner exception; other exceptions
                // pass through unchanged.
                throw new ClientApplicationException("Invalid JSON: " + exn.Message, exn);
            }
        }

        /// <summary>
        ///     The id of a ticket-creation answer {"ticket":{"id":N}}, or null when it has none.
        /// </summary>
        public string GetTicketId(string json)
        {
            try
            {
                JToken id = JObject.Parse(json).SelectToken("ticket.id");
                // A missing path or a JSON null gives null; otherwise the token's text, so
                // {"ticket":{"id":42}} yields "42". A non-object root makes Parse throw, which is
                // wrapped too.
                return id == null || id.Type == JTokenType.Null ? null : id.ToString();
            }
            catch (JsonException exn)
            {
                throw new ClientApplicationException("Invalid JSON: " + exn.Message, exn);
            }
        }
    }
}
