/*
 * Turns XML definition nodes into workflow design values through reflection. SetPropertySubValue
 * picks a strategy from whether a node has its own Assembly child and from the expected type's
 * full name. It recurses once for each Property child, passing along the object being filled. Each
 * returned value is then set on a property, passed to a named method, or handed to a method on a
 * collection read from a getter. Scalar and K2Field text comes from the node's Value or, when
 * ProcessXML is true, from the process XML via GetXmlValue, with GetRepacedValue swapping activity
 * or process names into it.
 */
#region Usings
using System;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Authoring.Response;
using SourceCode.Workflow.Authoring.Service;
using SourceCode.Workflow.Authoring.ServiceSettings;
using SourceCode.Workflow.Management;
using Process = SourceCode.Workflow.Authoring.Process;
using Activity = SourceCode.Workflow.Authoring.Activity;
using SourceCode.Workflow.Management.Criteria;
using SourceCode.Workflow.Common;
using SourceCode.Hosting.Server.Interfaces;
using System.Xml;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.SmartObjects.Client;
using System.Xml.XPath;
using System.Reflection;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Data.SmartObjectsClient;
using SourceCode.SmartObjects.Authoring;
using SourceCode.ResolverFramework.Design;
using SourceCode.Workflow.Design.Properties;
using SourceCode.Expressions;
#endregion

namespace SourceCode.WebDesigner.DynamicEvents;
public partial class DynamicEvents : IDisposable
{
    /// <summary>
    /// Takes each node from definition file and process the dynamically to add it to proces defination
    /// </summary>
    /// <param name="PropertyNode">Dynamc node from Definiation file.</param>
    /// <param name="xmlProcess">Process xml on which actions to do.</param>
    /// <param name="newProcess">Actual Process Object.</param>
    /// <param name="newActivity">Actual Activity Object.</param>
    /// <param name="propTypeDefProp">Definition value type.</param>
    /// <param name="propInfoDefProp">Definition value.</param>
    /// <param name="eventItem">Actual event.</param>
    /// <param name="CurrentEnvironment">Name of environment.</param>
    /// <returns></returns>
    public object SetPropertySubValue(object procDef, XmlNode PropertyNode, XmlDocument xmlProcess, Process newProcess, Activity newActivity, Type propTypeDefProp, PropertyInfo propInfoDefProp, object eventItem, string CurrentEnvironment)
    {

