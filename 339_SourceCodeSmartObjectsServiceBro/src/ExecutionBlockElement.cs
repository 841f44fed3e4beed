/*
 * Pairs an element name with a settable value and a sequence of mappings, and matches names
 * case-insensitively. DeepClone goes through the protected copy constructor, which copies name and
 * value but hands the copy the same mappings reference.
 */
using System;
using System.Collections.Generic;
using SourceCode.SmartObjects.ServiceBrokerStore.Model;

namespace SourceCode.SmartObjects.ServiceBroker
{
    public class ExecutionBlockElement
    {
        public ExecutionBlockElement(string elementName, IEnumerable<Mapping> mappings)
        {
            ElementName = elementName;
            Mappings = mappings;
        }

        protected ExecutionBlockElement(ExecutionBlockElement progenitor)
        {
            if (progenitor == null)
            {
                throw new ArgumentNullException(nameof(progenitor));
            }

            ElementName = progenitor.ElementName;
            Value = progenitor.Value;
            Mappings = progenitor.Mappings;
        }

        public string ElementName { get; internal set; }

        public IEnumerable<Mapping> Mappings { get; }

        public string Value { get; set; }

        /// <summary>
        /// Throws on null or empty input instead of returning false; otherwise compares with
        /// invariant culture ignoring case, so "Name" matches "NAME".
        /// </summary>
        public bool Compare(string serviceObjectElementName)
        {
            if (string.IsNullOrEmpty(serviceObjectElementName))
                throw new ArgumentNullException(nameof(serviceObjectElementName));

            return serviceObjectElementName.Equals(ElementName, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Setting Value on the clone later leaves the source element's Value unchanged.
        /// </summary>
        internal ExecutionBlockElement DeepClone()
        {
            return new ExecutionBlockElement(this);
        }
    }
}
