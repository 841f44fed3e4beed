/*
 * Turns a chain of reference objects into dotted expression text. GetExpressionString follows each
 * method or property to its Target until it reaches a type, value or variable.
 * GetMethodRefStringFromTypeRef builds a Type.Method().Name string for a type reference whose
 * parent item is a method.
 */
using System.Linq;
using System.Text;
using SourceCode.ComponentModel;

namespace SourceCode.Management.Controls.Framework
{
    internal class ExpressionVisitor
    {
        /// <summary>
        /// The class keeps no state, so this one shared instance can serve every caller.
        /// </summary>
        public static ExpressionVisitor Default = new ExpressionVisitor();
        
        /// <summary>
        /// Gets the string expression of the specified reference.
        /// </summary>
        /// <param name="reference">The reference to get the string expression for.</param>
        /// <returns>The string expression of the reference.</returns>
        public string GetExpressionString(RefBase reference)
        {
            // Walks outward from the reference through each Target, and method and type names go
            // on the front of the text. For a MethodRef "Run" whose Target is a TypeRef "Job", the
            // first pass gives ".Run()" and the second inserts "Job", giving "Job.Run()".
            var expression = new StringBuilder();
            var current = reference;
            while (current != null)
            {
                switch (current.ItemType)
                {
                    case ItemTypes.Method:
                        var method = current as MethodRef;
                        expression.Insert(0, $".{method.Name}()");
                        current = method.Target;
                        break;
                    case ItemTypes.Property:
                        var prop = current as PropertyRef;
                        // Property names are appended to the end rather than inserted at the
                        // front, so a PropertyRef "Count" over TypeRef "List" gives ".Count" and
                        // then "List.Count".
                        expression.Append(".").Append(prop.Name);
                        current = prop.Target;
                        break;
                    case ItemTypes.Type:
                        expression.Insert(0, current.Name);
                        current = null;
                        break;
                    case ItemTypes.Value:
                        var value = (ValueRef)current;
                        expression.Append(value == null || value.Value == null ? string.Empty : value.Value.ToString());
                        current = null;
                        break;
                    case ItemTypes.Variable:
                        var variable = (VariableRef)current;
                        var valueRef = variable.Value as ValueRef;
                        expression.Append(valueRef == null || valueRef.Value == null ? string.Empty : valueRef.Value.ToString() );
                        current = null;
                        break;
                    default:
                        current = null;
                        break;
                }
            }
            return expression.ToString();
        }

        public string GetMethodRefStringFromTypeRef(RefBase reference)
        {
            if (reference == null)
                throw new System.ArgumentNullException(nameof(reference));
            
            // Only type references with a parent item produce text; every other case returns an
            // empty string.
            if (reference.ItemType == ItemTypes.Type)
            {
                var parentMethod = reference.ParentItem;
                if (parentMethod != null)
                {
                    // The type's own Target is preferred; otherwise the parent is searched for a
                    // TypeRef target.
                    var typeRef = ((TypeRef) reference).Target ??
                                  ((TypedItemRefBase) parentMethod).GetTargetOfType<TypeRef>();
                    // For type "Loader", parent method "Load" and reference "Result", this returns
                    // "Loader.Load().Result".
                    if (parentMethod is MethodRef && typeRef != null)
                        return $"{typeRef.Name}.{parentMethod.Name}().{reference.Name}";
                }

                return string.Empty;
            }
            return string.Empty;
        }

    }
}
