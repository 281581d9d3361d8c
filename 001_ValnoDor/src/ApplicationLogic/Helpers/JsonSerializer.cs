/*
 * Wraps a Newtonsoft serializer behind RestSharp's ISerializer and exports it to the MEF container
 * under both the interface and its own type, for resolution such as IoC.Get in DebugHelpers. Both
 * constructors set ContentType to application/json. The parameterless one builds a serializer that
 * ignores reference loops and missing members and writes nulls and defaults. Serialize writes
 * through a JsonTextWriter into a StringWriter and returns the text, indented unless shortFormat
 * is set.
 */
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Newtonsoft.Json;
using RestSharp.Serializers;

namespace ValnoDor.ApplicationLogic.Helpers
{
    /// <summary>
    ///     Default JSON Serializer
    /// </summary>
    [Export(typeof(ISerializer))]
    [Export(typeof(JsonSerializer))]
    public class JsonSerializer : ISerializer
    {
        /// <summary>
        /// Shared by all Serialize calls; its settings decide how loops, nulls and defaults are
        /// written.
        /// </summary>
        private readonly Newtonsoft.Json.JsonSerializer _serializer;

        /// <summary>
        /// Used by IOC container.
        /// </summary>
        [ImportingConstructor]
        public JsonSerializer()
        {
            ContentType = "application/json";
            // Ignoring reference loops lets graphs with back-references serialize, skipping the
            // repeated reference instead of throwing.
            _serializer = new Newtonsoft.Json.JsonSerializer
            {
                MissingMemberHandling = MissingMemberHandling.Ignore,
                NullValueHandling = NullValueHandling.Include,
                DefaultValueHandling = DefaultValueHandling.Include,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore
            };
        }

        /// <summary>
        /// Uses the given serializer
        /// </summary>
        public JsonSerializer(Newtonsoft.Json.JsonSerializer serializer)
        {
            ContentType = "application/json";
            // The given serializer is used as is, with its own settings.
            _serializer = serializer;
        }

        /// <summary>
        /// Readable format
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public string Serialize(object obj)
        {
            // A one-argument call binds here rather than to the optional-parameter overload, so it
            // always gives indented output.
            return Serialize(obj, false);
        }

        /// <summary>
        /// Different formats
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="shortFormat"></param>
        /// <returns></returns>
        public string Serialize(object obj, bool shortFormat = false)
        {
            using (var stringWriter = new StringWriter())
            {
                using (var jsonTextWriter = new JsonTextWriter(stringWriter))
                {
                    jsonTextWriter.Formatting = shortFormat ? Formatting.None : Formatting.Indented;
                    jsonTextWriter.QuoteChar = '"';

                    // Output goes straight to the StringWriter, whose text is read before either
                    // writer is disposed.
                    _serializer.Serialize(jsonTextWriter, obj);

                    return stringWriter.ToString();
                }
            }
        }

        public string DateFormat { get; set; }
        public string RootElement { get; set; }
        public string Namespace { get; set; }
        public string ContentType { get; set; }
    }
}
