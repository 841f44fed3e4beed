/*
 * Carries control-type method records as a DbArrayValue. GetRepresentativeTable defines six
 * columns, and GetEnumerator maps each stored record to one row in that order. The sequence is
 * stored uncopied and is enumerated lazily on each GetEnumerator call. SubType reports the fixed
 * type name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SourceCode.Data;

namespace SourceCode.Forms.Runtime.Data
{
    internal class ControlTypeMethodTableType : DbArrayValue
    {
        internal class ControlTypeMethod
        {
            internal Guid Guid { get; set; }
            internal Guid ControlTypeGuid { get; set; }
            internal string Name { get; set; }
            internal string DisplayName { get; set; }
            internal string Description { get; set; }
            internal int ReturnType { get; set; }

            public ControlTypeMethod()
            {
            }

            public ControlTypeMethod(Guid guid, Guid controlTypeGuid, string name, string displayName, string description, int returnType)
            {
                Guid = guid;
                ControlTypeGuid = controlTypeGuid;
                Name = name;
                DisplayName = displayName;
                Description = description;
                ReturnType = returnType;
            }
        }

        internal const string DATA_TABLE_TYPE_NAME = "Form.ControlTypeMethodTableType";

        /// <summary>
        /// The caller's sequence, kept by reference and re-enumerated every time rows are
        /// requested.
        /// </summary>
        private readonly IEnumerable<ControlTypeMethod> _values;

        internal ControlTypeMethodTableType(IEnumerable<ControlTypeMethod> values)
        {
            _values = values;
        }

        protected override DataTable GetRepresentativeTable()
        {
            // ReturnTypeID sits third, ahead of the name columns, which differs from the
            // constructor's parameter order where returnType comes last.
            return new DataTable
            {
                Columns = {
                    { "ID", typeof(Guid) },
                    { "ControlTypeID", typeof(Guid) },
                    { "ReturnTypeID", typeof(int) },
                    { "Name", typeof(string) },
                    { "DisplayName", typeof(string) },
                    { "Description", typeof(string) }
                }
            };
        }

        public override IEnumerator<object[]> GetEnumerator()
        {
            // The row follows the column order, not the property order: ReturnType goes into the
            // third slot. A method with ReturnType 3 and Name "Save" yields Guid, ControlTypeGuid,
            // 3, "Save", DisplayName, Description.
            return _values.Select(instance => new object[]
            {
                instance.Guid,
                instance.ControlTypeGuid,
                instance.ReturnType,
                instance.Name,
                instance.DisplayName,
                instance.Description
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
