/*
 * Decides whether two binding-setting items hold the same values. It covers form control, control,
 * field and data field items, comparing their identifying strings case-insensitively and then
 * their Value. When compareExpression is true, each Value is parsed as XML and passed to
 * CompareExpression. That method loads both sides through ExpressionClass and walks the resulting
 * ValueFieldList pairs position by position. ExpressionFieldClass items are checked with their own
 * CompareTo overload, and TextFieldClass items by their Value.
 */
namespace SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins.HelperClasses
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Linq;

    /// <summary>
    /// Provides helper extensions methods for specific classes.
    /// </summary>
    public static class DataBindingsExtensions
    {
        /// <summary>
        /// Generically compares two objects by value, using target type data .Equals() methods.
        /// </summary>
        /// <param name="item">Source item</param>
        /// <param name="item2">Item 2.</param>
        /// <param name="compareExpression">if set to <c>true</c> [compare expression].</param>
        public static bool CompareTo(this DataBindingsSettingsClass.LoadFormClass.FormControlItem item, DataBindingsSettingsClass.LoadFormClass.FormControlItem item2, bool compareExpression = false)
        {
            // The identity checks run first and return false on the first mismatch. They ignore
            // case, so a Name of "Field1" matches "FIELD1". Each of these properties on item must
            // be non-null, since Equals is called on it.
            var retVal = true;
            if (!item.Name.Equals(item2.Name, StringComparison.InvariantCultureIgnoreCase)) { return false; }
            if (!item.SourceInstanceID.Equals(item2.SourceInstanceID, StringComparison.InvariantCultureIgnoreCase)) { return false; }
            if (!item.SourceID.Equals(item2.SourceID, StringComparison.InvariantCultureIgnoreCase)) { return false; }
            if (!item.DataSource.Equals(item2.DataSource, StringComparison.InvariantCultureIgnoreCase)) { return false; }

            // With compareExpression set, both Values must be well-formed XML. XElement.Parse
            // throws on a null or empty string, so this overload does not accept a missing
            // expression.
            if (compareExpression)
            {
                var expressionElement = default(XElement);
                var expressionElement2 = default(XElement);
                expressionElement = XElement.Parse(item.Value);
                expressionElement2 = XElement.Parse(item2.Value);
                if (!CompareExpression(expressionElement, expressionElement2)) { return false; }
            }
            else
            {

                // Without expression comparison, Values are matched as plain strings ignoring
                // case. Two XML texts with the same content but different formatting therefore
                // count as different.
                if (!item.Value.Equals(item2.Value, StringComparison.InvariantCultureIgnoreCase)) { return false; }
            }

            return retVal;
        }

        /// <summary>
        /// Generically compares two objects by value, using target type data .Equals() methods.
        /// </summary>
        /// <param name="item">Source item</param>
        /// <param name="item2">Item 2.</param>
        /// <param name="compareExpression">if set to <c>true</c> [compare expression].</param>
        public static bool CompareTo(this DataBindingsSettingsClass.LoadFormClass.ControlItem item, DataBindingsSettingsClass.LoadFormClass.ControlItem item2, bool compareExpression = false)
        {
            var retVal = true;
            if (!item.Name.Equals(item2.Name, StringComparison.InvariantCultureIgnoreCase)) { return false; }
            if (!item.SourceInstanceID.Equals(item2.SourceInstanceID, StringComparison.InvariantCultureIgnoreCase)) { return false; }
            if (!item.SourceID.Equals(item2.SourceID, StringComparison.InvariantCultureIgnoreCase)) { return false; }
            // Unlike the FormControlItem and FieldItem overloads, this one compares View where
            // those compare DataSource.
            if (!item.View.Equals(item2.View, StringComparison.InvariantCultureIgnoreCase)) { return false; }
            if (compareExpression)
            {
                var expressionElement = default(XElement);
                var expressionElement2 = default(XElement);
                
                // Empty Values are allowed here. An item with no Value leaves its element null
                // instead of being parsed.
                if (!string.IsNullOrEmpty(item.Value)) expressionElement = XElement.Parse(item.Value);
                if(!string.IsNullOrEmpty(item2.Value)) expressionElement2 = XElement.Parse(item2.Value);
                // If exactly one side has an expression, the items differ. If both are empty they
                // are equal, and CompareExpression is reached only when both parsed. For example,
                // Values "" and "" return true, while "" and "<Expression/>" return false.
                if (expressionElement == null && expressionElement2 != null || expressionElement != null && expressionElement2 == null) return false;
                if (expressionElement != null && !CompareExpression(expressionElement, expressionElement2)) { return false; }
            }
            else
            {
                if (!item.Value.Equals(item2.Value, StringComparison.InvariantCultureIgnoreCase)) { return false; }
            }

            return retVal;
        }

        /// <summary>
        /// Generically compares two objects by value, using target type data .Equals() methods.
        /// </summary>
        /// <param name="item">Source item</param>
        /// <param name="item2">Item 2.</param>
        /// <param name="compareExpression">if set to <c>true</c> [compare expression].</param>
        public static bool CompareTo(this DataBindingsSettingsClass.LoadFormClass.FieldItem item, DataBindingsSettingsClass.LoadFormClass.FieldItem item2, bool compareExpression = false)
        {
            var retVal = true;
            // These are the same identity checks as the FormControlItem overload: Name,
            // SourceInstanceID, SourceID and DataSource, all ignoring case.
            if (!item.Name.Equals(item2.Name, StringComparison.InvariantCultureIgnoreCase)) { return false; }
            if (!item.SourceInstanceID.Equals(item2.SourceInstanceID, StringComparison.InvariantCultureIgnoreCase)) { return false; }

            if (!item.SourceID.Equals(item2.SourceID, StringComparison.InvariantCultureIgnoreCase)) { return false; }

            if (!item.DataSource.Equals(item2.DataSource, StringComparison.InvariantCultureIgnoreCase)) { return false; }

            if (compareExpression)
            {
                var expressionElement = default(XElement);
                var expressionElement2 = default(XElement);
                expressionElement = XElement.Parse(item.Value);
                expressionElement2 = XElement.Parse(item2.Value);
                if (!CompareExpression(expressionElement, expressionElement2)) { return false; }
            }
            else
            {

                if (!item.Value.Equals(item2.Value, StringComparison.InvariantCultureIgnoreCase)) { return false; }
            }

            return retVal;
        }


        /// <summary>
        /// Generically compares two objects by value, using target type data .Equals() methods.
        /// </summary>
        /// <param name="item">Source item</param>
        /// <param name="item2">Item 2.</param>
        /// <param name="compareExpression">if set to <c>true</c> [compare expression].</param>
        public static bool CompareTo(this DataBindingsSettingsClass.DataFieldsClass.DataFieldItem item, DataBindingsSettingsClass.DataFieldsClass.DataFieldItem item2, bool compareExpression = false)
        {
            var retVal = true;

            // Data field items are identified by Name alone before their Values are compared.
            if (!item.Name.Equals(item2.Name, StringComparison.InvariantCultureIgnoreCase)) { return false; }

            if (compareExpression)
            {
                var expressionElement = default(XElement);
                var expressionElement2 = default(XElement);
                // As with the FormControlItem overload, both Values must parse as XML when
                // compareExpression is set.
                expressionElement = XElement.Parse(item.Value);
                expressionElement2 = XElement.Parse(item2.Value);
                if (!CompareExpression(expressionElement, expressionElement2)) { return false; }
            }
            else
            {

                if (!item.Value.Equals(item2.Value, StringComparison.InvariantCultureIgnoreCase)) { return false; }
            }

            return retVal;
        }


        /// <summary>
        /// Compares the expression.
        /// </summary>
        /// <param name="elExpression1">The first expression element.</param>
        /// <param name="elExpression2">The second expression element.</param>
        private static bool CompareExpression(XElement elExpression1, XElement elExpression2)
        {
            // Assigning ExpressionElement runs LoadExpressionFromXml, so each ValueFieldList is
            // already filled when it is counted below. The Default text is not part of the
            // comparison.
            var expressionElement = new ExpressionClass { ExpressionElement = elExpression1 };
            var expressionElement2 = new ExpressionClass { ExpressionElement = elExpression2 };

            var vfCounta = expressionElement.ValueFieldList.Count;
            var vfCountb = expressionElement2.ValueFieldList.Count;
            // Lists of different length never match, and this check also keeps the indexed loop
            // within both lists.
            if(vfCounta != vfCountb) return false;
            for(var i = 0; i < vfCounta; i++) {
                // Fields are matched by position, so order matters. For example, [Text,
                // ExpressionField] against [ExpressionField, Text] fails at index 0 on the type
                // check. Once the types agree, ExpressionFieldClass pairs compare through their
                // CompareTo extension and TextFieldClass pairs compare by Value ignoring case.
                if(expressionElement.ValueFieldList[i].GetType() != expressionElement2.ValueFieldList[i].GetType()) return false;
                if(expressionElement.ValueFieldList[i] is ExpressionFieldClass && expressionElement2.ValueFieldList[i] is ExpressionFieldClass && 
                    !((expressionElement.ValueFieldList[i] as ExpressionFieldClass).CompareTo((expressionElement2.ValueFieldList[i] as ExpressionFieldClass)))) 
                        return false;
                if(expressionElement.ValueFieldList[i] is TextFieldClass && expressionElement2.ValueFieldList[i] is TextFieldClass && 
                    !(expressionElement.ValueFieldList[i] as TextFieldClass).Value.Equals((expressionElement2.ValueFieldList[i] as TextFieldClass).Value, StringComparison.InvariantCultureIgnoreCase))
                        return false;
            }
            return true;
        }
 

        /// <summary>
        /// Compares the expression field.
        /// </summary>
        /// <param name="expressionfield1">The expressionfield1.</param>
        /// <param name="expressionfield2">The expressionfield2.</param>
        public static bool CompareTo(this ExpressionFieldClass expressionfield1, ExpressionFieldClass expressionfield2)
        {
            var ReturnValue = true;

            // Two expression fields are equal only when Text, TemplateName and Template all match
            // ignoring case. Each of these properties on expressionfield1 must be non-null.
            if (!expressionfield1.Text.Equals(expressionfield2.Text, StringComparison.InvariantCultureIgnoreCase) ||
                !expressionfield1.TemplateName.Equals(expressionfield2.TemplateName, StringComparison.InvariantCultureIgnoreCase) ||
                !expressionfield1.Template.Equals(expressionfield2.Template, StringComparison.InvariantCultureIgnoreCase)) return false;

            return ReturnValue;
        }



    }





    /// <summary>
    /// Holds one parsed expression: its Default text and the ordered ExpressionField and Text
    /// children that CompareExpression walks.
    /// </summary>
    public class ExpressionClass
    {
        /// <summary>
        /// Gets or sets the expression element.
        /// </summary>
        /// <value>The expression element.</value>
        private XElement _expressionElement;
        public XElement ExpressionElement
        {
            get { return _expressionElement; }
            // Setting the element immediately rebuilds Default and ValueFieldList from it, so a
            // non-null element is required.
            set
            {
                _expressionElement = value;
                LoadExpressionFromXml(value);
            }
        }

        /// <summary>
        /// Gets or sets the default.
        /// </summary>
        /// <value>The default.</value>
        public string Default { get; set; }

        /// <summary>
        /// Gets or sets the value field list.
        /// </summary>
        /// <value>The value field list.</value>
        public List<ValueFieldClass> ValueFieldList { get; set; }


        private void LoadExpressionFromXml(XElement elExpression)
        {
            // The list is replaced on every load, so fields from an earlier element never carry
            // over. Default is not reset, so it keeps its old value when the new element has no
            // Default child.
            ValueFieldList = new List<ValueFieldClass>();
            // Only direct children are read, in document order, which fixes the order
            // CompareExpression relies on. Children with any other name are skipped, and if
            // several Default children exist the last one wins.
            foreach (var xElement in elExpression.Elements())
            {
                switch (xElement.Name.LocalName)
                {
                    case "Default":
                        Default = xElement.Value;
                        break;

                    case "ExpressionField":
                        {
                            var vf = new ExpressionFieldClass();
                            vf.ExpressionElement = xElement;
                            ValueFieldList.Add(vf);
                        }
                        break;

                    case "Text":
                        {
                            //Usually found with the ExpressionField like: <Text>Hello World</Text>
                            var vf = new TextFieldClass();
                            vf.ExpressionElement = xElement;
                            ValueFieldList.Add(vf);
                        }
                        break;
                }
            }
        }

    }







}
