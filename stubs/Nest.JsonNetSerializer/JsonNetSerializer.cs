// Stand-in for NEST.JsonNetSerializer, written from the project's callers: a source serializer
// for NEST 7 over Newtonsoft.Json (documents are read and written with Json.NET settings), and
// the ConnectionSettings hook the callers use to change those settings.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Elasticsearch.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Nest.JsonNetSerializer
{
    /// <summary>Reads and writes document sources with Json.NET; field names follow the
    /// connection's field name inferrer, so they match the names NEST puts into queries.</summary>
    public class JsonNetSerializer : IElasticsearchSerializer
    {
        private readonly JsonSerializer _serializer;
        private readonly JsonSerializer _indented;

        public JsonNetSerializer(IConnectionSettingsValues connectionSettings, Action<JsonSerializerSettings> modifySettings)
        {
            JsonSerializer Create(Formatting formatting)
            {
                var settings = new JsonSerializerSettings
                {
                    ContractResolver = new InferrerContractResolver(connectionSettings),
                    NullValueHandling = NullValueHandling.Ignore,
                    Formatting = formatting
                };
                modifySettings?.Invoke(settings);
                return JsonSerializer.Create(settings);
            }
            _serializer = Create(Formatting.None);
            _indented = Create(Formatting.Indented);
        }

        public object Deserialize(Type type, Stream stream)
        {
            using (var reader = new JsonTextReader(new StreamReader(stream)))
                return _serializer.Deserialize(reader, type);
        }

        public T Deserialize<T>(Stream stream) => (T)Deserialize(typeof(T), stream);

        public Task<object> DeserializeAsync(Type type, Stream stream, CancellationToken cancellationToken = default(CancellationToken)) =>
            Task.FromResult(Deserialize(type, stream));

        public Task<T> DeserializeAsync<T>(Stream stream, CancellationToken cancellationToken = default(CancellationToken)) =>
            Task.FromResult(Deserialize<T>(stream));

        public void Serialize<T>(T data, Stream stream, SerializationFormatting formatting = SerializationFormatting.None)
        {
            var writer = new StreamWriter(stream, new System.Text.UTF8Encoding(false), 1024, leaveOpen: true);
            using (var json = new JsonTextWriter(writer))
            {
                (formatting == SerializationFormatting.Indented ? _indented : _serializer).Serialize(json, data);
                json.Flush();
            }
        }

        public Task SerializeAsync<T>(T data, Stream stream, SerializationFormatting formatting = SerializationFormatting.None, CancellationToken cancellationToken = default(CancellationToken))
        {
            Serialize(data, stream, formatting);
            return Task.CompletedTask;
        }

        private class InferrerContractResolver : DefaultContractResolver
        {
            private readonly IConnectionSettingsValues _settings;
            public InferrerContractResolver(IConnectionSettingsValues settings) { _settings = settings; }
            protected override string ResolvePropertyName(string propertyName) => _settings.DefaultFieldNameInferrer(propertyName);
        }
    }

    public static class ConnectionSettingsExtensions
    {
        /// <summary>Returns settings for the same nodes whose documents go through Json.NET with the
        /// settings <paramref name="modifier"/> changes. Other settings are not carried over, so it is
        /// called first, right after the constructor.</summary>
        public static ConnectionSettings SetJsonSerializerSettingsModifier(this ConnectionSettings settings, Action<JsonSerializerSettings> modifier)
        {
            IConnectionConfigurationValues values = settings;
            return new ConnectionSettings(values.ConnectionPool, values.Connection, (builtin, connectionSettings) => new JsonNetSerializer(connectionSettings, modifier));
        }
    }
}
