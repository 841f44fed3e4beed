/*
 * Holds the state of one resolved path: the chain of attribute metadata walked from the resource
 * root to the target attribute, and the JSON selected by any filter. Current is the last link and
 * First is the first, so the chain must not be empty when they are read. GetTargetAttributeType
 * classifies the target from Current's type.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using SourceCode.Models.Scim.Interfaces;

namespace SourceCode.Models.Scim.Patching
{
    public class AttributeMetadataWorkingSet
    {
        /// <summary>
        /// Gets the current attribute
        /// </summary>
        /// <value>The current attribute</value>
        public IAttributeMetadata Current => AttributeChain.Last !.Value;

        /// <summary>
        /// Gets the first attribute in the chain
        /// </summary>
        /// <value>The first attribute in the chain.</value>
        public IAttributeMetadata First => AttributeChain.First!.Value;

        /// <summary>
        /// Gets the filtered result set.
        /// </summary>
        /// <value>The filtered result set.</value>
        public JContainer FilterResult { get; }

        public LinkedList<IAttributeMetadata> AttributeChain { get; private set; }

        public AttributeMetadataWorkingSet(JContainer filterResult, LinkedList<IAttributeMetadata> attributeChain)
        {
            FilterResult = filterResult;
            // Copying the chain keeps later changes to the caller's list from altering this set.
            AttributeChain = new LinkedList<IAttributeMetadata>(attributeChain);
        }

        public Scim.Enums.ScimPathTargetAttributeType GetTargetAttributeType()
        {
            // With a filter result, an array attribute is classified by its element type, because
            // the filter has already picked individual elements. For example, a class-typed array
            // gives ComplexValueAttribute with a filter and MultiValueAttribute without one.
            if (FilterResult != null && Current.Type.IsArray)
            {
                return GetTargetAttributeType(Current.ElementType);
            }

            return GetTargetAttributeType(Current.Type);
        }

        private Scim.Enums.ScimPathTargetAttributeType GetTargetAttributeType(Type type)
        {
            if (type.IsArray)
            {
                return Scim.Enums.ScimPathTargetAttributeType.MultiValueAttribute;
            }
            
            // TypeCode.Object covers every type except the primitives, string, decimal, DateTime
            // and DBNull. Classes and most structs therefore count as complex, while int, bool,
            // string or DateTime count as single-valued.
            if (Type.GetTypeCode(type) == TypeCode.Object)
            {
                return Scim.Enums.ScimPathTargetAttributeType.ComplexValueAttribute;
            }

            return Scim.Enums.ScimPathTargetAttributeType.SingleValueAttribute;
        }
    }
}
