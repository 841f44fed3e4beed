/*
 * Fills a destination rule context either with slot data or with destinations read from a
 * Destinations XML entry. Run stores the context and resolver in fields first, because SetSlotData
 * and AddDestinations read them. For a non-slot instance, GetDestinations parses the raw XML and
 * rewrites its tc attribute to the string type code. The resolver then turns that XML into an
 * array of 'type;destination' strings, which AddDestinations splits and adds to the context.
 */
using System;
using System.Xml;
using System.Xml.Linq;
using SourceCode.Workflow.ItemReferences.Base;
using SourceCode.Workflow.Runtime.Extenders;

namespace SourceCode.Workflow.Shapes.Execution.Core
{
    [Obsolete("This class is deprecated, please make use of the ConditionalDestinationRule2", false)]
    public class ConditionalDestinationRule : IExtenderExecution<KO.DestinationRuleContext>
    {
        private IResolverContext _resolver;
        private KO.DestinationRuleContext _context;
        /// <summary>
        /// Integer value of TypeCode.String. It is written into the tc attribute so that the
        /// Destinations entry resolves as an array of strings.
        /// </summary>
        private readonly int _destinationsResolverStringTypeCode = (int) System.Type.GetTypeCode(typeof(string));


        public void Run(KO.DestinationRuleContext context, IResolverContext resolver)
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
            // A slot instance gets only slot data; the queue flags and destinations are set only
            // on the other branch.
            if (context.ActivityInstance.SlotInstance)
            {
                SetSlotData(
                    _resolver.ResolveValue<bool>("DynamicSlots"),
                    _resolver.ResolveValue<string[]>("SlotInstanceData"),
                    _resolver.ResolveValue<int>("Slots"));
            }
            else
            {
                _context.DynamicQueues = _resolver.ResolveValue<bool>("DynamicQueues");
                _context.ResolveQueuesToUsers = _resolver.ResolveValue<bool>("ResolveQueuesToUsers");
                var rawXml = _resolver.GetInputData("Destinations");
                AddDestinations(_resolver.Resolve<string[]>(GetDestinations(rawXml).ToString()));
            }
        }

        internal XElement GetDestinations(string rawXml)
        {
            // Empty or whitespace input fails early with ArgumentNullException. Malformed XML is
            // rethrown as InvalidOperationException, keeping the XmlException as the inner
            // exception.
            if (string.IsNullOrWhiteSpace(rawXml))
            {
                throw new ArgumentNullException("rawXml");
            }

            XElement x = null;
            try
            {
                x = XElement.Parse(rawXml);
            }
            catch (XmlException e)
            {
                throw new InvalidOperationException(
                    "ConditionalDestinationRule: Unable to parse the Destinations Layer Entry", e);
            }

            // The tc attribute is replaced only when it is present; an element without it is
            // returned unchanged.
            var attribute = x.Attribute("tc");
            if (attribute != null)
            {
                attribute.SetValue(_destinationsResolverStringTypeCode);
            }
            return x;
        }

        private void SetSlotData(bool dynamicSlots, string[] slotInstanceData, int slots)
        {
            _context.SlotInstanceData = slotInstanceData;
            // With dynamic slots the count follows the data, so three SlotInstanceData entries
            // give three slots; otherwise the resolved Slots value is used.
            if (dynamicSlots)
            {
                _context.Slots = slotInstanceData.Length;
            }
            else
            {
                _context.Slots = slots;
            }
        }

        private void AddDestinations(string[] destinations)
        {
            foreach (string currentDest in destinations)
            {
                // Only the first ';' separates type from destination, so 'Group;Sales;East' gives
                // type 'Group' and destination 'Sales;East'. Each entry must contain a ';', or
                // Substring throws ArgumentOutOfRangeException.
                string type = currentDest.Split(';')[0];
                string dest = currentDest.Substring(type.Length + 1);
                var destType = KO.DestinationType.User;
                Enum.TryParse(type, out destType);
                _context.Destinations.Add(destType, dest);
            }
        }
    }
}
