/*
 * Base for control-like objects, giving each instance non-null property, design property and style
 * collections that derived classes may replace through the protected setters.
 */
using SourceCode.Forms.Runtime.Styling;

namespace SourceCode.Forms.Runtime
{
    internal class BaseControlObject
    {
        protected BaseControlObject()
        {
            Properties = new PropertyCollection();
            DesignProperties = new PropertyCollection();
            Styles = new StyleCollection();
        }

        public PropertyCollection DesignProperties { get; protected set; }

        public PropertyCollection Properties { get; protected set; }

        public StyleCollection Styles { get; protected set; }
    }
}
