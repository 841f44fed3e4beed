/*
 * Builds a workflow event object from an XML description using reflection and attaches it to a
 * process and activity. BuildEvent first registers a process-level property wizard if one is
 * described and not yet present. It then loads the event's assembly and creates the event, its
 * wizard definition and its event item, filling each from Property nodes: unversioned nodes go
 * through SetPropertyValue and then a set-or-invoke step, while version 2 nodes go to
 * SetPropertyValueNew. It also adds hidden data and XML fields to the process, calls configured
 * methods on the event item, and builds SmartObject and IPC settings where those nodes exist,
 * marking the wizard Complete last.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using SourceCode.Workflow.Authoring;
using System.ComponentModel;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Client.Filters;
using SourceCode.Configuration;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.IPC;
using IPCEventItem = SourceCode.Workflow.Design.IPC.IPCEventItem;
using SourceCode.Workflow.Functions.Design.GenericFields.Metadata;
using SourceCode.Workflow.Functions.Design.GenericFields.MetaObjects;
using API = SourceCode.HostClientAPI;
using SourceCode.Framework;
using SourceCode.Workflow.Functions.Design.GenericFields;

namespace SourceCode.WebDesigner.DynamicEvents;
    public partial class DynamicEvents:IDisposable
    {
        /// <summary>
        /// Returns the new event as an object, so callers cast it themselves. The xml argument is
        /// the event template, activity supplies the displayname attribute, and xmlProcess,
        /// newProcess and newActivity are passed through to the value helpers. _SmartObjectServer
        /// is accepted but the body does not read it. Missing required child nodes or unknown type
        /// and member names surface as exceptions from XPath results, reflection or Enum.Parse;
        /// nothing here catches them except the final event-item assignment.
        /// </summary>
        public object BuildEvent(XmlNode xml, Process newProcess, XmlNode activity, Activity newActivity, XmlDocument xmlProcess, K2Field SmartObjectServer, string ContextType, string _SmartObjectServer, string CurrentEnvironment)
        {
            // Both values are saved on the instance before any helper runs, so other members of
            // this partial class can read them during the build.
            _ExportServer = SmartObjectServer.Clone<K2Field>();
            _ContextType = ContextType;
            //Try to find Property Wizard.
            object obj = null;
            // DeclaredOnly restricts lookups to members declared on the type itself, not inherited
            // ones, and IgnoreCase makes the name match case-insensitive. These flags are used for
            // the RegisteredItem and EventItem lookups below, which is why EventItem has a second,
            // unflagged lookup.
            BindingFlags flags = BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase | BindingFlags.GetProperty;

            //Process Def
            XmlNode processDef = xml.SelectSingleNode("ProcessDef");
            // The ProcessDef section is optional; without it no process-level property wizard is
            // touched.
            if (processDef != null)
            {
                object propWizard = null;
                // The wizard's configuration entry is looked up by the Name node's text and passed
                // to the created object as its single constructor argument.
                PropertyWizardElement ppDef = ConfigurationManager.PropertyWizards[processDef.SelectSingleNode("Name").InnerText];

                object[] para = {ppDef};
                // Assembly and Object name the type to instantiate; the result is later cast to
                // PropertyWizardDefinition, so the named type must be one.
                propWizard = ReflectionUtils.GetAssemblyTypeInstance(processDef.SelectSingleNode("Assembly").InnerText, processDef.SelectSingleNode("Object").InnerText, para);

                bool Find = false;

                // Detects a duplicate by comparing ToString output, not by reference, so a wizard
                // whose text matches an existing definition counts as already registered.
                foreach (PropertyWizardDefinition pro in newProcess.WizardDefinition.PropertyWizardDefinitions)
                {
                    if (((PropertyWizardDefinition)pro).ToString() == propWizard.ToString())
                    {
                        Find = true;
                    }
                }

                // Only a newly added wizard gets its properties applied; when a matching
                // definition already exists, the ProcessDef properties are not applied again.
                if (!Find)
                {
                    newProcess.WizardDefinition.PropertyWizardDefinitions.Add((PropertyWizardDefinition)propWizard);

                    // Each Property node either sets a property directly or, when it has a Method
                    // node, calls that method with the computed value. The same pattern repeats
                    // below for the wizard definition, the event and the event item.
                    foreach (XmlNode n in processDef.SelectNodes("ProcessDefProperties/Property"))
                    {
                        //Get Parameter
                        PropertyInfo par = propWizard.GetType().GetProperty(n.SelectSingleNode("Name").InnerText);
                        //Get Value
                        Type tType = par.PropertyType;
                        object value = null;
                        // The value is computed from the Property node by SetPropertyValue; the
                        // last-but-one argument is null here, while the event and event-item
                        // passes hand in the target object itself.
                        value = SetPropertyValue(propWizard, n, xmlProcess, newProcess, newActivity, tType, par, null, CurrentEnvironment);

                        //Set Property Value
                        if (n.SelectSingleNode("Method") != null)
                        {
                            Type[] para1 = null;

                            para1 = new Type[1];

                            // The parameter type is the value's runtime type, so a Method node
                            // needs a non-null value and an overload whose parameter type matches
                            // that runtime type exactly.
                            para1[0] = value.GetType();

                            MethodInfo method;

                            // The method is looked up on the property's declared type, not on the
                            // wizard's type.
                            method = tType.GetMethod(n.SelectSingleNode("Method").InnerText, para1);

                            if (n.SelectSingleNode("Type") != null)
                            {
                                // For a Collection, the property's getter is read and the method
                                // runs on the returned object. For example, Name "Items" with
                                // Method "Add" calls propWizard.Items.Add(value).
                                if (n.SelectSingleNode("Type").InnerText == "Collection")
                                {
                                    object add = (object)par.GetGetMethod().Invoke(propWizard, null);

                                    method.Invoke(add, new object[] { value });
                                }
                                else
                                {
                                    // Outside the Collection case the method found on the
                                    // property's type is invoked with the wizard itself as the
                                    // target.
                                    method.Invoke(propWizard, new object[] { value });
                                }
                            }
                            else
                            {
                                method.Invoke(propWizard, new object[] { value });
                            }
                        }
                        else
                        {
                            // With no Method node the computed value is assigned straight to the
                            // property.
                            par.SetValue(propWizard, value, null);
                        }
                    }
                }
            }

            // EventWizard is required; its Assembly, EventObject, WizardDefinitionObject, Name and
            // EventItemObject children drive all the reflection that follows.
            XmlNode nEventProperties = xml.SelectSingleNode("EventWizard");

            Assembly assembly = null;

            //Event Assembly
            assembly = Assembly.Load(nEventProperties.SelectSingleNode("Assembly").InnerText);

            //Build Event From Object Name
            Type eventType = assembly.GetType(nEventProperties.SelectSingleNode("EventObject").InnerText);
            // The event type and, below, the wizard definition type must both have public
            // parameterless constructors for Activator.CreateInstance.
            obj = Activator.CreateInstance(eventType);

            //Wizard Definition
            Type WizardDefType = assembly.GetType(nEventProperties.SelectSingleNode("WizardDefinitionObject").InnerText);
            object WizardDefinition = Activator.CreateInstance(WizardDefType);

            // The configured wizard element is looked up by the EventWizard Name text and becomes
            // the definition's RegisteredItem.
            WizardElement eleWizard = ConfigurationManager.Wizards[nEventProperties.SelectSingleNode("Name").InnerText];

            PropertyInfo pWizardDef = eventType.GetProperty("WizardDefinition");
            Type tWizardDef = pWizardDef.PropertyType;
            // The definition is attached to the event before its properties are filled in.
            pWizardDef.SetValue(obj, WizardDefinition, null);

            // RegisteredItem is searched on the declared type of the event's WizardDefinition
            // property, using the DeclaredOnly flags above.
            PropertyInfo pRegisted = tWizardDef.GetProperty("RegisteredItem", flags);
            Type tRegisted = pRegisted.PropertyType;
            // Convert.ChangeType returns the element unchanged when it already has the property's
            // type; otherwise the element must implement IConvertible or the call throws.
            object RegisterValue = Convert.ChangeType(eleWizard, tRegisted);
            pRegisted.SetValue(WizardDefinition, RegisterValue, null);


            //Wizard Definition Property
            foreach (XmlNode n in xml.SelectNodes("WizardProperties[not(@version)]/Property"))
            {
                //Get Parameter
                PropertyInfo par = WizardDefinition.GetType().GetProperty(n.SelectSingleNode("Name").InnerText);
                //Get Value
                Type tType = par.PropertyType;
                object value = null;
                value = SetPropertyValue(WizardDefinition, n, xmlProcess, newProcess, newActivity, tType, par, null, CurrentEnvironment);

                //Set Property Value
                if (n.SelectSingleNode("Method") != null)
                {
                    Type[] para = null;

                    para = new Type[1];

                    para[0] = value.GetType();

                    // In the Collection branch below, the getter is called on WizardDefinition
                    // and the method is invoked on the object it returns.
                    if (n.SelectSingleNode("Type") != null)
                    {
                        if (n.SelectSingleNode("Type").InnerText == "Collection")
                        {
                            MethodInfo method;

                            method = tType.GetMethod(n.SelectSingleNode("Method").InnerText, para);

                            object add = (object)par.GetGetMethod().Invoke(WizardDefinition, null);

                            method.Invoke(add, new object[] { value });
                        }
                        else
                        {
                            MethodInfo method;

                            method = tType.GetMethod(n.SelectSingleNode("Method").InnerText, para);

                            method.Invoke(WizardDefinition, new object[] { value });
                        }
                    }
                    else
                    {
                        MethodInfo method;

                        method = tType.GetMethod(n.SelectSingleNode("Method").InnerText, para);

                        method.Invoke(WizardDefinition, new object[] { value });
                    }
                }
                else
                {
                    par.SetValue(WizardDefinition, value, null);
                }

            }

            // Version 2 properties are handed whole to SetPropertyValueNew with the target object;
            // no separate set-or-invoke step follows here.
            foreach (XmlNode n in xml.SelectNodes("WizardProperties[@version='2']/Property"))
            {
                //Get Parameter
                PropertyInfo par = WizardDefinition.GetType().GetProperty(n.SelectSingleNode("Name").InnerText);
                //Get Value
                Type tType = par.PropertyType;

                SetPropertyValueNew(WizardDefinition, n, xmlProcess, newProcess, newActivity, null, null, CurrentEnvironment);

               
            }
            //Event Wizard

            PropertyInfo p = eventType.GetProperty("Name");
            Type t = p.PropertyType;
            object value1 = Convert.ChangeType(activity.Attributes["displayname"].Value + " Event", t);
            p.SetValue(obj, value1, null);

            p = eventType.GetProperty("Description");
            t = p.PropertyType;
            value1 = Convert.ChangeType(activity.Attributes["displayname"].Value + " Event", t);
            p.SetValue(obj, value1, null);


            //Event Fields
            foreach (XmlNode n in xml.SelectNodes("EventFields/Field"))
            {
                //Type
                string fieldType = n.SelectSingleNode("Type").InnerText;
                // Only "XmlField" creates an XML field; "DataField" and any other Type text both
                // create a data field.
                switch (fieldType)
                {
                    case "DataField":
                        // Fields are matched by name, so a field already in the process is left
                        // exactly as it is and the node is skipped.
                        if (!newProcess.DataFields.Contains(n.SelectSingleNode("Name").InnerText))
                        {
                            DataField df = null;
                            // DataType and Scope are parsed case-insensitively; a name that
                            // matches no enum member makes Enum.Parse throw.
                            df = new DataField((DataTypes)Enum.Parse(typeof(DataTypes), n.SelectSingleNode("DataType").InnerText, true));
                            df.Hidden = true;
                            df.Name = n.SelectSingleNode("Name").InnerText;
                            FieldScope scope = (FieldScope)Enum.Parse(typeof(FieldScope), n.SelectSingleNode("Scope").InnerText, true);
                            df.Scope = scope;
                            // Value is optional; without it the data field keeps its constructor
                            // default.
                            if (n.SelectSingleNode("Value") != null)
                            {
                                df.Value = n.SelectSingleNode("Value").InnerText;
                            }
                            newProcess.DataFields.Add(df);
                        }

                        break;

                    case "XmlField":
                        if (!newProcess.XmlFields.Contains(n.SelectSingleNode("Name").InnerText))
                        {
                            XmlField xf = null;

                            xf = new XmlField(n.SelectSingleNode("Name").InnerText);

                            // Without a Schema node the XML field takes the schema held in the
                            // _xmlField instance field.
                            if (n.SelectSingleNode("Schema") == null)
                            {
                                xf.SchemaURI = _xmlField;
                            }
                            else
                            {
                                XmlDocument x = new XmlDocument();
                                // With no resolver, the parser does not fetch external resources
                                // such as DTDs while loading the schema.
                                x.XmlResolver = null;
                                // The schema is stored as escaped text inside the node. Unescaping
                                // &lt; and &gt; turns it back into markup before it is parsed.
                                // Other entities such as &amp; are left unchanged.
                                x.LoadXml(n.SelectSingleNode("Schema").InnerXml.Replace("&lt;", "<").Replace("&gt;", ">"));
                                // The schema is stored as the parsed document's OuterXml, so it is
                                // the reserialised markup rather than the raw node text.
                                xf.SchemaURI = x.OuterXml.ToString();
                            }


                            if (n.SelectSingleNode("Value") != null)
                            {
                                // Value and MetaData are first copied as raw inner XML, still
                                // escaped.
                                xf.Value = n.SelectSingleNode("Value").InnerXml;
                            }

                            if (n.SelectSingleNode("MetaData") != null)
                            {
                                xf.MetaData = n.SelectSingleNode("MetaData").InnerXml;
                            }

                            xf.Hidden = true;

                            // The scope is parsed case-insensitively, just as for data fields.
                            FieldScope scope = (FieldScope)Enum.Parse(typeof(FieldScope), n.SelectSingleNode("Scope").InnerText, true);

                            xf.Scope = scope;


                            // When Value exists it is replaced by the unescaped, trimmed text, and
                            // MetaData is then set to that same text. A MetaData node therefore
                            // only takes effect when no Value node is present.
                            if (n.SelectSingleNode("Value") != null)
                            {
                                xf.Value = n.SelectSingleNode("Value").InnerXml.Replace("&lt;", "<").Replace("&gt;", ">").Trim();
                                xf.MetaData = xf.Value.ToString();
                            }

                            newProcess.XmlFields.Add(xf);
                        }

                        break;
                    // Unrecognised field types fall back to the same handling as DataField.
                    default:

                        if (!newProcess.DataFields.Contains(n.SelectSingleNode("Name").InnerText))
                        {
                            DataField df = null;

                            df = new DataField((DataTypes)Enum.Parse(typeof(DataTypes), n.SelectSingleNode("DataType").InnerText, true));
                            df.Hidden = true;
                            df.Name = n.SelectSingleNode("Name").InnerText;
                            FieldScope scope = (FieldScope)Enum.Parse(typeof(FieldScope), n.SelectSingleNode("Scope").InnerText, true);
                            df.Scope = scope;
                            if (n.SelectSingleNode("Value") != null)
                            {
                                df.Value = n.SelectSingleNode("Value").InnerText;
                            }

                            newProcess.DataFields.Add(df);
                        }
                        break;
                }
            }

            //Event Wizard Property
            foreach (XmlNode n in xml.SelectNodes("EventProperties[not(@version)]/Property"))
            {
                //Get Parameter
                PropertyInfo par = obj.GetType().GetProperty(n.SelectSingleNode("Name").InnerText);
                //Get Value
                Type tType = par.PropertyType;
                object value = null;
                value = SetPropertyValue(obj, n, xmlProcess, newProcess, newActivity, tType, par, obj, CurrentEnvironment);

                //Set Property Value
                if (n.SelectSingleNode("Method") != null)
                {
                    Type[] para = null;

                    para = new Type[1];

                    para[0] = value.GetType();

                    if (n.SelectSingleNode("Type") != null)
                    {
                        // A Collection calls the method on the property's current value, for
                        // example obj.Parts.Add(value); any other case calls it on the event
                        // object.
                        if (n.SelectSingleNode("Type").InnerText == "Collection")
                        {
                            MethodInfo method;

                            method = tType.GetMethod(n.SelectSingleNode("Method").InnerText, para);

                            object add = (object)par.GetGetMethod().Invoke(obj, null);

                            method.Invoke(add, new object[] { value });
                        }
                        else
                        {
                            MethodInfo method;

                            method = tType.GetMethod(n.SelectSingleNode("Method").InnerText, para);

                            method.Invoke(obj, new object[] { value });
                        }
                    }
                    else
                    {

                        MethodInfo method;

                        method = tType.GetMethod(n.SelectSingleNode("Method").InnerText, para);

                        method.Invoke(obj, new object[] { value });
                    }
                }
                else
                {
                    par.SetValue(obj, value, null);
                }
            }

            // Version 2 event properties go to SetPropertyValueNew with null as the extra
            // argument, unlike the event-item pass, which passes the item.
            foreach (XmlNode n in xml.SelectNodes("EventProperties[@version='2']/Property"))
            {
                //Get Parameter
                PropertyInfo par = obj.GetType().GetProperty(n.SelectSingleNode("Name").InnerText);
                //Get Value
                Type tType = par.PropertyType;

                SetPropertyValueNew(obj, n, xmlProcess, newProcess, newActivity, null, null, CurrentEnvironment);
               
            }

            //Event Properties Item
            PropertyInfo pEventItem = eventType.GetProperty("EventItem", flags);
            if (pEventItem == null)
            {
                pEventItem = eventType.GetProperty("EventItem");
            }

            // The event item type comes from the same assembly as the event and must have a public
            // parameterless constructor.
            object eventItem = Activator.CreateInstance(assembly.GetType(nEventProperties.SelectSingleNode("EventItemObject").InnerText));

            // Event-item properties allow more call shapes than the earlier passes: Collection,
            // several Add cases and a default that targets the property's current value.
            foreach (XmlNode n in xml.SelectNodes("EventItemProperties[not(@version)]/Property"))
            {
                //Get Parameter
                PropertyInfo par = eventItem.GetType().GetProperty(n.SelectSingleNode("Name").InnerText);
                //Get Value
                Type tType = par.PropertyType;
                object value = null;
                value = SetPropertyValue(eventItem, n, xmlProcess, newProcess, newActivity, tType, par, eventItem, CurrentEnvironment);

                //Set Property Value
                if (n.SelectSingleNode("Method") != null)
                {
                    Type[] para = null;

                    para = new Type[1];

                    para[0] = value.GetType();


                    MethodInfo method;

                    // The method is resolved once from the value's runtime type, but the
                    // Dictionary case below looks it up again with a different signature.
                    method = tType.GetMethod(n.SelectSingleNode("Method").InnerText, para);

                    // Branches by Type and Method: Collection calls on the getter result. A Type
                    // other than Collection with Method Add picks a case by the value; any other
                    // method runs on the property's current value.
                    if (n.SelectSingleNode("Type") != null)
                    {
                        if (n.SelectSingleNode("Type").InnerText == "Collection")
                        {
                            object add = (object)par.GetGetMethod().Invoke(eventItem, null);

                            method.Invoke(add, new object[] { value });
                        }
                        else if (n.SelectSingleNode("Method").InnerText == "Add")
                        {
                            //special case for Parts
                            if (value.GetType().ToString() == "SourceCode.Workflow.Design.ValueTypePart")
                            {

                                object PropertyPart = null;

                                PropertyPart = (object)par.GetGetMethod().Invoke(eventItem, null);

                                PropertyInfo pParts = tType.GetProperty("Parts");

                                MethodInfo methodinfo = pParts.PropertyType.GetMethod("Add", para);

                                object AddPart = (object)pParts.GetGetMethod().Invoke(PropertyPart, null);

                                methodinfo.Invoke(AddPart, new object[] { value });
                            }
                            else if (n.SelectSingleNode("Type").InnerText == "Dictionary")
                            {
                                //special case for dictionary
                                method = tType.GetMethod(n.SelectSingleNode("Method").InnerText, new Type[] { typeof(string), value.GetType() });
                                object add = (object)par.GetGetMethod().Invoke(eventItem, null);

                                method.Invoke(add, new object[] { n.SelectSingleNode("Name").InnerText, value });
                            }
                            else
                            {
                                //special case
                                object add = (object)par.GetGetMethod().Invoke(eventItem, null);

                                method.Invoke(add, new object[] { value });
                            }
                        }
                        else
                        {
                            // This and the branch below call the method on whatever object the
                            // property currently holds, so that property must already be non-null.
                            method.Invoke(par.GetValue(eventItem, null), new object[] { value });
                        }


                    }
                    else
                    {
                        method.Invoke(par.GetValue(eventItem, null), new object[] { value });
                    }
                }
                else
                {
                    par.SetValue(eventItem, value, null);
                }
            }

            // Version 2 event-item properties go to SetPropertyValueNew with the item passed as
            // the extra argument.
            foreach (XmlNode n in xml.SelectNodes("EventItemProperties[@version='2']/Property"))
            {
                //Get Parameter
                PropertyInfo par = eventItem.GetType().GetProperty(n.SelectSingleNode("Name").InnerText);
                //Get Value
                Type tType = par.PropertyType;

                SetPropertyValueNew(eventItem, n, xmlProcess, newProcess, newActivity, null, eventItem, CurrentEnvironment);
               
            }

            //Functions

            foreach (XmlNode n in xml.SelectNodes("EventItemProperties/Method"))
            {
                object[] objParameter = null;

                //Get Method
                MethodInfo mInfo = eventItem.GetType().GetMethod(n.SelectSingleNode("Name").InnerText);

                //Get Parameters
                XmlNodeList NodesForParam = n.SelectNodes("Parameters/Parameter");

                // With no Parameter nodes the argument array stays null, and Invoke then calls the
                // method with no arguments.
                if (NodesForParam.Count > 0)
                {
                    objParameter = new object[NodesForParam.Count];
                }

                int i = 0;

                foreach (XmlNode nParam in NodesForParam)
                {
                    //Get Parameter
                    PropertyInfo par = eventItem.GetType().GetProperty(nParam.SelectSingleNode("Name").InnerText);
                    //Get Value
                    Type tType = par.PropertyType;
                    object value = null;
                    value = SetPropertyValue(eventItem, nParam, xmlProcess, newProcess, newActivity, tType, par, eventItem, CurrentEnvironment);

                    // Arguments are placed by node order, so the Parameter nodes must appear in
                    // the method's parameter order.
                    objParameter[i] = Convert.ChangeType(value, value.GetType());
                    i++;
                }

                mInfo.Invoke(eventItem, objParameter);
            }


            //SmartObject
            foreach (XmlNode n in xml.SelectNodes("EventItemProperties/SmartObject"))
            {
                PropertyInfo pInfo = eventItem.GetType().GetProperty("Properties");
                SmartFormatProperties smart = new SmartFormatProperties();

                //Locals
                foreach (XmlNode local in n.SelectNodes("Locals/Local"))
                {
                    // Each GetValue call here gets its own Clone of the server field rather than
                    // the instance passed in.
                    Local loc = new Local(local.SelectSingleNode("Name").InnerText, this.GetValue(local.SelectSingleNode("Value").InnerText, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), ContextType, false, CurrentEnvironment));
                    smart.Locals.Add(local.SelectSingleNode("Name").InnerText, loc);
                }

                //Inputs
                foreach (XmlNode input in n.SelectNodes("Inputs/Input"))
                {
                    // An input is added only when its Value node has a Checked attribute equal to
                    // "true", compared case-insensitively; inputs without the attribute are left
                    // out.
                    bool Add = false;

                    //For SOHead Slibings
                    if (input.SelectSingleNode("Value").Attributes["Checked"] != null)
                    {
                        if (input.SelectSingleNode("Value").Attributes["Checked"].Value.ToLower() == "true")
                        {
                            Add = true;
                        }
                    }

                    if (Add)
                    {
                        // The input's single K2Field comes from GetValue on the Value text;
                        // DisplayName and SOType copy straight across.
                        Input ip = new Input(input.SelectSingleNode("Name").InnerText, new K2Field[] { this.GetValue(input.SelectSingleNode("Value").InnerText, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), ContextType, false, CurrentEnvironment) });
                        ip.DisplayName = input.SelectSingleNode("DisplayName").InnerText;
                        ip.Type = input.SelectSingleNode("SOType").InnerText;
                        smart.Inputs.Add(input.SelectSingleNode("Name").InnerText, ip);
                    }

                }

                //Returns
                foreach (XmlNode ret in n.SelectNodes("Returns/Return"))
                {
                    // Returns whose Value is blank or whitespace are skipped, so the SmartObject
                    // result is not mapped for them.
                    if (ret.SelectSingleNode("Value").InnerText.Trim() != "")
                    {
                        // Parts chooses how the return is bound: a data field part, an XML field
                        // part, or anything else resolved through GetValue.
                        if (ret.SelectSingleNode("Parts").InnerText == "SourceCode.Workflow.Design.DataFieldPart")
                        {
                            K2Field field = null;

                            // Scope "activity" binds to the activity's own field; "process" or any
                            // other scope text binds to the process field of that FieldName.
                            if (ret.SelectSingleNode("Scope").InnerText.ToLower() == "process")
                            {
                                field = new K2Field(new K2FieldPart[] { new DataFieldPart(newActivity.Process.DataFields[ret.SelectSingleNode("FieldName").InnerText]) });
                            }
                            else if (ret.SelectSingleNode("Scope").InnerText.ToLower() == "activity")
                            {
                                field = new K2Field(new K2FieldPart[] { new DataFieldPart(newActivity.DataFields[ret.SelectSingleNode("FieldName").InnerText]) });
                            }
                            else
                            {
                                field = new K2Field(new K2FieldPart[] { new DataFieldPart(newActivity.Process.DataFields[ret.SelectSingleNode("FieldName").InnerText]) });
                            }

                            Return rt = new Return(ret.SelectSingleNode("Name").InnerText, field);
                            rt.DisplayName = ret.SelectSingleNode("DisplayName").InnerText;
                            rt.Type = ret.SelectSingleNode("SOType").InnerText;

                            smart.Returns.Add(ret.SelectSingleNode("Name").InnerText, rt);
                        }
                        else if (ret.SelectSingleNode("Parts").InnerText == "SourceCode.Workflow.Design.XmlFieldPart")
                        {
                            K2Field field = null;

                            if (ret.SelectSingleNode("Scope").InnerText.ToLower() == "process")
                            {
                                field = new K2Field(new K2FieldPart[] { new XmlFieldPart(newActivity.Process.XmlFields[ret.SelectSingleNode("FieldName").InnerText]) });
                            }
                            else if (ret.SelectSingleNode("Scope").InnerText.ToLower() == "activity")
                            {
                                field = new K2Field(new K2FieldPart[] { new XmlFieldPart(newActivity.XmlFields[ret.SelectSingleNode("FieldName").InnerText]) });
                            }
                            else
                            {
                                field = new K2Field(new K2FieldPart[] { new XmlFieldPart(newActivity.Process.XmlFields[ret.SelectSingleNode("FieldName").InnerText]) });
                            }

                            Return rt = new Return(ret.SelectSingleNode("Name").InnerText, field);
                            rt.DisplayName = ret.SelectSingleNode("DisplayName").InnerText;
                            rt.Type = ret.SelectSingleNode("SOType").InnerText;

                            smart.Returns.Add(ret.SelectSingleNode("Name").InnerText, rt);
                        }
                        else
                        {
                            // Returns that are neither data nor XML field parts are resolved from
                            // their Value text through GetValue.
                            Return rt = new Return(ret.SelectSingleNode("Name").InnerText, this.GetValue(ret.SelectSingleNode("Value").InnerText, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), ContextType, false, CurrentEnvironment));
                            rt.DisplayName = ret.SelectSingleNode("DisplayName").InnerText;
                            rt.Type = ret.SelectSingleNode("SOType").InnerText;

                            smart.Returns.Add(ret.SelectSingleNode("Name").InnerText, rt);
                        }
                    }
                }

                // The assembled settings replace the item's Properties only after Locals, Inputs
                // and Returns are all filled.
                pInfo.SetValue(eventItem, smart, null);
            }

            //IPC

            XmlNode IPCWizard = xml.SelectSingleNode("EventItemProperties/IPC");
            // The IPC section assumes the event item is an IPCEventItem; each flag uses
            // bool.Parse, which accepts "true" or "false" in any letter case and throws on other
            // text.
            if (IPCWizard != null)
            {
                ((IPCEventItem)eventItem).CallSingleProcess = bool.Parse(IPCWizard.SelectSingleNode("Property[Name='CallSingleProcess']/Value").InnerText);
                ((IPCEventItem)eventItem).Synchronous = bool.Parse(IPCWizard.SelectSingleNode("Property[Name='Synchronous']/Value").InnerText);
                ((IPCEventItem)eventItem).UseIntegrated = bool.Parse(IPCWizard.SelectSingleNode("Property[Name='UseIntegrated']/Value").InnerText);
                ((IPCEventItem)eventItem).UseClearText = bool.Parse(IPCWizard.SelectSingleNode("Property[Name='UseClearText']/Value").InnerText);
                ((IPCEventItem)eventItem).Originator = bool.Parse(IPCWizard.SelectSingleNode("Property[Name='Originator']/Value").InnerText);
                ((IPCEventItem)eventItem).Anonymous = bool.Parse(IPCWizard.SelectSingleNode("Property[Name='Anonymous']/Value").InnerText);
                ((IPCEventItem)eventItem).Server = this.GetValue("~Environment~Workflow Server~SourceCode.Workflow.Design.EnvironmentSettings.WorkflowServerField~SourceCode.Workflow.Design, Version=4.0.0.0 , Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d", newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), ContextType, false, CurrentEnvironment);
                ((IPCEventItem)eventItem).ProcessDesignTime = IPCWizard.SelectSingleNode("Property[Name='ProcessDesignTime']/Value").InnerText;

                // Credentials are set only when UseClearText is true. UserName and Password are
                // resolved through GetValue, while Domain and SecurityLabel are stored as literal
                // text values.
                if (bool.Parse(IPCWizard.SelectSingleNode("Property[Name='UseClearText']/Value").InnerText))
                {
                    ((IPCEventItem)eventItem).UserName = this.GetValue(IPCWizard.SelectSingleNode("Property[Name='UserName']/Value").InnerText, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), ContextType, false, CurrentEnvironment);
                    ((IPCEventItem)eventItem).Password = this.GetValue(IPCWizard.SelectSingleNode("Property[Name='Password']/Value").InnerText, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), ContextType, false, CurrentEnvironment);
                    ((IPCEventItem)eventItem).Domain = new K2Field(new K2FieldPart[] { new ValueTypePart(IPCWizard.SelectSingleNode("Property[Name='Domain']/Value").InnerText) });
                    ((IPCEventItem)eventItem).SecurityLabel = new K2Field(new K2FieldPart[] { new ValueTypePart(IPCWizard.SelectSingleNode("Property[Name='SecurityLabel']/Value").InnerText) });
                }

                ((IPCEventItem)eventItem).ProcessRunTime = new K2Field(new K2FieldPart[] { new ValueTypePart(IPCWizard.SelectSingleNode("Property[Name='ProcessRunTime']/Value").InnerText) });
                ((IPCEventItem)eventItem).Folio = this.GetValue(IPCWizard.SelectSingleNode("Property[Name='Folio']/Value").InnerText, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), ContextType, false, CurrentEnvironment);

                // Mappings are collected into a new collection bound to the item, then assigned as
                // a whole after the loop.
                IPCFieldMappingCollection FieldMap = new IPCFieldMappingCollection((IPCEventItem)eventItem);

                foreach (XmlNode field in IPCWizard.SelectSingleNode("ProcessFields").ChildNodes)
                {
                    // Child elements named DataField or Field become data mappings and XmlField
                    // becomes an XML mapping; other element names are ignored.
                    if (field.Name == "DataField" || field.Name == "Field")
                    {
                        IPCFieldMapping map = new IPCFieldMapping((IPCEventItem)eventItem);
                        // Direction is parsed case-sensitively, so its text must match a
                        // DataDirections member exactly.
                        map.DataDirection = (SourceCode.Workflow.Common.IPC.DataDirections)Enum.Parse(typeof(SourceCode.Workflow.Common.IPC.DataDirections), field.SelectSingleNode("Direction").InnerText);
                        map.SourceFieldType = SourceCode.Workflow.Common.IPC.BindFieldTypes.Data;
                        if (!string.IsNullOrEmpty(field.SelectSingleNode("SourceFieldName").InnerText))
                        {
                            // The resolved K2Field's first part is cast to DataFieldPart, so the
                            // source name must resolve to a data field. An empty SourceFieldName
                            // leaves the source unset.
                            map.SourceFieldName = ((DataFieldPart)this.GetValue(field.SelectSingleNode("SourceFieldName").InnerText, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), ContextType, false, CurrentEnvironment).Parts[0]).Clone<DataFieldPart>();
                        }

                        map.DestinationFieldName = ((DataFieldPart)this.GetValue(field.SelectSingleNode("DestFieldName").InnerText, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), ContextType, false, CurrentEnvironment).Parts[0]).Clone<DataFieldPart>();
                        if (!string.IsNullOrEmpty(field.SelectSingleNode("DestFieldValue").InnerText))
                        {
                            map.DestinationFieldValue = this.GetValue(field.SelectSingleNode("DestFieldValue").InnerText, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), ContextType, false, CurrentEnvironment);
                        }
                        FieldMap.Add(map);
                    }
                    else if (field.Name == "XmlField")
                    {
                        IPCFieldMapping map = new IPCFieldMapping((IPCEventItem)eventItem);
                        map.DataDirection = (SourceCode.Workflow.Common.IPC.DataDirections)Enum.Parse(typeof(SourceCode.Workflow.Common.IPC.DataDirections), field.SelectSingleNode("Direction").InnerText);
                        map.SourceFieldType = SourceCode.Workflow.Common.IPC.BindFieldTypes.Xml;
                        map.DestinationFieldName = ((XmlFieldPart)this.GetValue(field.SelectSingleNode("DestFieldName").InnerText, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), ContextType, false, CurrentEnvironment).Parts[0]).Clone<XmlFieldPart>();

                        if (!string.IsNullOrEmpty(field.SelectSingleNode("DestFieldValue").InnerText))
                        {
                            // For XML mappings the destination value is looked up directly by name
                            // in the process XML fields, not through GetValue.
                            map.DestinationFieldValue = new K2Field(new K2FieldPart[] { new XmlFieldPart(newProcess.XmlFields[field.SelectSingleNode("DestFieldValue").InnerText]) });
                        }

                        FieldMap.Add(map);
                    }
                }

                ((IPCEventItem)eventItem).FieldMappings = FieldMap;
            }

            // The property type comes from whichever lookup found EventItem above.
            Type tEventItem = pEventItem.PropertyType;

			try
			{
				// If ChangeType throws, the catch assigns the item unconverted. This happens, for
				// example, when the item is neither the property's type nor IConvertible.
				pEventItem.SetValue(obj, Convert.ChangeType(eventItem, tEventItem), null);
			}
			catch
			{
				pEventItem.SetValue(obj, eventItem, null);
			}

            //Complete
            PropertyInfo pStatus = WizardDefType.GetProperty("Status");
            Type tStatus = pStatus.PropertyType;
            // The enum value goes through ChangeType so it fits whatever type the Status property
            // declares.
            object value2 = Convert.ChangeType(WizardStatus.Complete, tStatus);
            pStatus.SetValue(WizardDefinition, value2, null);

            // The caller receives the event as a plain object and must add it to the activity and
            // cast it as needed.
            return obj;
        }
    }