        // Stays null when no branch assigns it, and callers then receive null. Two examples: a
        // K2Field node whose Parts text names none of the three handled part types, or an Assembly
        // node that is neither an Enumerator nor has Property children.
        object target = null;
        // Scratch text shared by the scalar cases; each case overwrites it before use, so nothing
        // carries over between cases.
        string value = "";
        // A node without its own Assembly child is resolved by the declared target type in the
        // switch below; a node with one is built from the named Object type in the else branch at
        // the end.
        if (PropertyNode.SelectSingleNode("Assembly") == null)
        {
            // FullName gives the namespace-qualified name the case labels compare against, e.g.
            // typeof(int) yields System.Int32; a nullable or other generic type has a longer
            // bracketed name and falls through to default.
            string typeName = propTypeDefProp.FullName;

            switch (typeName)
            {
                // For a field-part collection the Value child steers the work: with a nested
                // Assembly it yields an enum value wrapped in a K2Field or procDef filled from
                // Property children. Without one, the outer Assembly and Object build a new
                // instance that is filled the same way.
                case "SourceCode.Workflow.Authoring.K2FieldPartCollection":

                    // Here "Value/Assembly" is what is checked, and "Assembly" and "Object" are
                    // then read from under the Value node. Both must be present at that level
                    // or InnerText throws a NullReferenceException.
                    if (PropertyNode.SelectSingleNode("Value").SelectSingleNode("Assembly") != null)
                    {   

                        // Type must be present here; Enumerator means the created object is used
                        // only for its runtime type, which Enum.Parse then requires to be an enum
                        // type.
                        if (PropertyNode.SelectSingleNode("Type").InnerText == "Enumerator")
                        {
                            object item = null;

                            // A New child makes procDef the single constructor argument handed to
                            // GetAssemblyTypeInstance; without it null is passed as the argument
                            // array.
                            if (PropertyNode.SelectSingleNode("Value").SelectSingleNode("New") != null)
                            {
                               object[] objArr=null;
                               objArr= new object[1];
                               objArr[0] = procDef ;
                                item = DynamicEvents.ReflectionUtils.GetAssemblyTypeInstance(PropertyNode.SelectSingleNode("Value").SelectSingleNode("Assembly").InnerText, PropertyNode.SelectSingleNode("Value").SelectSingleNode("Object").InnerText, objArr);
                            }
                            else
                            {
                                item = DynamicEvents.ReflectionUtils.GetAssemblyTypeInstance(PropertyNode.SelectSingleNode("Value").SelectSingleNode("Assembly").InnerText, PropertyNode.SelectSingleNode("Value").SelectSingleNode("Object").InnerText, null);
                            }
                            // Enum.Parse matches the inner Value text against the member names of
                            // that type, case-sensitively, and comma-separated names combine
                            // flags; text matching no member throws ArgumentException.
                            target = Enum.Parse(item.GetType(), PropertyNode.SelectSingleNode("Value").SelectSingleNode("Value").InnerText);
                            K2Field k2Field1 = new K2Field();

                            // The parsed member becomes text again, e.g. a member named Normal is
                            // stored as the string Normal in a single ValueTypePart, and that
                            // K2Field replaces target.
                            ValueTypePart values1 = new ValueTypePart(target.ToString());

                            k2Field1.Parts.Add(values1);

                            target = k2Field1;

                        }
                        else if (PropertyNode.SelectNodes("Property").Count > 0)
                        {
                            // Each Property child describes one member of propTypeDefProp to fill
                            // on procDef; its Name must resolve through GetProperty, or propInfo
                            // is null and reading PropertyType throws.
                            XmlNodeList propertyNodeList = PropertyNode.SelectNodes("Property");
                            for (int i = 0; i < propertyNodeList.Count; i++)
                            {
                                PropertyInfo propInfo = propTypeDefProp.GetProperty(propertyNodeList[i].SelectSingleNode("Name").InnerText);
                                Type propType = propInfo.PropertyType;

                                // The child node is resolved against the member's own type while
                                // procDef is still passed as the object being filled, so the depth
                                // of recursion follows the nesting of the XML.
                                object value1 = SetPropertySubValue(procDef, propertyNodeList[i], xmlProcess, newProcess, newActivity, propType, propInfo, eventItem, CurrentEnvironment);

                                // With a Method child the value is applied by calling that method
                                // instead of the property setter.
                                if (propertyNodeList[i].SelectSingleNode("Method") != null)
                                {

                                    Type[] types1 = null;
                                    types1 = new Type[1];
                                    // The method is matched by name and a single parameter fitting
                                    // the value's runtime type, so value1 must not be null here or
                                    // GetType throws.
                                    types1[0] = value1.GetType();

                                    MethodInfo method = propTypeDefProp.GetMethod(propertyNodeList[i].SelectSingleNode("Method").InnerText, types1);

                                    if (propertyNodeList[i].SelectSingleNode("Type") != null)
                                    {
                                        // Collection means the property getter returns a
                                        // collection. The named method is resolved on that
                                        // collection's runtime type and called with value1, so the
                                        // item is passed to the collection rather than replacing
                                        // the property.
                                        if (propertyNodeList[i].SelectSingleNode("Type").InnerText == "Collection")
                                        {

                                            // The getter is invoked on procDef with no arguments;
                                            // if it returns null, the following GetType call
                                            // throws.
                                            object collection = propInfo.GetGetMethod().Invoke(procDef, null);
                                            collection.GetType().GetMethod(propertyNodeList[i].SelectSingleNode("Method").InnerText, types1).Invoke(collection, new object[] { value1 });
                                        }
                                        else
                                        {
                                            method.Invoke(procDef, new object[] { value1 });
                                        }
                                    }
                                    else
                                    {
                                        method.Invoke(procDef, new object[] { value1 });
                                    }
                                }
                                else
                                {
                                    // Without a Method child the recursed value is assigned
                                    // directly; SetValue converts nothing, so value1's type must
                                    // be assignable to the property type.
                                    propInfo.SetValue(procDef, value1, null);
                                }
                            }

                            // The filled procDef itself is returned, so the caller receives the
                            // same object it passed in.
                            target = procDef;

                        }

                    }
                    else
                    {
                        object instance = null;
                        // Here the node's own Assembly and Object children name the type to
                        // create, and the Property loop below fills that fresh instance rather
                        // than procDef.
                        instance = DynamicEvents.ReflectionUtils.GetAssemblyTypeInstance(PropertyNode.SelectSingleNode("Assembly").InnerText, PropertyNode.SelectSingleNode("Object").InnerText, null);

                        XmlNodeList propertyNodeList = PropertyNode.SelectNodes("Property");
                        for (int i = 0; i < propertyNodeList.Count; i++)
                        {
                            // Members are looked up on the created instance's runtime type, not on
                            // propTypeDefProp.
                            PropertyInfo propInfo = instance.GetType().GetProperty(propertyNodeList[i].SelectSingleNode("Name").InnerText);
                            Type propType = propInfo.PropertyType;

                            // The new instance is passed as the object being filled, so nested
                            // nodes with their own Property children act on it.
                            object value1 = SetPropertySubValue(instance, propertyNodeList[i], xmlProcess, newProcess, newActivity, propType, propInfo, eventItem, CurrentEnvironment);

                            if (propertyNodeList[i].SelectSingleNode("Method") != null)
                            {

                                Type[] types1 = null;
                                types1 = new Type[1];
                                types1[0] = value1.GetType();

                                MethodInfo method = propTypeDefProp.GetMethod(propertyNodeList[i].SelectSingleNode("Method").InnerText, types1);

                                if (propertyNodeList[i].SelectSingleNode("Type") != null)
                                {
                                    if (propertyNodeList[i].SelectSingleNode("Type").InnerText == "Collection")
                                    {

                                        // The collection comes from the getter on the new instance
                                        // and receives value1 through the named method.
                                        object collection = propInfo.GetGetMethod().Invoke(instance, null);
                                        collection.GetType().GetMethod(propertyNodeList[i].SelectSingleNode("Method").InnerText, types1).Invoke(collection, new object[] { value1 });
                                    }
                                    else
                                    {
                                        method.Invoke(instance, new object[] { value1 });
                                    }
                                }
                                else
                                {
                                    method.Invoke(instance, new object[] { value1 });
                                }
                            }
                            else
                            {
                                propInfo.SetValue(instance, value1, null);
                            }
                        }

                        // Convert.ChangeType returns an object unchanged when its runtime type
                        // equals the requested type; otherwise the object must implement
                        // IConvertible or an InvalidCastException follows.
                        target = Convert.ChangeType(instance, propTypeDefProp);

                    }


                    break;

                // A K2Field is built from one of three sources: text from the process XML, a
                // reference to a named process field, or the node's Value text passed through
                // GetValue.
                case "SourceCode.Workflow.Authoring.K2Field":

                    // ProcessXML is compared after ToLower, so True and TRUE both select reading
                    // from xmlProcess; an XPath child is then required.
                    if (PropertyNode.SelectSingleNode("ProcessXML") != null && PropertyNode.SelectSingleNode("ProcessXML").InnerText.ToString().ToLower() == "true")
                    {

                        string processXPath = PropertyNode.SelectSingleNode("XPath").InnerText;
                        // GetXmlValue returns an empty string when the XPath matches nothing, so a
                        // missing process element yields a K2Field holding empty text rather than
                        // an exception.
                        string valXml = GetXmlValue(xmlProcess, processXPath);
                        if (PropertyNode.SelectSingleNode("ReplaceValue") != null)
                        {
                            // ReplaceValue names the token to substitute, e.g. text Task -ActName-
                            // with token -ActName- and an activity named Review becomes Task
                            // Review.
                            valXml = GetRepacedValue(valXml, PropertyNode.SelectSingleNode("ReplaceValue").InnerText, newActivity, newProcess);
                        }

                        target = Convert.ChangeType(new K2Field(new K2FieldPart[] { new ValueTypePart(valXml) }), propTypeDefProp);


                    }

                    else
                    {
                        // A FieldName child turns the value into a reference to a process field,
                        // with the Parts text choosing the part type; Parts is then required.
                        if (PropertyNode.SelectSingleNode("FieldName") != null)
                        {
                            if (PropertyNode.SelectSingleNode("Parts").InnerText == "SourceCode.Workflow.Design.XmlFieldPart")
                            {
                                // With an XPath child, Scope, FieldName, XPath and ExXpath must
                                // all be present, and they are passed in that order to the
                                // XmlFieldPart constructor.
                                if (PropertyNode.SelectSingleNode("XPath") != null)
                                {
                                    target = Convert.ChangeType(
                                                new K2Field(new K2FieldPart[]
			                                                            {new XmlFieldPart( PropertyNode.SelectSingleNode("Scope").InnerText,
			                                                                                PropertyNode.SelectSingleNode("FieldName").InnerText,
			                                                                                PropertyNode.SelectSingleNode("XPath").InnerText,
                                                                                            PropertyNode.SelectSingleNode("ExXpath").InnerText)}), propTypeDefProp);
                                }
                                else
                                {
                                    // Without XPath the part wraps the XmlFields entry of the
                                    // activity's process looked up by FieldName, so newActivity
                                    // and its Process must be set.
                                    target = Convert.ChangeType(new K2Field(new K2FieldPart[] { new XmlFieldPart(newActivity.Process.XmlFields[PropertyNode.SelectSingleNode("FieldName").InnerText]) }), propTypeDefProp);
                                }
                            }
                            else if (PropertyNode.SelectSingleNode("Parts").InnerText == "SourceCode.Workflow.Design.ValueTypePart")
                            {
                                // This part type reads the Value text; FieldName only has to be
                                // present to reach this branch.
                                string elementvalue = PropertyNode.SelectSingleNode("Value").InnerText;
                                if (PropertyNode.SelectSingleNode("ReplaceValue") != null)
                                {
                                    elementvalue = GetRepacedValue(elementvalue, PropertyNode.SelectSingleNode("ReplaceValue").InnerText, newActivity, newProcess);
                                }
                                target = Convert.ChangeType(new K2Field(new K2FieldPart[] { new ValueTypePart(elementvalue) }), propTypeDefProp);
                            }
                            else if (PropertyNode.SelectSingleNode("Parts").InnerText == "SourceCode.Workflow.Design.DataFieldPart")
                            {

                                // DataFieldPart wraps the DataFields entry with that name from the
                                // activity's process, which again needs newActivity set.
                                target = Convert.ChangeType(new K2Field(new K2FieldPart[]{new DataFieldPart(
			                                                                                               newActivity.Process.DataFields[PropertyNode.SelectSingleNode("FieldName").InnerText]
			                                                                                            )}), propTypeDefProp);
                            }

                        }
                        else
                        {
                            // Without FieldName the Value text is read as plain text or, when
                            // ValueType is xml, as markup, and is then passed through GetValue.
                            string value1 = "";
                            if (PropertyNode.SelectSingleNode("ValueType") == null)
                            {
                                value1 = PropertyNode.SelectSingleNode("Value").InnerText;
                            }
                            else if (PropertyNode.SelectSingleNode("ValueType").InnerText.ToLower().ToString() == "xml")
                            {
                                // InnerXml keeps child markup: for a Value holding <a>1</a>,
                                // InnerXml gives <a>1</a> while InnerText gives 1. The ValueType
                                // comparison ignores case, and any other ValueType reads
                                // InnerText.
                                value1 = PropertyNode.SelectSingleNode("Value").InnerXml.ToString();
                            }
                            else if (PropertyNode.SelectSingleNode("ValueType").InnerText.ToLower().ToString() == "text")
                            {
                                value1 = PropertyNode.SelectSingleNode("Value").InnerText;
                            }
                            else
                            {
                                value1 = PropertyNode.SelectSingleNode("Value").InnerText;
                            }
                            if (PropertyNode.SelectSingleNode("ReplaceValue") != null)
                            {
                                value1 = GetRepacedValue(value1, PropertyNode.SelectSingleNode("ReplaceValue").InnerText, newActivity, newProcess);
                            }

                            // The Html child is parsed with Boolean.Parse, so it must read true or
                            // false in any letter case, or FormatException is thrown. GetValue
                            // also receives this instance's _ExportServer and _ContextType values.
                            if (PropertyNode.SelectSingleNode("Html") != null)
                            {
                                target = Convert.ChangeType(GetValue(value1, newProcess, newActivity, _ExportServer, _ContextType, Boolean.Parse(PropertyNode.SelectSingleNode("Html").InnerText), CurrentEnvironment), propTypeDefProp);
                            }
                            else
                            {
                                target = Convert.ChangeType(GetValue(value1, newProcess, newActivity, _ExportServer, _ContextType, false, CurrentEnvironment), propTypeDefProp);
                            }

                        }
                    }
                    break;

                // Empty text from either source becomes false before conversion. Other text goes
                // through Convert.ChangeType, which accepts true or false in any case and throws
                // FormatException otherwise.
                case "System.Boolean":
                    if (PropertyNode.SelectSingleNode("ProcessXML") != null && PropertyNode.SelectSingleNode("ProcessXML").InnerText.ToString().ToLower() == "true")
                    {

                        string processXPath = PropertyNode.SelectSingleNode("XPath").InnerText;
                        value = GetXmlValue(xmlProcess, processXPath);
                        if (value == "")
                        {
                            value = "false";
                            target = Convert.ChangeType(value, propTypeDefProp);
                        }
                        else
                        {
                            target = Convert.ChangeType(value, propTypeDefProp);
                        }
                    }
                    else
                    {
                        value = PropertyNode.SelectSingleNode("Value").InnerText;
                        if (value == "")
                        {
                            value = "false";
                            target = Convert.ChangeType(value, propTypeDefProp);
                        }
                        else
                        {
                            target = Convert.ChangeType(value, propTypeDefProp);
                        }
                    }
                    break;

                case "System.int":
                    if (PropertyNode.SelectSingleNode("ProcessXML") != null && PropertyNode.SelectSingleNode("ProcessXML").InnerText.ToString().ToLower() == "true")
                    {
                        string processXPath = PropertyNode.SelectSingleNode("XPath").InnerText;
                        value = GetXmlValue(xmlProcess, processXPath);
                        if (value == "")
                        {
                            value = "0";
                            target = Convert.ChangeType(value, propTypeDefProp);
                        }
                        else
                        {
                            target = Convert.ChangeType(value, propTypeDefProp);
                        }
                    }
                    else
                    {
                        value = PropertyNode.SelectSingleNode("Value").InnerText;
                        if (value == "")
                        {
                            value = "0";
                            target = Convert.ChangeType(value, propTypeDefProp);
                        }
                        else
                        {
                            target = Convert.ChangeType(value, propTypeDefProp);
                        }
                    }
                    break;
                // The integer cases share one pattern: empty text becomes 0, otherwise the text is
                // parsed, e.g. 42 gives 42. Text outside the type's range, such as 40000 for
                // Int16, throws OverflowException.
                case "System.Int16":
                    if (PropertyNode.SelectSingleNode("ProcessXML") != null && PropertyNode.SelectSingleNode("ProcessXML").InnerText.ToString().ToLower() == "true")
                    {

                        string processXPath = PropertyNode.SelectSingleNode("XPath").InnerText;
                        value = GetXmlValue(xmlProcess, processXPath);
                        if (value == "")
                        {
                            value = "0";
                            target = Convert.ChangeType(value, propTypeDefProp);
                        }
                        else
                        {
                            target = Convert.ChangeType(value, propTypeDefProp);
                        }
                    }
                    else
                    {
                        value = PropertyNode.SelectSingleNode("Value").InnerText;
                        if (value == "")
                        {
                            value = "0";
                            target = Convert.ChangeType(value, propTypeDefProp);
                        }
                        else
                        {
                            target = Convert.ChangeType(value, propTypeDefProp);
                        }
                    }
                    break;
                case "System.Int32":
                    if (PropertyNode.SelectSingleNode("ProcessXML") != null && PropertyNode.SelectSingleNode("ProcessXML").InnerText.ToString().ToLower() == "true")
                    {

                        string processXPath = PropertyNode.SelectSingleNode("XPath").InnerText;
                        value = GetXmlValue(xmlProcess, processXPath);
                        if (value == "")
                        {
                            value = "0";
                            target = Convert.ChangeType(value, propTypeDefProp);
                        }
                        else
                        {
                            target = Convert.ChangeType(value, propTypeDefProp);
                        }
                    }
                    else
                    {
                        value = PropertyNode.SelectSingleNode("Value").InnerText;
                        if (value == "")
                        {
                            value = "0";
                            target = Convert.ChangeType(value, propTypeDefProp);
                        }
                        else
                        {
                            target = Convert.ChangeType(value, propTypeDefProp);
                        }
                    }
                    break;
                case "System.Int64":
                    if (PropertyNode.SelectSingleNode("ProcessXML") != null && PropertyNode.SelectSingleNode("ProcessXML").InnerText.ToString().ToLower() == "true")
                    {

                        string processXPath = PropertyNode.SelectSingleNode("XPath").InnerText;
                        value = GetXmlValue(xmlProcess, processXPath);
                        if (value == "")
                        {
                            value = "0";
                            target = Convert.ChangeType(value, propTypeDefProp);
                        }
                        else
                        {
                            target = Convert.ChangeType(value, propTypeDefProp);
                        }
                    }
                    else
                    {
                        value = PropertyNode.SelectSingleNode("Value").InnerText;
                        if (value == "")
                        {
                            value = "0";
                            target = Convert.ChangeType(value, propTypeDefProp);
                        }
                        else
                        {
                            target = Convert.ChangeType(value, propTypeDefProp);
                        }
                    }
                    break;
                // Empty text yields Guid.Empty through the parameterless constructor; other text
                // must be in a format the Guid string constructor accepts, or it throws
                // FormatException.
                case "System.Guid":
                    if (PropertyNode.SelectSingleNode("ProcessXML") != null && PropertyNode.SelectSingleNode("ProcessXML").InnerText.ToString().ToLower() == "true")
                    {
                        string processXPath = PropertyNode.SelectSingleNode("XPath").InnerText;
                        value = GetXmlValue(xmlProcess, processXPath);
                        if (value == "")
                        {
                            // Guid is not IConvertible, so Convert.ChangeType succeeds only
                            // because the value's type equals propTypeDefProp exactly.
                            target = Convert.ChangeType(new Guid(), propTypeDefProp);
                        }
                        else
                        {
                            target = Convert.ChangeType(new Guid(value), propTypeDefProp);
                        }
                    }
                    else
                    {
                        value = PropertyNode.SelectSingleNode("Value").InnerText;
                        if (value == "")
                        {
                            target = Convert.ChangeType(new Guid(), propTypeDefProp);
                        }
                        else
                        {
                            target = Convert.ChangeType(new Guid(value), propTypeDefProp);
                        }
                    }
                    break;

                // Any other type either fills procDef from Property children when Type is Set, or
                // converts the node's Value text.
                default:
                    // Set fills members of propTypeDefProp on procDef itself, following the same
                    // recurse-then-assign steps as the field-part collection branch.
                    if (PropertyNode.SelectSingleNode("Type") != null && PropertyNode.SelectSingleNode("Type").InnerText == "Set")
                    {
                        XmlNodeList propertyNodeList = PropertyNode.SelectNodes("Property");
                        for (int i = 0; i < propertyNodeList.Count; i++)
                        {
                            PropertyInfo propInfo = propTypeDefProp.GetProperty(propertyNodeList[i].SelectSingleNode("Name").InnerText);
                            Type propType = propInfo.PropertyType;

                            object value1 = SetPropertySubValue(procDef, propertyNodeList[i], xmlProcess, newProcess, newActivity, propType, propInfo, eventItem, CurrentEnvironment);

                            if (propertyNodeList[i].SelectSingleNode("Method") != null)
                            {

                                Type[] types1 = null;
                                types1 = new Type[1];
                                types1[0] = value1.GetType();

                                MethodInfo method = propTypeDefProp.GetMethod(propertyNodeList[i].SelectSingleNode("Method").InnerText, types1);

                                if (propertyNodeList[i].SelectSingleNode("Type") != null)
                                {
                                    if (propertyNodeList[i].SelectSingleNode("Type").InnerText == "Collection")
                                    {

                                        object collection = propInfo.GetGetMethod().Invoke(procDef, null);
                                        collection.GetType().GetMethod(propertyNodeList[i].SelectSingleNode("Method").InnerText, types1).Invoke(collection, new object[] { value1 });
                                    }
                                    else
                                    {
                                        method.Invoke(procDef, new object[] { value1 });
                                    }
                                }
                                else
                                {
                                    method.Invoke(procDef, new object[] { value1 });
                                }
                            }
                            else
                            {
                                // This SetValue call passes procDef, the object being filled, as
                                // the instance.
                                propInfo.SetValue(procDef, value1, null);
                            }
                        }
                        // The filled procDef is returned as the result, as in the field-part
                        // collection branch.
                        target = procDef;
                    }
                    else
                    {
                        // The Value text, after an optional token replacement, is converted
                        // through IConvertible, so targets such as String or Double work. Numbers
                        // and dates parse by the current culture, and a type that strings cannot
                        // convert to throws InvalidCastException.
                        string value1 = PropertyNode.SelectSingleNode("Value").InnerText;
                        if (PropertyNode.SelectSingleNode("ReplaceValue") != null)
                        {
                            value1 = GetRepacedValue(value1, PropertyNode.SelectSingleNode("ReplaceValue").InnerText, newActivity, newProcess);
                        }
                        target = Convert.ChangeType(value1, propTypeDefProp);
                    }
                    break;
            }

        }
        else
        {
            // With an Assembly child, Type is required. Enumerator reads Assembly, Object, New and
            // Value from this node directly, not from under a Value child.
            if (PropertyNode.SelectSingleNode("Type").InnerText == "Enumerator")
            {
                object item = null;

                if (PropertyNode.SelectSingleNode("New") != null)
                {
                    object[] objArr = null;
                    objArr = new object[1];
                    objArr[0] = procDef;
                    item = DynamicEvents.ReflectionUtils.GetAssemblyTypeInstance(PropertyNode.SelectSingleNode("Assembly").InnerText, PropertyNode.SelectSingleNode("Object").InnerText, objArr);
                }
                else
                {
                    item = DynamicEvents.ReflectionUtils.GetAssemblyTypeInstance(PropertyNode.SelectSingleNode("Assembly").InnerText, PropertyNode.SelectSingleNode("Object").InnerText, null);
                }
                // The enum value is returned as is here, not wrapped in a K2Field.
                target = Enum.Parse(item.GetType(), PropertyNode.SelectSingleNode("Value").InnerText);
            }
            else
            {
                
                // Only nodes with Property children produce a value in this branch; otherwise
                // target stays null.
                if (PropertyNode.SelectNodes("Property").Count > 0)
                {
                    // Set resolves the node's own Name on propTypeDefProp, builds that member's
                    // value by calling this method again on the same node, assigns it on procDef
                    // and returns procDef.
                    if (PropertyNode.SelectSingleNode("Type") != null && PropertyNode.SelectSingleNode("Type").InnerText == "Set")
                    {
                        PropertyInfo propInfo = propTypeDefProp.GetProperty(PropertyNode.SelectSingleNode("Name").InnerText);
                        Type propType = propInfo.PropertyType;

                        object value1 = SetPropertySubValue(propTypeDefProp, PropertyNode, xmlProcess, newProcess, newActivity, propType, propInfo, eventItem, CurrentEnvironment);

                        propInfo.SetValue(procDef, value1, null);

                        target = Convert.ChangeType(procDef, propTypeDefProp);

                    }
                    else
                    {
                        object restuls = null;

                        // New chooses the single constructor argument: the text eventitemobject,
                        // in any letter case, passes eventItem, and any other text passes procDef.
                        // Without New, null is passed as the argument array.
                        if (PropertyNode.SelectSingleNode("New") != null)
                        {
                            object[] objArr = null;
                            objArr = new object[1];
                            if (PropertyNode.SelectSingleNode("New").InnerText.ToLower() == "eventitemobject")
                            {
                                objArr[0] = eventItem;
                            }
                            else
                            {
                                objArr[0] = procDef;
                            }
                            
                            restuls = DynamicEvents.ReflectionUtils.GetAssemblyTypeInstance(PropertyNode.SelectSingleNode("Assembly").InnerText, PropertyNode.SelectSingleNode("Object").InnerText, objArr);
                        }
                        else
                        {
                            restuls = DynamicEvents.ReflectionUtils.GetAssemblyTypeInstance(PropertyNode.SelectSingleNode("Assembly").InnerText, PropertyNode.SelectSingleNode("Object").InnerText, null);
                        }

                        XmlNodeList propertyNodeList = PropertyNode.SelectNodes("Property");
                        for (int i = 0; i < propertyNodeList.Count; i++)
                        {
                            // Each member is looked up on the created object's runtime type and
                            // filled by recursion, with that object as the one being filled.
                            PropertyInfo propInfo = restuls.GetType().GetProperty(propertyNodeList[i].SelectSingleNode("Name").InnerText);
                            Type propType = propInfo.PropertyType;
                            
                            object value1 = SetPropertySubValue(restuls, propertyNodeList[i], xmlProcess, newProcess, newActivity, propType, propInfo, eventItem, CurrentEnvironment);


                            if (propertyNodeList[i].SelectSingleNode("Method") != null)
                            {

                                Type[] types1 = null;
                                types1 = new Type[1];
                                types1[0] = value1.GetType();

                                MethodInfo method = propTypeDefProp.GetMethod(propertyNodeList[i].SelectSingleNode("Method").InnerText, types1);

                                if (propertyNodeList[i].SelectSingleNode("Type") != null)
                                {
                                    if (propertyNodeList[i].SelectSingleNode("Type").InnerText == "Collection")
                                    {
                                        
                                        // For Collection the getter is read from the new object,
                                        // and the named method on the returned collection receives
                                        // value1.
                                        object collection = propInfo.GetGetMethod().Invoke(restuls, null);
                                        collection.GetType().GetMethod(propertyNodeList[i].SelectSingleNode("Method").InnerText, types1).Invoke(collection, new object[] { value1 });
                                    }
                                    else
                                    {
                                        method.Invoke(restuls, new object[] { value1 });
                                    }
                                }
                                else
                                {
                                    method.Invoke(restuls, new object[] { value1 });
                                }
                            }
                            else
                            {
                                // Otherwise the recursed value is set directly on the new object's
                                // property, with no conversion, so its type must be assignable.
                                propInfo.SetValue(restuls, value1, null);
                            }
                        }
                        // This returns the object that was just populated, converted to the
                        // target type.
                        target = Convert.ChangeType(restuls, propTypeDefProp);

                    }
                }
                
            }

        }
        // The result is whatever the chosen branch produced, or null when none assigned it.
        return target;
    }

