using System;
using System.Resources;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment
{
    /// <summary>
    /// Tags a class with a numeric component id, read back through reflection.
    /// </summary>
    public class ComponentAttribute : Attribute
    {
        public ComponentAttribute(int componentId)
        {
            ComponentId = componentId;
        }

        public int ComponentId { get; set; }
    }
}
