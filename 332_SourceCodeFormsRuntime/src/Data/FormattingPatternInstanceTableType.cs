/*
 * Carries formatting pattern instance records as a DbArrayValue. GetRepresentativeTable defines
 * six columns, two Guids followed by four strings. GetEnumerator maps each stored record to a row
 * in that same order. The record sequence is kept uncopied and read lazily each time rows are
 * enumerated. Only code inside the assembly can build records, because both
 * FormattingPatternInstance constructors are internal. SubType reports the fixed type name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SourceCode.Data;

namespace SourceCode.Forms.Runtime.Data
{
    internal class FormattingPatternInstanceTableType : DbArrayValue
    {
        internal class FormattingPatternInstance
        {
            internal Guid Guid { get; set; }
            internal Guid FormattingPatternGuid { get; set; }
            internal string Name { get; set; }
            internal string PreviewText { get; set; }
            internal string Culture { get; set; }
            internal string Pattern { get; set; }

            internal FormattingPatternInstance()
            {
            }

            internal FormattingPatternInstance(
                Guid guid,
                Guid formattingPatternGuid,
                string name,
                string previewText,
                string culture,
                string pattern)
            {
                Guid = guid;
                FormattingPatternGuid = formattingPatternGuid;
                Name = name;
                PreviewText = previewText;
                Culture = culture;
                Pattern = pattern;
            }
        }

        internal const string DATA_TABLE_TYPE_NAME = "Form.FormattingPatternInstanceTableType";

        /// <summary>
        /// The caller's sequence, stored by reference; a deferred query here runs again on each
        /// GetEnumerator call.
        /// </summary>
        private readonly IEnumerable<FormattingPatternInstance> _values;

        public FormattingPatternInstanceTableType(IEnumerable<FormattingPatternInstance> values)
        {
            _values = values;
        }

        protected override DataTable GetRepresentativeTable()
        {
            // Column order is what GetEnumerator relies on; the two Guid columns come first and
            // all remaining columns are strings.
            return new DataTable
            {
                Columns =
                {
                    { "ID", typeof(Guid) },
                    { "FormattingPatternID", typeof(Guid) },
                    { "Name", typeof(string) },
                    { "PreviewText", typeof(string) },
                    { "Culture", typeof(string) },
                    { "Pattern", typeof(string) }
                }
            };
        }

        public override IEnumerator<object[]> GetEnumerator()
        {
            // Values are placed in the exact column order, so a record with Culture "en-US" puts
            // that text in the fifth slot. Null strings pass through as null values.
            return _values.Select(
                instance => new object[]
                {
                    instance.Guid, instance.FormattingPatternGuid, instance.Name, instance.PreviewText,
                    instance.Culture, instance.Pattern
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
