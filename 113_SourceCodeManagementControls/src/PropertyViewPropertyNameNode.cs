/*
 * Property-view row that edits a linked item's naming. A changed string Value writes through to
 * the linked node's underlying item, setting its Name or its DisplayName depending on whether this
 * row's Name equals the SystemName or the DisplayName resource text, then refreshes the row's
 * display.
 */
namespace SourceCode.Management.Controls
{
    using System;
    using SourceCode.ComponentModel;
    using SourceCode.Management.Controls.Framework;

    public class PropertyViewPropertyNameNode : PropertyViewPropertyNode
    {
        private string _value;

        public PropertyViewPropertyNameNode(Property property)
            : base(property)
        {
        }

        public override object Value
        {
            get
            {
                return _value;
            }

            set
            {
                // Non-null values become invariant-culture strings, so the integer 5 becomes "5";
                // null passes through as null.
                string stringValue = value == null ? null : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
                if (_value != stringValue)
                {
                    // Without a linked node, or when the row's Name matches neither resource, only
                    // this row's value changes.
                    if (LinkedNode != null)
                    {
                        INamedItem namedItem = LinkedNode.UnderlyingItem;
                        if (SystemExtensions.IsEqual(Name, Resources.SystemName))
                        {
                            namedItem.Name = stringValue;
                        }
                        else if (SystemExtensions.IsEqual(Name, Resources.DisplayName))
                        {
                            ((MemberItemBase)namedItem).DisplayName = stringValue;
                        }
                    }

                    _value = stringValue;
                    OnPropertyChanged("Value");
                    // Refreshes the image and display text from the underlying Property.
                    UpdateDisplay();
                }
            }
        }

        public override bool Equals(object obj)
        {
            // Only another name node can compare equal, so a plain PropertyViewPropertyNode never
            // does.
            PropertyViewPropertyNameNode node = obj as PropertyViewPropertyNameNode;

            if (node != null)
            {
                // Names and types compare exactly but the value ignores case; two null values
                // are equal.
                return Name.Equals(node.Name) && Type.Equals(node.Type) && string.Equals(_value, node.Value == null ? null : node.Value.ToString(), StringComparison.OrdinalIgnoreCase);
            }

            return false;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
