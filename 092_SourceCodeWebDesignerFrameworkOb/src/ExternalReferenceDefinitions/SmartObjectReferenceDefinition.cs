/*
 * Builds a reference definition from a JSON object by copying four string fields. A field missing
 * from the JSON gets a default worked out by reflection on that property's type. The parent passed
 * to the constructor is kept in a property that is left out of JSON serialization.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
using System.Diagnostics.CodeAnalysis;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Core.ExternalReferenceDefinitions
{
    [Component(-2)]
    public class SmartObjectReferenceDefinition : ExternalReferenceDefinition
    {
        #region Public members
        /// <summary>
        /// Set only by the JSON-reading constructor, from its parent argument.
        /// </summary>
        [JsonIgnore()]
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "parent")]
        public object parent { get; set; }

        public SmartObjectReferenceDefinition()
        {
            InitializeComponent();
        }

        public SmartObjectReferenceDefinition(ComponentController controller, object parent, JObject jsonObject)
            : base(controller, parent, jsonObject)
        {
            this.parent = parent;

            if (jsonObject != null)
            {
                // Reading through dynamic makes a key that is absent from the object come back as
                // null, which picks the default branch below.
                dynamic json = jsonObject;
                // Because systemName is a string, the default is null, so a missing key leaves the
                // field null.
                systemName = json.systemName != null ? json.systemName : GetDefaultValue("systemName");
                type = json.type != null ? json.type : GetDefaultValue("type");
                displayName = json.displayName != null ? json.displayName : GetDefaultValue("displayName");
                description = json.description != null ? json.description : GetDefaultValue("description");
            }
            else
            {
                // With no JSON, this empty method runs and all four fields stay null.
                InitializeComponent();
            }
        }
        #endregion

        #region Private members
        private void InitializeComponent()
        {
        }

        /// <summary>
        /// Returns a new default instance for value types (an int property would give 0) and null
        /// otherwise. A name with no public property makes property null, and the next line then
        /// throws.
        /// </summary>
        private object GetDefaultValue(string propName)
        {
            var property = GetType().GetProperty(propName);
            var dataType = property.PropertyType;
            return dataType.IsValueType ? System.Activator.CreateInstance(dataType) : null;
        }
        #endregion

        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "system")]
        public string systemName { get; set; }
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "type")]
        public string type { get; set; }
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "display")]
        public string displayName { get; set; }
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "description")]
        public string description { get; set; }
    }
}
