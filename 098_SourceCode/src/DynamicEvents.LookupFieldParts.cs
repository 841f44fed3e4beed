/*
 * Builds the field parts that a dropped designer item turns into, with each private method reading
 * a string array of drop data and appending one part to the Parts of the target K2Field. Across
 * these methods, index 0 holds a type name, which Type.GetType resolves without throwing and
 * ignoring case, so an unknown name gives null. Index 2 holds a column, context property or return
 * name, and index 4 holds a pipe-separated reference. Smart object parts get a clone of the server
 * field, a fixed Guid, a method name, named Inputs and a selected Return, while XML parts point at
 * an XPath inside a process XML field. Methods that check ValueType first set the target field's
 * type only while it is still null, so the first such part added decides it.
 */
using System;
using System.Collections.Generic;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Common;
using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.WebDesigner.DynamicEvents;
public partial class DynamicEvents : IDisposable
{
    /// <summary>
    /// Builds a list-method smart object part that reads one column value through a process item
    /// reference. eventDropData[4] must split on '|' into at least four pieces, or the indexing
    /// below throws IndexOutOfRangeException; piece 2 is the reference id and piece 3 its type.
    /// </summary>
    private void GetSharePointDocumentDynamic(string[] eventDropData, K2Field SmartObjectServer, K2Field currentField)
    {
        string[] reference = eventDropData[4].Split('|');
        string id = reference[2];
        string type = reference[3];
        SmartObjectFieldPart SmartObjectPart = new SmartObjectFieldPart();
        SmartObjectPart.Name = new K2Field(new ValueTypePart("SharePoint_Metadata_Item_Reference"));
        SmartObjectPart.Server = SmartObjectServer.Clone<K2Field>();
        SmartObjectPart.DisplayName = new K2Field(new ValueTypePart("SharePoint Metadata Item Reference"));
        SmartObjectPart.SmartObjectGuid = new Guid("151d2701-2317-4833-bdf8-19687dc8f69f");
        SmartObjectPart.IsListMethod = true;
        SmartObjectPart.MethodDisplayName = new K2Field(new ValueTypePart("Load Document Column Value from Item Reference"));
        SmartObjectPart.MethodName = new K2Field(new ValueTypePart("LoadDocumentColumnValueItemReference"));
        
        // For eventDropData[4] = "a|b|7|doc" the relative path is
        // itemReferences/itemReference[@type='doc'][@id='7']/items; the second XPath selects the
        // same nodes with local-name() tests so it matches whatever XML namespace the elements
        // carry.
        Input _itemReference = new Input("ItemReference", new K2Field(new XmlFieldPart("Process", "ItemReferences", "itemReferences/itemReference[@type='" + type + "'][@id='" + id + "']/items", "/*[local-name()='itemReferences']/*[local-name()='itemReference'][(@type='" + type + "')][(@id='" + id + "')]/*[local-name()='items']")));
        _itemReference.Type = "Text";
        SmartObjectPart.Properties.Inputs["ItemReference"] = _itemReference;
        // The column to load is named by eventDropData[2] as a fixed value set at design time, not
        // read from process data.
        Input _internalName = new Input("InternalName", new K2Field(new ValueTypePart(eventDropData[2])));
        _internalName.Type = "Text";
        SmartObjectPart.Properties.Inputs["InternalName"] = _internalName;
        // The Return and the Property both carry "Value" with the type from GetSmoType; the Return
        // must be stored before IsSelected is set through the same Returns key on the next lines.
        Return _value = new Return("Value");
        _value.Type = GetSmoType(eventDropData);
        SmartObjectPart.Properties.Returns["Value"] = _value;
        SmartObjectPart.Properties.Returns["Value"].IsSelected = true;
        Property _valueproperty = new Property();
        _valueproperty.Name = "Value";
        _valueproperty.DisplayName = "Value";
        _valueproperty.Type = GetSmoType(eventDropData);
        SmartObjectPart.Properties.Properties.Add("Value", _valueproperty);
        // May be null when eventDropData[0] names no resolvable type, since Type.GetType is told
        // not to throw.
        SmartObjectPart.ValueType = Type.GetType(eventDropData[0], false, true);
        
        // Only a field without a type takes this one, so when several parts are added to one field
        // the first part's type wins.
        if (currentField.ValueType == null)
        {
            currentField.ValueType = Type.GetType(eventDropData[0], false, true);
        }
        currentField.Parts.Add(SmartObjectPart);
    }

