/*
 * Abstract base that requires subclasses to expose an expression element as a readable and
 * writable XElement property.
 */
using System.Xml.Linq;

namespace SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins.HelperClasses
{
    public abstract class ValueFieldClass
    {
        #region Properties

        public  abstract XElement ExpressionElement{ get; set; }
        
        #endregion
    }
}
