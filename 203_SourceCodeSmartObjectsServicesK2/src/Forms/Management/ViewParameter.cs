/*
 * Converts the forms management API's view parameters into plain objects whose data type is stored
 * as text. Convert maps one parameter and returns null for null input. GetEnumerable maps a
 * sequence on demand.
 */
namespace SourceCode.SmartObjects.Services.K2Management.Forms.Management
{
    using System;
    using System.Collections.Generic;
    using Extensions;
    public class ViewParameter
    {
        public string DataType { get; set; }

        public string DefaultValue { get; set; }

        public Guid Guid { get; set; }

        public string Name { get; set; }

        internal static ViewParameter Convert(SourceCode.Forms.Management.ViewParameter value)
        {
            if (value == null)
            {
                return null;
            }

            return new ViewParameter { DataType = value.DataType.ToString(), Name = value.Name, Guid = value.Guid, DefaultValue = value.DefaultValue };
        }

        /// <summary>
        /// The mapping is deferred until the caller enumerates, as GetViewParameters and
        /// SmartViewInfo.Convert do with ToArray. A null source entry becomes a null element.
        /// </summary>
        internal static IEnumerable<ViewParameter> GetEnumerable(IEnumerable<SourceCode.Forms.Management.ViewParameter> values)
        {
            foreach (SourceCode.Forms.Management.ViewParameter parameter in values.EmptyIfNull())
            {
                yield return ViewParameter.Convert(parameter);
            }
        }
    }
}
