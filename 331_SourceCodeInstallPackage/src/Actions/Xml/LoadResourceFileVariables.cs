/*
 * Reads name/value pairs from an XML resource file and registers them with the resource variables
 * service under a store name. Populate fills the two required tokens from the target, and Execute
 * then uses them to build the variable collection and add it. Any exception while reading or
 * adding is logged and makes Execute return false.
 */
using System;
using System.Xml;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.VariableStore;

namespace SourceCode.Install.Package.Actions.Xml
{
    /// <summary>
    /// This class loads new variables from a resource variable file.
    /// </summary>
    public sealed class LoadResourceFileVariables : SimpleAction
    {
        /// <summary>
        /// Gets the input tokens of this <see cref="IAnalyzableAction"/>.
        /// </summary>
        /// <value>The input tokens.</value>
        public readonly Tokens InputTokens = new Tokens();
        public override TargetParameterCollection TargetParameters => InputTokens.TargetParameters;

        public class Tokens : TokenPayload
        {
            [InputParameter("ResourceFile")]
            [Required]
            public string ResourceFile { get; set; }

            [InputParameter("StoreName")]
            [Required]
            public string StoreName { get; set; }
        }

        public override bool Populate(Target target)
        {
            return InputTokens.Load(target);
        }

        public override bool Execute()
        {
            try
            {
                ResourceVariablesService.Instance.Add(InputTokens.StoreName, GetResourceVariables(InputTokens.ResourceFile));
            }
            catch (Exception ex)
            {
                Log.WriteError("Could not load resource variables: {0}", ex.Message);
                return false;
            }

            return true;
        }

        private VariableCollection GetResourceVariables(string file)
        {
            Log.Write("Start.");

            var collection = new VariableCollection();

            var doc = new XmlDocument();
            doc.Load(file);

            // Each "data" child of the root element becomes a Resource variable. Its name comes
            // from the "name" attribute and its value from the text of the "value" child, so a
            // data element named "Title" with value "Setup" gives Title = "Setup". A missing
            // attribute or value child throws and fails the whole load.
            foreach (XmlNode node in doc.DocumentElement.SelectNodes("data"))
                collection.Add(new Variable(node.Attributes["name"].Value, node.SelectSingleNode("value").InnerText, VariableType.Resource));

            return collection;
        }
    }
}
