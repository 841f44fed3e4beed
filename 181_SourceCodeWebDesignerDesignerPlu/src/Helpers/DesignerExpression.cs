/*
 * Wraps an Expression XML element and reads its direct children, in order, into a list of parts:
 * an ExpressionField for each ExpressionField child and the text of each non-empty Text child,
 * ignoring other children. The constructor checks the root name and fills the list once, so Fields
 * reflects the XML at construction. Equals compares two wrappers part by part, matching text and
 * field XML without regard to case.
 */
using System;
using System.Xml.Linq;
using System.Collections.Generic;
using SourceCode.WebDesigner.Designer.ObjectModel;

namespace SourceCode.WebDesigner.DesignerPlugin.Forms.Helpers
{
    public class DesignerExpression
    {
        private XElement _expression;
        /// <summary>
        /// Mixes ExpressionField objects and strings in the order their elements appear, which
        /// Equals compares position by position.
        /// </summary>
        private List<object> _fields;

        public DesignerExpression(XElement expression)
        {
            // The root name check ignores case, so a root named "expression" is accepted as well
            // as "Expression".
            if (expression == null || !expression.Name.LocalName.Equals("Expression", StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Value must have root element 'Expression' and cannot be null", "expression");
            }
            _expression = expression;
            _fields = new List<object>();
            ParseExpression(expression);
        }

        private void ParseExpression(XElement expression)
        {         
            foreach (XElement element in expression.Elements())
            {
                if (element.Name.LocalName.Equals("ExpressionField", StringComparison.OrdinalIgnoreCase))
                {
                    _fields.Add(new ExpressionField(element));
                }
                else
                {
                    if (element.Name.LocalName.Equals("Text", StringComparison.OrdinalIgnoreCase))
                    {
                        // Empty Text elements add nothing, so an expression with an extra empty
                        // Text child still equals one without it.
                        if (!string.IsNullOrEmpty(element.Value))
                        {
                            _fields.Add(element.Value);
                        }
                    }
                }
            }
        }

        public override bool Equals(object designerExpression)
        {
            if (designerExpression is DesignerExpression)
            {
                DesignerExpression right = (DesignerExpression)designerExpression;
                if (_fields.Count != right.Fields.Count)
                {
                    return false;
                }
                for (int i = 0; i < _fields.Count; i++)
                {
                    object left = _fields[i];
                    object rightObj = right.Fields[i];                    
                    // Matching runtime types here is what makes the casts to ExpressionField below
                    // valid for both sides.
                    if (left.GetType() != rightObj.GetType())
                    {
                        return false;
                    }
                    if ((left is ExpressionField) && !ExpressionFieldsEqual((ExpressionField)left, (ExpressionField)rightObj))
                    {
                        return false;
                    }
                    else if (left is string && !left.ToString().Equals(rightObj.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        return false;
                    }
                }
                return true;
            }
            // Any other argument, including null, falls back to object reference equality, which
            // is false here.
            return base.Equals(designerExpression);
        }

        /// <summary>
        /// Determines if the expression fields are equal
        /// </summary>
        private bool ExpressionFieldsEqual(ExpressionField left, ExpressionField right)
        {
            // Two fields match only when both the type and the GetXml string agree, so field XML
            // that differs only in letter case still counts as equal.
            return left.ExpressionType == right.ExpressionType 
                && left.GetXml().Equals(right.GetXml(), StringComparison.OrdinalIgnoreCase);
        }                

        internal List<Object> Fields
        {
            get { return _fields; }
        }

        public XElement Element
        {
            get {
                return _expression;
            }
        }        
    }
}
