/*
 * Carries control-type method parameter records as a DbArrayValue: GetRepresentativeTable defines
 * nine columns, and GetEnumerator turns each stored record into one row in that order. The record
 * sequence is kept exactly as passed in, not copied. It is only walked when GetEnumerator is
 * called, so a deferred query is re-run on each enumeration and reflects its source at that
 * moment. SubType reports the fixed type name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SourceCode.Data;

namespace SourceCode.Forms.Runtime.Data
{
    internal class ControlTypeMethodParameterTableType : DbArrayValue
    {
        internal class ControlTypeMethodParameter
        {
            internal Guid Guid { get; set; }
            internal Guid ControlTypeGuid { get; set; }
            internal Guid MethodGuid { get; set; }
            internal int DataType { get; set; }
            internal int Order { get; set; }
            internal string Name { get; set; }
            internal string DisplayName { get; set; }
            internal string Description { get; set; }
            internal bool IsRequired { get; set; }

            public ControlTypeMethodParameter()
            {
            }

            public ControlTypeMethodParameter(Guid guid, Guid controlTypeGuid, Guid methodGuid, int dataType, int order, string name, string displayName, string description, bool isRequired)
            {
                Guid = guid;
                ControlTypeGuid = controlTypeGuid;
                MethodGuid = methodGuid;
                DataType = dataType;
                Order = order;
                Name = name;
                DisplayName = displayName;
                Description = description;
                IsRequired = isRequired;
            }
        }

        internal const string DATA_TABLE_TYPE_NAME = "Form.ControlTypeMethodParameterTableType";

        /// <summary>
        /// Holds the caller's sequence reference, so the rows depend on that sequence's state when
        /// enumerated, not when constructed.
        /// </summary>
        private readonly IEnumerable<ControlTypeMethodParameter> _values;

        public ControlTypeMethodParameterTableType(IEnumerable<ControlTypeMethodParameter> values)
        {
            _values = values;
        }

        protected override DataTable GetRepresentativeTable()
        {
            // This column order is the contract GetEnumerator follows; adding, removing or
            // reordering a column here needs the same change in the row array.
            return new DataTable
            {
                Columns = {
                    { "ID", typeof(Guid) },
                    { "ControlTypeID", typeof(Guid) },
                    { "MethodID", typeof(Guid) },
                    { "DataTypeID", typeof(int) },
                    { "Order", typeof(int) },
                    { "Name", typeof(string) },
                    { "DisplayName", typeof(string) },
                    { "Description", typeof(string) },
                    { "IsRequired", typeof(bool) },
                }
            };
        }

        public override IEnumerator<object[]> GetEnumerator()
        {
            // Each record becomes a nine-value row in column order; for example a parameter with
            // Order 2 and DataType 5 gives 5 in DataTypeID and 2 in Order. A null _values makes
            // Select throw ArgumentNullException here.
            return _values.Select(instance => new object[]
            {
                instance.Guid,
                instance.ControlTypeGuid,
                instance.MethodGuid,
                instance.DataType,
                instance.Order,
                instance.Name,
                instance.DisplayName,
                instance.Description,
                instance.IsRequired
            }).GetEnumerator();
        }

        protected override string SubType
        {
            get
            {
                return DATA_TABLE_TYPE_NAME;
            }
        }
    }
}
