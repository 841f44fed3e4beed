using System;
using System.Diagnostics;

namespace SourceCode.SmartObjects.Runtime.SmartBox.DataAccess
{
    /// <summary>
    /// One step of an association path from a policy object. The dotted-style Path, IdPath and
    /// NamePath properties hold the route so far, and Level holds its depth.
    /// </summary>
    [DebuggerDisplay("{SmartObjectNamePath}")]
    internal class AssociatedSmartObject
    {
        internal Int64 AssociationId { get; set; }

        internal string AssociationIdPath { get; set; }

        internal string AssociationName { get; set; }

        internal string AssociationDisplayName { get; set; }

        /// <summary>
        ///     AssociationPath, Association.SystemName
        /// </summary>
        internal string AssociationPath { get; set; }

        internal Guid SmartObjectGuid { get; set; }

        internal string SmartObjectGuidPath { get; set; }

        internal string SmartObjectNamePath { get; set; }

        public string SmartObjectDisplayNamePath { get; set; }

        /// <summary>
        ///     SmartObjectName
        /// </summary>
        /// <value>The name of the smart object.</value>
        internal string SmartObjectSystemName { get; set; }

        internal string SmartObjectDisplayName { get; set; }

        /// <summary>
        ///     NextLevel, Method, Property, AssociationObject, SmartObject
        /// </summary>
        /// <value>
        ///     NextLevel:  another Level of Path.
        ///     Method/Property: The last level before Association
        ///     AssociationObject: SmartObjectName
        ///     SmartObject: SmartObjectName
        /// </value>
        internal Guid RefSmartObjectGuid { get; set; }

        /// <summary>
        ///     Method, SmartObject, AssociationSmartObject
        /// </summary>
        internal string RefSmartObjectSystemName { get; set; }

        internal string RefSmartObjectDisplayName { get; set; }

        /// <summary>
        ///     What kind of association we have. Is this an extended association or a normal association
        /// </summary>
        internal string AssociationType { get; set; }

        /// <summary>
        ///     The final property of the path. This property is used when generating the smartfilters
        /// </summary>
        internal string Property { get; set; }

        /// <summary>
        ///     If this is an extended association, this property holds the final property of the WHERE clause
        /// </summary>
        internal string RefProperty { get; set; }

        /// <summary>
        ///     The level of the path. The level of the object where the policy is assigned is 0 for all users and users with
        ///     appropriate rights.
        ///     For users with this right applied to a lower level object, the right pertains to the fist 0 level object, and
        ///     increments while travering the path back towards the object with the policy.
        /// </summary>
        internal int Level { get; set; }

        /// <summary>
        /// Returns AssociationName rather than the path, so debugger display and ToString show
        /// different values.
        /// </summary>
        public override string ToString()
        {
            return AssociationName;
        }
    }
}