    /// <summary>
    /// Replaces value from string
    /// </summary>
    /// <param name="value"></param>
    /// <param name="replaceValue"></param>
    /// <param name="newActivity"></param>
    /// <param name="newProcess"></param>
    /// <returns></returns>
    public string GetRepacedValue(string value, string replaceValue, Activity newActivity, Process newProcess)
    {
        // val starts empty and is set only for the two recognised tokens, so any other
        // replaceValue makes the method return an empty string instead of the input text.
        string val = "";
        // replaceValue is both the switch key and the text searched for, so only exact -ActName-
        // or -ProcName- tokens are replaced; String.Replace is case-sensitive and replaces every
        // occurrence.
        switch (replaceValue)
        {
            case "-ActName-":
                // Needs a non-null newActivity; e.g. Step for -ActName- with an activity named
                // Approve gives Step for Approve.
                val = value.Replace(replaceValue, newActivity.Name);
                break;
            case "-ProcName-":
                // Needs a non-null newProcess, whose Name replaces each -ProcName- in the text.
                val = value.Replace(replaceValue, newProcess.Name);
                break;
        }
        return val;
    }

    /// <summary>
    /// Gets value from xpath string
    /// </summary>
    /// <param name="xDoc"></param>
    /// <param name="xPath"></param>
    /// <returns></returns>
    public string GetXmlValue(XmlDocument xDoc, string xPath)
    {
        string value = "";
        try
        {
            // SelectSingleNode returns null when nothing matches. The resulting
            // NullReferenceException, like an XPathException from a malformed expression, is
            // caught, so the caller gets an empty string.
            value = xDoc.SelectSingleNode(xPath).InnerText;
        }
        catch
        {
            value = "";
        }
        return value;
    }

    /// <summary>
    /// Gets any value from string
    /// </summary>
    /// <param name="Data"></param>
    /// <param name="newProcess"></param>
    /// <param name="newActivity"></param>
    /// <param name="SmartObjectServer"></param>
    /// <param name="ContextType"></param>
    /// <param name="CurrentEnvironment"></param>
    /// <returns></returns>
    public K2Field GetValue(String Data, Process newProcess, Activity newActivity, K2Field SmartObjectServer, string ContextType, bool Html, string CurrentEnvironment)
    {
        // Forwards to the longer GetValue overload with its last six arguments null, keeping the
        // Html flag and environment name as given.
        return GetValue(Data, newProcess, newActivity, SmartObjectServer, ContextType, Html, CurrentEnvironment, null, null, null, null, null, null);
    }
}