    /// <summary>
    /// Builds a smart object part that loads one column of the current list item or document,
    /// reading site, list and item locations from the process XML field WFIProcessField.
    /// ContextType selects method and inputs by exact, case-sensitive match on "list" or
    /// "document"; any other value leaves method names and inputs unset while the Value return and
    /// property are still added and the part is appended.
    /// </summary>
    private void GetSharePointDocumentAndListSmartObjectFieldPart(string[] eventDropData, K2Field SmartObjectServer, K2Field currentField, string ContextType)
    {
        SmartObjectFieldPart SmartObjectPart = new SmartObjectFieldPart();
        SmartObjectPart.Name = new K2Field(new ValueTypePart("SharePoint_Metadata"));
        SmartObjectPart.Server = SmartObjectServer.Clone<K2Field>();
        SmartObjectPart.DisplayName = new K2Field(new ValueTypePart("SharePoint Metadata"));
        SmartObjectPart.SmartObjectGuid = new Guid("863c1920-9446-4e3d-96cd-319db2900a79");
        eventDropData[4].Split('|');
        if (ContextType == "list")
        {
            SmartObjectPart.MethodDisplayName = new K2Field(new ValueTypePart("Load List Column Value"));
            SmartObjectPart.MethodName = new K2Field(new ValueTypePart("LoadListColumnValue"));
            Input _siteURL = new Input("SharePointSiteURL", new K2Field(new XmlFieldPart("Process", "WFIProcessField", "Items/Item/SiteURL", "/*[local-name()='Items']/*[local-name()='Item']/*[local-name()='SiteURL']")));
            _siteURL.Type = "Text";
            SmartObjectPart.Properties.Inputs["SharePointSiteURL"] = _siteURL;
            Input _documentLibrary = new Input("ListName", new K2Field(new XmlFieldPart("Process", "WFIProcessField", "Items/Item/ListURL", "/*[local-name()='Items']/*[local-name()='Item']/*[local-name()='ListURL']")));
            _documentLibrary.Type = "Text";
            SmartObjectPart.Properties.Inputs["ListName"] = _documentLibrary;
            
            // In list context the Items/Item/Item node supplies the numeric item ID; in document
            // context the same node is passed as FileName text instead.
            Input _id = new Input("ID", new K2Field(new XmlFieldPart("Process", "WFIProcessField", "Items/Item/Item", "/*[local-name()='Items']/*[local-name()='Item']/*[local-name()='Item']")));
            _id.Type = "Number";
            SmartObjectPart.Properties.Inputs["ID"] = _id;
            Input _internalName = new Input("InternalName", new K2Field(new ValueTypePart(eventDropData[2])));
            _internalName.Type = "Text";
            SmartObjectPart.Properties.Inputs["InternalName"] = _internalName;
        }

        if (ContextType == "document")
        {
            SmartObjectPart.MethodDisplayName = new K2Field(new ValueTypePart("Load Document Column Value"));
            SmartObjectPart.MethodName = new K2Field(new ValueTypePart("LoadDocumentColumnValue"));

            Input _siteURL = new Input("SharePointSiteURL", new K2Field(new XmlFieldPart("Process", "WFIProcessField", "Items/Item/SiteURL", "/*[local-name()='Items']/*[local-name()='Item']/*[local-name()='SiteURL']")));
            _siteURL.Type = "Text";
            SmartObjectPart.Properties.Inputs["SharePointSiteURL"] = _siteURL;
            Input _documentLibrary = new Input("ListName", new K2Field(new XmlFieldPart("Process", "WFIProcessField", "Items/Item/ListURL", "/*[local-name()='Items']/*[local-name()='Item']/*[local-name()='ListURL']")));
            _documentLibrary.Type = "Text";
            SmartObjectPart.Properties.Inputs["ListName"] = _documentLibrary;
            // Only the document context adds a Folder input, taken from Items/Item/FolderURL.
            Input _folder = new Input("Folder", new K2Field(new XmlFieldPart("Process", "WFIProcessField", "Items/Item/FolderURL", "/*[local-name()='Items']/*[local-name()='Item']/*[local-name()='FolderURL']")));
            _folder.Type = "Text";
            SmartObjectPart.Properties.Inputs["Folder"] = _folder;
            Input _fileName = new Input("FileName", new K2Field(new XmlFieldPart("Process", "WFIProcessField", "Items/Item/Item", "/*[local-name()='Items']/*[local-name()='Item']/*[local-name()='Item']")));
            _fileName.Type = "Text";
            SmartObjectPart.Properties.Inputs["FileName"] = _fileName;
            Input _internalName = new Input("InternalName", new K2Field(new ValueTypePart(eventDropData[2])));
            _internalName.Type = "Text";
            SmartObjectPart.Properties.Inputs["InternalName"] = _internalName;
        }
        Return _value = new Return("Value");
        _value.Type = GetSmoType(eventDropData);
        SmartObjectPart.Properties.Returns["Value"] = _value;
        SmartObjectPart.Properties.Returns["Value"].IsSelected = true;
        Property _valueproperty = new Property();
        _valueproperty.Name = "Value";
        _valueproperty.DisplayName = "Value";
        _valueproperty.Type = GetSmoType(eventDropData);
        SmartObjectPart.Properties.Properties.Add("Value", _valueproperty);

        // Unlike the item-reference builders, this overwrites any ValueType the field already has,
        // so the last list or document part added sets the field's type.
        currentField.ValueType = Type.GetType(eventDropData[0], false, true);
        SmartObjectPart.ValueType = Type.GetType(eventDropData[0], false, true);
        currentField.Parts.Add(SmartObjectPart);
    }

