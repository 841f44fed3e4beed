/*
 * Holds the directive of one configured rule statement, read from its JSON, along with a reference
 * to the parent it belongs to. The JSON constructor first hands the controller, parent and JSON to
 * the validated-component base, then keeps the parent and reads "directive". The parameterless
 * constructor leaves both null.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics.CodeAnalysis;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
using Newtonsoft.Json;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredRules
{
    /// <summary>
    /// Base of the statements a configured rule holds; the directive names the designer element
    /// that shows the statement.
    /// </summary>
    [Component(-2)]
    public class ConfiguredStatement : ValidatedComponent
    {
        /// <summary>
        /// Kept out of the JSON output, so serializing a statement does not also write its parent.
        /// </summary>
        [JsonIgnore]
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "parent")]
        public object parent { get; set; }

        public ConfiguredStatement()
        {
        }

        public ConfiguredStatement(ComponentController controller, object parent, JObject jsonObject)
            : base(controller, parent, jsonObject)
        {
            this.parent = parent;
            // With no JSON, or no "directive" property in it, directive stays null.
            if (jsonObject != null)
            {
                dynamic json = jsonObject;
                this.directive = (string)json.directive;
            }
        }

        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "directive")]
        public string directive { get; set; }
    }
}
