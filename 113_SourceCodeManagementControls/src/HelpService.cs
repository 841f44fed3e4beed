/*
 * Opens help for a topic id in the browser. It finds a topic-map XML file under an install
 * directory read from the local machine registry, reads the url fragment of the matching topic,
 * appends it to a fixed base address, checks that the address answers, then launches it. The file
 * path is looked up once and cached until Dispose clears it.
 */
namespace SourceCode.Management.Controls
{
  using System;
  using System.Diagnostics;
  using System.Globalization;
  using System.IO;
  using System.Linq;
  using System.Net;
  using System.Xml.Linq;
  using System.Xml.XPath;

  using Microsoft.Win32;
  using SourceCode.Management.Controls.Framework;

  /// <summary>
  /// Provides a basic implementation of IHelpService that opens help topics for the add-in from the online help files.
  /// </summary>
  public class HelpService : IHelpService, IDisposable
  {
    private const string RegistrySubKey = @"SOFTWARE\SourceCode\belbera\belbera Core";

    private const string RegistryValue = "InstallDir";

    /// <summary>
    /// Falls back to the bare base address when the file, the matching element or its url attribute
    /// is missing. Example: id 12 with url "abc" gives the base address plus "#abc".
    /// </summary>
    public void ShowHelp(int id = 0)
    {
      var option = HelpLocationOptions.Online;

      const string BaseUrl = "http://help.vendor.example/onlinehelp/userguide/current/default.htm";

      string url = BaseUrl;
      
      var helpFile = this.GetHelpTopicsFile();
      if (!string.IsNullOrEmpty(helpFile) && File.Exists(helpFile))
      {
        var root = XElement.Load(helpFile);
        option = HelpLocationOptions.Online;
        if (root != null)
        {
          // The path is relative to the root, so only direct HelpTopic children of the root are
          // matched.
          var element = root.XPathSelectElement(string.Format("HelpTopic[@id='{0}']", id.ToString()));
          if(element != null)
          {
            var part = element.Attribute(XName.Get("url"))?.Value;

            if (part != null)
            {
              url = string.Format("{0}#{1}", BaseUrl, part);
            }
          }
        }
      }
      if (!string.IsNullOrEmpty(url))
      {
        switch (option)
        {
          default:
            throw new NotSupportedException();
          case HelpLocationOptions.Online:
            this.ShowOnlineHelp(url);
            break;
        }

        return;
      }
    }

    /// <summary>
    /// Display online help.
    /// </summary>
    /// <param name="helpUrl">Help URL</param>
    public void ShowOnlineHelp(string helpUrl)
    {
      try
      {
        var request = (HttpWebRequest)WebRequest.Create(helpUrl);
        // 20000 ms is a 20 second limit; default credentials let an authenticating server or proxy
        // accept the request.
        request.Timeout = 20000;
        request.Credentials = CredentialCache.DefaultCredentials;
        // Any failure in this block, such as a timeout, an error status or the scheme
        // ArgumentException, surfaces as an Exception with the no-connection message.
        using (var temp = request.GetResponse() as HttpWebResponse)
        if (temp != null && temp.StatusCode.ToString().Equals("OK"))
        {
          Uri resourceUri;
          // Only absolute http or https addresses are passed to Process.Start.
          if (Uri.TryCreate(helpUrl, UriKind.Absolute, out resourceUri) && (resourceUri.Scheme == Uri.UriSchemeHttp || resourceUri.Scheme == Uri.UriSchemeHttps))
          {
            Process.Start(helpUrl);
          }
          else
          {
            throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, Resources.InvalidUrl, helpUrl));
          }
        }
      }
      catch
      {
        throw new Exception(Resources.ErrorNoInternetConnection);
      }
    }

    #region private methods

    private enum HelpLocationOptions
    {
      Unknown,
      Local,
      Online
    }

    private const string HelpTopicFilename = @"HelpTopics.xml";

    private string _helpTopicFile;
    private string GetHelpTopicsFile()
    {
      // Only a non-empty result is cached; a failed lookup is repeated on the next call.
      if (string.IsNullOrEmpty(this._helpTopicFile))
      {
        string path = null;

        using (RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(RegistrySubKey))
        {
          if (registryKey != null)
          {
            path = registryKey.GetValue(RegistryValue, null)?.ToString();
          }
        }

        if (!string.IsNullOrEmpty(path))
        {
          // Searches the whole install tree recursively and keeps the first match, or null if none
          // exists.
          this._helpTopicFile = Directory.GetFiles(path, HelpTopicFilename, SearchOption.AllDirectories).FirstOrDefault();
        }
      }

      return this._helpTopicFile;
    }

    #endregion

    /// <summary>
    /// Clearing the cache makes the next ShowHelp read the registry and search again.
    /// </summary>
    public void Dispose()
    {
      this._helpTopicFile = null;
    }
  }
}
