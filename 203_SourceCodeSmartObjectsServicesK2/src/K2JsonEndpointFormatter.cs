/*
 * Supplies one shared JSON formatter for the K2 management broker that replaces the base
 * serializer's output with Json.NET under fixed settings. The singleton is built with a null
 * logger, so Init must run to attach one.
 */
namespace SourceCode.SmartObjects.Services.K2Management
{
  using System.IO;
  using Newtonsoft.Json;
  using SourceCode.Logging;
  using SourceCode.SmartObjects.Services.Endpoints.Common;

  public class K2JsonEndpointFormatter : JsonSerializerEndpointFormatter
  {
    public static K2JsonEndpointFormatter Instance { get; } = new K2JsonEndpointFormatter();
    /// <summary>
    /// No type names are written and reference cycles are skipped rather than throwing. Nulls and
    /// default values are kept, so every member appears in the output.
    /// </summary>
    private JsonSerializerSettings _jsonSerializerSettings = new JsonSerializerSettings
    {
      TypeNameHandling = TypeNameHandling.None,
      TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Full,
      NullValueHandling = NullValueHandling.Include,
      ObjectCreationHandling = ObjectCreationHandling.Replace,
      MissingMemberHandling = MissingMemberHandling.Ignore,
      ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
      ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
      DefaultValueHandling = DefaultValueHandling.Include,
      Formatting = Formatting.None,
      PreserveReferencesHandling = PreserveReferencesHandling.None
    };

    private K2JsonEndpointFormatter() : base(false, typeof(K2JsonEndpointFormatter).Assembly, (ILogger)null, "K2ManagementBroker") { }

    public static void Init(ILogger logger)
    {
      K2JsonEndpointFormatter.Instance.Logger = logger;
    }

    public override void Serialize(Stream stream, object value, System.Type type)
    {
      // Disposing the writer flushes the JSON and, with this constructor, also closes the passed
      // stream, so the caller cannot write to it afterwards.
      using (StreamWriter writer = new StreamWriter(stream))
      {
        var json = JsonConvert.SerializeObject(value, Formatting.None, _jsonSerializerSettings);
        writer.Write(json);
      }
    }
  }
}
