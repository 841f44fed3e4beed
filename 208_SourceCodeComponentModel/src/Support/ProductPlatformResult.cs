/*
 * Holds one result record (source id, code, message and status) and supports ISerializable.
 * GetObjectData writes four named entries, and the protected constructor reads the same names
 * back, so both sides must use matching names and types.
 */
namespace SourceCode.ComponentModel.Support
{
  using System;
  using System.Runtime.Serialization;

  [Serializable]
  public class ProductPlatformResult : ISerializable
  {
    public uint SourceId { get; private set; }
    public int Code { get; private set; }
    public string Message { get; private set; }
    public ProductPlatformResultStatus Status { get; private set; }

    /// <summary>
    /// With only a source id, Code stays 0, Message stays null and Status keeps its enum default.
    /// </summary>
    public ProductPlatformResult(uint sourceId)
    {
      this.SourceId = sourceId;
    }

    public ProductPlatformResult(uint sourceId, int code, string message, ProductPlatformResultStatus status)
      : this(sourceId)
    {
      this.Code = code;
      this.Message = message;
      this.Status = status;
    }

    #region Serialization
    protected ProductPlatformResult(SerializationInfo info, StreamingContext context)
    {
      this.Message = info.GetString("Message");
      this.SourceId = info.GetUInt32("SourceId");
      this.Code = info.GetInt32("Code");
      this.Status = (ProductPlatformResultStatus)info.GetValue("Status", typeof(ProductPlatformResultStatus));
    }

    public void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      info.AddValue("Message", this.Message);
      // Passing typeof(uint) stores the value as uint, which the GetUInt32 read in the constructor
      // relies on.
      info.AddValue("SourceId", this.SourceId, typeof(uint));
      info.AddValue("Code", this.Code);
      info.AddValue("Status", this.Status);
    }
    #endregion
  }
}
