/*
 * Builds the value of one property of a process or activity definition from an XML description
 * node, using reflection throughout. SetPropertyValue picks a path from two facts: whether the
 * node has an Assembly child, and the exact FullName of the target property type. Collections of
 * K2Field are filled through their Add method; K2Field and simple types are read either from a
 * literal Value or through an XPath into the process XML; custom, enumerator and XML-named objects
 * are instantiated and then have nested properties filled. Each nested Property child is resolved
 * through SetPropertySubValue, and its result is either assigned with the property setter or
 * passed to a named method on the property's current value. The fields _ExportServer and
 * _ContextType are passed unchanged to GetValue and to custom handlers.
 */
using System;
using SourceCode.Workflow.Design.InformationArchitect.SmartObjectEvents;
using System.Xml;

using SourceCode.Workflow.Design;
using SourceCode.Workflow.Authoring;

using SourceCode.Framework;
using System.Security;
using System.Security.Cryptography;

using SourceCode.HostClientAPI;

using SourceCode.Workflow.Common;
using SourceCode.WebDesigner;
using System.Reflection;
using SourceCode.Framework.Serialization;
using SourceCode.Workflow.Functions.Design.Events.General;

using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Client.Filters;

using SourceCode.Workflow.Functions.Design;

using System.IO;

using System.Drawing.Imaging;

using System.Reflection.Emit;



using SourceCode.Workflow.Functions.Wizard.Common;

using SourceCode.Workflow.Functions.Wizard;


namespace SourceCode.WebDesigner.DynamicEvents
{
    public partial class DynamicEvents: IDisposable
    {
        #region Functions

        /// <summary>
        /// Loads an assembly and creates an instance of one of its types, passing the constructor
        /// array to Activator.CreateInstance. The array's count and element types must therefore
        /// match a public constructor. Generic types are closed over exactly one type argument
        /// named by genericType. When the type cannot be found, a general Exception is thrown whose
        /// message joins the assembly, the type and the generic argument as
        /// "assembly,type&lt;arg&gt;".
        /// </summary>
        public object GetAssemblyGenericTypeInstance(string assemblyFullName, string assemblyType, string genericType, object[] constructor)
        {
            Assembly oAssembly = null;
            object oType = null;

            // A rooted path such as "C:\\lib\\x.dll" is loaded as a file with LoadFrom. Any other
            // text, including a relative path like "bin\\x.dll", goes to Assembly.Load and is
            // treated as an assembly display name.
            if (Path.IsPathRooted(assemblyFullName))
            {
                oAssembly = Assembly.LoadFrom(assemblyFullName);
            }
            else
            {
                oAssembly = Assembly.Load(assemblyFullName);
            }

            // Passing false makes GetType return null instead of throwing on a miss, and true
            // ignores case, so "mytype" still finds "MyType".
            Type oAssTypes = oAssembly.GetType(assemblyType, false, true);

            if (oAssTypes == null)
            {
                // When the plain name misses, the lookup is retried with "<>" appended. If that
                // also misses, oAssTypes stays null and the else branch below throws.
                oAssTypes = oAssembly.GetType(assemblyType + "<>", false, true);
            }

            if (oAssTypes != null)
            {
                // Type.GetType resolves genericType by name and returns null when it cannot find
                // it, which makes MakeGenericType throw ArgumentNullException. A generic
                // definition with more than one type parameter makes MakeGenericType throw
                // ArgumentException, because only one argument is supplied.
                if (oAssTypes.IsGenericType)
                {
                    Type[] types = new Type[]{Type.GetType(genericType)};
                    oType = Activator.CreateInstance(oAssTypes.MakeGenericType(types), constructor);
                }
                else
                {
                    // For a non-generic type, genericType is ignored and only appears in error
                    // messages.
                    oType = Activator.CreateInstance(oAssTypes,constructor);
                }
            }
            else
            {
                throw (new Exception(string.Format("Unable to load type : '{0}'", (assemblyFullName + "," + assemblyType + "<" + genericType + ">"))));
            }

            if (oType != null)
            {
                return oType;
            }
            else
            {
                throw (new Exception(string.Format("Unable to load type : '{0}'", (assemblyFullName + "," + assemblyType + "<" + genericType + ">"))));
            }
        }

        /// <summary>
        /// Returns the value for one property described by PropertyNode. propTypeDefProp is the
        /// declared type whose FullName chooses the branch, and procDef is the object whose
        /// sub-properties the K2Field and Set paths write to. procDef is also the single
        /// constructor argument whenever a New child is present. val starts null and stays null for
        /// any branch that assigns nothing, such as a collection node with no Property children.
        /// </summary>
        public object SetPropertyValue(object procDef, XmlNode PropertyNode, XmlDocument xmlProcess,Process newProcess,Activity newActivity, Type propTypeDefProp, PropertyInfo propInfoDefProp, object eventItem, string CurrentEnvironment)
        {
            object val = null;
            string sVal = "";

