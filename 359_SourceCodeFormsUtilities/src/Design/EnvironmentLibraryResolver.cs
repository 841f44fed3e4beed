/*
 * Resolves environment-field references into Items by looking them up in the current environment
 * of the analyzer's settings manager. Initialize must run first, because GetEnvironmentItem reads
 * Analyzer.EnvironmentSettingsManager. Resolve accepts only EnvironmentField references and throws
 * NotSupportedException for any other type, matching the single type GetSupportedTypes reports.
 * Reset and Dispose do nothing, as the resolver keeps no state beyond Analyzer.
 */
using System;
using System.Collections.Generic;
using SourceCode.EnvironmentSettings.Interop;
using EnvironmentField = SourceCode.EnvironmentSettings.Client.EnvironmentField;

namespace SourceCode.Forms.Utilities.Design
{
    internal class EnvironmentLibraryResolver : IResolver, IDisposable
    {
        #region Public Properties

        public Analyzer Analyzer
        {
            get;
            set;
        }

        #endregion

        #region IResolver Implementation

        public void Initialize(Analyzer analyzer)
        {
            Analyzer = analyzer;
        }

        public void Reset()
        {
            // Nothing to do
        }

        public Item Resolve(Reference reference)
        {
            Item item;
            if (reference.ReferenceType == ReferenceType.EnvironmentField)
            {
                item = GetEnvironmentItem(reference);
            }
            else
            {
                // The exception message is the unsupported reference type's string form.
                throw new NotSupportedException(reference.ReferenceType.ToString());
            }

            return item;
        }

        public IEnumerable<ReferenceTypeBase> GetSupportedTypes()
        {
            return new[]
                {
                    ReferenceType.EnvironmentField
                };
        }

        #endregion

        #region Private Methods

        private Item GetEnvironmentItem(Reference reference)
        {
            Item item = null;
            // A non-empty Guid takes priority and is looked up by its string form; only a
            // reference with Guid.Empty, such as one with just Name "UserName", is looked up by
            // name.
            EnvironmentField field = !reference.Guid.Equals(Guid.Empty) ? Analyzer.EnvironmentSettingsManager.CurrentEnvironment.EnvironmentFields[reference.Guid.ToString()] : Analyzer.EnvironmentSettingsManager.CurrentEnvironment.EnvironmentFields[reference.Name];
            // Item stays null when no field is found or EnvironmentFieldHelper rejects the field's
            // type, so Resolve can return null.
            if (field != null && EnvironmentFieldHelper.EnvironmentFieldTypeAllowed(field))
            {
                // The Guid constructor parses FieldId, so a FieldId that is not in Guid format
                // throws here.
                item = new Item
                    {
                        ReferenceType = ReferenceType.EnvironmentField,
                        Guid = new Guid(field.FieldId),
                        Name = field.FieldName,
                        DisplayName = field.DisplayName
                    };
            }

            return item;
        }

        #endregion

        #region IDisposable Implementation

        public void Dispose()
        {
            // Nothing to dispose
        }

        #endregion
    }
}
