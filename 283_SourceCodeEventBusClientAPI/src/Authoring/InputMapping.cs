using System;
using System.Collections.Generic;

namespace SourceCode.EventBus.Authoring
{
    /// <summary>
    /// Fills one parameter of a policy's method from source fields, joined in order.
    /// </summary>
    [Serializable]
    public class InputMapping
    {
        public PolicyField PolicyField;
        public List<SourceField> SourceFields = new List<SourceField>();

        public InputMapping()
        {
        }

        public InputMapping(PolicyField policyField, SourceField sourceField)
        {
            this.PolicyField = policyField;
            this.SourceFields.Add(sourceField);
        }
    }
}
