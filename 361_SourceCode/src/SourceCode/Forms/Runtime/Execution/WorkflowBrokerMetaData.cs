/*
 * Carries workflow method metadata such as method, shared and managed user, type, value and an
 * allocated flag, read from the names of a JSON object and written back as name/value pairs.
 * ProcessMetaDataNodeName lets a caller hand over a first name it has already read.
 */
using System;
using SourceCode.Json;
using SourceCode.Workflow.Client;

namespace SourceCode.Forms.Runtime.Execution
{
  internal class WorkflowBrokerMetaData : BrokerMetaData
  {
    internal string Method { get; set; }
    internal string SharedUser { get; set; }
    internal string ManagedUser { get; set; }
    internal string Type { get; set; }
    internal string Value { get; set; }
    internal string Allocated { get; set; } //Allocated - Boolean
    internal bool IsAllocated
    {
      // True only when Allocated is the text TRUE in any letter case.
      get { return Allocated.Equals("TRUE", StringComparison.OrdinalIgnoreCase);  }
    }

    //Need this to rebuild the Meta data when allocating/deallocating
    internal string ProcessMetaDataNodeName { get; set; }

    #region Json methods
    /// <summary>
    /// Stops when the reader reports the end of the object without reading that token, leaving it
    /// to the caller; unknown names are skipped instead of rejected.
    /// </summary>
    internal override void ReadJson(JsonReader reader)
    {
      var id = string.Empty;
      while (reader.JsonType != JsonReaderTypes.EndObject)
      {
        // A pending node name is used once as the first id and then cleared; e.g. with METHOD
        // pending, the first string read goes to Method.
        if (!string.IsNullOrEmpty(ProcessMetaDataNodeName))
        {
          id = ProcessMetaDataNodeName;
          ProcessMetaDataNodeName = null;
        }
        else
          id = reader.ReadName();
        switch (id.ToUpperInvariant())
        {
          case "METHOD":
            Method = reader.ReadString();
            break;
          case "SHAREDUSER":
            SharedUser = reader.ReadString();
            break;
          case "MANAGEDUSER":
            ManagedUser = reader.ReadString();
            break;
          case "TYPE":
            Type  = reader.ReadString();
            break;
          case "VALUE":
            Value = reader.ReadString();
            break;
          case "ALLOCATED": 
            Allocated = reader.ReadString();
            break;
          default:
            reader.Skip();
            break;
        }
      }
    }

    internal override void WriteJson(JsonWriter writer)
    {
      if (writer == null)
        throw new ArgumentNullException(nameof (writer));

      // Writes only non-empty values, under the names id, methodexecuted, typeofview, actualvalue
      // and value, with no braces; Allocated is not written.
      if(! string.IsNullOrEmpty(Method))
        writer.WriteNameValue("id", Method);
      if (!string.IsNullOrEmpty(SharedUser))
        writer.WriteNameValue("methodexecuted", SharedUser);
      if (!string.IsNullOrEmpty(ManagedUser))
        writer.WriteNameValue("typeofview", ManagedUser);
      if (!string.IsNullOrEmpty(Type))
        writer.WriteNameValue("actualvalue", Type);
      if (!string.IsNullOrEmpty(Value))
        writer.WriteNameValue("value", Value);
    }
    #endregion

    /// <summary>
    /// Member-wise copy; the strings declared here are immutable, so they cannot change through the
    /// clone.
    /// </summary>
    internal override object Clone()
    {
      return this.MemberwiseClone() as WorkflowBrokerMetaData;
    }
  }
}
