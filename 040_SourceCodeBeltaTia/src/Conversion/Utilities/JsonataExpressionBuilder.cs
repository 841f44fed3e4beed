/*
 * Collects the JSONata cells of a notebook file into one block expression. The file must hold a
 * JSON array. Entries whose language is "jsonata" and whose value is non-empty keep that value,
 * stripped of trailing newline characters, followed by ";" and a newline. All of them are then
 * joined inside parentheses.
 */
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using System;
using System.IO;
using System.Linq;

namespace SourceCode.BeltaTia.Conversion.Utilities
{
    public static class JsonataExpressionBuilder
    {
        public static string ExtractJsonataExpressions(string notebookFile)
        {
            // A null or empty path yields "", whereas a file with no JSONata cells still yields
            // parentheses around blank lines.
            if (string.IsNullOrEmpty(notebookFile))
                return string.Empty;

            string script = File.ReadAllText(notebookFile);
            JArray val = (JArray)ComponentController.ParseJSON(script);
            var jsonataExpressions = val.Where((JToken obj) => obj["language"]?.ToString() == "jsonata")
                        .Select((JToken obj) => (obj["value"]?.ToString()))
                        .Where((string value) => !string.IsNullOrEmpty(value))
                        .Select((string value) => value.TrimEnd(Environment.NewLine.ToCharArray()) + ";" + Environment.NewLine);

            // Wrap the expressions in a single block
            return $"({Environment.NewLine}{string.Join(Environment.NewLine, jsonataExpressions)}{Environment.NewLine})";
        }
    }
}
