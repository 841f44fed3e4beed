/*
 * Copies files taken from a zip archive into each target's destination folder, but only when the
 * machine's operating system bitness fits the configured architecture. Load reads the name,
 * source, architecture and DefaultTarget children from XML, and it also creates the empty
 * FileStreams dictionary. CacheZipData must therefore run after Load; it adds each zip entry whose
 * name starts with Source to that dictionary as an in-memory stream. Execute writes every cached
 * stream to target.Destination under the entry's last path segment, which flattens any subfolders.
 * Save writes the attributes back and turns forward slashes in Source back into backslashes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Ionic.Zip;
using System.Linq;
using SourceCode.Install.IO;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.VariableStore;

namespace SourceCode.Install.Package.Actions
{
  public class InstallFolder : ActionBase, IInstallActionWithZipData
  {
    /// <summary>
    /// Keyed by full zip entry name. Dictionary.Add throws on a key already present, so caching the
    /// same entries twice on one instance fails.
    /// </summary>
    public Dictionary<string, MemoryStream> FileStreams;
    /// <summary>
    /// Load sets this to MSIL when no architecture attribute is given, and MSIL passes on any
    /// operating system.
    /// </summary>
    private Architechture _requiredArchitecture;
    public MemoryStream FileStream { get; set; }

    public string Source { get; set; }

    public void CacheZipData(ZipFile zipFile)
    {
      if (zipFile != null)
      {
        // This is a plain prefix test against the slash-normalised Source. For example, Source
        // "bin" matches both "bin/a.dll" and "binaries/b.dll".
        foreach (var file in zipFile.Entries.Where(z => z.FileName.StartsWith(Source)))
        {
          var stream = new MemoryStream();
          // Extract leaves the stream position at the end. MemoryStream.WriteTo ignores the
          // position, so ExtractFile still writes every byte.
          file.Extract(stream);
          FileStreams.Add(file.FileName, stream);

          Log.Write("Streamed zip data");
        }
      }
    }

    public override bool Execute(ITarget target)
    {
      if (!ValidArchitecture(_requiredArchitecture))
      {
        Log.Write("Architechture not valid, skipping target: {0}", target.ID);
        // A mismatched architecture is reported as success, so the target counts as done rather
        // than failed.
        return true;
      }

      foreach (var fileStream in FileStreams)
      {
        // For example, "App/sub/a.dll" becomes "a.dll". A directory entry such as "App/sub/"
        // yields an empty name and is skipped.
        var fileName = fileStream.Key.Split('/').Last();
        if (!string.IsNullOrEmpty(fileName))
        {
          ExtractFile(Path.Combine(target.Destination, fileName), fileStream.Value);
        }
      }

      return true;
    }

    private static void ExtractFile(string fullPath, MemoryStream fileData)
    {
      // OpenOrCreate does not truncate. Removing the old file first keeps the tail of a longer
      // previous file from remaining after the new bytes.
      IOHelper.DeleteFile(fullPath, false);
      var dir = Path.GetDirectoryName(fullPath);
      Directory.CreateDirectory(dir);
      using (var fs = new FileStream(fullPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
      {
        fileData.WriteTo(fs);
        fs.Close();
      }
    }

    private static bool ValidArchitecture(Architechture requiredArchitecture)
    {
      Log.Write("Check architechture: {0}", requiredArchitecture.ToString());

      var validArchitecture = false;

      // Any value not listed here leaves the result false, which causes Execute to skip.
      switch (requiredArchitecture)
      {
        case Architechture.MSIL:
          validArchitecture = true;
          break;
        case Architechture.x64:
          // This tests the bitness of the operating system, not of the running process.
          validArchitecture = Environment.Is64BitOperatingSystem;
          break;
        case Architechture.x86:
          validArchitecture = !Environment.Is64BitOperatingSystem;
          break;
      }
      Log.Write("validArchitecture: {0}", validArchitecture);

      return validArchitecture;
    }

    public void GetCachedZipData()
    {
    }

    /// <summary>
    /// Any exception, including a missing "name" attribute or an unknown architecture, is logged
    /// and passed on to the caller.
    /// </summary>
    public override void Load(XmlNode node)
    {
      try
      {
        Name = node.Attributes["name"].Value;
        Source = node.Attributes["source"] == null ? Name : node.Attributes["source"].Value;
        FileStreams = new Dictionary<string, MemoryStream>();
        if (node.Attributes["architecture"] != null)
        {
          // The parse is case-sensitive. An unknown name throws and is rethrown by the catch
          // below.
          _requiredArchitecture = (Architechture)Enum.Parse(typeof(Architechture), node.Attributes["architecture"].Value);
        }
        else
        {
          _requiredArchitecture = Architechture.MSIL;
        }

        Targets = new List<ITarget>();
        // Zip entry names use forward slashes. Save converts them back.
        Source = Source.Replace("\\", "/");
        foreach (XmlNode targetNode in node.SelectNodes("Targets/DefaultTarget"))
        {
          // Each target keeps a reference to this action, and its Execute calls back into it.
          var target = new DefaultTarget(targetNode, this);
          Targets.Add(target);
        }

      }
      catch (Exception ex)
      {
        Log.Write("Failed to load action: {0}", ex.Message);
        throw;
      }
    }

    public XmlNode Save()
    {
      var doc = new XmlDocument();
      // The root element is named after the runtime type, for example
      // "<InstallFolder><Targets/></InstallFolder>".
      doc.LoadXml(string.Format("<{0}><Targets/></{0}>", GetType().Name));
      doc.DocumentElement.Attributes.Append(doc.CreateAttribute("name"));
      doc.DocumentElement.Attributes["name"].Value = Name;
      if (!string.IsNullOrEmpty(Source))
      {
        doc.DocumentElement.Attributes.Append(doc.CreateAttribute("source"));
        doc.DocumentElement.Attributes["source"].Value = Source.Replace('/', '\\');
      }

      // MSIL is left out because Load restores it as the default.
      if (_requiredArchitecture != Architechture.MSIL)
      {
        doc.DocumentElement.Attributes.Append(doc.CreateAttribute("architecture"));
        doc.DocumentElement.Attributes["architecture"].Value = _requiredArchitecture.ToString();
      }

      var targets = doc.DocumentElement.SelectSingleNode("Targets");
      foreach (var target in Targets)
      {
        // ImportNode is required because each target's node belongs to its own XmlDocument.
        targets.AppendChild(doc.ImportNode(target.Save(), true));
      }

      return doc.DocumentElement;
    }
  }
}
