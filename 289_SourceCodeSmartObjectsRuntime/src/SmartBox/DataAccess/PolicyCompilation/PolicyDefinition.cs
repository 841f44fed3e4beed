using System;
using System.Collections.Generic;
using SourceCode.SmartObjects.Runtime.SmartBox.DataAccess;

namespace SourceCode.SmartObjects.Runtime.SmartBox.DataAccess.PolicyCompilation
{
    /// <summary>
    /// Generic descriptor of a policy.
    /// </summary>
    internal sealed class PolicyDefinition
    {
        /// <summary>
        /// The policy GUID (same as the IdentityUID in the database).
        /// </summary>
        /// <value>
        /// The policy GUID.
        /// </value>
        public Guid PolicyGuid { get; set; }

        /// <summary>
        /// OData object that can be used to apply Identity Resolution on,
        /// e.g. Instances of a specific object, any objects, Children OData syntax etc.
        /// </summary>
        /// <value>
        /// The secured by object.
        /// </value>
        public PolicyObject SecuredByObject { get; set; }


        /// <summary>
        /// OData object giving the filter to apply for the policy. Typically a property as an OData segment.
        /// </summary>
        /// <value>
        /// The secured object.
        /// </value>
        public PolicyObject SecuredObject { get; set; }

        /// <summary>
        /// The Moniker of the Smartbox used to trigger KHD
        /// </summary>
        public string Moniker { get; set; }

        /// <summary>
        /// The Smartbox Smartobject GUID for this PolicyDefinition
        /// </summary>
        public Guid SmartBoxSmartObjectGuid { get; set; }

        /// <summary>
        /// Single SmartObject in chain (with security attributes)
        /// </summary>
        /// <value>
        /// List of Smartobjects that matched entry levels
        /// </value>
        public IList<PolicyObject> SmartObjectsInChain { get; set; }
    }
}
