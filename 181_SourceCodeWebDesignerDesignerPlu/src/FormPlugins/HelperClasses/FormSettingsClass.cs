/*
 * Holds the form settings read from one XML element: a form reference, an optional item reference
 * with a mapped flag, an optional state, a copied flag and a modified date. GetFormSettingsFromXML
 * fills a new instance in one pass over the element's attribute and children. Any child missing
 * from the XML leaves the matching property null.
 */
using System;
using System.Xml.Linq;
using System.Xml.XPath;

namespace SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins.HelperClasses
{
    public class FormSettingsClass
    {
        public class ItemReferenceClass
        {
            public bool Mapped { get; set; }
            public string Value { get; set; }
        }

        public ItemReferenceClass ItemReference { get; set; }

        public StateClass State { get; set; }

        public bool? Copied { get; set; }

        public string Form { get; set; }

        public string ModifiedDate { get; set; }

         /// <summary>
        /// Extracts all Form Settings From The Xml Node and fills this class
        /// </summary>
        public static FormSettingsClass GetFormSettingsFromXML(XElement formSettingsElement)
        {
            FormSettingsClass formSettings = new FormSettingsClass();
            #region Copied Attribute

            // Copied stays null without the attribute. With it, the text is parsed leniently, so
            // 'True' gives true while 'yes' or an empty string gives false.
            if (formSettingsElement.Attribute("Copied") != null)
            {
                formSettings.Copied = false;
                bool copied = false;
                if (!bool.TryParse(formSettingsElement.Attribute("Copied").Value, out copied))
                {
                    formSettings.Copied = false;
                }
                else
                {
                    formSettings.Copied = copied;
                }
            }

            #endregion

            #region Form Element

            if (formSettingsElement.Element("Form") != null)
            {
                formSettings.Form = formSettingsElement.Element("Form").Value != null ? formSettingsElement.Element("Form").Value : string.Empty;
            }

            #endregion

            #region ItemReference Element

            if (formSettingsElement.Element("ItemReference") != null)
            {
                formSettings.ItemReference = new ItemReferenceClass();
                formSettings.ItemReference.Value = formSettingsElement.Element("ItemReference").Value != null ? formSettingsElement.Element("ItemReference").Value : string.Empty;
                // The ItemReference element must carry a mapped attribute whose text bool.Parse
                // accepts, such as 'true' or 'False'. Other text throws FormatException instead of
                // defaulting.
                formSettings.ItemReference.Mapped = formSettingsElement.Element("ItemReference").Attribute("mapped").Value != null ? bool.Parse(formSettingsElement.Element("ItemReference").Attribute("mapped").Value) : false;
            }

            #endregion

            #region State Element

            XElement stateElement = formSettingsElement.Element("State");

            if (stateElement != null)
            {
                // Unlike Copied, createNew and makeDefault are parsed strictly: an absent
                // attribute gives null and invalid text throws. A missing id or Name becomes an
                // empty string.
                StateClass state = new StateClass
                {
                    CreateNew = (stateElement.Attribute("createNew") == null) ? null : new bool?(bool.Parse(stateElement.Attribute("createNew").Value)),
                    Id = (stateElement.Attribute("id") != null) ? stateElement.Attribute("id").Value : string.Empty,
                    Name = (stateElement.Element("Name") != null) ? stateElement.Element("Name").Value : string.Empty,
                    MakeDefault = (stateElement.Attribute("makeDefault") == null) ? null : new bool?(bool.Parse(stateElement.Attribute("makeDefault").Value)),
                };

                // A state is kept only when it has a non-empty Name, so a State element carrying
                // just an id leaves State null.
                if (!String.IsNullOrEmpty(state.Name))
                {
                    formSettings.State = state;
                }
            }

            #endregion

            #region ModifiedDate Element

            if (formSettingsElement.Element("ModifiedDate") != null)
            {
                // The date is kept as raw text and is not parsed.
                formSettings.ModifiedDate = formSettingsElement.Element("ModifiedDate").Value;
            } 
            #endregion 

            return formSettings;
        }
    }



}
