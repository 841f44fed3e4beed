namespace SourceCode.Forms.Controls.Web
{
  using System;
  using System.Configuration;
  using System.IO;
  using System.IO.Compression;
  using System.Linq;
  using System.Text;
  using System.Text.RegularExpressions;
  using System.Web;
  using System.Web.Script.Serialization;
  using SourceCode.Forms.Controls.Web.Exceptions;
  using SourceCode.Forms.Controls.Web.SDK.Attributes;
  using SourceCode.Forms.Controls.Web.SDK.Utilities;
  using SourceCode.Forms.Controls.Web.Properties;

  /// <summary>
  /// Handler class to process the Save As PDF control Server request.
  /// </summary>
  [ClientAjaxHandler("SaveAsPDFHandler.handler")]
  internal class SaveAsPDFHandler : IHttpHandler
  {
    /// <summary>
    /// Gets a value indicating whether the handler instance can be reused.
    /// </summary>
    public bool IsReusable
    {
      // No fields hold request data; the only shared state is the static read-only regexes, so one
      // instance can serve many requests.
      get { return true; }
    }

    /// <summary>Processes a request to process the executeMethod object.</summary>
    /// <param name="context">The HttpContext object.</param>
    public void ProcessRequest(HttpContext context)
    {
      try
      {
        // Set first so that both the JSON result and the exception text are sent as text/plain.
        context.Response.ContentType = "text/plain";

        SaveAsPDFRequest saveAsPDFRequest = new SaveAsPDFRequest();

        saveAsPDFRequest.AssociationSO = context.Request.Form["SmartObjectGuid"];
        saveAsPDFRequest.AssociationMethod = context.Request.Form["SmartObjectMethod"];

        if (ControlHelper.ObfuscateMethodNames)
        {
          // Decrypted against the posted SmartObjectGuid, mirroring the encryption against
          // AssociationSO in SaveAsPDF.CreateChildControls.
          saveAsPDFRequest.AssociationMethod = ControlHelper.DecryptSmartObjectMethodName(saveAsPDFRequest.AssociationMethod, saveAsPDFRequest.AssociationSO);
        }

        saveAsPDFRequest.FileProperty = context.Request.Form["FileProperty"];
        saveAsPDFRequest.HTML = this.FixTheme(context.Request.Form["HTML"], context.Request.Form["ServerTheme"]);
        saveAsPDFRequest.KeyPropertyName = context.Request.Form["KeyPropertyName"];
        saveAsPDFRequest.PageOrientation = context.Request.Form["PageOrientation"];
        saveAsPDFRequest.PageSize = context.Request.Form["PageSize"];
        // A configured Forms.Controls.SaveAsPDF.BaseURL app setting takes precedence; only without
        // it is the posted UrlBase used, after its host is checked.
        saveAsPDFRequest.UrlBase = System.Configuration.ConfigurationManager.AppSettings["Forms.Controls.SaveAsPDF.BaseURL"] ?? GetRequestUrlBase(context);
        saveAsPDFRequest.FileName = context.Request.Form["FileName"];
        saveAsPDFRequest.LeftMargin = context.Request.Form["LeftMargin"];
        saveAsPDFRequest.RightMargin = context.Request.Form["RightMargin"];
        saveAsPDFRequest.TopMargin = context.Request.Form["TopMargin"];
        saveAsPDFRequest.BottomMargin = context.Request.Form["BottomMargin"];
        saveAsPDFRequest.CleanIFrames = context.Request.Form["CleanIFrames"];

        bool appendDate = true;
        // TryParse assigns false when the field is missing or not a boolean, so the true
        // initializer never survives; only a posted "true", in any letter case, enables the date.
        bool.TryParse(context.Request.Form["AppendDate"], out appendDate);

        if (appendDate || string.IsNullOrEmpty(saveAsPDFRequest.FileName))
        {
          // The "s" format with colons replaced gives "yyyy-MM-ddTHH_mm_ss", appended with no
          // separator, so "Report" becomes "Reportyyyy-MM-ddTHH_mm_ss". An empty name gets the
          // timestamp alone even when AppendDate is false.
          saveAsPDFRequest.FileName = saveAsPDFRequest.FileName + System.DateTime.Now.ToString("s").Replace(':', '_');
        }

        if (string.IsNullOrEmpty(saveAsPDFRequest.AssociationSO))
        {
          // With no smart object posted, all four association values are replaced by fixed
          // defaults, discarding any posted method, file property or key property.
          saveAsPDFRequest.AssociationSO = "PDF File";
          saveAsPDFRequest.AssociationMethod = "Create";
          saveAsPDFRequest.FileProperty = "PDF";
          saveAsPDFRequest.KeyPropertyName = "ID";
        }

        if (string.IsNullOrEmpty(saveAsPDFRequest.PageSize))
        {
          saveAsPDFRequest.PageSize = "Letter";
        }

        if (string.IsNullOrEmpty(saveAsPDFRequest.PageOrientation))
        {
          saveAsPDFRequest.PageOrientation = "Portrait";
        }

        JavaScriptSerializer javaScriptSerializer = new JavaScriptSerializer();
        context.Response.Write(javaScriptSerializer.Serialize(SaveAsPDFRequest.ExecuteSaveAsPDFMethod(saveAsPDFRequest)));
      }
      catch (Exception ex)
      {
        // Catches failures from every step above, including the ArgumentException from
        // GetRequestUrlBase; the client then receives parsed exception text instead of JSON.
        string resultString = ExceptionHandler.ParseException(ex, SaveAsPDFResources.PDFExceptionText);
        context.Response.Write(resultString);
      }
    }

    //************************
    //***Utility Functions***
    //************************
    /// <summary>
    /// Gets the posted base URL, which must point to the host that received the request.
    /// </summary>
    /// <param name="context">The HttpContext object.</param>
    /// <returns>The base URL value</returns>
    private static string GetRequestUrlBase(HttpContext context)
    {
      string urlBase = context.Request.Form["UrlBase"];

      if (string.IsNullOrEmpty(urlBase))
      {
        // A null or empty posted value is returned unchanged, so UrlBase stays empty rather than
        // failing.
        return urlBase;
      }

      Uri baseUri;
      // Only an absolute http or https URL is accepted, and its host must equal the request's
      // host, ignoring case; a relative path, another scheme or another host throws.
      if (!Uri.TryCreate(urlBase, UriKind.Absolute, out baseUri)
          || (baseUri.Scheme != Uri.UriSchemeHttp && baseUri.Scheme != Uri.UriSchemeHttps)
          || !string.Equals(baseUri.Host, context.Request.Url.Host, StringComparison.OrdinalIgnoreCase))
      {
        throw new ArgumentException("The base URL must refer to the host of the request.", "UrlBase");
      }

      return urlBase;
    }
    /// <summary>
    /// Zips the specified reference data.
    /// </summary>
    /// <param name="referenceData">The reference data.</param>
    /// <returns>The Zipped string value</returns>
    private string Zip(string referenceData)
    {
      string zippedData = string.Empty;

      using (MemoryStream stream = new MemoryStream())
      {
        using (GZipStream gz = new GZipStream(stream, CompressionMode.Compress))
        {
          byte[] buffer = Encoding.UTF8.GetBytes(referenceData);
          gz.Write(buffer, 0, buffer.Length);
        }

        // The inner using has already closed the gzip stream, which flushes its final block, so
        // ToArray holds the complete output. The Base64 text has '+' and '/' swapped for '-' and
        // '_', and keeps its '=' padding.
        zippedData = Convert.ToBase64String(stream.ToArray()).Replace('+', '-').Replace('/', '_');
      }

      return zippedData;
    }

    /// <summary>
    /// Captures the text between "CombinedResource.ashx?d=" and the next '&amp;' inside a link tag;
    /// a d parameter that is not followed by '&amp;' does not match.
    /// </summary>
    private static readonly Regex _findCombined =
        new Regex(@"<link[^<>]*CombinedResource.ashx\?d=([^<>&]*)&",
            RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.CultureInvariant);

    /// <summary>
    /// Matches a path such as "/Styles/Themes/Blue.css", with "Blue" in group 1, but skips
    /// "/Styles/Themes/Core.css"; the name may hold only word characters and spaces.
    /// </summary>
    private static readonly Regex _findTheme =
        new Regex(@"\/Styles\/Themes\/(?!\bCore\b)([\w ]*)\.css",
            RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.CultureInvariant);

    /// <summary>
    /// Decrypt and Encrypt both use this purpose, so the rewritten parameter can be decrypted the
    /// same way it was read.
    /// </summary>
    private const string CombinedResourcePurpose = "SourceCode.Forms.AppFramework.CombinedResource";

    private string FixTheme(string html, string serverTheme)
    {
      // Binds the MachineKeyUtility transforms; the overload below takes them as delegates and
      // contains all the matching and splicing.
      return FixTheme(html, serverTheme,
        (referenceData) => MachineKeyUtility.Decrypt(referenceData, true, true, new[] { CombinedResourcePurpose }),
        (combinedResources) => MachineKeyUtility.Encrypt(combinedResources, true, true, new[] { CombinedResourcePurpose }));
    }

    internal string FixTheme(string html, string serverTheme, Func<string, string> decrypt, Func<string, string> encrypt)
    {
      // Any server theme other than empty or "default" triggers the rewrite; otherwise the HTML is
      // returned unchanged.
      if (!string.IsNullOrEmpty(serverTheme) && serverTheme.ToLower() != "default")
      {
        StringBuilder sb = new StringBuilder();

        // Only the first combined-resource link is examined, and only the first non-Core theme
        // within it is replaced.
        var combinedMatch = _findCombined.Match(html);

        if (combinedMatch.Success)
        {
          var combinedResources = combinedMatch.Groups[1].Value;
          var decrypted = decrypt(combinedResources);
          var themeMatch = _findTheme.Match(decrypted);

          if (themeMatch.Success)
          {
            // The result keeps the HTML before and after the captured d value and re-encrypts only
            // the middle. For example, a decrypted "a;/Styles/Themes/Blue.css;b" with serverTheme
            // "Green" becomes "a;/Styles/Themes/Green.css;b" before encryption.
            sb.Append(html.Substring(0, combinedMatch.Groups[1].Index));

            var newString = new StringBuilder();
            newString.Append(decrypted.Substring(0, themeMatch.Index));
            newString.AppendFormat("/Styles/Themes/{0}.css", serverTheme);
            newString.Append(decrypted.Substring(themeMatch.Index + themeMatch.Length));

            sb.Append(encrypt(newString.ToString()));

            sb.Append(html.Substring(combinedMatch.Groups[1].Index + combinedMatch.Groups[1].Length));

            html = sb.ToString();
          }
        }
      }

      // If either regex fails to match, the original HTML is returned as it was posted.
      return html;
    }
  }
}
