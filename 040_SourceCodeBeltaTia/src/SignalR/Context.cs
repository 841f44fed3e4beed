using System;
using Microsoft.AspNet.SignalR;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Management;

namespace SourceCode.BeltaTia.SignalR
{
  /// <summary>Information surrounding the version, current solution and the workspace client</summary>
  [JsonConverter(typeof(InstructionConverter))]
  public class Context : IContext
  {
    /// <summary>
    /// Backing cache for BufferHash; null until first read.
    /// </summary>
    private byte[] _bufferHash;

    /// <inheritdoc/>
    [JsonProperty("host")]
    public string Host { get; set; }

    /// <inheritdoc />
    [JsonProperty("solutionId")]
    public string SolutionId { get; set; }

    /// <inheritdoc />
    [JsonProperty("projectId")]
    public int ProjectId { get; set; }

    /// <inheritdoc />
    [JsonProperty("created")]
    public long Created { get; set; }

    /// <inheritdoc />
    [JsonProperty("hash")]
    public string Hash { get; set; }

    /// <inheritdoc />
    [JsonIgnore]
    public byte[] BufferHash
    {
      get
      {
        // Computed once from Hash and cached; setting Hash after the first read does not refresh
        // these bytes.
        if (_bufferHash == null) _bufferHash = CreateBufferHash();
        return _bufferHash;
      }
    }

    /// <inheritdoc />
    [JsonProperty("clientIdentifier")]
    public string ClientIdentifier { get; set; }

    /// <inheritdoc />
    [JsonProperty("designerVersion")]
    public int? DesignerVersion { get; set; }

    private byte[] CreateBufferHash()
    {
      // A missing hash yields an empty array rather than null, so callers can always read Length.
      if (Hash == null) return new byte[0];

      // Two hex characters make one byte, so an odd-length hash drops its last character; "0aF"
      // gives one byte, 0x0A.
      var bytes = new byte[Hash.Length / 2];
      for (var i = 0; i < bytes.Length; i++)
      {
        var high = i * 2;
        // The first character of each pair is the high nibble: "a3" gives 0xA0 + 0x03 = 0xA3.
        var hVal  = (byte)(HexLookup(Hash[high]) << 4);
        var l = HexLookup(Hash[high + 1]);
        bytes[i] = (byte)(hVal + l);
      }

      return bytes;
    }

    private byte HexLookup(char value)
    {
      if (value >= '0' && value <= '9') return (byte)(value - '0');
      if (value >= 'a' && value <= 'f') return (byte)(10 + (value - 'a'));
      if (value >= 'A' && value <= 'F') return (byte)(10 + (value - 'A'));
      // Any character outside 0-9, a-f and A-F aborts the whole conversion.
      throw new FormatException();
    }

    /// <summary>Convert a <see cref="JObject"/> to an instance of <see cref="Context"/></summary>
    /// <param name="jObject">The <see cref="JObject"/> to convert</param>
    /// <returns>An instance of <see cref="Context"/></returns>
    public static Context Deserialize(JObject jObject)
    {
      try
      {
        dynamic obj = (dynamic)jObject;
        // Absent properties fall back to null, 0 or a null version instead of throwing.
        return new Context
        {
          Host = obj.host != null ? (string)obj.host : null,
          SolutionId = obj.solutionId != null ? (string)obj.solutionId : null,
          ProjectId = obj.projectId != null ? (int)obj.projectId : 0,
          Created = obj.created != null ? (long)obj.created : 0,
          Hash = obj.hash != null ? (string)obj.hash : null,
          DesignerVersion = obj.designerVersion != null ? (int?)obj.designerVersion : null,
          ClientIdentifier = obj.clientIdentifier != null ? (string)obj.clientIdentifier : null
        };
      }
      catch (Exception ex)
      {
        // Conversion failures such as a non-numeric projectId are rethrown as HubException, which
        // SignalR passes back to the calling client with the original message.
        throw new HubException(ex.Message, ex);
      }
    }

    /// <summary>Convert the <see cref="IContext"/> passed in to a <see cref="JObject"/>, writing it to a <see cref="JsonWriter"/>
    /// </summary>
    /// <param name="writer">The <see cref="JsonWriter"/> to write the <see cref="JObject"/> to</param>
    /// <param name="value">The value to serialise</param>
    /// <param name="serializer">The <see cref="JsonSerializer"/> to use</param>
    public static void Serialize(JsonWriter writer, Context value, JsonSerializer serializer)
    {
      // Writes the same property names that Deserialize reads, so the output can be read back into
      // an equal Context.
      writer.WriteStartObject();
      writer.WritePropertyName("host");
      writer.WriteValue(value.Host);
      writer.WritePropertyName("solutionId");
      writer.WriteValue(value.SolutionId);
      writer.WritePropertyName("projectId");
      writer.WriteValue(value.ProjectId);
      writer.WritePropertyName("created");
      writer.WriteValue(value.Created);
      writer.WritePropertyName("hash");
      writer.WriteValue(value.Hash);
      writer.WritePropertyName("designerVersion");
      writer.WriteValue(value.DesignerVersion);
      writer.WritePropertyName("clientIdentifier");
      writer.WriteValue(value.ClientIdentifier);
      writer.WriteEndObject();
    }
  }
}