    /// <summary>
    /// Chooses the part for a workflow context value by the property name in eventDropData[2].
    /// Three names get a composed part and return at once; every other name falls to default and
    /// becomes a plain WorkflowContextFieldPart whose WfProps is that name. CurrentEnvironment is
    /// used only for the view-flow URL, and html only for formatted comments.
    /// </summary>
    private void GetWorkflowContextFieldPart(string[] eventDropData, K2Field SmartObjectServer, K2Field currentField, string CurrentEnvironment, bool html = false)
    {
        var SPEventType = eventDropData[2];

        switch (SPEventType)
        {
            // The originator's full name is not read from context directly: the originator's user
            // name from context is fed as FQN to the read method Get_User_Details, and only
            // DisplayName is selected from its result.
            case "ProcessOriginatorFullName":
                var originatorFullNamePart = new SmartObjectFieldPart();

                originatorFullNamePart.Name = new K2Field(new ValueTypePart("UMUser"));
                originatorFullNamePart.Server = SmartObjectServer.Clone<K2Field>();
                originatorFullNamePart.DisplayName = new K2Field(new ValueTypePart("UMUser"));
                originatorFullNamePart.SmartObjectGuid = new Guid("c4b7ee28-59b4-4ce1-9038-eee9e670f727");

                originatorFullNamePart.MethodDisplayName = new K2Field(new ValueTypePart("Get User Details"));
                originatorFullNamePart.MethodName = new K2Field(new ValueTypePart("Get_User_Details"));
                originatorFullNamePart.MethodType = new K2Field(new ValueTypePart("read"));
                originatorFullNamePart.IsListMethod = false;

                var originatorFullNameFqn = new Input("FQN", new K2Field(new WorkflowContextFieldPart(WorkflowContextProperty.ADUserName)));
                originatorFullNameFqn.Type = "Text";
                originatorFullNamePart.Properties.Inputs["FQN"] = originatorFullNameFqn;

                var displayNameReturn = new Return("DisplayName");
                displayNameReturn.Type = "Text";
                originatorFullNamePart.Properties.Returns["DisplayName"] = displayNameReturn;
                originatorFullNamePart.Properties.Returns["DisplayName"].IsSelected = true;
                var displayNameProperty = new Property();
                displayNameProperty.Name = "DisplayName";
                displayNameProperty.DisplayName = "DisplayName";
                displayNameProperty.Type = "Text";
                originatorFullNamePart.Properties.Properties.Add("DisplayName", displayNameProperty);

                currentField.Parts.Add(originatorFullNamePart);
                return;
            // Same lookup as the full-name case, but the FQN input is the originator's manager and
            // the selected return is Email, giving the manager's address.
            case "ProcessOriginatorManagerEmail":
                var originatorManagerEmailPart = new SmartObjectFieldPart();

                originatorManagerEmailPart.Name = new K2Field(new ValueTypePart("UMUser"));
                originatorManagerEmailPart.Server = SmartObjectServer.Clone<K2Field>();
                originatorManagerEmailPart.DisplayName = new K2Field(new ValueTypePart("UMUser"));
                originatorManagerEmailPart.SmartObjectGuid = new Guid("c4b7ee28-59b4-4ce1-9038-eee9e670f727");

                originatorManagerEmailPart.MethodDisplayName = new K2Field(new ValueTypePart("Get User Details"));
                originatorManagerEmailPart.MethodName = new K2Field(new ValueTypePart("Get_User_Details"));
                originatorManagerEmailPart.MethodType = new K2Field(new ValueTypePart("read"));
                originatorManagerEmailPart.IsListMethod = false;


                var originatorManagerEmailFqn = new Input("FQN", new K2Field(new WorkflowContextFieldPart(WorkflowContextProperty.ADManagerName)));
                originatorManagerEmailFqn.Type = "Text";
                originatorManagerEmailPart.Properties.Inputs["FQN"] = originatorManagerEmailFqn;

                var managerEmailReturn = new Return("Email");
                managerEmailReturn.Type = "Text";
                originatorManagerEmailPart.Properties.Returns["Email"] = managerEmailReturn;
                originatorManagerEmailPart.Properties.Returns["Email"].IsSelected = true;
                var managerEmailProperty = new Property();
                managerEmailProperty.Name = "Email";
                managerEmailProperty.DisplayName = "Email";
                managerEmailProperty.Type = "Text";
                originatorManagerEmailPart.Properties.Properties.Add("Email", managerEmailProperty);

                currentField.Parts.Add(originatorManagerEmailPart);
                return;


            // The view-flow URL combines the process id from context as ProcInstID with a
            // workspace URL field produced for CurrentEnvironment; the fresh viewFlowUrlFqn passed
            // to GetEnvironmentWorkspaceUrl is the same instance later assigned to WorkspaceURL.
            case "ViewFlowUrl":
                var viewFlowUrlProcessIdPart = new WorkflowContextFieldPart();
                viewFlowUrlProcessIdPart.WfProps = "ProcessId";

                // String is fixed here instead of being taken from eventDropData[0] as in the
                // other cases.
                viewFlowUrlProcessIdPart.ValueType = (Type.GetType("System.String", false, true));
                var viewFlowUrlFqn = new K2Field();
                GetEnvironmentWorkspaceUrl(eventDropData, SmartObjectServer, viewFlowUrlFqn, CurrentEnvironment);

                var viewFlowurlPart = new ViewFlowUrlFieldPart();
                viewFlowurlPart.ProcInstID = viewFlowUrlProcessIdPart;
                viewFlowurlPart.WorkspaceURL = viewFlowUrlFqn;

                currentField.Parts.Add(viewFlowurlPart);
                return;

            case "ProcessCommentsFormatted":
                var processComentsPart = new WorkflowContextFieldPart { WfProps = eventDropData[2] };
                processComentsPart.ValueType = (Type.GetType(eventDropData[0], false, true));

                // The comments value is wrapped in a format decorator; html true picks the
                // email-content format and false the email-subject format, so the same drop yields
                // different output in body and subject fields.
                var decoratorPart = new DecoratorPart(processComentsPart);
                decoratorPart.DecoratorPartOption = (DecoratorPartOptions.Format);

                decoratorPart.DecoratorPartFormatOption = html ? DecoratorPartFormatOptions.FormatForEmailContent : DecoratorPartFormatOptions.FormatForEmailSubject;
                currentField.Parts.Add(decoratorPart);
                return;
            default:
                var workflowContextFieldPart = new WorkflowContextFieldPart();
                workflowContextFieldPart.WfProps = eventDropData[2];
                workflowContextFieldPart.ValueType = (Type.GetType(eventDropData[0], false, true));
                currentField.Parts.Add(workflowContextFieldPart);
                break;
        }
    }

