/*
 * Collects key/value pairs and writes them as one Property XML element describing a dictionary.
 * Name, Assembly and Object come from the properties, Method is "Add" and Type is "Dictionary",
 * and each pair becomes a nested Property whose Name is the key and whose Value is the value.
 * Pairs can be added one at a time or copied from a combo box's Items dictionary with key and
 * value swapped.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Xml.Linq;

namespace SourceCode.WebDesigner.Designer.Events.Controls
{
    public class CustomPropertiesHelper
    {
        /// <summary>
        /// Kept in insertion order; duplicate keys are allowed and each produces its own nested
        /// Property.
        /// </summary>
        List<KeyValuePair<string, string>> _list;
        /// <summary>
        /// Starts with empty Name, Assembly and ObjectName strings and an empty pair list.
        /// </summary>
        public CustomPropertiesHelper()
            : this(string.Empty, string.Empty, string.Empty)
        { }


        public CustomPropertiesHelper(string name, string assembly, string objectName)
        {
            this.Name = name;
            this.Assembly = assembly;
            this.ObjectName = objectName;
            this._list = new List<KeyValuePair<string, string>>();
        }
        public void AddItem(string key, string value)
        {
            this._list.Add(new KeyValuePair<string, string>(key, value));
        }

        public void AddItems(ExpressionComboBox combo)
        {
            AddItemsSwapKeyPair(combo.Items);
        }

        /// <summary>
        /// Swaps roles: the dictionary value's ToString() becomes the key and the dictionary key
        /// the value, e.g. {"id1": "Sales"} is stored as ("Sales", "id1"). A null value throws a
        /// NullReferenceException.
        /// </summary>
        public void AddItemsSwapKeyPair(Dictionary<string, Object> dictionary)
        {
            foreach (KeyValuePair<string, object> item in dictionary)
            {
                this._list.Add(new KeyValuePair<string, string>(item.Value.ToString(), item.Key));
            }
        }

        /// <summary>
        /// Replaces the list, so GetK2FieldResultXML returns null until new pairs are added.
        /// </summary>
        public void ClearItems()
        {
            this._list = new List<KeyValuePair<string, string>>();
        }
        public string Name { get; set; }
        public string Assembly { get; set; }
        public string ObjectName { get; set; }

        /// <summary>
        /// Returns null rather than an empty dictionary element when no pairs exist.
        /// </summary>
        public XElement GetK2FieldResultXML()
        {    
            if (_list.Count == 0)
            {
                return null;
            }
            XElement root = new XElement("Property");
            XElement eName = new XElement("Name");
            XElement eAssembly = new XElement("Assembly");
            XElement eObject = new XElement("Object");
            XElement eMethod = new XElement("Method");
            XElement eType = new XElement("Type");
            XElement eParts = new XElement("Parts");
            XElement eValue = new XElement("Value");

            eName.Value = Name;
            eAssembly.Value = Assembly;
            eObject.Value = ObjectName;
            eMethod.Value = "Add";
            eType.Value = "Dictionary";

            root.Add(eName);
            root.Add(eAssembly);
            root.Add(eObject);
            root.Add(eMethod);
            root.Add(eType);
            root.Add(eParts);
            

            // The outer Parts and Value elements stay empty; the pairs follow them as sibling
            // Property children of root.
            root.Add(eValue);

            foreach (KeyValuePair<string, string> item in _list)
            {
                XElement e_property = new XElement("Property");
                XElement e_Name = new XElement("Name");
                XElement e_Description = new XElement("Description");
                XElement e_Type = new XElement("Type");
                XElement e_Parts = new XElement("Parts");
                XElement e_Value = new XElement("Value");
                XElement e_Required = new XElement("Required");
                XElement e_Exposed = new XElement("Exposed");
                
                // Values are set after the children are added, which still shows in the output
                // because each new element is attached itself rather than copied. Description
                // stays empty; Required and Exposed are always "true".
                e_property.Add(e_Name);
                e_property.Add(e_Description);
                e_property.Add(e_Type);
                e_property.Add(e_Parts);
                e_property.Add(e_Value);
                e_property.Add(e_Required);
                e_property.Add(e_Exposed);
                

                e_Name.Value = item.Key;
                e_Value.Value = item.Value;
                
                e_Parts.Value = "SourceCode.Workflow.Design.ValueTypePart";
                e_Type.Value = "SourceCode.Workflow.Authoring.K2Field";
                e_Required.Value = "true";
                e_Exposed.Value = "true";


                root.Add(e_property);
            }
            
            return root;
        }
    }
}
