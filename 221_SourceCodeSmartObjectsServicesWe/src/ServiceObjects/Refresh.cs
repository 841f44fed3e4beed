/*
 * Exposes refresh operations for the OData and workflow services as a service object. CheckEnabled
 * and CheckForRefresh use RefreshManager to report whether settings, CORS or SmartObject data
 * changed since the caller's LastModified. The Refresh*Service methods send a request carrying a
 * newly created API key to a broker endpoint and copy the HTTP status and message back. Inputs and
 * outputs travel through the public properties: callers set ServiceType, the checksums and
 * LastModified before a call and read the results afterwards. Each HTTP refresh outcome is also
 * recorded on the service package reached through ServiceConfiguration.
 */
namespace SourceCode.SmartObjects.Services.WebApiSettings.ServiceObjects
{
  using System;
  using System.Diagnostics.CodeAnalysis;
  using System.IO;
  using System.Linq;
  using System.Net;
  using Contexts;
  using Data;
  using Data.Models;
  using Endpoints.Common;
  using Extensions;
  using Interfaces;
  using Newtonsoft.Json.Linq;
  using Security;
  using ServiceSDK.Attributes;
  using ServiceSDK.Objects;
  using ServiceSDK.Types;

  [ServiceObject(ServiceObjectName, ServiceObjectName, null)]
  public class Refresh : IRefresh
  {
    internal const string ServiceObjectName = "Refresh";
    internal const string RefreshODataServiceMethodDisplayName = "Refresh OData Service";
    internal const string RefreshWorkflowServiceMethodDisplayName = "Refresh Workflow Service";
    internal const string EnabledSettingSuffix = "_ENABLE";
    private const string ServiceTypeDisplayName = "Service Type";
    private const string ServiceTypeDescription = "Either 'odata' or 'workflow'";
    private const string MessageJsonToken = "Message";
    /// <summary>
    /// The two ServiceType values named in the property description.
    /// </summary>
    internal static readonly string[] ServiceTypes = { "odata", "workflow" };
    private readonly IToken _token;
    private readonly IK2DbContext _k2DbContext;
    /// <summary>
    /// Backing field for LastModified, which normalizes every value it is given.
    /// </summary>
    private DateTime _lastModified;

    public Refresh() : this(null, null) { }

    public Refresh(IK2DbContext dataContext) : this(null, dataContext) { }

    /// <summary>
    /// Null dependencies are replaced with default implementations, so the parameterless and
    /// single-argument constructors produce a working instance.
    /// </summary>
    public Refresh(IToken token, IK2DbContext k2DbContext)
    {
      _token = token ?? new Token(new DacFactory());
      _k2DbContext = k2DbContext ?? new K2DbContext();
    }

    public ServiceConfiguration ServiceConfiguration { get; set; }

    [Property("HttpStatusCode", SoType.Number, "HttpStatusCode", null)]
    public int HttpStatusCode { get; set; }

    [Property("Message", SoType.Text, "Message", null)]
    public string Message { get; set; }

    [Property("Result", SoType.YesNo, "Result", "The result of a particular operation.")]
    public bool Result { get; set; }

    [Property("SettingValues", SoType.Memo, "SettingValues", "Collection of settings as name/value pairs.")]
    public string SettingValues { get; set; }

    [Property("SmartObjects", SoType.Memo, "SmartObjects", "List of SmartObjects that have been modified.")]
    public string SmartObjects { get; set; }

    [Property("Deleted", SoType.Memo, "Deleted", "List of SmartObjects that have been deleted.")]
    public string Deleted { get; set; }

    [Property("ServiceType", SoType.Text, "ServiceType", "Either 'odata' or 'workflow'")]
    public string ServiceType { get; set; }

    [Property("LastModified", SoType.DateTime, "LastModified", "DateTime of last refresh check or modification.")]
    public DateTime LastModified
    {
      get => _lastModified;
      // DateTime.MinValue, the value of an unset DateTime, is swapped for
      // DataConstants.SqlMinDateTime, and the result is then passed through EnsureUtc.
      set => _lastModified = _lastModified = (value == DateTime.MinValue ? DataConstants.SqlMinDateTime : value).EnsureUtc();
    }

    [Property("SmoChecksum", SoType.Number, "SmoChecksum", "Comparing this value identifies whether there have been any SmartObject changes.")]
    public int? SmoChecksum { get; set; }

    [Property("CorsChecksum", SoType.Number, "CorsChecksum", "Comparing this value identifies whether there have been any CORS setting changes.")]
    public int? CorsChecksum { get; set; }

