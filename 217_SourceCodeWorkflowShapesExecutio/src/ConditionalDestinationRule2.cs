/*
 * Narrows DestinationRule to the destination sets whose id attribute is in the resolved
 * Destinations id list. Run hands all the work to the base Execute, which calls the overridden
 * GetDestinationSetElements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using SourceCode.KO;
using SourceCode.Workflow.ItemReferences.Base;

namespace SourceCode.Workflow.Shapes.Execution.Core
{
    public class ConditionalDestinationRule2 : DestinationRule, Runtime.Extenders.IExtenderExecution<DestinationRuleContext>
    {

        public void Run(DestinationRuleContext context, Runtime.Extenders.IResolverContext resolver)
        {
            Execute(context, resolver);
        }

        internal override IEnumerable<XElement> GetDestinationSetElements()
        {
            var ids = _resolver.ResolveValue<int[]>("Destinations");
            var rawXml = _resolver.GetInputData("DestinationSets");

            // The filter is deferred: it runs when the base class enumerates the result and keeps
            // only the elements that HasMatchingID accepts.
            var destSetElements = from destSetElement in GetElement("destinationSets", rawXml).Elements()
                                  where HasMatchingID(ids, destSetElement)
                                  select destSetElement;

            return destSetElements;
        }

        internal bool HasMatchingID(int[] ids, XElement element)
        {
            // A null element, a missing id attribute or a non-integer id all count as no match.
            // For ids {2, 5}, id="5" matches and id="x" does not.
            if (element == null)
            {
                return false;
            }
            var idAttribute = element.Attribute("id");
            if (idAttribute == null)
            {
                return false;
            }
            int id = 0;

            if (!int.TryParse(idAttribute.Value, out id))
            {
                return false;
            }

            return ids.Contains(id);
        }
    }
}
