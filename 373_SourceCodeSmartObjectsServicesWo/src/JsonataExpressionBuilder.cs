/*
 * Reads a notebook JSON file as an array of cells and joins the values of cells whose language is
 * jsonata into one parenthesised block, each ending in a single semicolon.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SourceCode.SmartObjects.Services.WorkflowImporter
{
    public static class JsonataExpressionBuilder
    {
        public static string ExtractJsonataExpressions(string notebookFile)
        {
            // A null or empty path yields an empty string, not an empty block.
            if (string.IsNullOrEmpty(notebookFile)) return string.Empty;

            string notebookJsonString = System.IO.File.ReadAllText(notebookFile);

            // The cast fails if the file's root is not a JSON array.
            JArray jArray = (JArray)ParseJSON(notebookJsonString);

            // Trim Carriage Return, New Line feeds and existing semi-colons 
            // from end of jsonata expressions
            char[] trimCharacters = new char[] { '\r', '\n', ';' };

            // Cells with a missing or empty value are dropped; a value "a;\r\n" becomes "a;" plus
            // a newline.
            IEnumerable<string> expressions =
                from obj in jArray
                where obj["language"]?.ToString() == "jsonata"
                select obj["value"]?.ToString() into value
                where !string.IsNullOrEmpty(value)
                select value.TrimEnd(trimCharacters) + ";" + System.Environment.NewLine;

            string expression = string.Format("({0}{1}{2})", System.Environment.NewLine, string.Join(System.Environment.NewLine, expressions), System.Environment.NewLine);

            return expression;
        }
        
        public static object ParseJSON(string jsonString)
        {
            using (var stringReader = new StringReader(jsonString))
            using (var jsonReader = new JsonTextReader(stringReader) { MaxDepth = 256 })
                return JToken.ReadFrom(jsonReader);
        }
    }
}