    [AccessMethod(CheckServerAdmin = true, RequiredPermissions = new[] { ActionName.Read })]
    [Method("CheckEnabled", MethodType.Read, "CheckEnabled", "Identifies whether or not the service is enabled.", new[] { "ServiceType" }, new[] { "ServiceType" }, new[] { "Result" })]
    public IRefresh CheckEnabled()
    {
      // A new RefreshManager is built for each call around this instance and the database context.
      var worker = new RefreshManager(this, _k2DbContext);
      Result = worker.GetIsEnabled(ServiceType);
      return this;
    }

    [AccessMethod(CheckServerAdmin = true, RequiredPermissions = new[] { ActionName.Read })]
    [Method("CheckForRefresh", MethodType.Read, "Check for Refresh", "Checks if a refresh is necessary and identifies changes.",
      new[] { "ServiceType" },
      new[] { "ServiceType", "SmoChecksum", "CorsChecksum", "LastModified", "SmartObjects" },
      new[] { "Result", "SettingValues", "SmartObjects", "Deleted", "LastModified", "SmoChecksum", "CorsChecksum" })]
    public IRefresh CheckForRefresh()
    {
      // The caller-supplied timestamp is captured first because LastModified is overwritten with
      // the worker's timestamp at the end.
      var lastModified = LastModified;
      var worker = new RefreshManager(this, _k2DbContext);
      Result = worker.GetIsEnabled(ServiceType);

      // GetSettings returns the setting values for lastModified along with the current CORS
      // checksum. A non-empty string counts as a change below.
      SettingValues = worker.GetSettings(lastModified, out var corsChecksum);

      var oldCorsChecksum = CorsChecksum ?? default;
      // A null checksum on either side counts as 0. For example, old null and new 0 is no change,
      // while old 12 and new 15 is a change.
      Result = (corsChecksum ?? default) != oldCorsChecksum || !string.IsNullOrEmpty(SettingValues);
      CorsChecksum = corsChecksum;

      // SmartObject tracking applies only to the odata service type, compared case-insensitively.
      // A null ServiceType takes the else branch.
      if (ServiceType?.Equals("odata", StringComparison.OrdinalIgnoreCase) ?? false)
      {
        // Returns the modified and deleted SmartObject ids since lastModified, plus the new
        // SmartObject checksum.
        var smoChanges = worker.UpdateChangedSmartObjects(lastModified, out var smoChecksum);
        SmoChecksum = smoChecksum;

        var hasSmoChanges = smoChanges != null && !smoChanges.IsEmpty();
        // Result stays true if settings or CORS already changed, even when no SmartObjects
        // changed.
        Result = hasSmoChanges || Result;
        if (hasSmoChanges)
        {
          // Each list is serialized as Guid[] with the endpoint formatter, or set to empty when
          // that list has no entries.
          SmartObjects = smoChanges.Modified?.Any() == true ? WebApiSettingsJsonSerializerEndpointFormatter.Instance?.Serialize(smoChanges.Modified, typeof(Guid[])) : string.Empty;
          Deleted = smoChanges.Deleted?.Any() == true ? WebApiSettingsJsonSerializerEndpointFormatter.Instance?.Serialize(smoChanges.Deleted, typeof(Guid[])) : string.Empty;
        }
        else
        {
          SmartObjects = Deleted = string.Empty;
        }
      }
      else
      {
        // Non-odata checks do not track SmartObjects, so their checksum and lists are cleared.
        SmoChecksum = null;
        SmartObjects = Deleted = string.Empty;
      }

      // The worker's timestamp becomes the LastModified that the caller receives back for the next
      // check.
      LastModified = worker.Timestamp;

      return this;
    }

    [AccessMethod(CheckServerAdmin = true, RequiredPermissions = new[] { ActionName.Write })]
    [Method("RefreshODataService", MethodType.Read, "Refresh OData Service", null, new string[] { }, new string[] { }, new[] { "HttpStatusCode", "Message" })]
    public Refresh RefreshODataService() => RefreshService(Broker.ODataRefreshEndpoint);

