/*
 * Base destination rule that fills a destination rule context with slot data or with destinations
 * from a DestinationSets XML entry. Execute stores the context and resolver in internal fields
 * before anything else, because SetSlotData, AddDestinations and overrides of
 * GetDestinationSetElements read them. The text of each selected set element is resolved into
 * string arrays; the first item names the destination type and the remaining items are
 * destinations.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using SourceCode.KO;
using SourceCode.Workflow.ItemReferences.Base;
using SourceCode.Workflow.Runtime.Extenders;

namespace SourceCode.Workflow.Shapes.Execution.Core
{
    /// <summary>
    /// All DestinationSets whose Destinations that are part of the resolver list.
    /// </summary>
    public class DestinationRule
    {
        /// <summary>
        /// Set by Execute and shared with derived classes; unset until Execute runs.
        /// </summary>
        internal IResolverContext _resolver;
        internal KO.DestinationRuleContext _context;

        internal void Execute(KO.DestinationRuleContext context, IResolverContext resolver)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            if (resolver == null)
            {
                throw new ArgumentNullException("resolver");
            }

            _resolver = resolver;
            _context = context;
            if (context.ActivityInstance.SlotInstance)
            {
                SetSlotData(
                    _resolver.ResolveValue<bool>("DynamicSlots"),
                    _resolver.ResolveValue<string[]>("SlotInstanceData"),
                    _resolver.ResolveValue<int>("Slots"));
            }
            else
            {
                context.DynamicQueues = _resolver.ResolveValue<bool>("DynamicQueues");
                context.ResolveQueuesToUsers = _resolver.ResolveValue<bool>("ResolveQueuesToUsers");
                var destSetElements = GetDestinationSetElements();
                AddDestinations(destSetElements);
            }
        }

        private void SetSlotData(bool dynamicSlots, string[] slotInstanceData, int slots)
        {
            _context.SlotInstanceData = slotInstanceData;
            if (dynamicSlots)
            {
                // Dynamic slots follow the data, so three SlotInstanceData entries give three
                // slots.
                _context.Slots = slotInstanceData.Length;
            }
            else
            {
                _context.Slots = slots;
            }
        }

        /// <summary>
        /// The default selection is every child of the destinationSets element; a derived class can
        /// narrow it.
        /// </summary>
        internal virtual IEnumerable<XElement> GetDestinationSetElements()
        {
            var rawXml = _resolver.GetInputData("DestinationSets");

            return GetElement("destinationSets", rawXml).Elements();
        }

        private void AddDestinations(IEnumerable<XElement> destSetElements)
        {
            foreach (var destSetElement in destSetElements)
            {
                // The text of each set element goes to the resolver, which returns the sets as
                // jagged string arrays.
                AddDestinations(_resolver.Resolve<string[][]>(destSetElement.Value));
            }
        }

        private void AddDestinations(string[][] destSets)
        {
            // Item 0 is the type and the rest are destinations, so ['Group','Sales','Support']
            // adds two Group destinations. A set holding only a type adds none.
            foreach (string[] currSet in destSets)
            {
                string type = currSet[0];
                KO.DestinationType destType = KO.DestinationType.User;
                Enum.TryParse(type, out destType);
                for (int j = 1; j < currSet.Length; j++)
                {
                    _context.Destinations.Add(destType, currSet[j]);
                }
            }
        }

        /// <summary>
        /// Returns the root when its local name matches (ignoring case). Otherwise it parses the
        /// root's text content as XML and searches again, so a destinationSets document stored as
        /// escaped text inside another element gets unwrapped. Null or empty input returns null.
        /// </summary>
        internal XElement GetElement(string elementName, string xml)
        {
            if (string.IsNullOrEmpty(elementName))
            {
                return null;
            }

            if (string.IsNullOrEmpty(xml))
            {
                return null;
            }

            var elem = XElement.Parse(xml);

            if (elementName.Equals(elem.Name.LocalName,StringComparison.OrdinalIgnoreCase))
            {
                return elem;
            }
            return GetElement(elementName, elem.Value);
        }

    }
}