    /// <summary>
    /// Builds a user-manager smart object part from an FQName parsed out of eventDropData[4],
    /// choosing the method by eventDropData[0] compared case-insensitively: "group" lists a group's
    /// users, "role" lists a role's users and "user" reads one user's details. For any other value
    /// no method name or inputs are set, but the return is still added and the part appended.
    /// </summary>
    private void GetUMSMOProperty(string[] eventDropData, K2Field SmartObjectServer, K2Field CurrentK2Field)
    {
        string _propertyType = eventDropData[0];
        string _occurenceName = eventDropData[2];
        FQName fqn = new FQName(eventDropData[4]);

        SmartObjectFieldPart UMSMOPart = new SmartObjectFieldPart();
        UMSMOPart.Name = new K2Field(new ValueTypePart("UMUser"));
        UMSMOPart.Server = SmartObjectServer.Clone<K2Field>();
        UMSMOPart.DisplayName = new K2Field(new ValueTypePart("UMUser"));
        UMSMOPart.SmartObjectGuid = new Guid("c4b7ee28-59b4-4ce1-9038-eee9e670f727");

        // The group branch passes both the full name and the label of the FQName as inputs.
        if (_propertyType.Equals("group", StringComparison.OrdinalIgnoreCase))
        {
            UMSMOPart.MethodName = new K2Field(new ValueTypePart("Get_Group_Users"));
            UMSMOPart.MethodType = new K2Field(new ValueTypePart("list"));
            UMSMOPart.IsListMethod = true;
            Input _group = new Input("Group_name", new K2Field(new ValueTypePart(fqn.FullName)));
            _group.Type = "Text";
            UMSMOPart.Properties.Inputs["Group_name"] = _group;

            Input _groupLabel = new Input("LabelName", new K2Field(new ValueTypePart(fqn.Label)));
            _groupLabel.Type = "Text";
            UMSMOPart.Properties.Inputs["LabelName"] = _groupLabel;
        }
        // Because this test starts a new if, the else below pairs only with it; a "group" value
        // matches neither test and keeps the settings made above.
        if (_propertyType.Equals("role", StringComparison.OrdinalIgnoreCase))
        {
            UMSMOPart.MethodName = new K2Field(new ValueTypePart("Get_Role_Users"));
            UMSMOPart.MethodType = new K2Field(new ValueTypePart("list"));
            UMSMOPart.IsListMethod = true;
            Input _group = new Input("Role_Name", new K2Field(new ValueTypePart(fqn.FullName)));
            _group.Type = "Text";
            UMSMOPart.Properties.Inputs["Group_name"] = _group;
        }
        else if (_propertyType.Equals("user", StringComparison.OrdinalIgnoreCase))
        {
            // The user branch leaves IsListMethod at its default, while the group and role
            // branches set it true.
            UMSMOPart.MethodName = new K2Field(new ValueTypePart("Get_User_Details"));
            UMSMOPart.MethodType = new K2Field(new ValueTypePart("read"));

            Input _fqn = new Input("FQN", new K2Field(new ValueTypePart(fqn.FQN)));
            _fqn.Type = "Text";
            UMSMOPart.Properties.Inputs["FQN"] = _fqn;
        }

        // The return is named after eventDropData[2], the user property wanted, but keyed as
        // "PropertyName" in Returns and selected; no matching Property entry is added here.
        Return _umUserPropertyName = new Return(_occurenceName);
        _umUserPropertyName.Type = "Text";
        UMSMOPart.Properties.Returns["PropertyName"] = _umUserPropertyName;
        UMSMOPart.Properties.Returns["PropertyName"].IsSelected = true;

        CurrentK2Field.Parts.Add(UMSMOPart);
    }

