using Newtonsoft.Json;
using SourceCode.SmartObjects.Services.Endpoints.Salesforce.Extensions;
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.Endpoints.Salesforce.RestApi.Model
{
    /// <summary>
    /// Child relationship of a salesforce object.
    /// </summary>
    internal class ChildRelationship
    {
        /// <summary>
        /// Is cascade delete.
        /// </summary>
        [JsonProperty("cascadeDelete")]
        internal bool CascadeDelete
        {
            get;
            set;
        }

        /// <summary>
        /// Child object name.
        /// </summary>
        [JsonProperty("childSObject")]
        internal string ChildSObject
        {
            get;
            set;
        }

        /// <summary>
        /// Deprecated and hidden.
        /// </summary>
        [JsonProperty("deprecatedAndHidden")]
        internal bool DeprecatedAndHidden
        {
            get;
            set;
        }

        /// <summary>
        /// Field name.
        /// </summary>
        [JsonProperty("field")]
        internal string Field
        {
            get;
            set;
        }

        /// <summary>
        /// Junction id list name.
        /// </summary>
        [JsonProperty("junctionIdListName")]
        internal string JunctionIdListName
        {
            get;
            set;
        }

        /// <summary>
        /// Junction reference to.
        /// </summary>
        [JsonProperty("junctionReferenceTo")]
        internal List<string> JunctionReferenceTo
        {
            get;
            set;
        }

        /// <summary>
        /// Relationship name.
        /// </summary>
        [JsonProperty("relationshipName")]
        internal string RelationshipName
        {
            get;
            set;
        }

        /// <summary>
        /// Restricted delete.
        /// </summary>
        [JsonProperty("restrictedDelete")]
        internal bool RestrictedDelete
        {
            get;
            set;
        }
    }
}
