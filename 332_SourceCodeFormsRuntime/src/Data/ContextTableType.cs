/*
 * Wraps a set of context records so they can be handed over as a DbArrayValue. The records are
 * given as full Context objects or as bare Guids. GetRepresentativeTable gives the five-column
 * shape, and GetEnumerator gives one row per record in that column order. The Version and
 * IsCheckedOut columns are always filled with null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SourceCode.Data;

namespace SourceCode.Forms.Runtime.Data
{
    internal class ContextTableType : DbArrayValue
    {
        internal class Context
        {
            internal Guid Guid { get; set; }

            internal char? ContextType { get; set; }

            internal string Name { get; set; }

            public Context()
            {
            }

            public Context(Guid guid, string name, char? contextType)
            {
                Guid = guid;
                Name = name;
                ContextType = contextType;
            }
        }

        internal const string DATA_TABLE_TYPE_NAME = "Form.ContextTableType";

        private readonly List<Context> _values;

        public ContextTableType(IEnumerable<Context> items)
        {
            // ToList copies the sequence once, so later changes to the source collection never
            // reach the rows; a null items argument throws from ToList.
            _values = items.ToList();
        }

        public ContextTableType(IEnumerable<Guid> guids)
        {
            List<Context> values = new List<Context>();
            foreach (Guid guid in guids)
            {
                // Only the Guid is set here, so rows built this way carry null in both the Type
                // and Name columns.
                values.Add(new Context { Guid = guid });
            }
            _values = values;
        }

        protected override DataTable GetRepresentativeTable()
        {
            return new DataTable
            {
                Columns = {
                    { "ID", typeof(Guid) },
                    { "Type", typeof(char) },
                    { "Name", typeof(string) },
                    { "Version", typeof(int) },
                    { "IsCheckedOut", typeof(bool) }
                }
            };
        }

        public override IEnumerator<object[]> GetEnumerator()
        {
            // The array positions must match the column order of GetRepresentativeTable. Context
            // has no version or checkout data, so the last two slots are always null.
            return _values.Select(item => new object[] { item.Guid, item.ContextType, item.Name, null, null }).GetEnumerator();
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
