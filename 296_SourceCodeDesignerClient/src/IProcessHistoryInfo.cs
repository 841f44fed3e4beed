/*
 * A history record of a process, adding a history id and comment to IProcessInfo.
 */
using Newtonsoft.Json;

namespace SourceCode.Designer.Client
{
  public interface IProcessHistoryInfo:IProcessInfo
  {
      [JsonProperty("historyId")]
      int HistoryId { get; set; }
      [JsonProperty("comment")] 
      string Comment { get; set; }
  }
}
