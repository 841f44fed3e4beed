/*
 * Presents a list of policy smart objects as a database array value of the table type named by
 * SubType, with one seven-value row per object in the column order GetRepresentativeTable
 * declares. The constructor flag picks the row shape. By default each row gets a newly generated
 * ID and the object's own ParentID. In parent-child mode each row uses the object's ID and
 * replaces ParentID with the ID of the listed object whose SmartObjectGuid equals it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SourceCode.Data;

namespace SourceCode.SmartObjects.Runtime.SmartBox.DataAccess
{
    internal class PolicySmartObjectDbArray : DbArrayValue
    {
        private readonly IList<PolicySmartObject> _policySmartObjects;
        private readonly bool _buildParentChildRelationship;

        public PolicySmartObjectDbArray(IList<PolicySmartObject> policySmartObjects, bool buildParentChildRelationship = false)
        {
            if (policySmartObjects == null) throw new ArgumentNullException("policySmartObjects");

            _policySmartObjects = policySmartObjects;
            _buildParentChildRelationship = buildParentChildRelationship;
        }

        private const string _subType = "[Smartbox].[PolicyTableInfoType]";

        protected override string SubType
        {
            get
            {
                return _subType;
            }
        }

        public override IEnumerator<object[]> GetEnumerator()
        {
            if (_buildParentChildRelationship)
            {
                return GetEnumeratorParentChildRelationship();
            }
            else
            {
                // A new Guid is generated for each row on every enumeration, so enumerating twice
                // gives different ID values for the same object.
                return _policySmartObjects.Select(smo => new object[]
                {
                    smo.SmartObjectGuid,
                    smo.AssociationID,
                    smo.IsSecuredObject,
                    smo.IsExtendedToObject,
                    smo.IsSecuredByObject,
                    Guid.NewGuid(),
                    smo.ParentID }).GetEnumerator();
            }
        }

        private IEnumerator<object[]> GetEnumeratorParentChildRelationship()
        {
            var list = new List<object[]>();

            foreach (var current in _policySmartObjects)
            {
                // This is a linear search per row, so n objects cost n squared comparisons. A null
                // ParentID, or one that matches no listed SmartObjectGuid, leaves parent null and
                // makes the last value null; duplicate matches resolve to the first.
                var parent = _policySmartObjects.FirstOrDefault(p => p.SmartObjectGuid == current.ParentID);
                list.Add(new object[] { current.SmartObjectGuid,
                current.AssociationID,
                current.IsSecuredObject,
                current.IsExtendedToObject,
                current.IsSecuredByObject,
                current.ID,
                (parent == null) ? (Guid?)null : parent.ID
                });
            }

            return list.GetEnumerator();
        }

        /// <summary>
        /// The column order here must match the order of values in the rows that both enumerators
        /// build.
        /// </summary>
        protected override System.Data.DataTable GetRepresentativeTable()
        {
            var s = new System.Data.DataTable();
            try
            {
                s.Columns.Add("SmartObjectGuid", typeof(Guid));
                s.Columns.Add("AssociationID", typeof(Int64));
                s.Columns.Add("IsSecuredObject", typeof(bool));
                s.Columns.Add("IsExtendedToObject", typeof(bool));
                s.Columns.Add("IsSecuredByObject", typeof(bool));
                s.Columns.Add("ID", typeof(Guid));
                s.Columns.Add("ParentID", typeof(Guid));
            }
            catch
            {
                s.Dispose();
                throw;
            }
            return s;
        }
    }
}
