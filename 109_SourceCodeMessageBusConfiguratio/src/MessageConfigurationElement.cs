/*
 * Describes one configurable message: whether it is enabled, an optional keyword, and the base
 * name of a template file that GetText reads.
 */
using System.ComponentModel;
using System.Configuration;
using System.Text;

namespace SourceCode.MessageBus.Configuration
{
  public class MessageConfigurationElement : ConfigurationElement
  {
    [ConfigurationProperty("enabled", IsRequired = false, DefaultValue = true)]
    public bool IsEnabled
    {
      get { return (bool)this["enabled"]; }
      set { this["enabled"] = value; }
    }

    [ConfigurationProperty("keyword", IsRequired = false)]
    public string Keyword
    {
      get
      {
        var value = (string)this["keyword"];
        // An empty keyword attribute is reported as null, so callers only need to test for null.
        return value == string.Empty ? null : value;
      }
      set { this["keyword"] = value; }
    }

    [ConfigurationProperty("filename", IsRequired = false)]
    public string Filename
    {
      get { return (string)this["filename"]; }
      set { this["filename"] = value; }
    }

    public MessageConfigurationElement()
    {
      IsEnabled = true;
    }

    public string GetText(string basePath, string contentType)
    {
      string extension;
      // Only the exact, case-sensitive "text/html" selects .htm; "TEXT/HTML" or null falls through
      // to .txt.
      if (contentType == "text/html")
      {
        extension = ".htm";
      }
      else
      {
        extension = ".txt";
      }
      // With basePath "templates" and Filename "help", an HTML request reads help.htm inside
      // templates. A null Filename leaves only the extension as the file name.
      string filename = System.IO.Path.Combine(basePath, Filename + extension);
      string text = System.IO.File.ReadAllText(filename, Encoding.UTF8);
      return text;
    }
  }
}
