/*
 * Preserves chosen values of a JSON file before it is replaced and writes them back afterwards.
 * Preserve parses the source file, finds each configured path with SelectToken and keeps the token
 * under its target path. Restore reopens the target file and, for each kept token, either replaces
 * the token already there or creates the missing objects and inserts it. The kept tokens live only
 * in this instance, so Preserve must run on the same object before Restore.
 */
using Newtonsoft.Json.Linq;
using SourceCode.Install.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SourceCode.Install.Package.Preservation;

public class JsonPreservation : PreservationBase
{
    /// <summary>
    /// Keyed by the target path from GetPaths, so Restore looks each value up in the target file; a
    /// repeated target path throws on Add and makes Preserve return false.
    /// </summary>
    private readonly Dictionary<string, JToken> _preservedNodes = new();

    public override bool Preserve()
    {
        string fileName = GetFileName();
        Log.Write("Preserve xml nodes for file: {0}.", fileName);

        // A missing source file leaves nothing to restore, so restore is switched off and true
        // lets the install go on.
        if (!File.Exists(fileName))
        {
            Log.Write($"{fileName} does not exist, no need to preserve.");

            SetRestore(false);
            return true;
        }

        // Any exception, such as a parse error or a duplicate target path, makes this false;
        // tokens added before the failure stay in the dictionary.
        bool isPreserved = true;

        try
        {
            JObject jsonFile = LoadJsonFile(fileName);

            foreach (KeyValuePair<string, string> pathValue in GetPaths())
            {
                var jsonPath = pathValue.Key;
                var pathKey = pathValue.Value;

                JToken? preservedValue = jsonFile.SelectToken(jsonPath);
                if (preservedValue != null)
                {
                    _preservedNodes.Add(pathKey, preservedValue);
                    Log.Write("Preserved: {0}", jsonPath);
                }
                else
                {
                    Log.Write("Could not find jsonPath to preserve.");
                }
            }
        }
        catch (Exception x)
        {
            isPreserved = false;
            Log.WriteWarning("Could not preserve json for file:{0}, exception: {1}. To manually preserve the entries of this file, add the entries from the backed-up file to the current configuration file.", fileName, x.ToString());
        }

        return isPreserved;
    }

    private static JObject LoadJsonFile(string _filename)
    {
        return JObject.Parse(File.ReadAllText(_filename));
    }

    public override bool Restore()
    {
        string fileName = GetTargetFileName();
        Log.WriteIndent("Start restore json preservation to: {0}", fileName);

        bool restored = true;
        try
        {
            JObject jsonFile = LoadJsonFile(fileName);

            foreach (KeyValuePair<string, JToken> node in _preservedNodes)
            {
                var nodePath = node.Key;
                var nodeValue = node.Value;
                var existingTokenValue = jsonFile.SelectToken(nodePath);

                if (existingTokenValue != null)
                {
                    ReplaceExisting(nodeValue, existingTokenValue);
                }
                else
                {
                    RebuildAndInsert(jsonFile, nodePath, nodeValue);
                }
            }

            // JObject.ToString writes indented JSON, so the file's original layout is not kept.
            File.WriteAllText(fileName, jsonFile.ToString());
        }
        catch (Exception x)
        {
            restored = false;
            Log.WriteWarning("Could not restore preserved json values for file {1}. Exception: {0}. To manually preserve the entries of this file, add the entries from the backed-up file to the current configuration file.", x.ToString(), fileName);
        }

        return restored;
    }

    private static void ReplaceExisting(JToken preservedToken, JToken existingToken)
    {
        existingToken.Replace(preservedToken);
        Log.Write("Replaced node with preserved value");
    }

    /// <summary>
    /// Walks the dot-separated path from the root, adding an empty object for each missing middle
    /// segment and the preserved token at the last one. For "$.a.b.c" where only "a" exists: "$" is
    /// skipped, "a" is entered, "b" is added as {} and entered, and "c" receives the value. A
    /// segment that exists but is not an object makes the cast below throw, which Restore reports
    /// as a failed restore.
    /// </summary>
    private static void RebuildAndInsert(JObject jsonObject, string jsonPath, JToken preservedToken)
    {
        var jsonPathTree = jsonPath.Split(['.']);
        var currentObj = jsonObject;
        foreach (var jsonPathPart in jsonPathTree)
        {
            if (jsonPathPart == "$") continue;
            
            if (!currentObj.ContainsKey(jsonPathPart))
            {
                if (jsonPathPart != jsonPathTree.Last())
                {
                    currentObj.Add(jsonPathPart, JToken.FromObject(new { }));
                }
                else
                {
                    currentObj.Add(jsonPathPart, preservedToken);
                    return;
                }
            }
            currentObj = (JObject)currentObj[jsonPathPart];
        }
    }
}
