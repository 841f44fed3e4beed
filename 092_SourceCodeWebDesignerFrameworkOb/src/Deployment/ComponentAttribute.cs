using System;
using System.Resources;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment
{
    /// <summary>
    /// Tags a class with a numeric component id, read back through reflection.
    /// </summary>
    public class ComponentAttribute : Attribute
    {
        /// <summary>
        /// A class tagged without an id keeps 0, the id of the boilerplate Component.
        /// </summary>
        public ComponentAttribute()
        {
        }

        public ComponentAttribute(int componentId)
        {
            ComponentId = componentId;
        }

        public int ComponentId { get; set; }
    }
}
