/*
 * Builds the field parts that a dropped SmartObject property adds to `currentField` when it sets a
 * dynamic destination item. The drag payload is split on '|', and drags with more than nine
 * segments are handled as SharePoint drags: site settings come from `_inputData`, the template
 * segment is checked against `_dynamicTypeForDestinationItem`, and the `ResolveUserGroup` flag may
 * be raised. An item-reference part carrying the method settings XML is then created, or an
 * existing one is updated. A switch on the template either appends that reference as is or wraps
 * it in a K2Application lookup SmartObject part, sometimes inside one or two Join function parts.
 * `ResolveUserGroup` is shared instance state that is read and written here and cleared to false
 * at the end, so the next rule on the same item starts clear.
 */
using System;
using System.Xml.Linq;
using SourceCode.Configuration;
using SourceCode.WebDesigner;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Functions.Design;

namespace SourceCode.WebDesigner.DynamicEvents;
public partial class DynamicEvents : IDisposable
{

    /// <summary>
    /// Needs at least five entries in `eventDropData`, and at least nine '|' segments in entry 4,
    /// because segment 8 is read without a check; anything shorter throws
    /// `IndexOutOfRangeException`. Entry 0 is a type name resolved with `Type.GetType(name, false,
    /// true)`, so an unknown name yields a null `ValueType` rather than an exception.
    /// </summary>
    private void GetSmartObjectItemDynamic(string[] eventDropData, K2Field SmartObjectServer, K2Field currentField, SmartObjectFieldPart soPart, string CurrentEnvironment)
    {
      // Entries 2 and 3 of the drop data hold the runtime property's name and its friendly name;
      // both are copied into the item reference and its return.
      string SmartObjectRuntimePropertyName = eventDropData[2];
      string SmartObjectRuntimePropertyFriendlyName = eventDropData[3];
      // Segment layout as read below: 2 is the display name, 3 the method, 6 the rule type, 7 the
      // method type, 8 the system name and 9 the template. A ten-segment drag with "username" at
      // index 9 therefore takes the SharePoint path, while a nine-segment drag leaves the template
      // empty.
      string[] SmartObjectDragData = eventDropData[4].Split('|');
      string SmartObjectName = SmartObjectDragData[8];
      string SmartObjectDisplayName = SmartObjectDragData[2];
      string SmartObjectMethod = SmartObjectDragData[3];
      string SmartObjectMethodType = SmartObjectDragData[7];
      // An empty `SOTemplate` matches no named case in the final switch, so every drag without a
      // site template falls to the default branch.
      string SOTemplate = "";
      string SOSite = "";
      // Becomes "SP" for SharePoint drags and is passed to the lookup parts as their K2Label
      // input.
      string prefix = "";
      // Reused for each Join input built below; each Join gets fresh instances, so nothing is
      // shared between parts.
      FunctionInput fi = null;
      // Snapshot of the flag as it stood on entry, taken before the template checks can set
      // `ResolveUserGroup` to true. The Join decisions later read this snapshot, not the live
      // flag.
      bool resolveNow = ResolveUserGroup;

      // Only drags with ten or more segments reach the site block, and that block reads segment 9.
      if (SmartObjectDragData.Length > 9) // SharePoint property
      {
          // Get the Site 
          if (_inputData != null)
          {
              // The template is read only when a SharePointSiteURL property exists. Without it,
              // `SOTemplate` stays empty even though `prefix` still becomes "SP".
              if (_inputData.SelectSingleNode("InputData/Property[Name='SharePointSiteURL']/Value") != null)
              {
                  string SharePointUrl = _inputData.SelectSingleNode("InputData/Property[Name='SharePointSiteURL']/Value").InnerText;
                  if (_inputData.SelectSingleNode("InputData/Property[Name='SharePointRootWebUrl']/Value") != null)
                  {
                      // If SharePointRootWebUrl is absent, `SOSite` stays empty and the empty
                      // string goes into the generated lookup SmartObject name.
                      SOSite = _inputData.SelectSingleNode("InputData/Property[Name='SharePointRootWebUrl']/Value").InnerText;
                  }
                  SOTemplate = SmartObjectDragData[9];
                  // Marks the destination as a list so it can be iterated. The email cases set it
                  // back to false because their result is joined into one string.
                  currentField.IsList = true; // set the property to a list so the iterator works

                  // With a known destination type, the template is checked for compatibility, and
                  // incompatible pairs stop the drop with an exception that names the template,
                  // the destination type and the activity.
                  if (!string.IsNullOrEmpty(_dynamicTypeForDestinationItem))
                  {
                      // Matching is case-insensitive. A "user" source may not target a group or
                      // role, a "group" source may not target a role, and "username"/"groupname"
                      // request resolution to fully qualified names.
                      switch (SOTemplate.ToLowerInvariant())
                      {
                          case "user":
                              if (_dynamicTypeForDestinationItem.ToLower().Equals("group"))
                              {
                                  throw new Exception(string.Format(Resources.InvalidDynamicItemType, SOTemplate, _dynamicTypeForDestinationItem, _activity.Name));
                              }
                              if (_dynamicTypeForDestinationItem.ToLower().Equals("role"))
                              {
                                  throw new Exception(string.Format(Resources.InvalidDynamicItemType, SOTemplate, _dynamicTypeForDestinationItem, _activity.Name));
                              }
                              break;
                          // Raising the shared flag makes the final switch build the FQN lookup
                          // part instead of adding the raw reference.
                          case "username":
                              ResolveUserGroup = true;
                              break;
                          case "groupname":
                              ResolveUserGroup = true;
                              break;
                          // Group into group or user is allowed; only role is refused. The user
                          // case is rewritten just below.
                          case "group":
                              if (_dynamicTypeForDestinationItem.ToLower().Equals("role"))
                              {
                                  throw new Exception(string.Format(Resources.InvalidDynamicItemType, SOTemplate, _dynamicTypeForDestinationItem, _activity.Name));
                              }
                              break;
                      }

                      // A group dropped onto a user destination is relabelled "User", so the final
                      // switch takes the USER branch. For example, template "Group" with
                      // destination "user" becomes "User" and is treated as a user value.
                      if (SOTemplate.ToLower().Equals("group") && _dynamicTypeForDestinationItem.ToLower().Equals("user"))
                      {
                          SOTemplate = "User";
                      }
                  }
                  else // if we dont know what the target item is, just resolve to GroupNames or user names, as those will be resolved in the Join FUNCTION
                  {
                      // With no destination type, only the *name templates raise the flag; "user"
                      // and "group" pass through unchanged to their branches.
                      switch (SOTemplate.ToLowerInvariant())
                      {
                          case "username":
                              ResolveUserGroup = true;
                              break;
                          case "groupname":
                              ResolveUserGroup = true;
                              break;
                      }
                  }
              }
          }
          // Set for every drag with more than nine segments, whether or not the site lookup above
          // ran.
          prefix = "SP";
      }

      ItemReferenceFieldPart fieldPartItemReference = null;
      // The serialized shape is
      // `<settings><method><objectName/><methodName/><methodType/></method></settings>`, built
      // from segments 2, 3 and 7 and stored on the reference as a string.
      XElement xelem = new XElement("settings");
      XElement xActions = new XElement("method");
      xActions.Add(new XElement("objectName", SmartObjectDisplayName));
      xActions.Add(new XElement("methodName", SmartObjectMethod));
      xActions.Add(new XElement("methodType", SmartObjectMethodType));
      xelem.Add(xActions);
      // Three outcomes for `soPart`: when null, a new reference part is created; when it is an
      // `ItemReferenceFieldPart`, it is updated in place; for any other type,
      // `fieldPartItemReference` stays null and `soPart` itself is used in the branches below.
      if (soPart == null)
      {
          fieldPartItemReference = new ItemReferenceFieldPart(SmartObjectName, xelem.ToString(), SmartObjectDisplayName, "SmartObjectItem", SmartObjectRuntimePropertyName, SmartObjectRuntimePropertyFriendlyName);
          string ruletype = string.Empty;

          // The rule type comes from segment 6 when there are more than seven segments, otherwise
          // from the type name in entry 0.
          if (SmartObjectDragData.Length > 7)
          {
              ruletype = SmartObjectDragData[6];
          }
          else
          {
              ruletype = eventDropData[0];
          }

          // `ValueType` is resolved case-insensitively without throwing, so a bad type name leaves
          // it null.
          fieldPartItemReference.ValueType = Type.GetType(eventDropData[0], false, true);
          // Registers one return keyed by the friendly name, typed by the rule type and flagged
          // true, so the reference exposes the dropped property as its value.
          fieldPartItemReference.Properties.Returns.Add(SmartObjectRuntimePropertyFriendlyName, new Return(SmartObjectRuntimePropertyFriendlyName, new K2Field(), ruletype, true));
      }

      // The caller's existing reference object is modified directly, so its name, display name,
      // runtime property, settings and type all change for every holder of that object. Its
      // Returns collection is not touched here.
      if (soPart is ItemReferenceFieldPart)
      {
          fieldPartItemReference = soPart as ItemReferenceFieldPart;
          fieldPartItemReference.ItemReferenceName = SmartObjectName;
          fieldPartItemReference.ItemReferenceDisplayName = SmartObjectDisplayName;
          fieldPartItemReference.ItemReferenceRuntimeProperty = SmartObjectRuntimePropertyName;
          fieldPartItemReference.ItemReferenceRuntimePropertyFriendlyName = SmartObjectRuntimePropertyFriendlyName;
          fieldPartItemReference.ItemReferenceSettings = xelem.ToString();
          fieldPartItemReference.ItemReferenceType = "SmartObjectItem";

          string ruletype = string.Empty;

          if (SmartObjectDragData.Length > 7)
          {
              ruletype = SmartObjectDragData[6];
          }
          else
          {
              ruletype = eventDropData[0];
          }

          fieldPartItemReference.ValueType = Type.GetType(eventDropData[0], false, true);
      }

      // The configured wizard is looked up by name on each call; it is used only as the definition
      // of the Join function parts.
      WizardElement wizard = ConfigurationManager.Wizards["Function FieldPart Wizard"];
      // Upper-invariant matching. "USER" and "USERNAME" share one branch, as do "GROUP" and
      // "GROUPNAME", while the email templates have their own branches.
      switch (SOTemplate.ToUpperInvariant())
      {
          case "USER":
          case "USERNAME":
              // The live flag is true here if the template check raised it or if it was already
              // true on entry. Otherwise the raw reference is added with no lookup.
              if (ResolveUserGroup == true)
              {
                  // The lookup SmartObject's system name is generated from the site root URL and a
                  // fixed application label.
                  string name = SourceCode.SmartObjects.Services.SharePoint15.Common.ServiceInstanceArtifactNaming.GenerateSmartObjectSystemName(SOSite, "Management K2Application");
                  SmartObjectFieldPart sopartgetk2fqnsharepointusers = new SmartObjectFieldPart();
                  sopartgetk2fqnsharepointusers.Name = new K2Field(new K2FieldPart[] { new ValueTypePart(name) });
                  // A clone is used, so the lookup part does not share its server field instance
                  // with the caller's `SmartObjectServer`.
                  sopartgetk2fqnsharepointusers.Server = SmartObjectServer.Clone<K2Field>();
                  sopartgetk2fqnsharepointusers.DisplayName = new K2Field(new K2FieldPart[] { new ValueTypePart("K2Application") });
                  sopartgetk2fqnsharepointusers.IsListMethod = true;
                  sopartgetk2fqnsharepointusers.MethodDisplayName = new K2Field(new K2FieldPart[] { new ValueTypePart("Get K2 FQN For SharePoint Users") });
                  sopartgetk2fqnsharepointusers.MethodName = new K2Field(new K2FieldPart[] { new ValueTypePart("GetK2FQNForSharePointUsers") });
                  // The lookup's input is the dropped value itself: the item reference when one
                  // exists, otherwise the passed `soPart`.
                  K2Field property = null;
                  if (fieldPartItemReference == null)
                  {
                      property = new K2Field(new K2FieldPart[] { soPart });
                  }
                  else
                  {
                      property = new K2Field(new K2FieldPart[] { fieldPartItemReference });
                  }
                  // The dropped user values feed the lookup's UserIds input as text.
                  Input smartObjectReferenceInput = new Input("UserIds", new K2Field[] { property });
                  smartObjectReferenceInput.Type = "Text";
                  sopartgetk2fqnsharepointusers.Properties.Inputs["UserIds"] = smartObjectReferenceInput;

                  Input applicationInput = new Input("K2Label", new K2Field[] { new K2Field(new K2FieldPart[] { new ValueTypePart(prefix) }) });
                  applicationInput.Type = "Text";
                  sopartgetk2fqnsharepointusers.Properties.Inputs["K2Label"] = applicationInput;

                  K2Field envelopeField = new K2Field();
                  // A new, empty field is handed to `GetEnvironmentSmartObjectServer` together
                  // with the drop data, server and environment, and then wired as the
                  // HostServerConnectionString input.
                  GetEnvironmentSmartObjectServer(eventDropData, SmartObjectServer, envelopeField, CurrentEnvironment);
                  Input envelopeInput = new Input("HostServerConnectionString", new K2Field[] { envelopeField });
                  envelopeInput.Type = "Text";
                  sopartgetk2fqnsharepointusers.Properties.Inputs["HostServerConnectionString"] = envelopeInput;

                  // K2FQN is registered as the selected return, with its type taken from
                  // `GetSmoType`, so it is the value the part yields.
                  Return fqnReturn = new Return("K2FQN");
                  fqnReturn.Type = GetSmoType(eventDropData);
                  sopartgetk2fqnsharepointusers.Properties.Returns["K2FQN"] = fqnReturn;
                  sopartgetk2fqnsharepointusers.Properties.Returns["K2FQN"].IsSelected = true;

                  // K2FQN is also declared as a property with the same name and type as the
                  // return.
                  Property p = new Property();
                  p.Name = "K2FQN";
                  p.DisplayName = "K2FQN";
                  p.Type = GetSmoType(eventDropData);
                  sopartgetk2fqnsharepointusers.Properties.Properties.Add("K2FQN", p);

                  sopartgetk2fqnsharepointusers.ValueType = Type.GetType(eventDropData[0], false, true);
                  // Only an unset destination type is filled in, so a type already set by an
                  // earlier part is kept.
                  if (currentField.ValueType == null)
                  {
                      currentField.ValueType = Type.GetType(eventDropData[0], false, true);
                  }

                  // The lookup list is joined only for USERNAME when the flag was false on entry.
                  // Entering with false and template "username" raises the flag, takes this
                  // branch, and since the snapshot is false, adds Join. Entering with true adds
                  // the lookup list directly.
                  if (SOTemplate.ToUpperInvariant().Equals("USERNAME") && !resolveNow) // here resolveNow is if we are not at design surface
                  {
                      // add join function
                      FunctionFieldPart ff = new FunctionFieldPart();
                      // The Join part takes a string[] "Values" input and a string "Seperator"
                      // input of ";", and returns a single non-list string.
                      ff.WizardDefinition = new SourceCode.Workflow.Functions.Design.FunctionFieldPartDefinition(wizard);
                      ff.Name = "Join";
                      ff.MethodDescription = "Join(Values, Seperator)";
                      ff.ValueType = typeof(string);
                      ff.ReturnType = typeof(string);
                      ff.IsList = false;
                      // The method path is an assembly-qualified type name followed by "|" and the
                      // method name to call.
                      ff.MethodPath = "SourceCode.Workflow.Functions.TextManipulation, SourceCode.Workflow.Functions, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d|Join";
                      fi = new FunctionInput();
                      fi.Name = "Values";
                      fi.Type = typeof(string[]);
                      fi.Value = new K2Field(new K2FieldPart[] { sopartgetk2fqnsharepointusers });
                      ff.Inputs.Add(fi);
                      fi = new FunctionInput();
                      fi.Name = "Seperator";
                      fi.Type = typeof(string);
                      fi.Value = new K2Field(new K2FieldPart[] { new ValueTypePart(";") });
                      ff.Inputs.Add(fi);
                      // Only the Join part is appended; the lookup part lives inside it as the
                      // Values input.
                      currentField.Parts.Add(ff);
                  }
                  else
                  {
                      currentField.Parts.Add(sopartgetk2fqnsharepointusers);
                  }
              }
              else
              {
                  // Without resolution, the dropped reference, or `soPart`, is appended unchanged.
                  if (currentField.ValueType == null)
                  {
                      currentField.ValueType = Type.GetType(eventDropData[0], false, true);
                  }

                  if (fieldPartItemReference != null)
                  {
                      currentField.Parts.Add(fieldPartItemReference);
                  }
                  else
                  {
                      currentField.Parts.Add(soPart);
                  }
              }
              break;

          case "GROUP":
          case "GROUPNAME":
              // Mirrors the user branch, using GroupIds and the group FQN method, and joining only
              // for GROUPNAME when the flag was false on entry.
              if (ResolveUserGroup == true)
              {
                  string name = SourceCode.SmartObjects.Services.SharePoint15.Common.ServiceInstanceArtifactNaming.GenerateSmartObjectSystemName(SOSite, "Management K2Application");
                  SmartObjectFieldPart sopartgetk2fqnsharepointgroups = new SmartObjectFieldPart();
                  sopartgetk2fqnsharepointgroups.Name = new K2Field(new K2FieldPart[] { new ValueTypePart(name) });
                  sopartgetk2fqnsharepointgroups.Server = SmartObjectServer.Clone<K2Field>();
                  sopartgetk2fqnsharepointgroups.DisplayName = new K2Field(new K2FieldPart[] { new ValueTypePart("K2Application") });
                  sopartgetk2fqnsharepointgroups.IsListMethod = true;
                  sopartgetk2fqnsharepointgroups.MethodDisplayName = new K2Field(new K2FieldPart[] { new ValueTypePart("Get K2 FQN For SharePoint Groups") });
                  sopartgetk2fqnsharepointgroups.MethodName = new K2Field(new K2FieldPart[] { new ValueTypePart("GetK2FQNForSharePointGroups") });

                  K2Field property = null;
                  if (fieldPartItemReference == null)
                  {
                      property = new K2Field(new K2FieldPart[] { soPart });
                  }
                  else
                  {
                      property = new K2Field(new K2FieldPart[] { fieldPartItemReference });
                  }

                  // The dropped group values feed the group lookup's GroupIds input.
                  Input smartObjectReferenceInput = new Input("GroupIds", new K2Field[] { property });
                  smartObjectReferenceInput.Type = "Text";
                  sopartgetk2fqnsharepointgroups.Properties.Inputs["GroupIds"] = smartObjectReferenceInput;

                  Input applicationInput = new Input("K2Label", new K2Field[] { new K2Field(new K2FieldPart[] { new ValueTypePart(prefix) }) });
                  applicationInput.Type = "Text";
                  sopartgetk2fqnsharepointgroups.Properties.Inputs["K2Label"] = applicationInput;

                  K2Field envelopeField = new K2Field();
                  GetEnvironmentSmartObjectServer(eventDropData, SmartObjectServer, envelopeField, CurrentEnvironment);
                  Input envelopeInput = new Input("HostServerConnectionString", new K2Field[] { envelopeField });
                  envelopeInput.Type = "Text";
                  sopartgetk2fqnsharepointgroups.Properties.Inputs["HostServerConnectionString"] = envelopeInput;

                  Return fqnReturn = new Return("K2FQN");
                  fqnReturn.Type = GetSmoType(eventDropData);
                  sopartgetk2fqnsharepointgroups.Properties.Returns["K2FQN"] = fqnReturn;
                  sopartgetk2fqnsharepointgroups.Properties.Returns["K2FQN"].IsSelected = true;

                  Property p = new Property();
                  p.Name = "K2FQN";
                  p.DisplayName = "K2FQN";
                  p.Type = GetSmoType(eventDropData);
                  sopartgetk2fqnsharepointgroups.Properties.Properties.Add("K2FQN", p);

                  sopartgetk2fqnsharepointgroups.ValueType = Type.GetType(eventDropData[0], false, true);
                  if (currentField.ValueType == null)
                  {
                      currentField.ValueType = Type.GetType(eventDropData[0], false, true);
                  }

                  // Same rule as the user branch: a Join is added only when the template is
                  // GROUPNAME and the flag was clear on entry.
                  if (SOTemplate.ToUpperInvariant().Equals("GROUPNAME") && !resolveNow) // here resolveNow is if we are not at design surface
                  {
                      // add join function
                      FunctionFieldPart ff = new FunctionFieldPart();
                      ff.WizardDefinition = new SourceCode.Workflow.Functions.Design.FunctionFieldPartDefinition(wizard);
                      ff.Name = "Join";
                      ff.MethodDescription = "Join(Values, Seperator)";
                      ff.ValueType = typeof(string);
                      ff.ReturnType = typeof(string);
                      ff.IsList = false;
                      ff.MethodPath = "SourceCode.Workflow.Functions.TextManipulation, SourceCode.Workflow.Functions, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d|Join";
                      fi = new FunctionInput();
                      fi.Name = "Values";
                      fi.Type = typeof(string[]);
                      fi.Value = new K2Field(new K2FieldPart[] { sopartgetk2fqnsharepointgroups });
                      ff.Inputs.Add(fi);
                      fi = new FunctionInput();
                      fi.Name = "Seperator";
                      fi.Type = typeof(string);
                      fi.Value = new K2Field(new K2FieldPart[] { new ValueTypePart(";") });
                      ff.Inputs.Add(fi);

                      currentField.Parts.Add(ff);
                  }
                  else
                  {
                      // With the flag set on entry, or for a plain GROUP template, the group
                      // lookup is appended directly as a list.
                      currentField.Parts.Add(sopartgetk2fqnsharepointgroups);
                  }
              }
              else
              {
                  if (currentField.ValueType == null)
                  {
                      currentField.ValueType = Type.GetType(eventDropData[0], false, true);
                  }

                  if (fieldPartItemReference != null)
                  {
                      currentField.Parts.Add(fieldPartItemReference);
                  }
                  else
                  {
                      currentField.Parts.Add(soPart);
                  }
              }
              break;



          // Email lookups are built whatever the flag's value, so USEREMAIL always yields a joined
          // string of addresses.
          case "USEREMAIL":
              {
                  string name = SourceCode.SmartObjects.Services.SharePoint15.Common.ServiceInstanceArtifactNaming.GenerateSmartObjectSystemName(SOSite, "Management K2Application"); 
                  SmartObjectFieldPart sopart = new SmartObjectFieldPart();
                  sopart.Name = new K2Field(new K2FieldPart[] { new ValueTypePart(name) });
                  sopart.Server = SmartObjectServer.Clone<K2Field>();
                  sopart.DisplayName = new K2Field(new K2FieldPart[] { new ValueTypePart("K2Application") });
                  sopart.IsListMethod = true;
                  sopart.MethodDisplayName = new K2Field(new K2FieldPart[] { new ValueTypePart("Get K2 Emails for SharePoint users") });
                  sopart.MethodName = new K2Field(new K2FieldPart[] { new ValueTypePart("GetK2EmailsForSharePointUsers") });
                  K2Field property = null;
                  if (fieldPartItemReference == null)
                  {
                      property = new K2Field(new K2FieldPart[] { soPart });
                  }
                  else
                  {
                      property = new K2Field(new K2FieldPart[] { fieldPartItemReference });
                  }

                  Input smartObjectReferenceInput;
                  // When the dropped method type is "list" (ignoring case), its values are first
                  // joined with ";" and the single string is passed as UserIds. Any other method
                  // type passes the value through directly.
                  if (string.Compare(SmartObjectMethodType, "list", StringComparison.OrdinalIgnoreCase) == 0)
                  {
                      FunctionFieldPart ff = new FunctionFieldPart();
                      ff.WizardDefinition = new SourceCode.Workflow.Functions.Design.FunctionFieldPartDefinition(wizard);
                      ff.Name = "Join";
                      ff.MethodDescription = "Join(Values, Seperator)";
                      ff.ValueType = typeof(string);
                      ff.ReturnType = typeof(string);
                      ff.IsList = false;
                      ff.MethodPath = "SourceCode.Workflow.Functions.TextManipulation, SourceCode.Workflow.Functions, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d|Join";
                      fi = new FunctionInput();
                      fi.Name = "Values";
                      fi.Type = typeof(string[]);
                      fi.Value = property;
                      ff.Inputs.Add(fi);
                      fi = new FunctionInput();
                      fi.Name = "Seperator";
                      fi.Type = typeof(string);
                      fi.Value = new K2Field(new K2FieldPart[] { new ValueTypePart(";") });
                      ff.Inputs.Add(fi);
                      smartObjectReferenceInput = new Input("UserIds", new K2Field[] { new K2Field(new K2FieldPart[] { ff }) });
                  }
                  else
                  {
                      smartObjectReferenceInput = new Input("UserIds", new K2Field[] { property });
                  }
                  // The final result is one joined string, so the list flag raised for SharePoint
                  // drags is cleared.
                  currentField.IsList = false; // reset the property set above
                  smartObjectReferenceInput.Type = "Text";
                  sopart.Properties.Inputs["UserIds"] = smartObjectReferenceInput;

                  Input applicationInput = new Input("K2Label", new K2Field[] { new K2Field(new K2FieldPart[] { new ValueTypePart(prefix) }) });
                  applicationInput.Type = "Text";
                  sopart.Properties.Inputs["K2Label"] = applicationInput;

                  // K2Mail is the selected return and is also declared as a property, mirroring
                  // K2FQN in the FQN branches.
                  Return m = new Return("K2Mail");
                  m.Type = GetSmoType(eventDropData);
                  sopart.Properties.Returns["K2Mail"] = m;
                  sopart.Properties.Returns["K2Mail"].IsSelected = true;

                  Property p = new Property();
                  p.Name = "K2Mail";
                  p.DisplayName = "K2Mail";
                  p.Type = GetSmoType(eventDropData);
                  sopart.Properties.Properties.Add("K2Mail", p);

                  sopart.ValueType = Type.GetType(eventDropData[0], false, true);

                  // This outer Join turns the email lookup's list result into one ";"-separated
                  // string. A list drag therefore gets two Joins: one on the input and one on the
                  // output.
                  FunctionFieldPart ff1 = new FunctionFieldPart();
                  ff1.WizardDefinition = new SourceCode.Workflow.Functions.Design.FunctionFieldPartDefinition(wizard);
                  ff1.Name = "Join";
                  ff1.MethodDescription = "Join(Values, Seperator)";
                  ff1.ValueType = typeof(string);
                  ff1.ReturnType = typeof(string);
                  ff1.IsList = false;
                  ff1.MethodPath = "SourceCode.Workflow.Functions.TextManipulation, SourceCode.Workflow.Functions, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d|Join";
                  fi = new FunctionInput();
                  fi.Name = "Values";
                  fi.Type = typeof(string[]);
                  fi.Value = new K2Field(new K2FieldPart[] { sopart });
                  ff1.Inputs.Add(fi);
                  fi = new FunctionInput();
                  fi.Name = "Seperator";
                  fi.Type = typeof(string);
                  fi.Value = new K2Field(new K2FieldPart[] { new ValueTypePart(";") });
                  ff1.Inputs.Add(fi);

                  if (currentField.ValueType == null)
                  {
                      currentField.ValueType = Type.GetType(eventDropData[0], false, true);
                  }

                  // Only the outer Join is appended; the lookup part and any inner Join are nested
                  // inside it.
                  currentField.Parts.Add(ff1);
              }
              break;
          // Mirrors USEREMAIL for groups, using GroupIds and the group-members email method.
          case "GROUPEMAIL":
              {
                  string name = SourceCode.SmartObjects.Services.SharePoint15.Common.ServiceInstanceArtifactNaming.GenerateSmartObjectSystemName(SOSite, "Management K2Application");
                  SmartObjectFieldPart sopart = new SmartObjectFieldPart();
                  sopart.Name = new K2Field(new K2FieldPart[] { new ValueTypePart(name) });
                  sopart.Server = SmartObjectServer.Clone<K2Field>();
                  sopart.DisplayName = new K2Field(new K2FieldPart[] { new ValueTypePart("K2Application") });
                  sopart.IsListMethod = true;
                  sopart.MethodDisplayName = new K2Field(new K2FieldPart[] { new ValueTypePart("Get K2 Emails for SharePoint Group Members") });
                  sopart.MethodName = new K2Field(new K2FieldPart[] { new ValueTypePart("GetK2EmailsForSharePointGroupMembers") });
                  K2Field property = null;
                  if (fieldPartItemReference == null)
                  {
                      property = new K2Field(new K2FieldPart[] { soPart });
                  }
                  else
                  {
                      property = new K2Field(new K2FieldPart[] { fieldPartItemReference });
                  }

                  Input smartObjectReferenceInput;
                  // A list method type joins the group values before they reach GroupIds, just as
                  // in the user email branch.
                  if (string.Compare(SmartObjectMethodType, "list", StringComparison.OrdinalIgnoreCase) == 0)
                  {
                      FunctionFieldPart ff = new FunctionFieldPart();
                      ff.WizardDefinition = new SourceCode.Workflow.Functions.Design.FunctionFieldPartDefinition(wizard);
                      ff.Name = "Join";
                      ff.MethodDescription = "Join(Values, Seperator)";
                      ff.ValueType = typeof(string);
                      ff.ReturnType = typeof(string);
                      ff.IsList = false;
                      ff.MethodPath = "SourceCode.Workflow.Functions.TextManipulation, SourceCode.Workflow.Functions, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d|Join";
                      fi = new FunctionInput();
                      fi.Name = "Values";
                      fi.Type = typeof(string[]);
                      fi.Value = property;
                      ff.Inputs.Add(fi);
                      fi = new FunctionInput();
                      fi.Name = "Seperator";
                      fi.Type = typeof(string);
                      fi.Value = new K2Field(new K2FieldPart[] { new ValueTypePart(";") });
                      ff.Inputs.Add(fi);                      
                      smartObjectReferenceInput = new Input("GroupIds", new K2Field[] { new K2Field(new K2FieldPart[] { ff }) });
                  }
                  else
                  {
                      smartObjectReferenceInput = new Input("GroupIds", new K2Field[] { property });
                  }
                  // Cleared for the same reason as the user email case: the output is a single
                  // joined string.
                  currentField.IsList = false; // reset the property set above
                  smartObjectReferenceInput.Type = "Text";
                  sopart.Properties.Inputs["GroupIds"] = smartObjectReferenceInput;

                  Input applicationInput = new Input("K2Label", new K2Field[] { new K2Field(new K2FieldPart[] { new ValueTypePart(prefix) }) });
                  applicationInput.Type = "Text";
                  sopart.Properties.Inputs["K2Label"] = applicationInput;

                  Return m = new Return("K2Mail");
                  m.Type = GetSmoType(eventDropData);
                  sopart.Properties.Returns["K2Mail"] = m;
                  sopart.Properties.Returns["K2Mail"].IsSelected = true;

                  Property p = new Property();
                  p.Name = "K2Mail";
                  p.DisplayName = "K2Mail";
                  p.Type = GetSmoType(eventDropData);
                  sopart.Properties.Properties.Add("K2Mail", p);

                  sopart.ValueType = Type.GetType(eventDropData[0], false, true);

                  // The outer Join over the group-member email results, separated by ";".
                  FunctionFieldPart ff1 = new FunctionFieldPart();
                  ff1.WizardDefinition = new SourceCode.Workflow.Functions.Design.FunctionFieldPartDefinition(wizard);
                  ff1.Name = "Join";
                  ff1.MethodDescription = "Join(Values, Seperator)";
                  ff1.ValueType = typeof(string);
                  ff1.ReturnType = typeof(string);
                  ff1.IsList = false;
                  ff1.MethodPath = "SourceCode.Workflow.Functions.TextManipulation, SourceCode.Workflow.Functions, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d|Join";
                  fi = new FunctionInput();
                  fi.Name = "Values";
                  fi.Type = typeof(string[]);
                  fi.Value = new K2Field(new K2FieldPart[] { sopart });
                  ff1.Inputs.Add(fi);
                  fi = new FunctionInput();
                  fi.Name = "Seperator";
                  fi.Type = typeof(string);
                  fi.Value = new K2Field(new K2FieldPart[] { new ValueTypePart(";") });
                  ff1.Inputs.Add(fi);

                  if (currentField.ValueType == null)
                  {
                      currentField.ValueType = Type.GetType(eventDropData[0], false, true);
                  }

                  // The outer Join is the only part appended to the destination field.
                  currentField.Parts.Add(ff1);
              }
              break;
          // When soPart was passed but is not an ItemReferenceFieldPart, fieldPartItemReference is
          // null here and soPart itself is added.
          default:
              // Reached for drags without a site template and for any template not matched above.
              // The list flag set for SharePoint drags is left as it is.
              if (currentField.ValueType == null)
              {
                  currentField.ValueType = Type.GetType(eventDropData[0], false, true);
              }
              // A reference built or updated above takes precedence; otherwise the passed `soPart`
              // is appended as it came, including null when no part was given and no reference was
              // built.
              if (fieldPartItemReference != null)
              {
                  currentField.Parts.Add(fieldPartItemReference);
              }
              else
              {
                  currentField.Parts.Add(soPart);
              }
              break;
      }

        // as it may have been set by the function that was just created, 
        //      need to reset it to false to cater for other function rules on the same item
      ResolveUserGroup = false; 
    }
}
