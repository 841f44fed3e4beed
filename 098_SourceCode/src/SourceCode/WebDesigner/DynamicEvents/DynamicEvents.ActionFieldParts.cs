/*
 * Builds field parts that are dropped into the data and path fields of actions. There is an inline
 * function call part, and there are SmartObject call parts that read a CRM attribute or a
 * SharePoint list column through an item reference kept in the process XML field "ItemReferences".
 * The CRM and SharePoint builders follow one shape. Each splits eventDropData[4] by '|' to get an
 * item reference and a type, wires the SmartObject inputs, return and property, then appends the
 * part to currentField. eventDropData[0] is resolved as the .NET value type, and eventDropData[2]
 * supplies the attribute or column name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Functions.Design;
using SourceCode.Configuration;
using SourceCode.Workflow.Functions.Wizard;
using SourceCode.Framework;
using SourceCode.SmartObjects.Client;
using SourceCode.Workflow.Common;
using SourceCode.HostClientAPI;

namespace SourceCode.WebDesigner.DynamicEvents
{
    public partial class DynamicEvents : IDisposable
    {


        #region Methods
 
        /// <summary>
        /// Each entry in inputs must be an ArrayList holding type name, name, description, optional
        /// flag text and a K2Field, in that order; any other entry type makes the foreach cast
        /// throw.
        /// </summary>
        public FunctionFieldPart GetInlineFunctionFieldPart(string MethodName, string ReturnType, string AssembyName, params object[] inputs)
        {

            FunctionFieldPart fieldPart = new FunctionFieldPart();
            WizardElement wizardElement = ConfigurationManager.Wizards["Function FieldPart Wizard"];
            fieldPart.WizardDefinition = new FunctionFieldPartDefinition(wizardElement);
            fieldPart.Name = MethodName;
            // Type.GetType with throwOnError false returns null for an unknown name, so ValueType
            // and ReturnType can be null; the IsArray test below checks for that first.
            Type resolvedType = Type.GetType(ReturnType, false, true);
            fieldPart.ValueType = resolvedType;
            fieldPart.ReturnType = resolvedType;

            if (resolvedType != null && resolvedType.IsArray)
            {
                // For example "System.String[]" resolves to an array type, so the part is marked
                // as a list.
                fieldPart.IsList = true;
            }

            foreach (ArrayList input in inputs)
            {
                FunctionInput t = new FunctionInput();
                t.Type = Type.GetType(input[0].ToString(), false, true);
                t.Name = input[1].ToString();
                t.Description = input[2].ToString();
                // bool.Parse accepts only "true" or "false" in any letter case and throws on other
                // text.
                t.Optional = bool.Parse(input[3].ToString());
                t.Value = ((K2Field)input[4]);
                fieldPart.Inputs.Add(t);
            }

            // Assembly and method are joined with '|', so "MyLib" and "GetTotal" give
            // "MyLib|GetTotal".
            fieldPart.MethodPath = AssembyName + "|" + MethodName;
            return fieldPart;
        }


        /// <summary>
        /// Sets font formatting options for the given fieldpart
        /// </summary>
        private static void SetFieldPartFormattingOptions(K2FieldPart fieldPart, string fontFamily, string fontSize, string fontStyle, string fontWeight, string fontUnderline)
        {
            // Tags are appended to whatever FormattingOptions already holds, so repeated calls
            // accumulate tags. Bold, italic and underline are added only on an exact
            // case-insensitive match; a weight such as "600" adds nothing.
            fieldPart.FormattingOptions += (string.IsNullOrEmpty(fontFamily) ? string.Empty : "<font:" + fontFamily + ">");
            fieldPart.FormattingOptions += (string.IsNullOrEmpty(fontSize) ? string.Empty : "<size:" + fontSize + ">");
            fieldPart.FormattingOptions += (!string.IsNullOrEmpty(fontWeight) && fontWeight.Equals("Bold", StringComparison.OrdinalIgnoreCase)) ? "<b>" : string.Empty;
            fieldPart.FormattingOptions += (!string.IsNullOrEmpty(fontStyle) && fontStyle.Equals("Italic", StringComparison.OrdinalIgnoreCase)) ? "<i>" : string.Empty;
            fieldPart.FormattingOptions += (!string.IsNullOrEmpty(fontUnderline) && fontUnderline.Equals("underline", StringComparison.OrdinalIgnoreCase)) ? "<u>" : string.Empty;
        }
        #endregion

        #region Dynamic creation and placement of Dynamtic events as field parts in data and path fields of Actions (Sharepoint, MSCRM, etc.)
        #region MSCRM

        private void GetMSCRMEntityColumnsDynamic(string[] eventDropData, K2Field SmartObjectServer, K2Field currentField)
        {
            // For CRM the item reference sits at index 3 and the type at index 4 of the split
            // parts, so fewer than five parts throws IndexOutOfRangeException.
            string[] dropData = eventDropData[4].Split('|');
            string itemRef = dropData[3];
            string type = dropData[4];
            #region SmoTag
            SmartObjectFieldPart smo = new SmartObjectFieldPart();

            smo.Name = new K2Field(new ValueTypePart("CRM_Metadata_Item_Reference"));
            smo.Server = SmartObjectServer.Clone<K2Field>();
            smo.DisplayName = new K2Field(new ValueTypePart("CRM Metadata Item Reference"));
            smo.SmartObjectGuid = new Guid("faa1bf09-baeb-422c-af64-4efe9f3c744f");
            smo.MethodDisplayName = new K2Field(new ValueTypePart("Get CRM Item Reference Attribute Value"));
            smo.MethodName = new K2Field(new ValueTypePart("GetCRMItemReferenceAttributeValue"));


            Input i = null;


            // A GUID-shaped reference selects the item reference by @id and any other text selects
            // it by @name. Each branch supplies the short XPath and a local-name() form that
            // ignores namespaces.
            if (IsGuid(itemRef))
            {
                i = new Input("ItemReference", new K2Field(new XmlFieldPart("Process", "ItemReferences", @"itemReferences/itemReference[@type='" + type + @"'][@id='" + itemRef + @"']/items", @"/*[local-name()='itemReferences']/*[local-name()='itemReference'][(@type='" + type + @"')][(@id='" + itemRef + @"')]/*[local-name()='items']")));
            }
            else
            {
                // With type "account" and itemRef "Main", the short path becomes
                // itemReferences/itemReference[@type='account'][@name='Main']/items.
                i = new Input("ItemReference", new K2Field(new XmlFieldPart("Process", "ItemReferences", @"itemReferences/itemReference[@type='" + type + @"'][@name='" + itemRef + @"']/items", @"/*[local-name()='itemReferences']/*[local-name()='itemReference'][(@type='" + type + @"')][(@name='" + itemRef + @"')]/*[local-name()='items']")));
            }


            i.Type = "Text";
            smo.Properties.Inputs["ItemReference"] = i;

            Input i2 = new Input("AttributeName", new K2Field(new ValueTypePart(eventDropData[2])));
            i2.Type = "Text";
            smo.Properties.Inputs["AttributeName"] = i2;

            Return r = new Return("AttributeValue");
            // Return and property both take their type from GetSmoType on the same drop data, so
            // the two stay in agreement.
            r.Type = GetSmoType(eventDropData);
            smo.Properties.Returns["AttributeValue"] = r;
            // Marking the single return as selected makes the part yield AttributeValue.
            smo.Properties.Returns["AttributeValue"].IsSelected = true;


            Property p = new Property();
            p.Name = "AttributeValue";
            p.DisplayName = "AttributeValue";
            p.Type = GetSmoType(eventDropData);
            smo.Properties.Properties.Add("AttributeValue", p);


            // CRM overwrites the field's ValueType unconditionally, while the SharePoint builder
            // only fills it when it is still null.
            currentField.ValueType = Type.GetType(eventDropData[0], false, true);
            smo.ValueType = Type.GetType(eventDropData[0], false, true);
            currentField.Parts.Add(smo);
            #endregion
        }
        #endregion

        #region SharePoint
        private void GetSharePointListItemDynamic(string[] eventDropData, K2Field SmartObjectServer, K2Field currentField)
        {
            // The SharePoint layout places the item reference at index 2 and the type at index 3,
            // one position earlier than CRM, so four split parts are enough here.
            string[] dropData = eventDropData[4].Split('|');
            string itemRef = dropData[2];
            string type = dropData[3];
            #region SmoTag
            SmartObjectFieldPart smo = new SmartObjectFieldPart();


            smo.Name = new K2Field(new ValueTypePart("SharePoint_Metadata_Item_Reference"));

            smo.Server = SmartObjectServer.Clone<K2Field>();
            smo.DisplayName = new K2Field(new ValueTypePart("SharePoint Metadata Item Reference"));
            smo.SmartObjectGuid = new Guid("0ae77bae-0cbd-456c-bf18-55bd194010a7");
            // Flagged as a list method, unlike the CRM part.
            smo.IsListMethod = true;
            smo.MethodDisplayName = new K2Field(new ValueTypePart("Load List Column Value from Item Reference"));
            smo.MethodName = new K2Field(new ValueTypePart("LoadListColumnValueItemReference"));


            // The SharePoint reference is matched by @id only; there is no @name fallback as in
            // the CRM builder.
            Input i = new Input("ItemReference", new K2Field(new XmlFieldPart("Process", "ItemReferences", @"itemReferences/itemReference[@type='" + type + @"'][@id='" + itemRef + @"']/items", @"/*[local-name()='itemReferences']/*[local-name()='itemReference'][(@type='" + type + @"')][(@id='" + itemRef + @"')]/*[local-name()='items']")));
            i.Type = "Text";
            smo.Properties.Inputs["ItemReference"] = i;

            Input i2 = new Input("InternalName", new K2Field(new ValueTypePart(eventDropData[2])));
            i2.Type = "Text";
            smo.Properties.Inputs["InternalName"] = i2;

            Return r = new Return("Value");
            r.Type = GetSmoType(eventDropData);
            smo.Properties.Returns["Value"] = r;
            smo.Properties.Returns["Value"].IsSelected = true;


            Property p = new Property();
            p.Name = "Value";
            p.DisplayName = "Value";
            p.Type = GetSmoType(eventDropData);
            smo.Properties.Properties.Add("Value", p);


            smo.ValueType = Type.GetType(eventDropData[0], false, true);
            // A value type already set on the field, for example by an earlier part, is kept, and
            // the drop data's type is used only when none exists.
            if (currentField.ValueType == null)
            {
                currentField.ValueType = Type.GetType(eventDropData[0], false, true);
            }

            currentField.Parts.Add(smo);
            #endregion
        }
        #endregion

        #region SmartObjects
        private void GetSmartObjectItemDynamic(string[] eventDropData, K2Field SmartObjectServer, K2Field currentField, string CurrentEnironment)
        {
            // Delegates to the five-argument overload with null as the fourth argument.
            GetSmartObjectItemDynamic(eventDropData, SmartObjectServer, currentField, null, CurrentEnironment);
        }
        #endregion

        #endregion

    } //end class
}
