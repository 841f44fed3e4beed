using System;
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Runtime.SmartBox.DataAccess
{
    /// <summary>
    /// A SmartBox SmartObject as a row-level security policy sees it: its table, its key columns
    /// with their SQL types, and its place in the policy.
    /// </summary>
    internal class PolicyObject
    {
        /// <summary>
        /// The name of the SmartBox table.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The schema of the SmartBox table.
        /// </summary>
        public string Schema { get; set; }

        public Guid SmartObjectGuid { get; set; }

        public Guid SmartBoxObjectGuid { get; set; }

        /// <summary>
        /// The primary key columns, in order, with their types.
        /// </summary>
        public Dictionary<string, PolicyObjectFieldType> PrimaryKeyFields { get; set; }

        /// <summary>
        /// The columns that hold the parent's primary key, in the order of the parent's key.
        /// </summary>
        public Dictionary<string, PolicyObjectFieldType> ForeignKeyFields { get; set; }

        /// <summary>
        /// The columns that show an item of the ACL.
        /// </summary>
        public IList<string> DisplayFields { get; set; }

        /// <summary>
        /// The objects the policy is extended to below this one.
        /// </summary>
        public IList<PolicyObject> ImmediateChildren { get; set; }

        /// <summary>
        /// Whether the ACL is kept on this object.
        /// </summary>
        public bool IsSecuredBy { get; set; }

        /// <summary>
        /// Whether the policy is extended to this object.
        /// </summary>
        public bool IsExtendedTo { get; set; }
    }
}
