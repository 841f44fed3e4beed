/*
 * Holds the settings shared by preservation kinds: a source file, an optional separate target
 * file, whether restoring is allowed, and a map from source path to target path. Load reads them
 * from an XML element and Save writes a matching element named after the concrete type. Subclasses
 * read them through GetFileName, GetTargetFileName and GetPaths, which resolve variables from the
 * global store at call time.
 */
using SourceCode.Install.Logging;
using SourceCode.Install.VariableStore;
using System.Collections.Generic;
using System.Xml;

namespace SourceCode.Install.Package.Preservation;

public abstract class PreservationBase : IPreservationData
{
    /// <summary>
    /// Source path to target path; both are the same when the element had no targetPath attribute.
    /// </summary>
    private readonly Dictionary<string, string> _paths = [];

    private string _filename;
    private string _targetFilename;
    /// <summary>
    /// Starts true; cleared by a false condition in Load or by a subclass through SetRestore.
    /// </summary>
    private bool _restore = true;

    public abstract bool Preserve();
    public abstract bool Restore();

    /// <summary>
    /// Source-file variables come before target-file variables, and duplicates are kept.
    /// </summary>
    public List<string> GetVariables()
    {
        Log.Write("Load variables");
        var result = new List<string>();
        result.AddRange(VariableCollection.ParseRequiredVariables(_filename));
        result.AddRange(VariableCollection.ParseRequiredVariables(_targetFilename));

        return result;
    }

    public void Load(XmlNode preservationNode)
    {
        Log.WriteIndent("Start.");

        _filename = preservationNode.Attributes["name"].Value;

        // Without targetFile, values are restored into the same file they were preserved from.
        _targetFilename = preservationNode.Attributes["targetFile"] != null ? preservationNode.Attributes["targetFile"].Value : _filename;

        Log.Write($"File to preserve: {_filename}");

        var condition = preservationNode.Attributes["condition"]?.Value;
        if (!string.IsNullOrWhiteSpace(condition))
        {
            _restore = PackageHelper.ConditionValid(condition);
        }

        // Each child is read as a path element with a required value attribute; a repeated value
        // throws on Add.
        foreach (XmlNode pathNode in preservationNode.ChildNodes)
        {
            var path = pathNode.Attributes["value"].Value;
            var targetPath = path;

            if (pathNode.Attributes["targetPath"] != null)
            {
                targetPath = pathNode.Attributes["targetPath"].Value;
            }

            _paths.Add(path, targetPath);
        }
        Log.WriteUnindent("Done.");
    }

    public XmlNode Save()
    {
        var doc = new XmlDocument();
        // The root element takes the runtime class name, for example JsonPreservation, and paths
        // are written as xpath children that Load reads back.
        doc.LoadXml($"<{GetType().Name} />");

        doc.DocumentElement.Attributes.Append(doc.CreateAttribute("name"));
        doc.DocumentElement.Attributes["name"].Value = _filename;

        if (_filename != _targetFilename)
        {
            doc.DocumentElement.Attributes.Append(doc.CreateAttribute("targetFile"));
            doc.DocumentElement.Attributes["targetFile"].Value = _targetFilename;
        }

        foreach (var path in _paths)
        {
            var pathNode = doc.DocumentElement.AppendChild(doc.CreateElement("xpath"));
            pathNode.Attributes.Append(doc.CreateAttribute("value"));
            pathNode.Attributes["value"].Value = path.Key;
            if (path.Key != path.Value)
            {
                pathNode.Attributes.Append(doc.CreateAttribute("targetPath"));
                pathNode.Attributes["targetPath"].Value = path.Value;
            }
        }

        return doc.DocumentElement;
    }

    public override string ToString()
    {
        return $"{_filename} : {_paths.Count} preservations";
    }

    public void UpdateVariables(VariableCollection vc)
    {
        Log.Write("Update variables");

        // Unlike GetFileName, this rewrites the stored names in place, so later calls see the
        // substituted values.
        _filename = vc.ReplaceVariables(_filename, false);
        _targetFilename = vc.ReplaceVariables(_targetFilename, false);
    }

    internal string GetFileName()
    {
        return Store.Variables.ReplaceVariables(_filename, false);
    }

    internal IEnumerable<KeyValuePair<string, string>> GetPaths()
    {
        return _paths;
    }

    internal string GetTargetFileName()
    {
        return Store.Variables.ReplaceVariables(_targetFilename, false);
    }

    internal void SetRestore(bool restore)
    {
        _restore = restore;
    }

    public bool ShouldRestore()
    {
        Log.Write($"Should restore: {_restore}");

        return _restore;
    }
}
