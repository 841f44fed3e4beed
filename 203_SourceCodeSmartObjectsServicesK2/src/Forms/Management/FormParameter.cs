/*
 * Converts the forms management API's parameter objects into plain parameter objects whose data
 * type is stored as text. Convert maps one parameter, and a null input gives a null result.
 * GetEnumerable maps a sequence on demand.
 */
namespace SourceCode.SmartObjects.Services.K2Management.Forms.Management
{
    using System;
    using System.Collections.Generic;
    using Extensions;
    public class FormParameter
    {
        public string DataType { get; set; }

        public string DefaultValue { get; set; }

        public Guid Guid { get; set; }

        public string Name { get; set; }

        internal static FormParameter Convert(SourceCode.Forms.Management.FormParameter value)
        {
            if (value == null)
            {
                return null;
            }

            return new FormParameter { DataType = value.DataType.ToString(), Name = value.Name, Guid = value.Guid, DefaultValue = value.DefaultValue };
        }

        /// <summary>
        /// The mapping is deferred until the caller enumerates, as GetFormParameters does with
        /// ToArray. A null entry in the source comes out as a null element.
        /// </summary>
        internal static IEnumerable<FormParameter> GetEnumerable(IEnumerable<SourceCode.Forms.Management.FormParameter> values)
        {
            foreach (SourceCode.Forms.Management.FormParameter parameter in values.EmptyIfNull())
            {
                yield return FormParameter.Convert(parameter);
            }
        }
    }
}
