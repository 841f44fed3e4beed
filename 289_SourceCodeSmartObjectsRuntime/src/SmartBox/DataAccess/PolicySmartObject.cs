using System;
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Runtime.SmartBox.DataAccess
{
    /// <summary>
    /// A policy row for one object. The flags say how the policy reaches it, and the DbArray
    /// wrapper sends the row to the database.
    /// </summary>
    internal class PolicySmartObject
    {
        private Guid id;

        /// <summary>
        /// Key of this entry, written to the ID column when parent-child links are built.
        /// </summary>
        internal Guid ID
        {
            get
            {
                return this.id;
            }
            set { this.id = value; }
        }

        public Guid PolicyGuid { get; set; }

        /// <summary>
        ///     The Id of the object associated the the policy. This could different from the PolicyID.
        ///     For secure by operations this is the parent id.
        ///     For secured by this is the child object.
        /// </summary>
        internal Guid SmartObjectGuid { get; set; }

        private List<string> foreignKeyFields;

        /// <summary>
        /// Created on first read, so callers can add fields without a null check. Assigning null
        /// resets it to a fresh empty list on the next read.
        /// </summary>
        internal List<string> ForeignKeyFields
        {
            get
            {
                if (this.foreignKeyFields == null)
                {
                    this.foreignKeyFields = new List<string>();
                }
                return this.foreignKeyFields;
            }
            set { this.foreignKeyFields = value; }
        }

        internal Int64 AssociationID { get; set; }

        /// <summary>
        ///     If this is present, use the parent id.
        ///     If a parentid is present, determine whether we have a real parent or an extended parent. Then apply the right
        ///     dataset for the SO object,
        ///     but use the right filters.
        /// </summary>
        internal Guid? ParentID { get; set; }

        private List<string> foreignRefFields;

        /// <summary>
        /// Same lazy creation as ForeignKeyFields.
        /// </summary>
        internal List<string> ForeignRefFields
        {
            get
            {
                if (this.foreignRefFields == null)
                {
                    this.foreignRefFields = new List<string>();
                }
                return this.foreignRefFields;
            }
            set { this.foreignRefFields = value; }
        }

        /// <summary>
        ///     This means the policy for this role will be applied according to the Path provided.
        /// </summary>
        /// <value>
        ///     <c>true</c> if this instance is secured object; otherwise, <c>false</c>.
        /// </value>
        internal Boolean IsSecuredObject { get; set; }

        /// <summary>
        ///     This means the rights for this object will not be applied. But the path will be used to apply a policy for a
        ///     secured object.
        /// </summary>
        /// <value>
        ///     <c>true</c> if this instance is extended to object; otherwise, <c>false</c>.
        /// </value>
        internal Boolean IsExtendedToObject { get; set; }

        /// <summary>
        ///     This means the rights for this object will not be applied. But the path will be used to apply a policy for a
        ///     secured object. This path however leads to another extended association that we still have to add to the path.
        /// </summary>
        /// <value>
        ///     <c>true</c> if this instance is intermediate extended to object; otherwise, <c>false</c>.
        /// </value>
        internal Boolean IsIntermediateExtendedToObject { get; set; }

        /// <summary>
        ///     This means the rights for this object will be applied to all objects.
        /// </summary>
        /// <value>
        ///     <c>true</c> if this instance is secured by object; otherwise, <c>false</c>.
        /// </value>
        internal Boolean IsSecuredByObject { get; set; }

        /// <summary>
        ///     This means the rights for this object will be applied according to the type of right.
        /// </summary>
        /// <value>
        ///     <c>true</c> if this instance is intermediate secured by object; otherwise, <c>false</c>.
        /// </value>
        internal Boolean IsIntermediateSecuredByObject { get; set; }

        public override string ToString()
        {
            return this.SmartObjectGuid.ToString();
        }
    }
}
