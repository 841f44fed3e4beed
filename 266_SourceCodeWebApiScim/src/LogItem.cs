/*
 * A plain property bag describing one logged resource operation. It ties the record to its request
 * through a correlation id, URL, user, timing values and the HTTP context.
 */
using System;
using System.Web;
using static SourceCode.Security.UserRoleManager.Client.UserRoleManagerServer;

internal sealed class LogItem
{
  public ResourceOperationLog Type { get; set; }
  public Guid CorrelationId { get; set; }
  public string ProviderInstanceId { get; set; }
  public string Url { get; set; }
  public string Data { get; set; }
  public string User { get; set; }
  public string OperationName { get; set; }
  public int DurationTime { get; set; }
  public DateTime CapturedAtUtc { get; set; }
  public HttpContext Context { get; set; }
}