    /// <summary>
    /// Follows the same steps as GetSharePointDocumentDynamic for document sets: the same
    /// item-reference XPath from pieces 2 and 3 of eventDropData[4], the same InternalName input
    /// and Value return, with its own smart object name, Guid and method, and no display names set.
    /// </summary>
    private void GetSharePointDocumentSetDynamic(string[] eventDropData, K2Field SmartObjectServer, K2Field currentField)
    {
        string[] reference = eventDropData[4].Split('|');
        string id = reference[2];
        string type = reference[3];
        SmartObjectFieldPart SmartObjectPart = new SmartObjectFieldPart();
        SmartObjectPart.Name = new K2Field(new ValueTypePart("SharePoint_DocSet_Metadata_Item_Reference"));
        SmartObjectPart.Server = SmartObjectServer.Clone<K2Field>();
        SmartObjectPart.SmartObjectGuid = new Guid("69af9adc-cc12-436b-b276-934084dd3a47");
        SmartObjectPart.IsListMethod = true;
        SmartObjectPart.MethodName = new K2Field(new ValueTypePart("LoadDocumentSetColumnValue"));

        Input _itemReference = new Input("ItemReference", new K2Field(new XmlFieldPart("Process", "ItemReferences", "itemReferences/itemReference[@type='" + type + "'][@id='" + id + "']/items", "/*[local-name()='itemReferences']/*[local-name()='itemReference'][(@type='" + type + "')][(@id='" + id + "')]/*[local-name()='items']")));
        _itemReference.Type = "Text";
        SmartObjectPart.Properties.Inputs["ItemReference"] = _itemReference;
        Input _internalName = new Input("InternalName", new K2Field(new ValueTypePart(eventDropData[2])));
        _internalName.Type = "Text";
        SmartObjectPart.Properties.Inputs["InternalName"] = _internalName;
        Return _value = new Return("Value");
        _value.Type = GetSmoType(eventDropData);
        SmartObjectPart.Properties.Returns["Value"] = _value;
        SmartObjectPart.Properties.Returns["Value"].IsSelected = true;
        Property _valueproperty = new Property();
        _valueproperty.Name = "Value";
        _valueproperty.DisplayName = "Value";
        _valueproperty.Type = GetSmoType(eventDropData);
        SmartObjectPart.Properties.Properties.Add("Value", _valueproperty);
        SmartObjectPart.ValueType = Type.GetType(eventDropData[0], false, true);

        // As in the document case, the field's type is set only if it is still null.
        if (currentField.ValueType == null)
        {
            currentField.ValueType = Type.GetType(eventDropData[0], false, true);
        }
        currentField.Parts.Add(SmartObjectPart);
    }

