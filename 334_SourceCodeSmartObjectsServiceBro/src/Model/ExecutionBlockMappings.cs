/*
 * Splits an execution block's mappings into two read-only lookups keyed by service object element
 * name, one for properties and one for parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.SmartObjects.ServiceBrokerStore.Model
{
    public class ExecutionBlockMappings
    {
        public ExecutionBlockMappings(ExecutionBlock executionBlock)
        {
            var propertyMappings = new Dictionary<string, IEnumerable<Mapping>>();
            var parameterMappings = new Dictionary<string, IEnumerable<Mapping>>();

            // Grouping on the (type, name) pair keeps a property and a parameter with the same
            // name apart. Each group keeps the mappings' original order, mappings of any other
            // element type are dropped, and ToList copies each group so later changes to the
            // block's list do not show here.
            foreach (var group in executionBlock.Mappings.GroupBy(i => new Tuple<ElementType, string>(i.ServiceObjectElementType, i.ServiceObjectElementName), i => i))
            {
                switch (group.Key.Item1)
                {
                    case ElementType.Property:
                        propertyMappings[group.Key.Item2] = group.ToList();
                        break;
                    case ElementType.Parameter:
                        parameterMappings[group.Key.Item2] = group.ToList();
                        break;
                }
            }

            PropertyMappings = propertyMappings;
            ParameterMappings = parameterMappings;
        }

        public IReadOnlyDictionary<string, IEnumerable<Mapping>> ParameterMappings { get; }
        public IReadOnlyDictionary<string, IEnumerable<Mapping>> PropertyMappings { get; }
    }
}
