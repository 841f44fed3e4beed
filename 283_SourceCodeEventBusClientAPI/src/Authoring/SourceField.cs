using System;
using System.Collections.Generic;

namespace SourceCode.EventBus.Authoring
{
    /// <summary>
    /// A value built from parts: joined as they are, or put into DesignFormating's {0}, {1}...
    /// when it is not empty.
    /// </summary>
    [Serializable]
    public class SourceField
    {
        public string DesignFormating = "";
        public List<SourceFieldPart> SourceFieldParts = new List<SourceFieldPart>();

        public SourceField()
        {
        }

        public SourceField(SourceFieldPart sourceFieldPart)
        {
            this.SourceFieldParts.Add(sourceFieldPart);
        }
    }
}
