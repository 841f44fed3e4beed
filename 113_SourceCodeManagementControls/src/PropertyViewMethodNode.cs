/*
 * Shows a model Method in the property view, with Type set, after base resolution, to the
 * expression visitor's string form of the method's return type.
 */
namespace SourceCode.Management.Controls
{
    using System;
    using SourceCode.ComponentModel;
    using SourceCode.Management.Controls.Framework;
    
    public class PropertyViewMethodNode : PropertyViewNodeBase
    {
        public PropertyViewMethodNode(Method method)
            : base(method)
        {
        }

        protected internal override void ResolveProperties()
        {
            base.ResolveProperties();
            Method method = (Method)UnderlyingItem;
            Type = SourceCode.Management.Controls.Framework.ExpressionVisitor.Default.GetExpressionString(method.ReturnType);
        }
    }
}
