/*
 * Shows a model Property as an editable property-view row holding a raw Value and a DisplayValue
 * string. ResolveProperties loads the return type and the resolved value reference into the row.
 * Setting Value writes a new ValueRef back to the Property when it already holds one, then
 * UpdateDisplay refreshes the icon and display text. A Value change raised by the model item also
 * runs UpdateDisplay, so DisplayValue follows edits made outside this row.
 */
namespace SourceCode.Management.Controls
{
    using System;
    using SourceCode.ComponentModel;
    using SourceCode.Management.Controls.Framework;

    public class PropertyViewPropertyNode : PropertyViewNodeBase
    {
        private object _value;

        private string _displayValue;

        public PropertyViewPropertyNode(Property property)
            : base(property)
        {
        }

        protected internal override void ResolveProperties()
        {
            base.ResolveProperties();
            Property property = (Property)UnderlyingItem;

            Type = SourceCode.Management.Controls.Framework.ExpressionVisitor.Default.GetExpressionString(property.ReturnType);
            // A null model value leaves the row's Value null; otherwise the reference is resolved
            // to a ValueRef whose Value is used.
            var value = property.Value == null ? null : property.Value.GetValueRefFromReference();
            // Going through the setter means a changed value also replaces the property's ValueRef
            // and refreshes the display.
            Value = value == null ? null : value.Value;
            // update icon
            Image = UIModelConstants.GetImage(property, true);
        }

        public virtual string DisplayValue
        {
            get
            {
                return _displayValue;
            }

            set
            {
                if (_displayValue != value)
                {
                    _displayValue = value;
                    OnPropertyChanged("DisplayValue");
                }
            }
        }

        public virtual object Value
        {
            get
            {
                return _value;
            }

            set
            {
                // For object-typed values this compares references, so two separately boxed equal
                // numbers still count as a change.
                if (_value != value)
                {
                    Property property = (Property)UnderlyingItem;
                    // Only a ValueRef model value is replaced, keeping its DataType; any other
                    // kind of model value is left as is and only the row's field changes.
                    if (property.Value is ValueRef)
                    {
                        ValueRef valRef = (ValueRef)property.Value;
                        if (valRef != null)
                        {
                            property.Value = new ValueRef(valRef.DataType, value);
                        }
                    }
                    
                    _value = value;
                    OnPropertyChanged("Value");
                    UpdateDisplay();
                }
            }
        }

        protected override void OnModelItemPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnModelItemPropertyChanged(sender, e);

            // Only Value changes on the model item refresh the display; other property changes
            // leave it alone.
            if (e.PropertyName == "Value")
            {
                UpdateDisplay();
            }
        }

        protected void UpdateDisplay()
        {
            Image = UIModelConstants.GetImage((Property)UnderlyingItem, true);
            // Reads the model Property rather than the row's field, so DisplayValue shows what the
            // model actually holds.
            DisplayValue = SourceCode.Management.Controls.Framework.ExpressionVisitor.Default.GetExpressionString(((Property)UnderlyingItem).Value);
        }

        public override int GetHashCode()
        {
            // Combines the base hash with Value, matching Equals, which requires base equality and
            // an equal Value.
            return AdvancedMath.CalculateHashCode(base.GetHashCode(), Value);
        }

        public override bool Equals(object obj)
        {
            PropertyViewPropertyNode node = obj as PropertyViewPropertyNode;

            if (node != null)
            {
                return base.Equals(node) && SystemExtensions.IsEqual(Value, node.Value);
            }

            return false;
        }
    }
}
