/*
 * Collects key/value pairs, together with a name, an assembly and an object name, and turns them
 * into one XML "Property" element. Items are added one by one, or copied from a dictionary with
 * key and value swapped. GetK2FieldResultXML then writes a fixed header and one nested Property
 * per stored pair, and returns null if nothing was added. ClearItems lets the same instance be
 * refilled without changing its header values.
 */
namespace SourceCode.WebDesigner.DesignerPlugin.General.Helpers
{
    using System.Collections.Generic;
    using System.Xml.Linq;

    using SourceCode.WebDesigner.DesignerPlugin.General.Controls;

    public class CustomPropertiesHelper
    {
        /// <summary>
        /// Pairs are kept in insertion order and duplicates are allowed. Each pair becomes one
        /// nested Property element in the output.
        /// </summary>
        private List<KeyValuePair<string, string>> _list;

        #region Constructors

        /// <summary>
        /// Empty strings, not nulls, are the defaults, so the header elements in the output are
        /// written as empty text.
        /// </summary>
        public CustomPropertiesHelper()
            : this(string.Empty, string.Empty, string.Empty)
        {
        }

        public CustomPropertiesHelper(string name, string assembly, string objectName)
        {
            this.Name = name;
            this.Assembly = assembly;
            this.ObjectName = objectName;
            _list = new List<KeyValuePair<string, string>>();
        }

        #endregion

        #region Methods
        
        public void AddItem(string key, string value)
        {
            _list.Add(new KeyValuePair<string, string>(key, value));
        }

        public void AddItems(ExpressionComboBox combo)
        {
            // The combo's Items dictionary goes through the swapping path, so each display object
            // becomes the key and each dictionary key becomes the value.
            this.AddItemsSwapKeyPair(combo.Items);
        }

        /// <summary>
        /// Swaps each entry: a dictionary entry with key "a" and value 1 is stored as the pair
        /// ("1", "a"). The value is turned into a string with ToString.
        /// </summary>
        public void AddItemsSwapKeyPair(Dictionary<string, object> dictionary)
        {
            foreach (var item in dictionary)
            {
                _list.Add(new KeyValuePair<string, string>(item.Value.ToString(), item.Key));
            }
        }

        public void ClearItems()
        {
            // A new list replaces the old one rather than clearing it in place. Name, Assembly and
            // ObjectName are left as they are.
            _list = new List<KeyValuePair<string, string>>();
        }
        #endregion

        #region Properties

        public string Name { get; set; }
        public string Assembly { get; set; }
        public string ObjectName { get; set; }

        #endregion

        #region Outputters

        public XElement GetK2FieldResultXML()
        {
            // With no pairs, no element is built and the caller gets null.
            if (_list.Count == 0)
            {
                return null;
            }

            var parentElement = new XElement("Property");
            var name = new XElement("Name");
            var assembly = new XElement("Assembly");
            var objectName = new XElement("Object");
            var method = new XElement("Method");
            var type = new XElement("Type");
            var parts = new XElement("Parts");
            var value = new XElement("Value");

            name.Value = this.Name;
            assembly.Value = this.Assembly;
            objectName.Value = this.ObjectName;
            // Method and Type are fixed text. Parts and Value at the parent level are left empty.
            method.Value = "Add";
            type.Value = "Dictionary";

            parentElement.Add(name);
            parentElement.Add(assembly);
            parentElement.Add(objectName);
            parentElement.Add(method);
            parentElement.Add(type);
            parentElement.Add(parts);
            parentElement.Add(value);

            foreach (var item in _list)
            {
                var propertyParts = new XElement("Property");
                var partName = new XElement("Name");
                var partDescription = new XElement("Description");
                var partType = new XElement("Type");
                var partParts = new XElement("Parts");
                var partValue = new XElement("Value");
                var partRequired = new XElement("Required");
                var partExposed = new XElement("Exposed");

                // The children are added before their text is set. This still works because the
                // XElement references stay the same after they are added.
                propertyParts.Add(partName);
                propertyParts.Add(partDescription);
                propertyParts.Add(partType);
                propertyParts.Add(partParts);
                propertyParts.Add(partValue);
                propertyParts.Add(partRequired);
                propertyParts.Add(partExposed);

                // The pair's key becomes the part Name and its value becomes the part Value.
                // Description is left empty, and Required and Exposed are always "true".
                partName.Value = item.Key;
                partValue.Value = item.Value;
                partParts.Value = "SourceCode.Workflow.Design.ValueTypePart";
                partType.Value = "SourceCode.Workflow.Authoring.K2Field";
                partRequired.Value = "true";
                partExposed.Value = "true";

                parentElement.Add(propertyParts);
            }
            
            return parentElement;
        }

        #endregion}
    }
}
