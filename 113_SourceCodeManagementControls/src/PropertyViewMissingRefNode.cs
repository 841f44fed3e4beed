/*
 * Shows a member reference whose target is missing, with a conflict-error status image and a
 * tooltip explaining what cannot be found. The constructor builds the tooltip once through
 * GetMessage, which finds the enclosing ComplexType, prefers display names over system names, and
 * picks a resource format string by whether the item is a TypeRef (itself under a PropertyRef, a
 * MethodRef or neither), a PropertyRef or a MethodRef. Each format gets the declaring type's name
 * and item-type label, the missing names, an association label and the shared resolution-steps
 * text. ResolveProperties then fills Type, Image and, for property references, Value.
 */
namespace SourceCode.Management.Controls
{
    using System;
    using SourceCode.ComponentModel;
    using SourceCode.Management.Controls.Framework;

    public class PropertyViewMissingRefNode : PropertyViewNodeBase
    {
        /// <summary>
        /// Filled only for PropertyRef items during ResolveProperties and exposed through the
        /// read-only Value property; stays null for other references.
        /// </summary>
        public string _value;

        public ComparisonResult _result;

        public PropertyViewMissingRefNode(MemberRefBase memberRefBase)
            : base(memberRefBase)
        {
            // Computed once here, so the tooltip does not follow later renames of the referenced
            // items.
            TooltipText = GetMessage();
        }

        /// <summary>
        /// Gets the message.
        /// </summary>
        private string GetMessage()
        {
            // The nearest root ComplexType ancestor names the type that holds the broken
            // reference; without one there is nothing to describe and the tooltip is empty.
            ComplexType declaringType = UnderlyingItem.GetRootParentOfType<ComplexType>();
            if (declaringType == null)
            {
                return string.Empty;
            }

            // Display name wins whenever it is non-empty; the same rule applies to every name
            // placed in the tooltip below.
            var declaringTypeName = declaringType.Name;
            if (!string.IsNullOrEmpty(declaringType.DisplayName))
            {
                declaringTypeName = declaringType.DisplayName;
            }

            string declaringTypeString = UIModelConstants.GetItemType(declaringType);
            if (UnderlyingItem is TypeRef)
            {
                TypeRef typeRef = (TypeRef)UnderlyingItem;
                var missingTypeName = typeRef.Name;
                if (!string.IsNullOrEmpty(typeRef.DisplayName))
                {
                    missingTypeName = typeRef.DisplayName;
                }

                // Return-type associations get a fixed label; any other association is described
                // by the TypeRef's own item-type label, so "Unknown" is always overwritten.
                string associationString = "Unknown";
                if (typeRef.Association == AssociationType.ReturnType)
                {
                    associationString = "Return Type";
                }
                else
                {
                    associationString = UIModelConstants.GetItemType(typeRef);
                }

                // The parent decides the wording: for a TypeRef under a PropertyRef named "Total"
                // with no display name, the property slot in the message becomes "Total".
                if (UnderlyingItem.ParentItem is PropertyRef)
                {
                    PropertyRef propertyRef = (PropertyRef)UnderlyingItem.ParentItem;
                    var propertyName = propertyRef.Name;
                    if (!string.IsNullOrEmpty(propertyRef.DisplayName))
                    {
                        propertyName = propertyRef.DisplayName;
                    }

                    return string.Format(Resources.TooltipMissingTypeRefofPropertyRef, declaringTypeName, declaringTypeString, propertyName, missingTypeName, associationString, Resources.TooltipMissingResolutionSteps);
                }
                else if (UnderlyingItem.ParentItem is MethodRef)
                {
                    MethodRef methodRef = (MethodRef)UnderlyingItem.ParentItem;
                    var methodName = methodRef.Name;
                    if (!string.IsNullOrEmpty(methodRef.DisplayName))
                    {
                        methodName = methodRef.DisplayName;
                    }

                    return string.Format(Resources.TooltipMissingTypeRefofMethodRef, declaringTypeName, declaringTypeString, methodName, missingTypeName, associationString, Resources.TooltipMissingResolutionSteps);
                }

                // A TypeRef with neither kind of parent falls back to the format without a member
                // name, so it takes one argument fewer.
                return string.Format(Resources.TooltipMissingTypeRef, declaringTypeName, declaringTypeString, missingTypeName, associationString, Resources.TooltipMissingResolutionSteps);
            }
            else if (UnderlyingItem is PropertyRef)
            {
                PropertyRef propertyRef = (PropertyRef)UnderlyingItem;
                var missingPropName = propertyRef.Name;
                if (!string.IsNullOrEmpty(propertyRef.DisplayName))
                {
                    missingPropName = propertyRef.DisplayName;
                }

                // A property reference whose target is not a TypeRef skips this block and ends
                // with the empty tooltip at the end.
                TypeRef missingTypeRef = propertyRef.Target as TypeRef;
                if (missingTypeRef != null)
                {
                    var missingTypeName = missingTypeRef.Name;
                    if (!string.IsNullOrEmpty(missingTypeRef.DisplayName))
                    {
                        missingTypeName = missingTypeRef.DisplayName;
                    }

                    string associationString = "Unknown";
                    if (missingTypeRef.Association == AssociationType.ReturnType)
                    {
                        associationString = "Return Type";
                    }
                    else
                    {
                        associationString = UIModelConstants.GetItemType(missingTypeRef);
                    }

                    return string.Format(Resources.TooltipMissingPropertyRef, declaringTypeName, declaringTypeString, missingPropName, missingTypeName, associationString, Resources.TooltipMissingResolutionSteps);
                }
            }
            else if (UnderlyingItem is MethodRef)
            {
                MethodRef methodRef = (MethodRef)UnderlyingItem;
                var missingMethodName = methodRef.Name;
                if (!string.IsNullOrEmpty(methodRef.DisplayName))
                {
                    missingMethodName = methodRef.DisplayName;
                }

                TypeRef missingTypeRef = methodRef.Target as TypeRef;
                if (missingTypeRef != null)
                {
                    var missingTypeName = missingTypeRef.Name;
                    if (!string.IsNullOrEmpty(missingTypeRef.DisplayName))
                    {
                        missingTypeName = missingTypeRef.DisplayName;
                    }

                    string associationString = "Unknown";
                    if (missingTypeRef.Association == AssociationType.ReturnType)
                    {
                        associationString = "Return Type";
                    }
                    else
                    {
                        associationString = UIModelConstants.GetItemType(missingTypeRef);
                    }

                    return string.Format(Resources.TooltipMissingMethodRef, declaringTypeName, declaringTypeString, missingMethodName, missingTypeName, associationString, Resources.TooltipMissingResolutionSteps);
                }
            }

            // Reached for any other reference kind, and for PropertyRef or MethodRef items without
            // a TypeRef target.
            return string.Empty;
        }

        public string Value
        {
            get
            {
                return _value;
            }
        }

        protected internal override void ResolveProperties()
        {
            base.ResolveProperties();
            // Type and Image come from the reference item itself, not from the missing target.
            Type = UIModelConstants.GetItemType(UnderlyingItem);
            Image = UIModelConstants.GetImage(UnderlyingItem, true);

            // Every missing reference shows the conflict-error image, whatever its kind.
            StatusImage = UIModelConstants.ConflictErrorImage;

            if (UnderlyingItem is PropertyRef)
            {
                // Only property references carry a value, so method and type references leave
                // Value null.
                _value = SourceCode.Management.Controls.Framework.ExpressionVisitor.Default.GetExpressionString(((PropertyRef)UnderlyingItem).Value);
            }
        }
    }
}