            // Without an Assembly child, the result is built from the declared property type. With
            // one, the XML names the type to instantiate, and that case is handled in the else
            // branch further down.
            if (PropertyNode.SelectSingleNode("Assembly") == null)
            {
                // Matching uses the exact FullName string. Generic collection types therefore
                // match only when the full assembly-qualified type argument, including version and
                // key token, is identical; any other text falls to default.
                switch (propTypeDefProp.FullName)
                {
                    // For a dictionary of K2Field, each Property child gives a Name used as the
                    // key and a Value resolved by GetValue as the item. Html is always false on
                    // this path.
                    case "SourceCode.Framework.PersistableObjectDictionary`1[[SourceCode.Workflow.Authoring.K2Field, SourceCode.Workflow.Authoring, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d]]":
                        {
                            if (PropertyNode.SelectNodes("Property").Count > 0)
                            {
                                Type[] type2 = new Type[] { typeof(PersistableObjectDictionary<K2Field>) };

                                // Add is found by reflection because the dictionary type is known
                                // only as a Type. A new instance is created with its parameterless
                                // constructor, so the result contains only the entries listed in
                                // this node, added in document order.
                                MethodInfo oMethod = propTypeDefProp.GetMethod("Add", BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty);
                                object newObj1 = Activator.CreateInstance(propTypeDefProp);
                                XmlNodeList oXml = PropertyNode.SelectNodes("Property");
                                for (int i = 0; i < oXml.Count; i++)
                                {
                                    K2Field k2field = GetValue(oXml[i].SelectSingleNode("Value").InnerText, newProcess, newActivity, _ExportServer,_ContextType, false, CurrentEnvironment);
                                    // The key is the Name text and the item is the resolved field,
                                    // so the dictionary's Add must accept a string and a K2Field
                                    // in that order.
                                    oMethod.Invoke(newObj1, new object[] { (string)oXml[i].SelectSingleNode("Name").InnerText, Convert.ChangeType(k2field, typeof(K2Field)) });
                                }
                                val = newObj1;
                            }
                        }
                        break;
                    // AdditionalProperties is filled exactly like the K2Field dictionary above:
                    // each Property child's Name and Value become one Add(string, K2Field) call on
                    // a freshly created instance.
                    case "SourceCode.Workflow.Design.ActiveDirectory.AdditionalProperties":
                        {
                            if (PropertyNode.SelectNodes("Property").Count > 0)
                            {
                                Type[] type2 = new Type[] { typeof(PersistableObjectDictionary<K2Field>) };

                                MethodInfo oMethod = propTypeDefProp.GetMethod("Add", BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty);
                                object newObj1 = Activator.CreateInstance(propTypeDefProp);
                                XmlNodeList oXml = PropertyNode.SelectNodes("Property");
                                for (int i = 0; i < oXml.Count; i++)
                                {

                                    K2Field k2field = GetValue(oXml[i].SelectSingleNode("Value").InnerText, newProcess, newActivity, _ExportServer, _ContextType, false, CurrentEnvironment);
                                    oMethod.Invoke(newObj1, new object[] { (string)oXml[i].SelectSingleNode("Name").InnerText, Convert.ChangeType(k2field, typeof(K2Field)) });

                                }
                                val = newObj1;
                            }
                        }
                        break;
                    // For a list of K2Field, each Property child's Value becomes one item, and
                    // Name children are ignored. Items keep document order, so three Property
                    // nodes give a list of three fields in the same sequence.
                    case "SourceCode.Framework.PersistableObjectList`1[[SourceCode.Workflow.Authoring.K2Field, SourceCode.Workflow.Authoring, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d]]":
                        {
                            if (PropertyNode.SelectNodes("Property").Count > 0)
                            {
                                Type[] type2 = new Type[] { typeof(PersistableObjectList<K2Field>) };

                                MethodInfo oMethod = propTypeDefProp.GetMethod("Add", BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty);
                                object newObj1 = Activator.CreateInstance(propTypeDefProp);
                                XmlNodeList oXml = PropertyNode.SelectNodes("Property");
                                for (int i = 0; i < oXml.Count; i++)
                                {
                                    K2Field k2field = GetValue(oXml[i].SelectSingleNode("Value").InnerText, newProcess, newActivity, _ExportServer,_ContextType, false, CurrentEnvironment);
                                    // This Add call takes a single argument, unlike the
                                    // two-argument dictionary calls above.
                                    oMethod.Invoke(newObj1, new object[] { Convert.ChangeType(k2field, typeof(K2Field)) });
                                }
                                val = newObj1;
                            }
                        }
                        break;
                    // A K2Field comes from one of three sources. If ProcessXML is true, its text
                    // is read via XPath from xmlProcess. Otherwise a Value child is used, either
                    // as literal text or as a nested Assembly description. With no Value child at
                    // all, a single Property child sets a sub-property of procDef.
                    case "SourceCode.Workflow.Authoring.K2Field":
                        {
                            // ProcessXML is lower-cased before comparison, so "True" and "TRUE"
                            // both select the XPath path, while any other text such as "yes" falls
                            // through to the Value path. On this path the XPath child is required.
                            if (PropertyNode.SelectSingleNode("ProcessXML") != null && PropertyNode.SelectSingleNode("ProcessXML").InnerText.ToString().ToLower() == "true")
                            {
                                string xPath = PropertyNode.SelectSingleNode("XPath").InnerText;
                                string strVal = GetXmlValue(xmlProcess, xPath);

                                if (PropertyNode.SelectSingleNode("ReplaceValue") != null)
                                {
                                    // The ReplaceValue text, together with the new activity and
                                    // process, is handed to GetRepacedValue. Its output replaces
                                    // strVal before the text is turned into a field.
                                    strVal = GetRepacedValue(strVal, PropertyNode.SelectSingleNode("ReplaceValue").InnerText, newActivity,newProcess);
                                }

                                // The Html text is read with bool.Parse, so it must be "true" or
                                // "false" in any case, with surrounding whitespace allowed;
                                // anything else throws FormatException. Without an Html child,
                                // GetValue receives false.
                                if (PropertyNode.SelectSingleNode("Html") != null)
                                {
                                    // Convert.ChangeType returns GetValue's result unchanged when
                                    // that result is already exactly of the target type. Otherwise
                                    // the result must be IConvertible, or InvalidCastException is
                                    // thrown.
                                    val = Convert.ChangeType(GetValue(strVal, newProcess, newActivity, _ExportServer, _ContextType, bool.Parse(PropertyNode.SelectSingleNode("Html").InnerText), CurrentEnvironment), propTypeDefProp);
                                }
                                else
                                {
                                    val = Convert.ChangeType(GetValue(strVal, newProcess, newActivity, _ExportServer, _ContextType, false, CurrentEnvironment), propTypeDefProp);
                                }
                            }
                            else
                            {

                                if (PropertyNode.SelectSingleNode("Value") != null)
                                {
                                    // When the Value child has no nested Assembly, its inner text
                                    // is the source string.
                                    if (PropertyNode.SelectSingleNode("Value").SelectSingleNode("Assembly") == null)
                                    {
                                        string sValue = PropertyNode.SelectSingleNode("Value").InnerText;
                                        if (PropertyNode.SelectSingleNode("ReplaceValue") != null)
                                        {
                                            sValue = GetRepacedValue(sValue, PropertyNode.SelectSingleNode("ReplaceValue").InnerText, newActivity,newProcess);
                                        }

                                        // A Method child on this node makes the result a bare
                                        // ValueTypePart holding the text. GetValue is skipped in
                                        // that case, so the text is not resolved into a field.
                                        if (PropertyNode.SelectSingleNode("Method") != null)
                                        {
                                            val = new ValueTypePart(sValue);
                                        }
                                        else
                                        {
                                            if (PropertyNode.SelectSingleNode("Html") != null)
                                            {
                                                val = Convert.ChangeType(GetValue(sValue, newProcess, newActivity, _ExportServer, _ContextType, bool.Parse(PropertyNode.SelectSingleNode("Html").InnerText), CurrentEnvironment), propTypeDefProp);
                                            }
                                            else
                                            {
                                                val = Convert.ChangeType(GetValue(sValue, newProcess, newActivity, _ExportServer, _ContextType, false, CurrentEnvironment), propTypeDefProp);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // A nested Value typed "Enumerator" creates an instance
                                        // from the Assembly and Object names only to learn its
                                        // runtime type. The inner Value text is then parsed as a
                                        // member of that enum type.
                                        if(PropertyNode.SelectSingleNode("Value").SelectSingleNode("Type").InnerText == "Enumerator")
                                        {
                                            object obj =null;

                                            // A New child passes procDef as the only constructor
                                            // argument, so the named type needs a one-parameter
                                            // constructor that accepts it.
                                            if (PropertyNode.SelectSingleNode("Value").SelectSingleNode("New") != null)
                                            {
                                                object[] arrC = null;
                                                arrC = new object[1];
                                                arrC[0] = procDef;

                                                obj = ReflectionUtils.GetAssemblyTypeInstance(PropertyNode.SelectSingleNode("Value").SelectSingleNode("Assembly").InnerText, PropertyNode.SelectSingleNode("Value").SelectSingleNode("Object").InnerText, arrC);
                                            }
                                            else
                                            {
                                                obj = ReflectionUtils.GetAssemblyTypeInstance(PropertyNode.SelectSingleNode("Value").SelectSingleNode("Assembly").InnerText, PropertyNode.SelectSingleNode("Value").SelectSingleNode("Object").InnerText);
                                            }

                                            // Enum.Parse is case-sensitive here. It accepts a
                                            // member name, a comma list such as "A, B" for flag
                                            // enums, or a number. Unknown text throws
                                            // ArgumentException.
                                            val = Enum.Parse(obj.GetType(), PropertyNode.SelectSingleNode("Value").SelectSingleNode("Value").InnerText);
                                            // The enum is stored as its ToString text. A parsed
                                            // member Second becomes ValueTypePart("Second") inside
                                            // a new K2Field, and a number with no defined member
                                            // stays as its digits.
                                            val = Convert.ChangeType(new K2Field(new ValueTypePart(val.ToString())),propTypeDefProp);
                                        }
                                        else
                                        {

                                            // Each Property child names a public property of
                                            // propTypeDefProp, matched case-sensitively. Its value
                                            // is then written on procDef, so procDef must be an
                                            // instance that has those properties. Method and Type
                                            // are read from the parent node, so every child uses
                                            // the same method.
                                            if (PropertyNode.SelectNodes("Property").Count > 0)
                                            {
                                                for (int i = 0; i < PropertyNode.SelectNodes("Property").Count; i++)
                                                {
                                                    PropertyInfo tempProp = propTypeDefProp.GetProperty(PropertyNode.SelectNodes("Property")[i].SelectSingleNode("Name").InnerText);

                                                    Type pType = tempProp.PropertyType;

                                                    object tempVal;
                                                    // SetPropertySubValue resolves the child node
                                                    // against the property's type, passing procDef as
                                                    // the owning object.
                                                    tempVal = SetPropertySubValue(procDef, PropertyNode.SelectNodes("Property")[i], xmlProcess, newProcess, newActivity, pType, tempProp, eventItem, CurrentEnvironment);

                                                    if (PropertyNode.SelectSingleNode("Method") != null)
                                                    {
                                                        Type[] param2 = null;
                                                        param2 = new Type[1];
                                                        // The method is looked up by name with tempVal's
                                                        // runtime type as the only parameter type. tempVal
                                                        // must therefore be non-null, or GetType throws.
                                                        param2[0] = tempVal.GetType();

                                                        MethodInfo method = pType.GetMethod(PropertyNode.SelectSingleNode("Method").InnerText, param2);
                                                        if (PropertyNode.SelectSingleNode("Type") != null)
                                                        {
                                                            // With Type "Collection", the method runs on the
                                                            // property's current value read through its public
                                                            // getter. For example, Method "Add" appends tempVal
                                                            // to the existing collection, and the property
                                                            // itself is never reassigned.
                                                            if (PropertyNode.SelectSingleNode("Type").InnerText == "Collection")
                                                            {
                                                                object propVal = tempProp.GetGetMethod().Invoke(procDef, null);
                                                                method.Invoke(propVal, new object[] { tempVal });
                                                            }
                                                            else if (PropertyNode.SelectSingleNode("Method").InnerText == "Add")
                                                            {
                                                                // The check compares the full type name as a string,
                                                                // so a class derived from ValueTypePart takes the
                                                                // else branch and is passed to the method directly.
                                                                if (tempVal.GetType().ToString() == "SourceCode.Workflow.Design.ValueTypePart")
                                                                {
                                                                    object propVal = null;
                                                                    propVal = tempProp.GetGetMethod().Invoke(procDef, null);

                                                                    PropertyInfo oInternalProp = pType.GetProperty("Parts");
                                                                    // Add is looked up on the Parts property's type,
                                                                    // using the same single parameter type as the outer
                                                                    // method.
                                                                    MethodInfo oMethod = oInternalProp.PropertyType.GetMethod("Add", param2);

                                                                    object obj = oInternalProp.GetGetMethod().Invoke(propVal, null);
                                                                    oMethod.Invoke(obj, new object[] { tempVal });
                                                                }
                                                                else
                                                                {
                                                                    object propVal = tempProp.GetGetMethod().Invoke(procDef, null);
                                                                    method.Invoke(propVal, new object[] { tempVal });
                                                                }
                                                            }
                                                            else
                                                            {
                                                                // Any other Type value still calls the method on the
                                                                // property's current value, so this behaves like the
                                                                // Collection path.
                                                                method.Invoke(tempProp.GetValue(procDef, null), new object[] { tempVal });
                                                            }
                                                        }
                                                        else
                                                        {
                                                            method.Invoke(tempProp.GetValue(procDef, null), new object[] { tempVal });
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Without a Method child, tempVal replaces the
                                                        // property through SetValue, which requires the
                                                        // property to have a setter.
                                                        tempProp.SetValue(procDef, tempVal, null);
                                                    }
                                                }

                                                // The result is procDef itself, now carrying the
                                                // updated sub-properties, rather than a new field
                                                // object.
                                                val = procDef;
                                            }

                                        }

                                    }
                                }
                                else
                                {

                                    object procDefProp = null;

                                    // Two or more Property children throw here before any property
                                    // is touched, so procDef is left unchanged on this error.
                                    if (PropertyNode.SelectNodes("Property").Count > 1)
                                    {
                                        throw (new Exception("K2Field parts can only have one property."));
                                    }


                                    if (PropertyNode.SelectNodes("Property").Count > 0)
                                    {
                                        for (int i = 0; i < PropertyNode.SelectNodes("Property").Count; i++)
                                        {
                                            PropertyInfo tempProp = propTypeDefProp.GetProperty(PropertyNode.SelectNodes("Property")[i].SelectSingleNode("Name").InnerText);

                                            Type pType = tempProp.PropertyType;

                                            // This value is assigned or passed to a method with
                                            // the same rules as the Value-with-properties path
                                            // above. The only difference is that at most one child
                                            // is processed.
                                            procDefProp = SetPropertySubValue(procDef, PropertyNode.SelectNodes("Property")[i], xmlProcess, newProcess, newActivity, pType, tempProp,eventItem,CurrentEnvironment);

                                            if (PropertyNode.SelectSingleNode("Method") != null)
                                            {
                                                Type[] param2 = null;
                                                param2 = new Type[1];
                                                param2[0] = procDefProp.GetType();
                                                MethodInfo method = pType.GetMethod(PropertyNode.SelectSingleNode("Method").InnerText, param2);
                                                if (PropertyNode.SelectSingleNode("Type") != null)
                                                {
                                                    if (PropertyNode.SelectSingleNode("Type").InnerText == "Collection")
                                                    {
                                                        object propVal = tempProp.GetGetMethod().Invoke(procDef, null);
                                                        method.Invoke(propVal, new object[] { procDefProp });
                                                    }
                                                    else if (PropertyNode.SelectSingleNode("Method").InnerText == "Add")
                                                    {

                                                        if (procDefProp.GetType().ToString() == "SourceCode.Workflow.Design.ValueTypePart")
                                                        {
                                                            object propVal = null;
                                                            propVal = tempProp.GetGetMethod().Invoke(procDef, null);

                                                            PropertyInfo oInternalProp = pType.GetProperty("Parts");
                                                            MethodInfo oMethod = oInternalProp.PropertyType.GetMethod("Add", param2);

                                                            object obj = oInternalProp.GetGetMethod().Invoke(propVal, null);
                                                            oMethod.Invoke(obj, new object[] { procDefProp });
                                                        }
                                                        else
                                                        {
                                                            object propVal = tempProp.GetGetMethod().Invoke(procDef, null);
                                                            method.Invoke(propVal, new object[] { procDefProp });
                                                        }
                                                    }
                                                    else
                                                    {
                                                        method.Invoke(tempProp.GetValue(procDef, null), new object[] { procDefProp });
                                                    }
                                                }
                                                else
                                                {
                                                    method.Invoke(tempProp.GetValue(procDef, null), new object[] { procDefProp });
                                                }
                                            }
                                            else
                                            {
                                                tempProp.SetValue(procDef, procDefProp, null);
                                            }
                                        }
                                        // With zero Property children this assignment is never
                                        // reached, so val stays null.
                                        val = procDef;
                                    }
                                }
                            }
                        }
                        break;
                    // For Boolean, empty text becomes "false". Any other text goes through
                    // Convert.ChangeType, which accepts "true" or "false" in any case; "1" or
                    // "yes" throw FormatException.
                    case "System.Boolean":
                        {

                            if (PropertyNode.SelectSingleNode("ProcessXML") != null && PropertyNode.SelectSingleNode("ProcessXML").InnerText.ToString().ToLower() == "true")
                            {
                                string xPath = PropertyNode.SelectSingleNode("XPath").InnerText;
                                // Both the XPath result and the literal Value use the same
                                // empty-to-false rule.
                                sVal = GetXmlValue(xmlProcess, xPath);
                                if(sVal == "")
                                {
                                    sVal = "false";
                                }
                                val = Convert.ChangeType(sVal, propTypeDefProp);
                            }
                            else
                            {
                                sVal = PropertyNode.SelectSingleNode("Value").InnerText;
                                if (sVal == "")
                                {
                                    sVal = "false";
                                }
                                val = Convert.ChangeType(sVal, propTypeDefProp);
                            }
                        }
                        break;
                    case "System.int":
                        {

                            if (PropertyNode.SelectSingleNode("ProcessXML") != null && PropertyNode.SelectSingleNode("ProcessXML").InnerText.ToString().ToLower() == "true")
                            {
                                string xPath = PropertyNode.SelectSingleNode("XPath").InnerText;
                                sVal = GetXmlValue(xmlProcess, xPath);
                                if (sVal == "")
                                {
                                    sVal = "0";
                                }
                                val = Convert.ChangeType(sVal, propTypeDefProp);
                            }
                            else
                            {
                                sVal = PropertyNode.SelectSingleNode("Value").InnerText;
                                if (sVal == "")
                                {
                                    sVal = "0";
                                }
                                val = Convert.ChangeType(sVal, propTypeDefProp);
                            }
                        }
                        break;
                    // Integer types treat empty text as "0" and otherwise parse with the current
                    // culture. For Int16, "40000" throws OverflowException and "1.5" throws
                    // FormatException.
                    case "System.Int16":
                        {

                            if (PropertyNode.SelectSingleNode("ProcessXML") != null && PropertyNode.SelectSingleNode("ProcessXML").InnerText.ToString().ToLower() == "true")
                            {
                                string xPath = PropertyNode.SelectSingleNode("XPath").InnerText;
                                sVal = GetXmlValue(xmlProcess, xPath);
                                if (sVal == "")
                                {
                                    sVal = "0";
                                }
                                val = Convert.ChangeType(sVal, propTypeDefProp);
                            }
                            else
                            {
                                sVal = PropertyNode.SelectSingleNode("Value").InnerText;
                                if (sVal == "")
                                {
                                    sVal = "0";
                                }
                                val = Convert.ChangeType(sVal, propTypeDefProp);
                            }
                        }
                        break;
                    // Int32 follows the same rule. Text such as "3000000000" overflows here but
                    // fits the Int64 case below.
                    case "System.Int32":
                        {

                            if (PropertyNode.SelectSingleNode("ProcessXML") != null && PropertyNode.SelectSingleNode("ProcessXML").InnerText.ToString().ToLower() == "true")
                            {
                                string xPath = PropertyNode.SelectSingleNode("XPath").InnerText;
                                sVal = GetXmlValue(xmlProcess, xPath);
                                if (sVal == "")
                                {
                                    sVal = "0";
                                }
                                val = Convert.ChangeType(sVal, propTypeDefProp);
                            }
                            else
                            {
                                sVal = PropertyNode.SelectSingleNode("Value").InnerText;
                                if (sVal == "")
                                {
                                    sVal = "0";
                                }
                                val = Convert.ChangeType(sVal, propTypeDefProp);
                            }
                        }
                        break;
                    // Int64 follows the same empty-to-zero and culture-based parsing rules.
                    case "System.Int64":
                        {

                            if (PropertyNode.SelectSingleNode("ProcessXML") != null && PropertyNode.SelectSingleNode("ProcessXML").InnerText.ToString().ToLower() == "true")
                            {
                                string xPath = PropertyNode.SelectSingleNode("XPath").InnerText;
                                sVal = GetXmlValue(xmlProcess, xPath);
                                if (sVal == "")
                                {
                                    sVal = "0";
                                }
                                val = Convert.ChangeType(sVal, propTypeDefProp);
                            }
                            else
                            {
                                sVal = PropertyNode.SelectSingleNode("Value").InnerText;
                                if (sVal == "")
                                {
                                    sVal = "0";
                                }
                                val = Convert.ChangeType(sVal, propTypeDefProp);
                            }
                        }
                        break;
                    // For Guid, empty text yields new Guid(). Any other text goes to the
                    // Guid(string) constructor, which accepts the standard hyphenated, braced or
                    // parenthesised forms and throws FormatException otherwise.
                    case "System.Guid":
                        {
                            if (PropertyNode.SelectSingleNode("ProcessXML") != null && PropertyNode.SelectSingleNode("ProcessXML").InnerText.ToString().ToLower() == "true")
                            {
                                string xPath = PropertyNode.SelectSingleNode("XPath").InnerText;
                                sVal = GetXmlValue(xmlProcess, xPath);
                                if (sVal == "")
                                {
                                    // ChangeType returns the Guid unchanged because it already has
                                    // the target type.
                                    val = Convert.ChangeType(new Guid(), propTypeDefProp);
                                }
                                else
                                {
                                    val = Convert.ChangeType(new Guid(sVal), propTypeDefProp);
                                }
                            }
                            else
                            {
                                sVal = PropertyNode.SelectSingleNode("Value").InnerText;
                                if (sVal == "")
                                {
                                    val = Convert.ChangeType(new Guid(), propTypeDefProp);
                                }
                                else
                                {
                                    val = Convert.ChangeType(new Guid(sVal), propTypeDefProp);
                                }
                            }
                        }
                        break;
                    // Any other declared type is handled here. If Type is "Set", each Property
                    // child writes one property of procDef. Otherwise the Value text is converted
                    // directly to the declared type.
                    default:
                        {
                            if (PropertyNode.SelectSingleNode("Type") != null && PropertyNode.SelectSingleNode("Type").InnerText == "Set")
                            {
                                for (int i = 0; i < PropertyNode.SelectNodes("Property").Count; i++)
                                {
                                    PropertyInfo tempProp = propTypeDefProp.GetProperty(PropertyNode.SelectNodes("Property")[i].SelectSingleNode("Name").InnerText);

                                    Type pType = tempProp.PropertyType;

                                    object tempVal;
                                    tempVal = SetPropertySubValue(procDef, PropertyNode.SelectNodes("Property")[i], xmlProcess,newProcess,newActivity,pType, tempProp,eventItem,CurrentEnvironment);

                                    // Unlike the K2Field path, Method and Type are read from each
                                    // child. This lets one Set node mix setter assignments with
                                    // method calls such as Add.
                                    if (PropertyNode.SelectNodes("Property")[i].SelectSingleNode("Method") != null)
                                    {
                                        Type[] param2 = null;
                                        param2 = new Type[1];
                                        param2[0] = tempVal.GetType();

                                        MethodInfo method = pType.GetMethod(PropertyNode.SelectNodes("Property")[i].SelectSingleNode("Method").InnerText, param2);
                                        if (PropertyNode.SelectNodes("Property")[i].SelectSingleNode("Type") != null)
                                        {
                                            // With Type "Collection", the child's method runs on
                                            // the property's current value. Any other Type value
                                            // does the same, via GetValue.
                                            if (PropertyNode.SelectNodes("Property")[i].SelectSingleNode("Type").InnerText == "Collection")
                                            {
                                                object propVal = tempProp.GetGetMethod().Invoke(procDef, null);
                                                method.Invoke(propVal, new object[] { tempVal });
                                            }
                                            else
                                            {
                                                method.Invoke(tempProp.GetValue(procDef, null), new object[] { tempVal });
                                            }
                                        }
                                        else
                                        {
                                            method.Invoke(tempProp.GetValue(procDef, null), new object[] { tempVal });
                                        }
                                    }
                                    else
                                    {
                                        tempProp.SetValue(procDef, tempVal, null);
                                    }
                                }
                                // The result is procDef. With no Property children it is returned
                                // unchanged.
                                val = procDef;
                            }
                            else
                            {
                                // The Value child is required here. Its text is converted with
                                // ReplaceValue substitution applied first, when present.
                                string sValue = PropertyNode.SelectSingleNode("Value").InnerText;

                                if (PropertyNode.SelectSingleNode("ReplaceValue") != null)
                                {
                                    sValue = GetRepacedValue(sValue, PropertyNode.SelectSingleNode("ReplaceValue").InnerText, newActivity, newProcess);
                                }

                                // String targets receive the text unchanged. Targets that a string
                                // cannot be converted to, including most classes, make ChangeType
                                // throw InvalidCastException.
                                val = Convert.ChangeType(sValue, propTypeDefProp);
                            }
                        }
                        break;
                }
            }
            else
            {
                // An Assembly child means the XML names the object to create, and the Type child
                // chooses how that object becomes the value.
                object newObj = null;
                if (PropertyNode.SelectSingleNode("Type") != null)
                {
                    // For Type "Custom", the Assembly, Object and ExecuteMethod texts must all be
                    // non-empty. Each failure throws a Resources message formatted with the node's
                    // Name.
                    if (PropertyNode.SelectSingleNode("Type").InnerText == "Custom")
                    {
                        string assFile = PropertyNode.SelectSingleNode("Assembly") != null ? PropertyNode.SelectSingleNode("Assembly").InnerText : "";
                        if (string.IsNullOrEmpty(assFile))
                        {
                            throw (new Exception(string.Format(Resources.Assembly, PropertyNode.SelectSingleNode("Name").InnerText)));
                        }

                        string assClass = PropertyNode.SelectSingleNode("Object") != null ? PropertyNode.SelectSingleNode("Object").InnerText : "";
                        if (string.IsNullOrEmpty(assClass))
                        {
                            throw (new Exception(string.Format(Resources.Class, PropertyNode.SelectSingleNode("Name").InnerText)));
                        }

                        string assMethod = PropertyNode.SelectSingleNode("ExecuteMethod").InnerText;
                        if (string.IsNullOrEmpty(assMethod))
                        {
                            throw (new Exception(string.Format(Resources.Method, PropertyNode.SelectSingleNode("Name").InnerText)));
                        }

                        // An instance of the named class is created from assFile, and the method
                        // named by ExecuteMethod is found on its runtime type.
                        object tObject = ReflectionUtils.GetAssemblyTypeInstance(assFile, assClass);

                        // The handler receives nine arguments in this fixed order: procDef, the
                        // node, this instance, the new process and activity, both shared fields,
                        // null and the environment. Its signature must match that order, and its
                        // return value becomes the property value.
                        object customResult = ReflectionUtils.GetMethodByType(tObject.GetType(), assMethod).Invoke(tObject, new object[] { procDef, PropertyNode, this, newProcess, newActivity, _ExportServer, _ContextType, null, CurrentEnvironment });

                        // Only the handler's return value is kept; the handler instance is not
                        // retained.
                        tObject = null;
                        val = customResult;
                    }
                    else if (PropertyNode.SelectSingleNode("Type").InnerText == "Enumerator")
                    {
                        // With a New child, procDef is the single constructor argument, as in the
                        // other branches.
                        if (PropertyNode.SelectSingleNode("New") != null)
                        {
                            object[] arrC = null;
                            arrC = new object[1];
                            arrC[0] = procDef;

                            newObj = ReflectionUtils.GetAssemblyTypeInstance(PropertyNode.SelectSingleNode("Assembly").InnerText, PropertyNode.SelectSingleNode("Object").InnerText, arrC);
                        }
                        else
                        {
                            newObj = ReflectionUtils.GetAssemblyTypeInstance(PropertyNode.SelectSingleNode("Assembly").InnerText, PropertyNode.SelectSingleNode("Object").InnerText);
                        }
                        // The Value text is parsed against the property's own declared type, which
                        // must be an enum or ArgumentException is thrown. The created instance
                        // does not affect the result.
                        val = Enum.Parse(propInfoDefProp.PropertyType, PropertyNode.SelectSingleNode("Value").InnerText);
                    }
                    else
                    {
                        // For any other Type value, the named object is created and its properties
                        // are filled from the Property children. Here the object written to is
                        // newObj, not procDef.
                        if (PropertyNode.SelectSingleNode("New") != null)
                        {
                            object[] arrC = null;
                            arrC = new object[1];
                            arrC[0] = procDef;

                            newObj = ReflectionUtils.GetAssemblyTypeInstance(PropertyNode.SelectSingleNode("Assembly").InnerText, PropertyNode.SelectSingleNode("Object").InnerText, arrC);
                        }
                        else
                        {
                            newObj = ReflectionUtils.GetAssemblyTypeInstance(PropertyNode.SelectSingleNode("Assembly").InnerText, PropertyNode.SelectSingleNode("Object").InnerText);
                        }
                        XmlNodeList oNodes = PropertyNode.SelectNodes("Property");

                        for (int i = 0; i < oNodes.Count; i++)
                        {
                            // Property names are looked up on newObj's runtime type, so the XML
                            // may name properties that exist only on the concrete class.
                            PropertyInfo tempProp = newObj.GetType().GetProperty(oNodes[i].SelectSingleNode("Name").InnerText);

                            Type pType = tempProp.PropertyType;

                            object tempVal;

                            // newObj, not procDef, is passed as the owning object, so nested
                            // values are built against the new instance.
                            tempVal = SetPropertySubValue(newObj, oNodes[i], xmlProcess,newProcess,newActivity, pType, tempProp,eventItem,CurrentEnvironment);

                            if (oNodes[i].SelectSingleNode("Method") != null)
                            {
                                Type[] param2 = null;
                                param2 = new Type[1];
                                // Method lookup uses the runtime type of tempVal, which must not
                                // be null.
                                param2[0] = tempVal.GetType();

                                MethodInfo method = pType.GetMethod(oNodes[i].SelectSingleNode("Method").InnerText, param2);
                                if (oNodes[i].SelectSingleNode("Type") != null)
                                {
                                    // With Type "Collection", the method runs on the current
                                    // property value; for example, Add appends to a list already
                                    // created by the constructor. Other Type values behave the
                                    // same.
                                    if (oNodes[i].SelectSingleNode("Type").InnerText == "Collection")
                                    {
                                        object propVal = tempProp.GetGetMethod().Invoke(newObj, null);
                                        method.Invoke(propVal, new object[] { tempVal });
                                    }
                                    else
                                    {
                                        method.Invoke(tempProp.GetValue(newObj, null), new object[] { tempVal });
                                    }
                                }
                                else
                                {
                                    method.Invoke(tempProp.GetValue(newObj, null), new object[] { tempVal });
                                }
                            }
                            else
                            {
                                // Without a Method child, the value is assigned through the
                                // property's setter.
                                tempProp.SetValue(newObj, tempVal, null);
                            }
                        }
                        // The new, filled object is the result.
                        val = newObj;
                    }
                }
                else
                {
                    
                    // With no Type child, the object is created exactly as in the previous branch,
                    // with procDef as the constructor argument when New is present.
                    if (PropertyNode.SelectSingleNode("New") != null)
                    {
                        object[] arrC = null;
                        arrC = new object[1];
                        arrC[0] = procDef;

                        newObj = ReflectionUtils.GetAssemblyTypeInstance(PropertyNode.SelectSingleNode("Assembly").InnerText, PropertyNode.SelectSingleNode("Object").InnerText, arrC);
                    }
                    else
                    {
                        newObj = ReflectionUtils.GetAssemblyTypeInstance(PropertyNode.SelectSingleNode("Assembly").InnerText, PropertyNode.SelectSingleNode("Object").InnerText);
                    }


                    // Each Property child is applied to newObj using the same per-child Method and
                    // Type rules as above.
                    XmlNodeList oNodes = PropertyNode.SelectNodes("Property");

                    for (int i = 0; i < oNodes.Count; i++)
                    {
                        PropertyInfo tempProp = newObj.GetType().GetProperty(oNodes[i].SelectSingleNode("Name").InnerText);

                        Type pType = tempProp.PropertyType;

                        object tempVal;
                        // newObj is passed as the owner, so sub-values are resolved against the
                        // new instance.
                        tempVal = SetPropertySubValue(newObj, oNodes[i], xmlProcess, newProcess, newActivity, pType, tempProp, eventItem, CurrentEnvironment);

                        if (oNodes[i].SelectSingleNode("Method") != null)
                        {
                            Type[] param2 = null;
                            param2 = new Type[1];
                            param2[0] = tempVal.GetType();

                            MethodInfo method = pType.GetMethod(oNodes[i].SelectSingleNode("Method").InnerText, param2);
                            if (oNodes[i].SelectSingleNode("Type") != null)
                            {
                                // With Type "Collection", the method runs on the property's
                                // current value; any other Type value does the same.
                                if (oNodes[i].SelectSingleNode("Type").InnerText == "Collection")
                                {
                                    object propVal = tempProp.GetGetMethod().Invoke(newObj, null);
                                    method.Invoke(propVal, new object[] { tempVal });
                                }
                                else
                                {
                                    method.Invoke(tempProp.GetValue(newObj, null), new object[] { tempVal });
                                }
                            }
                            else
                            {
                                method.Invoke(tempProp.GetValue(newObj, null), new object[] { tempVal });
                            }
                        }
                        else
                        {
                            // Without a Method child, SetValue requires the property to be
                            // writable.
                            tempProp.SetValue(newObj, tempVal, null);
                        }
                    }
                    // The created object is returned even when there are no Property children, in
                    // which case it is returned as constructed.
                    val = newObj;
                }

            }
            // The result is null whenever the chosen branch assigned nothing.
            return val;
        }
        #endregion Functions
    }
}