    /// <summary>
    /// Appends an XML part that reads an XPath from a process XML field named in eventDropData[4].
    /// The pipe-separated value gives the field at piece 0 and the query at piece 3, so at least
    /// four pieces are required.
    /// </summary>
    private void GetItemReferencesXPathDynamic(string[] eventDropData, K2Field currentField, XmlFieldPart xmlpartAdd)
    {
        string[] submitProcess = eventDropData[4].Split('|');
        string xmlFileToUse = submitProcess[0];
        string xpathQuery = submitProcess[3];
        bool _isList = true;
        // For "Data|x|y|/a/b|z|false" the part reads /a/b from Data with IsList false; with only
        // five pieces, or a sixth piece such as "no", IsList stays true. The comparison lowercases
        // first, so "False" also counts.
        if (submitProcess.Length == 6 && submitProcess[5].ToLower() == "false")
        {
            _isList = false;
        }
        xmlpartAdd = new XmlFieldPart("Process", xmlFileToUse, xpathQuery);
        xmlpartAdd.IsList = _isList;

        // The type only fills a missing ValueType, as in the item-reference builders.
        if (currentField.ValueType == null)
        {
            currentField.ValueType = Type.GetType(eventDropData[0], false, true);
        }
        currentField.Parts.Add(xmlpartAdd);
    }



}
