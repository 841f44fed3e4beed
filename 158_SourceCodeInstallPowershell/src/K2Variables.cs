/*
 * Builds one VariableCollection and writes it to the pipeline, taken from whichever source the
 * parameters point to. When File names an existing path, its extension picks the parser: .json and
 * .yaml go to the private parsers, and any other extension is read as the XML variable format,
 * with a fallback for older input files. When File is not an existing path, the string itself is
 * treated as content. It is downloaded first if it starts with "http", then parsed as XML, and
 * parsed as JSON if that throws. With no File at all, variables are read from the host server
 * database.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Xml;
using SourceCode.Install.Package;
using SourceCode.Install.System;
using SourceCode.Install.VariableStore;
using SourceCode.Install.Windows;
using SourceCode.Install.Windows.InstallChecking;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;

namespace SourceCode.Install.Powershell
{
    /// <summary>
    /// A cmdlet to return the known variables from either the host server, the variable store, or a variable file (either XML or JSON).
    /// </summary>
	[Cmdlet(VerbsCommon.Get, "K2Variables")]
    [OutputType(typeof(VariableCollection))]
    public class K2Variables : Cmdlet
    {
        /// <summary>
        /// The CALRELIO host server connection string.
        /// </summary>
        /// <value>The connection string.</value>
        [Alias("c", "Conn")]
        [Parameter]
        public string ConnectionString { get; set; }

        /// <summary>
        /// The XML or JSON file that contains variables.
        /// </summary>
        /// <value>The file.</value>
        [Alias("f")]
        [Parameter(ValueFromPipeline = true, Position = 0)]
        public string File { get; set; }

        /// <summary>
        /// Processes the record.
        /// </summary>
        protected override void ProcessRecord()
        {
            // Sets up install checking and logging once per process, before any of the helpers
            // below log or check anything.
            Init.All();
            VariableCollection vc = new VariableCollection();
            if (!string.IsNullOrEmpty(File))
            {
                if (global::System.IO.File.Exists(File))
                {
                    // The extension is compared case-insensitively, so "vars.JSON" counts as JSON.
                    // A ".yml" file does not match either branch and falls through to the XML
                    // loader.
                    if (Path.GetExtension(File).Equals(".json", StringComparison.InvariantCultureIgnoreCase))
                    {
                        vc = ParseVariablesFromJson(global::System.IO.File.ReadAllText(File));
                    }
                    else if (Path.GetExtension(File).Equals(".yaml", StringComparison.InvariantCultureIgnoreCase))
                    {
                        vc = ParseVariablesFromYaml(global::System.IO.File.ReadAllText(File));
                    }
                    else
                    {
                        vc = VariableCollection.LoadFile(File);
                        // If the XML loader finds no variables, the same file is reread as an
                        // older-style input file. If both come up empty, the empty collection is
                        // returned as it is.
                        if (!vc.Any())
                        {
                            vc = Package.VariableHelper.GetVariablesFromOldInputFile(File);
                        }
                    }                    
                }
                else
                {
                    // A value that is not an existing file is taken as inline content, such as
                    // literal XML or JSON, or a URL.
                    var content = File;
                    // The prefix check ignores case, so both "http" and "https" addresses are
                    // fetched, and the response body replaces the URL as the content to parse.
                    if (File.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                    {
                        var wc = new global::System.Net.WebClient();
                        content = wc.DownloadString(content);
                    }
                    // XML is tried first. Any exception here, including malformed XML, sends the
                    // same text to the JSON parser, and if JSON parsing also fails, that exception
                    // leaves the cmdlet.
                    try
                    {
                        var xdoc = new XmlDocument();
                        xdoc.LoadXml(content);
                        vc = VariableCollection.Load(xdoc.DocumentElement);
                    }
                    catch
                    {
                        vc = ParseVariablesFromJson(content);
                    }
                }
            }
            else
            {
                // With no file given, an empty connection string falls back to the one discovered
                // on this machine.
                if (string.IsNullOrEmpty(ConnectionString)) ConnectionString = DefaultFolderPaths.GetHostServerConnectionString();
                vc = Package.VariableHelper.GetAllVariablesFromDatabase(ConnectionString);
            }
            WriteObject(vc);
        }

        /// <summary>
        /// Parses the variables from yaml file.
        /// </summary>
        /// <param name="yaml">The yaml.</param>
        /// <returns>VariableCollection.</returns>
        private VariableCollection ParseVariablesFromYaml(string yaml)
        {
            var vc = new VariableCollection();
            // The YAML must be a top-level list of Variable objects, since it is deserialized with
            // default settings straight into List<Variable>.
            var deserializer = new YamlDotNet.Serialization.DeserializerBuilder()
                            .Build();
            vc.AddRange(deserializer.Deserialize<List<Variable>>(new StringReader(yaml)));
            return vc;
        }

        /// <summary>
        /// Parses variables from json string.
        /// </summary>
        /// <param name="json">The json.</param>
        /// <returns>VariableCollection.</returns>
        private VariableCollection ParseVariablesFromJson (string json)
        {
            try
            {
                // First attempt: the JSON is treated as a serialized VariableCollection.
                return JsonConvert.DeserializeObject<VariableCollection>(json);
            }
            catch
            {
                var vc = new VariableCollection();
                // Fallback for a flat JSON object: each property becomes a Generic variable, so
                // {"Port": 81} yields Port = "81", and a nested object's value becomes its JSON
                // text. JSON that is not an object makes JObject.Parse throw out of this method.
                foreach (var jo in Newtonsoft.Json.Linq.JObject.Parse(json))
                {
                    vc.Add(new Variable(jo.Key, jo.Value.ToString(), VariableType.Generic));
                }
                return vc;
            }
        }
    }
}
