/*
 * Turns a SmartObject field part that holds SharePoint user or group IDs into a workflow field
 * that resolves them to K2 fully qualified names (K2FQN). DoSPWrapping reads the SharePoint root
 * web URL from the input XML and picks a user or group mode from ConfigValues, checking that mode
 * against the dynamic destination type. In user or group mode it builds a "Management
 * K2Application" SmartObject list-method part, optionally with a Join function, and appends it to
 * the caller's field. In any other mode it appends the original part unchanged.
 */
using System;
using System.Xml;
using SourceCode.Configuration;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Functions.Design;
using SourceCode.WebDesigner.UtilsForms.Properties;

namespace SourceCode.WebDesigner.Authoring.Forms
{
  public partial class GenerateProcess
  {

    public K2Field DoSPWrapping(Activity newActivity, XmlDocument inputData, String[] ConfigValues, String dynamicTypeForDestinationItem, K2Field currentField, SmartObjectFieldPart soFieldPart)
    {//Do SP Wrapping
      // typeMode stays empty unless the SharePointSiteURL property is present, so without it the
      // method falls through to the default branch.
      String typeMode = "";
      String sycAction = "";
      String localSmtObj = "";
      string sharePointRootweburl = string.Empty;

      // Both the null document and a missing SharePointSiteURL node skip all mode selection and
      // validation below.
      if (inputData != null && inputData.SelectSingleNode("InputData/Property[Name='SharePointSiteURL']/Value") != null)
      {
        string sharePointSiteURL = inputData.SelectSingleNode("InputData/Property[Name='SharePointSiteURL']/Value").InnerText;
        // The root web URL is optional; when absent it stays empty and is passed as is to the
        // system-name generator below.
        if (inputData.SelectSingleNode("InputData/Property[Name='SharePointRootWebUrl']/Value") != null)
        {
          sharePointRootweburl = inputData.SelectSingleNode("InputData/Property[Name='SharePointRootWebUrl']/Value").InnerText;
        }
        // Needs at least eleven ConfigValues entries here; a shorter array throws
        // IndexOutOfRangeException.
        typeMode = ConfigValues[9];
        sycAction = ConfigValues[10];

        // The field is marked as a list only on this path; the default path with no site URL
        // leaves IsList untouched.
        currentField.IsList = true;

        // Validation only runs when a dynamic destination type is given; any typeMode other than
        // user or group passes without a check.
        if (!string.IsNullOrEmpty(dynamicTypeForDestinationItem))
        {
          switch (typeMode.ToLowerInvariant())
          {
            case "user":
              // A user mode cannot feed a group or role destination, so the activity's design is
              // rejected with a formatted error naming the mode, type and activity.
              if (dynamicTypeForDestinationItem.ToLower().Equals("group") || dynamicTypeForDestinationItem.ToLower().Equals("role"))
              {
                throw new Exception(string.Format(Resources.InvalidDynamicItemType, typeMode, dynamicTypeForDestinationItem, newActivity.Name));
              }
              break;
            case "group":
              // A group mode cannot resolve to a role destination.
              if (dynamicTypeForDestinationItem.ToLower().Equals("role"))
              {
                throw new Exception(string.Format(Resources.InvalidDynamicItemType, typeMode, dynamicTypeForDestinationItem, newActivity.Name));
              }
              // A group source sent to a user destination switches to user resolution. For
              // example, typeMode "Group" with a dynamic type "User" becomes "User", so the USER
              // branch runs below.
              if (dynamicTypeForDestinationItem.ToLower().Equals("user"))
              {
                typeMode = "User";
              }
              break;
            default:
              break;
          }
        }
      }

      // This value is sent as the K2Label input of the management SmartObject in both branches.
      localSmtObj = "SP";
      // The Function FieldPart wizard element is needed to define the Join function part built in
      // either branch.
      WizardElement funkWizEle = ConfigurationManager.Wizards["Function FieldPart Wizard"];

      // Upper-casing makes the match case-insensitive, so "user", "User" and "USER" all take the
      // same branch.
      switch (typeMode.ToUpperInvariant())
      {
        case "USER":

          // The management SmartObject's system name is derived from the SharePoint root web URL,
          // so each site collection maps to its own instance.
          String smtObjMGMT = SourceCode.SmartObjects.Services.SharePoint15.Common.ServiceInstanceArtifactNaming.GenerateSmartObjectSystemName(sharePointRootweburl, "Management K2Application");
          SmartObjectFieldPart localSmoFieldPart = new SmartObjectFieldPart();
          localSmoFieldPart.Name = new K2Field(new ValueTypePart(smtObjMGMT));
          localSmoFieldPart.Server = SmartObjectServer.Clone<K2Field>();
          localSmoFieldPart.DisplayName = new K2Field(new ValueTypePart("K2Application"));
          localSmoFieldPart.IsListMethod = true;
          localSmoFieldPart.MethodDisplayName = new K2Field(new ValueTypePart("Get K2 FQN For SharePoint Users"));
          localSmoFieldPart.MethodName = new K2Field(new ValueTypePart("GetK2FQNForSharePointUsers"));
          // By default the raw source field is passed straight into UserIds.
          var ClaimIn = new Input("UserIds", new K2Field(soFieldPart));
          // The Length check keeps ConfigValues[7] from throwing when the array is short. When the
          // source is a list, its values are joined into one string with ";" before being passed
          // as UserIds. For example, IDs 3 and 7 become "3;7".
          if (ConfigValues.Length >= 8 && String.Compare(ConfigValues[7], "list", StringComparison.OrdinalIgnoreCase) == 0)
          {
            FunctionFieldPart functFieldPart = new FunctionFieldPart();
            functFieldPart.WizardDefinition = new SourceCode.Workflow.Functions.Wizard.FunctionFieldPartDefinition(funkWizEle);
            functFieldPart.Name = @"Join";
            functFieldPart.MethodDescription = "Join(Values, Seperator)";
            functFieldPart.ValueType = typeof(String);
            functFieldPart.ReturnType = typeof(String);
            functFieldPart.IsList = false;
            functFieldPart.MethodPath = "SourceCode.Workflow.Functions.TextManipulation, SourceCode.Workflow.Functions, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d|Join";
            SourceCode.Workflow.Functions.Design.FunctionInput finp;
            finp = new SourceCode.Workflow.Functions.Design.FunctionInput();
            finp.Name = "Values";
            finp.Type = typeof(String);
            finp.Value = new K2Field(soFieldPart);
            functFieldPart.Inputs.Add(finp);
            finp = new SourceCode.Workflow.Functions.Design.FunctionInput();
            finp.Name = "Seperator";
            finp.Type = typeof(String);
            finp.Value = new K2Field(new ValueTypePart(";"));
            functFieldPart.Inputs.Add(finp);
            K2Field fktFld = new K2Field(functFieldPart);

            ClaimIn = new Input("UserIds", fktFld);
          }

          // Each method input is typed as Text, matching the single joined or raw string it
          // carries.
          ClaimIn.Type = "Text";
          localSmoFieldPart.Properties.Inputs["UserIds"] = ClaimIn;

          var LabelIn = new Input("K2Label", new K2Field(new ValueTypePart(localSmtObj)));
          LabelIn.Type = "Text";
          localSmoFieldPart.Properties.Inputs["K2Label"] = LabelIn;

          // A clone of the shared server field is used so that this input does not share an
          // instance with localSmoFieldPart.Server.
          var HostServerConnectionString = new Input("HostServerConnectionString", SmartObjectServer.Clone<K2Field>());
          HostServerConnectionString.Type = "Text";
          localSmoFieldPart.Properties.Inputs["HostServerConnectionString"] = HostServerConnectionString;

          // Selecting the K2FQN return makes the list method produce the resolved names as the
          // value of the part.
          var returnK2FQN = new Return("K2FQN");
          returnK2FQN.Type = "Text";
          localSmoFieldPart.Properties.Returns["K2FQN"] = returnK2FQN;
          localSmoFieldPart.Properties.Returns["K2FQN"].IsSelected = true;

          Property k2FQNProp = new Property();
          k2FQNProp.Name = "K2FQN";
          k2FQNProp.DisplayName = "K2FQN";
          k2FQNProp.Type = "Text";

          // The part starts empty, so adding the K2FQN property key cannot collide.
          localSmoFieldPart.Properties.Properties.Add("K2FQN", k2FQNProp);

          localSmoFieldPart.ValueType = typeof(String);
          // The field's existing value type is kept. Type.GetType is called with throwOnError
          // false and ignoreCase true, so a failed lookup leaves null rather than throwing.
          if (currentField.ValueType == null)
          {
            currentField.ValueType = Type.GetType("Text", false, true);
          }

          // The SmartObject part is appended to the caller's field, which is changed in place as
          // well as returned.
          currentField.Parts.Add(localSmoFieldPart);
          break;
        // Mirrors the USER branch, but calls the group FQN method with a GroupIds input.
        case "GROUP":
          String serviceInstanceMgmtGroup = SourceCode.SmartObjects.Services.SharePoint15.Common.ServiceInstanceArtifactNaming.GenerateSmartObjectSystemName(sharePointRootweburl, "Management K2Application");

          SmartObjectFieldPart localgroupSmoFieldPart = new SmartObjectFieldPart();
          localgroupSmoFieldPart.Name = new K2Field(new ValueTypePart(serviceInstanceMgmtGroup));
          localgroupSmoFieldPart.Server = SmartObjectServer.Clone<K2Field>();
          localgroupSmoFieldPart.DisplayName = new K2Field(new ValueTypePart("K2Application"));
          localgroupSmoFieldPart.IsListMethod = true;
          localgroupSmoFieldPart.MethodDisplayName = new K2Field(new ValueTypePart("Get K2 FQN For SharePoint Groups"));
          localgroupSmoFieldPart.MethodName = new K2Field(new ValueTypePart("GetK2FQNForSharePointGroups"));

          var GroupIn = new Input("GroupIds", new K2Field(soFieldPart));
          // The same list check and Join wrapping as the user branch apply, so multi-valued group
          // IDs arrive as one ";"-separated string.
          if (ConfigValues.Length >= 8 && string.Compare(ConfigValues[7], "list", StringComparison.OrdinalIgnoreCase) == 0)
          {
            FunctionFieldPart functFieldPart = new FunctionFieldPart();
            functFieldPart.WizardDefinition = new SourceCode.Workflow.Functions.Wizard.FunctionFieldPartDefinition(funkWizEle);
            functFieldPart.Name = @"Join";
            functFieldPart.MethodDescription = "Join(Values, Seperator)";
            functFieldPart.ValueType = typeof(String);
            functFieldPart.ReturnType = typeof(String);
            functFieldPart.IsList = false;
            functFieldPart.MethodPath = "SourceCode.Workflow.Functions.TextManipulation, SourceCode.Workflow.Functions, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d|Join";
            SourceCode.Workflow.Functions.Design.FunctionInput finp;
            finp = new SourceCode.Workflow.Functions.Design.FunctionInput();
            finp.Name = "Values";
            finp.Type = typeof(String);
            finp.Value = new K2Field(soFieldPart);
            functFieldPart.Inputs.Add(finp);
            finp = new SourceCode.Workflow.Functions.Design.FunctionInput();
            finp.Name = "Seperator";
            finp.Type = typeof(String);
            finp.Value = new K2Field(new ValueTypePart(";"));
            functFieldPart.Inputs.Add(finp);
            K2Field fktFld = new K2Field(functFieldPart);

            GroupIn = new Input("GroupIds", fktFld);
          }

          GroupIn.Type = "Text";
          localgroupSmoFieldPart.Properties.Inputs["GroupIds"] = GroupIn;

          var wlLabel = new Input("K2Label", new K2Field(new ValueTypePart(localSmtObj)));
          wlLabel.Type = "Text";
          localgroupSmoFieldPart.Properties.Inputs["K2Label"] = wlLabel;

          var HostServerConnectionGroupString = new Input("HostServerConnectionString", SmartObjectServer.Clone<K2Field>());
          HostServerConnectionGroupString.Type = "Text";
          localgroupSmoFieldPart.Properties.Inputs["HostServerConnectionString"] = HostServerConnectionGroupString;

          var returnK2FQNGroup = new Return("K2FQN");
          returnK2FQNGroup.Type = "Text";
          localgroupSmoFieldPart.Properties.Returns["K2FQN"] = returnK2FQNGroup;
          // Only the K2FQN column is selected as the returned value of the group lookup.
          localgroupSmoFieldPart.Properties.Returns["K2FQN"].IsSelected = true;

          Property k2FQNPropGroup = new Property();
          k2FQNPropGroup.Name = "K2FQN";
          k2FQNPropGroup.DisplayName = "K2FQN";
          k2FQNPropGroup.Type = "Text";

          localgroupSmoFieldPart.Properties.Properties.Add("K2FQN", k2FQNPropGroup);

          if (currentField.ValueType == null)
          {
            currentField.ValueType = Type.GetType("Text", false, true);
          }

          currentField.Parts.Add(localgroupSmoFieldPart);
          break;
        // No user or group mode: the original SmartObject part is added unwrapped, so IDs pass
        // through unresolved.
        default:
          if (currentField.ValueType == null)
          {
            currentField.ValueType = Type.GetType("Text", false, true);
          }
          currentField.Parts.Add(soFieldPart);
          break;
      }
      // The same instance passed in as currentField, now with one more part.
      return currentField;
    }
  }
}
