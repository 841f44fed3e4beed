using System;
using System.Linq;
using SourceCode.Web.Api.Workflow.Interfaces;
using SourceCode.Web.Api.Workflow.Models;

namespace SourceCode.Web.Api.Workflow.Extensions
{
    /// <summary>
    /// extension methods for <see cref="IXmlFields" />.
    /// </summary>
    internal static class XmlFieldsExtensions
    {
        /// <summary>
        /// Indicates whether any elements of a sequence satisfies a condition.
        /// </summary>
        /// <param name="xmlFields">This <see cref="IXmlFields" />.</param>
        /// <param name="predicate">A function to test each element for a condition.</param>
        /// <returns>Returns true if any element passes the test.</returns>
        internal static bool Any(this IXmlFields xmlFields, Func<IXmlField, bool> predicate)
        {
            // A null or empty collection gives false without calling the predicate.
            if (xmlFields == null || xmlFields.Count < 1)
                return false;

            return xmlFields.Cast<IXmlField>().Any(predicate);
        }

        /// <summary>
        /// Updates the values of <paramref name="xmlFields" /> with the matching XML fields of <paramref name="fields" />.
        /// </summary>
        /// <param name="xmlFields">This <see cref="IXmlFields" />.</param>
        /// <param name="fields">The <see cref="UpdateFieldsRequest" /> holding the new values.</param>
        /// <returns>Returns false if there was nothing to update, true otherwise.</returns>
        internal static bool Update(this IXmlFields xmlFields, UpdateFieldsRequest fields)
        {
            // Returns true whenever there was something to compare, even if no value actually
            // changed.
            if (fields?.XmlFields == null || xmlFields == null || xmlFields.Count == 0)
                return false;

            foreach (IXmlField xmlField in xmlFields)
            {
                // Names are matched case-sensitively; the first request field with a given name
                // wins.
                var field = fields.XmlFields.FirstOrDefault(x => x.Name.Equals(xmlField.Name, StringComparison.Ordinal));
                // A null request value throws here.
                if (field != null && !field.Value.Equals(xmlField.Value))
                    xmlFields[field.Name].Value = field.Value;
            }

            return true;
        }
    }
}