    [AccessMethod(CheckServerAdmin = true, RequiredPermissions = new[] { ActionName.Write })]
    [Method("RefreshWorkflowService", MethodType.Read, "Refresh Workflow Service", null, new string[] { }, new string[] { }, new[] { "HttpStatusCode", "Message" })]
    public Refresh RefreshWorkflowService()
    {
      // The v1 endpoint is derived by replacing the preview path segment. If the configured URL
      // lacks that segment, both calls hit the same URL.
      var endpointV1 = Broker.WorkflowRefreshEndpoint?.Replace("/api/workflow/preview", "/api/workflow/v1");
      // Both refreshes always run; the result keeps the failure if exactly one failed.
      RefreshService(Broker.WorkflowRefreshEndpoint);
      var firstStatus = HttpStatusCode;
      var firstMessage = Message;
      RefreshService(endpointV1);
      // Example: preview returns 500 and v1 returns 200. The 500 and its message are restored, and
      // the package is marked unsuccessful again, undoing the success recorded by the second call.
      if (firstStatus >= 300 && HttpStatusCode < 300)
      {
        HttpStatusCode = firstStatus;
        Message = firstMessage;
        UpdateServicePackage(false);
      }

      return this;
    }

    /// <summary>
    /// Sends one request and fills HttpStatusCode and Message whether the server answers with
    /// success or with an error status. WebExceptions with any status other than ProtocolError,
    /// such as a connection failure, are not caught and reach the caller.
    /// </summary>
    private Refresh RefreshService(string endpoint)
    {
      if (string.IsNullOrWhiteSpace(endpoint))
        throw new ArgumentNullException(nameof(endpoint));

      try
      {
        var request = WebRequest.Create(endpoint);
        // Each call creates and stores a new token through Token.Create and sends it in the
        // X-Api-Key header.
        request.Headers.Add("X-Api-Key", _token.Create());

        ProcessWebResponse(ProcessWebRequest(request));
        // The package is marked successful only after the response has been read without throwing.
        UpdateServicePackage(true);
      }
      catch (WebException e) when (e.Status == WebExceptionStatus.ProtocolError)
      {
        // A protocol error still carries the server's response, which is read for its status and
        // message. If no response is attached, ProcessWebResponse throws ArgumentNullException.
        UpdateServicePackage(false);
        ProcessWebResponse(e.Response as HttpWebResponse);
      }

      return this;
    }

    /// <summary>
    /// Reads the whole body and stores either its JSON Message field or the raw text.
    /// </summary>
    internal void ProcessPayload(StreamReader reader)
    {
      var content = reader.ReadToEnd();
      Message = TryGetMessage(content);
    }

    [ExcludeFromCodeCoverage]
    internal virtual WebResponse ProcessWebRequest(WebRequest request) => request.GetResponse();

    /// <summary>
    /// Disposes the response, its stream and the reader. The cast requires an HttpWebResponse, so
    /// any other WebResponse type throws InvalidCastException.
    /// </summary>
    internal virtual void ProcessWebResponse(WebResponse response)
    {
      if (response == null)
        throw new ArgumentNullException(nameof(response));

      using (response)
      using (var stream = response.GetResponseStream())
      using (var reader = new StreamReader(stream))
      {
        HttpStatusCode = (int)((HttpWebResponse)response).StatusCode;
        ProcessPayload(reader);
      }
    }

    [ExcludeFromCodeCoverage]
    internal virtual void UpdateServicePackage(bool isSuccessful)
    {
      // Walks two Parent levels up from ServiceConfiguration to reach the service package, so
      // ServiceConfiguration must be set before any refresh method runs.
      ServiceConfiguration.Parent.Parent.ServicePackage.IsSuccessful = isSuccessful;
    }

    /// <summary>
    /// Example: the body {"message":"done"} yields done, because the key is matched
    /// case-insensitively. A body that is not a JSON object, or whose Message is missing or blank,
    /// is returned unchanged.
    /// </summary>
    private string TryGetMessage(string response)
    {
      try
      {
        var result = JObject.Parse(response)?.GetValue(MessageJsonToken, StringComparison.OrdinalIgnoreCase)?.Value<string>();
        if (!string.IsNullOrWhiteSpace(result))
          return result;
      }
      catch
      {
        // Wasn't JSON or the 'Message' wasn't defined
      }

      return response;
    }

    /// <summary>
    /// Keeps whichever result carries a failure, where only exactly 200 counts as success. When
    /// both results succeed or both fail, r1 is returned; otherwise the failed one is. For example,
    /// 200 and 404 gives r2, and 500 and 404 gives r1.
    /// </summary>
    public static Refresh operator &(Refresh r1, Refresh r2)
    {
      const int ok = 200;
      return r1.HttpStatusCode == ok && r2.HttpStatusCode == ok || r1.HttpStatusCode != ok && r2.HttpStatusCode != ok ? r1 : (r1.HttpStatusCode == ok ? r2 : r1);
    }
  }
}
