/*
 * Serializes and deserializes objects with Json.NET using one shared settings object for both
 * directions.
 */
using Castle.Core.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Welmeno.CardManager.Services
{
    public class JsonConvertService : IJsonConvertService
    {
        public ILogger Logger { get; set; }

        /// <summary>
        /// Property names are written in camelCase without indentation, so a property FirstName
        /// becomes "firstName" on a single line.
        /// </summary>
        private JsonSerializerSettings serializerSettings = new JsonSerializerSettings()
        {
            Formatting = Formatting.None,
            ContractResolver = new DefaultContractResolver()
            {
                NamingStrategy = new CamelCaseNamingStrategy()
            }
        };

        public JsonConvertService()
        {
            this.Logger = NullLogger.Instance;
        }

        public string SerializeObject<T>(T value)
        {
            return JsonConvert.SerializeObject(value, serializerSettings);
        }

        public T DeserializeObject<T>(string value)
        {
            return JsonConvert.DeserializeObject<T>(value, serializerSettings);
        }
    }
}
