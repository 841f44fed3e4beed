/*
 * Applies one property description to a target object by reflection, recursing for nested
 * descriptions. The description is an XML element with children such as Name, Type, Value, Object
 * and Assembly. When it has an Object child, its lowercased Type picks a case that builds an
 * instance from the named assembly and class. That instance is filled from child Property
 * elements: resolved field values are added for dictionary and list, and collection and set
 * recurse. It is then assigned to the named property or handed to a method named by the enclosing
 * element. Without Object, a single value is read from Value, optionally taken from ProcessXml by
 * XPath and run through replacement, and shaped by the property's type. It is then set directly or
 * passed to the enclosing element's Method on ParentObjectToSetPropertyOn, with the instance
 * fields _ExportServer and _ContextType flowing unchanged into every GetValue call and into custom
 * helper methods.
 */
#region Using directives

using System;
using System.Xml;
using System.Xml.Linq;
using System.Resources;
using System.Reflection;
using System.Linq;

using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Functions.Design;
using SCW = SourceCode.Workflow;
using SourceCode.EnvironmentSettings.Client;

#endregion 

namespace SourceCode.WebDesigner.DynamicEvents
{
    /// <summary>
    /// Dynamic Events
    /// </summary>
    public partial class DynamicEvents : IDisposable
    {
        
             
         /// <summary>
         /// Sets the property new.
         /// </summary>
         /// <param name="ObjectToSetPropertyOn">The object to set property on.</param>
         /// <param name="PropertyXmlNode">The property XML node.</param>
         /// <param name="ProcessXml">The process XML.</param>
         /// <param name="K2Process">The K2 process.</param>
         /// <param name="CurrentActivity">The current activity.</param>
         /// <param name="ParentObjectToSetPropertyOn">The parent object to set property on.</param>
         /// <param name="EventItem">The event item.</param>
         /// <param name="CurrentEnvironment">The Environment Config</param>
         /// <exception cref="System.Exception"></exception>
        public void SetPropertyValueNew(object ObjectToSetPropertyOn, XmlNode PropertyXmlNode, XmlDocument ProcessXml, Process K2Process, Activity CurrentActivity, object ParentObjectToSetPropertyOn, object EventItem, string CurrentEnvironment)
        {
            object value = null;
            // property and type carry the reflected target property from its lookup to the final
            // SetValue or getter call within a branch. They start null on every call, because they
            // are locals and are not shared between recursive calls.
            PropertyInfo property = null;
            Type type = null;
            string assemblyName;
            string typeName;
            string methodName;
            object instance;
            object dictionaryObject;
            XmlNodeList dictionaryPropertyNodes;
            object listObject;
            XmlNodeList listPropertyNodes;
            object collectionObject;
            XmlNodeList collectionPropertyNodes;
            object setObject;
            XmlNodeList setPropertyNodes;
//Check if the object node exists
            if ( PropertyXmlNode.SelectSingleNode( "Object") != null )
            {
               // object variables
                switch ( PropertyXmlNode.SelectSingleNode("Type").InnerText.ToLower() )
                {
                    // Type is lowercased before matching, so Enumerator or ENUMERATOR both land
                    // here. A Type outside the six cases below skips every step, and the method
                    // returns with the target unchanged. A missing Type child throws
                    // NullReferenceException when its InnerText is read.
                    case "enumerator":
//Get Enumerator details
                        if ( PropertyXmlNode.SelectSingleNode("New") != null )
                        {
                            // An empty New element is handled like an absent one, and the class is
                            // created with no constructor arguments. Only non-empty New text leads
                            // to the one-argument constructor path.
                            if ( PropertyXmlNode.SelectSingleNode( "New" ).InnerText != "" )
                            {
                                // The single constructor argument is EventItem when New reads
                                // eventitemobject in any letter case and EventItem is non-null.
                                // Every other New text, and a null EventItem, passes the target
                                // object instead. For example, New = EventItemObject with
                                // EventItem null still passes ObjectToSetPropertyOn.
                                object[] nOParamaters = null;
                                nOParamaters = new object[1];
                                if ( ( PropertyXmlNode.SelectSingleNode("New").InnerText.ToLower() == "eventitemobject" ) && ( EventItem != null ) )
                                    nOParamaters[0] = EventItem;
                                else
                                    nOParamaters[0] = ObjectToSetPropertyOn;

                                // Creation failures are rewrapped as a plain Exception whose text
                                // comes from the CreateObjectError resource, filled with the
                                // Object text, the Assembly text and the inner message. The
                                // original exception object is not attached as InnerException.
                                try
                                {
                                    ReflectionUtils.GetAssemblyTypeInstance(PropertyXmlNode.SelectSingleNode("Assembly").InnerText,
                                        PropertyXmlNode.SelectSingleNode("Object").InnerText, nOParamaters);
                                }
                                catch (Exception ex)
                                {
                                    throw new Exception(string.Format(SourceCode.WebDesigner.Resources.CreateObjectError, PropertyXmlNode.SelectSingleNode("Object").InnerText, PropertyXmlNode.SelectSingleNode("Assembly").InnerText, ex.Message));
                                }
                            }
                            else
                            {
                                try
                                {
                                    ReflectionUtils.GetAssemblyTypeInstance(PropertyXmlNode.SelectSingleNode("Assembly").InnerText,
                                        PropertyXmlNode.SelectSingleNode("Object").InnerText, null);
                                }
                                catch (Exception ex)
                                {
                                    throw new Exception(string.Format(SourceCode.WebDesigner.Resources.CreateObjectError, PropertyXmlNode.SelectSingleNode("Object").InnerText, PropertyXmlNode.SelectSingleNode("Assembly").InnerText, ex.Message));
                                }
                            }  
                        }
                        else
                        {
                             try
                            {
                                ReflectionUtils.GetAssemblyTypeInstance(PropertyXmlNode.SelectSingleNode("Assembly").InnerText,
                                    PropertyXmlNode.SelectSingleNode("Object").InnerText, null);
                            }
                            catch (Exception ex)
                            {
                                throw new Exception(string.Format(SourceCode.WebDesigner.Resources.CreateObjectError, PropertyXmlNode.SelectSingleNode("Object").InnerText, PropertyXmlNode.SelectSingleNode("Assembly").InnerText, ex.Message));
                            }
                        }
//set the property
                        property = ObjectToSetPropertyOn.GetType().GetProperty( PropertyXmlNode.SelectSingleNode( "Name" ).InnerText );
                        // Type.GetProperty with a bare name finds only public properties and
                        // matches case-sensitively. A miss throws with the GetPropertyError text,
                        // naming the property and the target's short type name, before any value
                        // is parsed.
                        if ( property == null )
                            throw new Exception(string.Format(SourceCode.WebDesigner.Resources.GetPropertyError, PropertyXmlNode.SelectSingleNode("Name").InnerText, ObjectToSetPropertyOn.GetType().Name));
                        type = property.PropertyType;
//parse the enumerator
                        value = Enum.Parse( type, PropertyXmlNode.SelectSingleNode( "Value" ).InnerText );
                        // The parsed value already has the property's enum type, so
                        // Convert.ChangeType hands it back as that type. The empty index array
                        // fits a non-indexed property.
                        property.SetValue( ObjectToSetPropertyOn, Convert.ChangeType( value, type ), new object[0] );
                        break;
                    // The custom case hands all work to a helper object, and nothing is set here;
                    // whatever the helper method does to the target is the only effect. Assembly
                    // and Object may be missing or empty and still reach their own error message,
                    // each naming the property from Name.
                    case "custom":
//get the custom object details
                        string assembly = (PropertyXmlNode.SelectSingleNode( "Assembly" ) != null) ? PropertyXmlNode.SelectSingleNode( "Assembly" ).InnerText : "";
                        if ( string.IsNullOrEmpty( assembly ) )
                            throw new Exception(string.Format(SourceCode.WebDesigner.Resources.Assembly, PropertyXmlNode.SelectSingleNode( "Name" ).InnerText));
                        assemblyName = assembly;

                        string type2 = (PropertyXmlNode.SelectSingleNode( "Object" ) != null) ? PropertyXmlNode.SelectSingleNode( "Object" ).InnerText : "";
                        if ( string.IsNullOrEmpty( type2 ) )
                            throw new Exception(string.Format(SourceCode.WebDesigner.Resources.Class, PropertyXmlNode.SelectSingleNode( "Name" ).InnerText));
                        typeName = type2;

                        // Method is read without a null check, so the element must exist. An
                        // existing but empty Method throws with the Method resource text.
                        string method = (PropertyXmlNode.SelectSingleNode( "Method" ).InnerText);
                        if ( string.IsNullOrEmpty( method ) )
                            throw new Exception(string.Format(SourceCode.WebDesigner.Resources.Method, PropertyXmlNode.SelectSingleNode( "Name" ).InnerText));
                        methodName = method;


                        // The helper is created through the two-argument overload with no
                        // constructor arguments, so the New element has no effect in this case.
                        instance = ReflectionUtils.GetAssemblyTypeInstance( assemblyName, typeName);
                        // The helper method receives nine arguments in this fixed order: target,
                        // this property node, this DynamicEvents instance, process, activity,
                        // _ExportServer, _ContextType, false and the environment name. Its
                        // signature must accept them in that order, and its return value is
                        // ignored.
                        ReflectionUtils.GetMethodByType( instance.GetType(), methodName ).Invoke( instance, new object[] { ObjectToSetPropertyOn, PropertyXmlNode, this, K2Process, CurrentActivity, _ExportServer, _ContextType, false, CurrentEnvironment } );
                        instance = null;
                        break;
                    // A dictionary description builds the container and adds one entry per child
                    // Property element, keyed by that child's Name text. Only then is the filled
                    // container assigned to the target's property, so the property receives a
                    // populated object in a single SetValue.
                    case "dictionary":
//get the object details
                        dictionaryObject = null;
                        if (PropertyXmlNode.SelectSingleNode("New") != null)
                        {

                            if (PropertyXmlNode.SelectSingleNode("New").InnerText != "")
                            {
                                // Constructor argument choice matches the enumerator case:
                                // EventItem for an eventitemobject New with a non-null EventItem,
                                // and the target otherwise.
                                object[] nOParamaters = null;
                                nOParamaters = new object[1];
                                if ((PropertyXmlNode.SelectSingleNode("New").InnerText.ToLower() == "eventitemobject") && (EventItem != null))
                                    nOParamaters[0] = EventItem;
                                else
                                    nOParamaters[0] = ObjectToSetPropertyOn;

                                try
                                {
                                    dictionaryObject = ReflectionUtils.GetAssemblyTypeInstance(PropertyXmlNode.SelectSingleNode("Assembly").InnerText,
                                        PropertyXmlNode.SelectSingleNode("Object").InnerText, nOParamaters);
                                }
                                catch (Exception ex)
                                {
                                    throw new Exception(string.Format(SourceCode.WebDesigner.Resources.CreateObjectError, PropertyXmlNode.SelectSingleNode("Object").InnerText, PropertyXmlNode.SelectSingleNode("Assembly").InnerText, ex.Message));
                                }
                            }
                            else
                            {
                                try
                                {
                                    dictionaryObject = ReflectionUtils.GetAssemblyTypeInstance(PropertyXmlNode.SelectSingleNode("Assembly").InnerText,
                                        PropertyXmlNode.SelectSingleNode("Object").InnerText, null);
                                }
                                catch (Exception ex)
                                {
                                    throw new Exception(string.Format(SourceCode.WebDesigner.Resources.CreateObjectError, PropertyXmlNode.SelectSingleNode("Object").InnerText, PropertyXmlNode.SelectSingleNode("Assembly").InnerText, ex.Message));
                                }
                            }
                        }
                        else
                        {
                            try
                            {
                                dictionaryObject = ReflectionUtils.GetAssemblyTypeInstance(PropertyXmlNode.SelectSingleNode("Assembly").InnerText,
                                    PropertyXmlNode.SelectSingleNode("Object").InnerText, null);
                            }
                            catch (Exception ex)
                            {
                                throw new Exception(string.Format(SourceCode.WebDesigner.Resources.CreateObjectError, PropertyXmlNode.SelectSingleNode("Object").InnerText, PropertyXmlNode.SelectSingleNode("Assembly").InnerText, ex.Message));
                            }
                        }
//get Properties and build collection
                        dictionaryPropertyNodes = PropertyXmlNode.SelectNodes("Property");
                        // Entries are added in document order. For example, two children with Name
                        // a, Value x and Name b, Value y lead to Add(a, field for x) followed by
                        // Add(b, field for y). With no children the container stays empty but is
                        // still assigned.
                        for (int p = 0; p < dictionaryPropertyNodes.Count; p++)
                        {
                            Type[] paramArray = new Type[1];
                            // GetValue turns the child's Value text into a K2Field using the
                            // process, the activity, the shared _ExportServer and _ContextType
                            // fields, html set to false, and the environment name. A child without
                            // a Value element throws NullReferenceException here.
                            K2Field dicValue = GetValue(dictionaryPropertyNodes[p].SelectSingleNode("Value").InnerText,
                                         K2Process, CurrentActivity, _ExportServer, _ContextType, false, CurrentEnvironment);
                            paramArray[0] = dicValue.GetType();

                            // Add is found by name alone with IgnoreCase and public instance
                            // flags, so the container type must expose a single public Add;
                            // several matching overloads make reflection raise
                            // AmbiguousMatchException. Duplicate Name keys behave however that Add
                            // treats them.
                            dictionaryObject.GetType().GetMethod("Add", BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty).Invoke(dictionaryObject, new object[] { dictionaryPropertyNodes[p].SelectSingleNode("Name").InnerText,
                                    Convert.ChangeType(dicValue,typeof(K2Field)) });

                        }
//set the property
                        property = ObjectToSetPropertyOn.GetType().GetProperty(PropertyXmlNode.SelectSingleNode("Name").InnerText);
                        if (property == null)
                            throw new Exception(string.Format(SourceCode.WebDesigner.Resources.GetPropertyError, PropertyXmlNode.SelectSingleNode("Name").InnerText, ObjectToSetPropertyOn.GetType().Name));
                        type = property.PropertyType;
                        // Convert.ChangeType returns a non-IConvertible object unchanged only when
                        // its runtime type equals the target type exactly, and throws
                        // InvalidCastException otherwise. The created container's class must
                        // therefore be the property's declared type, not a subclass or an
                        // interface implementation.
                        property.SetValue(ObjectToSetPropertyOn, Convert.ChangeType(dictionaryObject, type), new object[0]);
                        break;
                    // A list description mirrors the dictionary one, with two differences. A
                    // GenericType child switches creation to GetAssemblyGenericTypeInstance with
                    // that text, and each child Property contributes only a value, passed to a
                    // one-argument Add.
                    case "list":
//get the object details
                        listObject = null;
                        if (PropertyXmlNode.SelectSingleNode("New") != null)
                        {

                            if (PropertyXmlNode.SelectSingleNode("New").InnerText != "")
                            {
                                object[] nOParamaters = null;
                                nOParamaters = new object[1];
                                if ((PropertyXmlNode.SelectSingleNode("New").InnerText.ToLower() == "eventitemobject") && (EventItem != null))
                                    nOParamaters[0] = EventItem;
                                else
                                    nOParamaters[0] = ObjectToSetPropertyOn;
                                // The presence of GenericType, not its content, picks the creation
                                // helper. The New element still decides the constructor argument
                                // for both helpers.
                                if (PropertyXmlNode.SelectSingleNode("GenericType") == null)
                                {
                                    try
                                    {
                                        listObject = ReflectionUtils.GetAssemblyTypeInstance(PropertyXmlNode.SelectSingleNode("Assembly").InnerText,
                                            PropertyXmlNode.SelectSingleNode("Object").InnerText, nOParamaters);
                                    }
                                    catch (Exception ex)
                                    {
                                        throw new Exception(string.Format(SourceCode.WebDesigner.Resources.CreateObjectError, PropertyXmlNode.SelectSingleNode("Object").InnerText, PropertyXmlNode.SelectSingleNode("Assembly").InnerText, ex.Message));
                                    }
                                }
                                else
                                {
                                    try
                                    {
                                        // The generic helper receives the Assembly, Object and
                                        // GenericType texts plus the one-element argument array.
                                        // Failures are rewrapped with the same CreateObjectError
                                        // text as the non-generic path.
                                        listObject = GetAssemblyGenericTypeInstance(PropertyXmlNode.SelectSingleNode("Assembly").InnerText, PropertyXmlNode.SelectSingleNode("Object").InnerText, PropertyXmlNode.SelectSingleNode("GenericType").InnerText, nOParamaters);
                                    }
                                    catch (Exception ex)
                                    {
                                        throw new Exception(string.Format(SourceCode.WebDesigner.Resources.CreateObjectError, PropertyXmlNode.SelectSingleNode("Object").InnerText, PropertyXmlNode.SelectSingleNode("Assembly").InnerText, ex.Message));
                                    }
                                }
                            }
                            else
                            {
                                if (PropertyXmlNode.SelectSingleNode("GenericType") == null)
                                {
                                    try
                                    {
                                        listObject = ReflectionUtils.GetAssemblyTypeInstance(PropertyXmlNode.SelectSingleNode("Assembly").InnerText,
                                            PropertyXmlNode.SelectSingleNode("Object").InnerText, null);
                                    }
                                    catch (Exception ex)
                                    {
                                        throw new Exception(string.Format(SourceCode.WebDesigner.Resources.CreateObjectError, PropertyXmlNode.SelectSingleNode("Object").InnerText, PropertyXmlNode.SelectSingleNode("Assembly").InnerText, ex.Message));
                                    }
                                }
                                else
                                {
                                    try
                                    {
                                        listObject = GetAssemblyGenericTypeInstance(PropertyXmlNode.SelectSingleNode("Assembly").InnerText, PropertyXmlNode.SelectSingleNode("Object").InnerText, PropertyXmlNode.SelectSingleNode("GenericType").InnerText, null);
                                    }
                                    catch (Exception ex)
                                    {
                                        throw new Exception(string.Format(SourceCode.WebDesigner.Resources.CreateObjectError, PropertyXmlNode.SelectSingleNode("Object").InnerText, PropertyXmlNode.SelectSingleNode("Assembly").InnerText, ex.Message));
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (PropertyXmlNode.SelectSingleNode("GenericType") == null)
                            {
                                try
                                {
                                    listObject = ReflectionUtils.GetAssemblyTypeInstance(PropertyXmlNode.SelectSingleNode("Assembly").InnerText,
                                        PropertyXmlNode.SelectSingleNode("Object").InnerText, null);
                                }
                                catch (Exception ex)
                                {
                                    throw new Exception(string.Format(SourceCode.WebDesigner.Resources.CreateObjectError, PropertyXmlNode.SelectSingleNode("Object").InnerText, PropertyXmlNode.SelectSingleNode("Assembly").InnerText, ex.Message));
                                }
                            }
                            else
                            {
                                try
                                {
                                    listObject = GetAssemblyGenericTypeInstance(PropertyXmlNode.SelectSingleNode("Assembly").InnerText, PropertyXmlNode.SelectSingleNode("Object").InnerText, PropertyXmlNode.SelectSingleNode("GenericType").InnerText, null);
                                }
                                catch (Exception ex)
                                {
                                    throw new Exception(string.Format(SourceCode.WebDesigner.Resources.CreateObjectError, PropertyXmlNode.SelectSingleNode("Object").InnerText, PropertyXmlNode.SelectSingleNode("Assembly").InnerText, ex.Message));
                                }
                            }
                        }
//get Properties and build collection
                        listPropertyNodes = PropertyXmlNode.SelectNodes("Property");
                        // Values are appended in document order, each resolved by GetValue with
                        // html false; a child's Name is not read on this path.
                        for (int p = 0; p < listPropertyNodes.Count; p++)
                        {
                            Type[] paramArray = new Type[1];
                            K2Field listValue = GetValue(listPropertyNodes[p].SelectSingleNode("Value").InnerText,
                                         K2Process, CurrentActivity, _ExportServer, _ContextType, false, CurrentEnvironment);
                            paramArray[0] = listValue.GetType();

                            // Add is resolved by name with the same flags as in the dictionary
                            // case, so a container exposing several public Add overloads fails
                            // with AmbiguousMatchException.
                            listObject.GetType().GetMethod("Add", BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty).Invoke(listObject, new object[] { 
                                    Convert.ChangeType(listValue,typeof(K2Field)) });
                        }
//set the property
                        property = ObjectToSetPropertyOn.GetType().GetProperty(PropertyXmlNode.SelectSingleNode("Name").InnerText);
                        if (property == null)
                            throw new Exception(string.Format(SourceCode.WebDesigner.Resources.GetPropertyError, PropertyXmlNode.SelectSingleNode("Name").InnerText, ObjectToSetPropertyOn.GetType().Name));
                        type = property.PropertyType;
                        // As with the dictionary, the filled list is assigned through
                        // Convert.ChangeType, which requires the created object's runtime type to
                        // equal the property type.
                        property.SetValue(ObjectToSetPropertyOn, Convert.ChangeType(listObject, type), new object[0]);
                        break;
                    // A collection description builds an object and fills it by recursing over its
                    // child Property elements. It then attaches the object to the target in a way
                    // chosen by the enclosing element: by calling that element's Method with the
                    // object, by adding it to a Parts collection, or by assigning it to the named
                    // property.
                    case "collection":
//get the object details
                        collectionObject = null;
                        if (PropertyXmlNode.SelectSingleNode("New") != null)
                        {

                            if (PropertyXmlNode.SelectSingleNode("New").InnerText != "")
                            {
                                object[] nOParamaters = null;
                                nOParamaters = new object[1];
                                if ((PropertyXmlNode.SelectSingleNode("New").InnerText.ToLower() == "eventitemobject") && (EventItem != null))
                                    nOParamaters[0] = EventItem;
                                else
                                    nOParamaters[0] = ObjectToSetPropertyOn;

                                try
                                {
                                    collectionObject = ReflectionUtils.GetAssemblyTypeInstance(PropertyXmlNode.SelectSingleNode("Assembly").InnerText,
                                        PropertyXmlNode.SelectSingleNode("Object").InnerText, nOParamaters);
                                }
                                catch (Exception ex)
                                {
                                    throw new Exception(string.Format(SourceCode.WebDesigner.Resources.CreateObjectError, PropertyXmlNode.SelectSingleNode("Object").InnerText, PropertyXmlNode.SelectSingleNode("Assembly").InnerText, ex.Message));
                                }
                            }
                            else
                            {
                                try
                                {
                                    collectionObject = ReflectionUtils.GetAssemblyTypeInstance(PropertyXmlNode.SelectSingleNode("Assembly").InnerText,
                                        PropertyXmlNode.SelectSingleNode("Object").InnerText, null);
                                }
                                catch (Exception ex)
                                {
                                    throw new Exception(string.Format(SourceCode.WebDesigner.Resources.CreateObjectError, PropertyXmlNode.SelectSingleNode("Object").InnerText, PropertyXmlNode.SelectSingleNode("Assembly").InnerText, ex.Message));
                                }
                            }
                        }
                        else
                        {
                            try
                            {
                                collectionObject = ReflectionUtils.GetAssemblyTypeInstance(PropertyXmlNode.SelectSingleNode("Assembly").InnerText,
                                    PropertyXmlNode.SelectSingleNode("Object").InnerText, null);
                            }
                            catch (Exception ex)
                            {
                                throw new Exception(string.Format(SourceCode.WebDesigner.Resources.CreateObjectError, PropertyXmlNode.SelectSingleNode("Object").InnerText, PropertyXmlNode.SelectSingleNode("Assembly").InnerText, ex.Message));
                            }
                        }
//get Properties and build collection
                        collectionPropertyNodes = PropertyXmlNode.SelectNodes("Property");
                        for (int p = 0; p < collectionPropertyNodes.Count; p++)
                        {
                            // Each child is applied with the new object as its target and the
                            // current target as its parent object. The child element's ParentNode
                            // is this element, so this element's own Type and Method steer how
                            // leaf children without an Object element hand over their values.
                            SetPropertyValueNew(collectionObject, collectionPropertyNodes[p], ProcessXml, K2Process, CurrentActivity, ObjectToSetPropertyOn, EventItem, CurrentEnvironment);
                        }
                        // Attachment depends on the element enclosing this one. When that element
                        // has no Type child, the object is assigned directly to the property named
                        // by this element's Name.
                        if (PropertyXmlNode.ParentNode.SelectSingleNode("Type") != null)
                        {
                            if (PropertyXmlNode.ParentNode.SelectSingleNode("Type").InnerText.ToLower() == "collection")
                            {
                                Type[] paramArray = null;
                                paramArray = new Type[1];
                                paramArray[0] = collectionObject.GetType();
                                // The Method named by the enclosing element is looked up on the
                                // target, with the built object's runtime type as its one
                                // parameter type, and is then invoked on the target. The target
                                // must declare a method of that name that accepts the object.
                                ObjectToSetPropertyOn.GetType().GetMethod(PropertyXmlNode.ParentNode.SelectSingleNode("Method").InnerText, paramArray).Invoke(ObjectToSetPropertyOn, new object[] { collectionObject });
                            }
                            else if (PropertyXmlNode.ParentNode.SelectSingleNode("Type").InnerText.ToLower() == "dictionary")
                            {
                                Type[] paramArray = null;
                                paramArray = new Type[1];
                                paramArray[0] = collectionObject.GetType();
                                // An enclosing dictionary element attaches the object the same way
                                // as a collection: its Method is called on the target with the
                                // object as the sole argument, and no key is passed.
                                ObjectToSetPropertyOn.GetType().GetMethod(PropertyXmlNode.ParentNode.SelectSingleNode("Method").InnerText, paramArray).Invoke(ObjectToSetPropertyOn, new object[] { collectionObject });
                            }
                            else if (PropertyXmlNode.ParentNode.SelectSingleNode("Method").InnerText.ToLower() == "add")
                            {
                                // Type.ToString returns the namespace-qualified name, so only an
                                // object whose runtime type is exactly ValueTypePart takes the
                                // Parts path. A subclass goes to the plain method call below.
                                if (collectionObject.GetType().ToString() == "SourceCode.Workflow.Design.ValueTypePart")
                                {
                                    Type[] paramArray = null;
                                    paramArray = new Type[1];
                                    paramArray[0] = collectionObject.GetType();
                                    ObjectToSetPropertyOn.GetType().GetMethod(PropertyXmlNode.ParentNode.SelectSingleNode("Method").InnerText, paramArray);
                                    // property and type here are looked up from this node's
                                    // "Name". The getter result must expose a "Parts"
                                    // property whose type has an Add taking a ValueTypePart.
                                    property = ObjectToSetPropertyOn.GetType().GetProperty(PropertyXmlNode.SelectSingleNode("Name").InnerText);
                                    type = property.PropertyType;
                                    var valueFiedd1 = property.GetGetMethod().Invoke(ObjectToSetPropertyOn, null);
                                    var pi1 = type.GetProperty("Parts");
                                    var itemA = pi1.PropertyType.GetMethod("Add", paramArray);
                                    object valueFiedd = pi1.GetGetMethod().Invoke(valueFiedd1, null);
                                    // The part is appended to the Parts collection of the object
                                    // the property already holds. The property itself is not
                                    // reassigned, so it must already hold a non-null value.
                                    itemA.Invoke(valueFiedd, new object[] { collectionObject });
                                }
                                else
                                {
                                    Type[] paramArray = null;
                                    paramArray = new Type[1];
                                    paramArray[0] = collectionObject.GetType();
                                    // Any other object type under an add method is passed to the
                                    // target's Method, looked up with the object's runtime type as
                                    // parameter type.
                                    ObjectToSetPropertyOn.GetType().GetMethod(PropertyXmlNode.ParentNode.SelectSingleNode("Method").InnerText, paramArray).Invoke(ObjectToSetPropertyOn, new object[] { collectionObject });
                                }
                            }
                            else if (PropertyXmlNode.ParentNode.SelectSingleNode("Method").InnerText.ToLower() == "set")
                            {
                                //set the property
                                property = ObjectToSetPropertyOn.GetType().GetProperty(PropertyXmlNode.SelectSingleNode("Name").InnerText);
                                if (property == null)
                                    throw new Exception(string.Format(SourceCode.WebDesigner.Resources.GetPropertyError, PropertyXmlNode.SelectSingleNode("Name").InnerText, ObjectToSetPropertyOn.GetType().Name));
                                type = property.PropertyType;
                                // An enclosing set method assigns the object to this element's
                                // named property on the target. The same exact-type rule from
                                // Convert.ChangeType and the same missing-property error apply as
                                // in the other cases.
                                property.SetValue(ObjectToSetPropertyOn, Convert.ChangeType(collectionObject, type), new object[0]);
                            }
                            else
                            {
                                Type[] paramArray = null;
                                paramArray = new Type[1];
                                paramArray[0] = collectionObject.GetType();
                                // Any other Method text is treated as a method name on the target
                                // and called with the built object as its only argument.
                                ObjectToSetPropertyOn.GetType().GetMethod(PropertyXmlNode.ParentNode.SelectSingleNode("Method").InnerText, paramArray).Invoke(ObjectToSetPropertyOn, new object[] { collectionObject });
                            }
                        }
                        else
                        {
                            //set the property
                            property = ObjectToSetPropertyOn.GetType().GetProperty(PropertyXmlNode.SelectSingleNode("Name").InnerText);
                            if (property == null)
                                throw new Exception(string.Format(SourceCode.WebDesigner.Resources.GetPropertyError, PropertyXmlNode.SelectSingleNode("Name").InnerText, ObjectToSetPropertyOn.GetType().Name));
                            type = property.PropertyType;
                            // Without a Type on the enclosing element, direct assignment needs the
                            // created object's runtime type to equal the property type, as
                            // Convert.ChangeType enforces.
                            property.SetValue(ObjectToSetPropertyOn, Convert.ChangeType(collectionObject, type), new object[0]);
                        }
                        break;
                    // A set description follows the collection flow: build the object, recurse
                    // over its children with the new object as target, then attach it according to
                    // the enclosing element.
                    case "set":
//get the object details
                        setObject = null;
                        if (PropertyXmlNode.SelectSingleNode("New") != null)
                        {

                            if (PropertyXmlNode.SelectSingleNode("New").InnerText != "")
                            {
                                object[] nOParamaters = null;
                                nOParamaters = new object[1];
                                if ((PropertyXmlNode.SelectSingleNode("New").InnerText.ToLower() == "eventitemobject") && (EventItem != null))
                                    nOParamaters[0] = EventItem;
                                else
                                    nOParamaters[0] = ObjectToSetPropertyOn;

                                try
                                {
                                    setObject = ReflectionUtils.GetAssemblyTypeInstance(PropertyXmlNode.SelectSingleNode("Assembly").InnerText,
                                        PropertyXmlNode.SelectSingleNode("Object").InnerText, nOParamaters);
                                }
                                catch (Exception ex)
                                {
                                    throw new Exception(string.Format(SourceCode.WebDesigner.Resources.CreateObjectError, PropertyXmlNode.SelectSingleNode("Object").InnerText, PropertyXmlNode.SelectSingleNode("Assembly").InnerText, ex.Message));
                                }
                            }
                            else
                            {
                                try
                                {
                                    setObject = ReflectionUtils.GetAssemblyTypeInstance(PropertyXmlNode.SelectSingleNode("Assembly").InnerText,
                                        PropertyXmlNode.SelectSingleNode("Object").InnerText, null);
                                }
                                catch (Exception ex)
                                {
                                    throw new Exception(string.Format(SourceCode.WebDesigner.Resources.CreateObjectError, PropertyXmlNode.SelectSingleNode("Object").InnerText, PropertyXmlNode.SelectSingleNode("Assembly").InnerText, ex.Message));
                                }
                            }
                        }
                        else
                        {
                            try
                            {
                                setObject = ReflectionUtils.GetAssemblyTypeInstance(PropertyXmlNode.SelectSingleNode("Assembly").InnerText,
                                    PropertyXmlNode.SelectSingleNode("Object").InnerText, null);
                            }
                            catch (Exception ex)
                            {
                                throw new Exception(string.Format(SourceCode.WebDesigner.Resources.CreateObjectError, PropertyXmlNode.SelectSingleNode("Object").InnerText, PropertyXmlNode.SelectSingleNode("Assembly").InnerText, ex.Message));
                            }
                        }
//get Properties and build collection
                        setPropertyNodes = PropertyXmlNode.SelectNodes("Property");
                        for (int p = 0; p < setPropertyNodes.Count; p++)
                        {
                            // Recursion passes EventItem, ProcessXml and the environment name down
                            // unchanged, so nested New elements can still select EventItem as
                            // their constructor argument.
                            SetPropertyValueNew(setObject, setPropertyNodes[p], ProcessXml, K2Process, CurrentActivity, ObjectToSetPropertyOn, EventItem, CurrentEnvironment);
                        }
                        if (PropertyXmlNode.ParentNode.SelectSingleNode("Type") != null)
                        {
                            if (PropertyXmlNode.ParentNode.SelectSingleNode("Type").InnerText.ToLower() == "collection")
                            {
                                Type[] paramArray = null;
                                paramArray = new Type[1];
                                paramArray[0] = setObject.GetType();
                                // Under an enclosing collection element, the built object goes to
                                // the target's Method, resolved with the object's runtime type as
                                // parameter type.
                                ObjectToSetPropertyOn.GetType().GetMethod(PropertyXmlNode.ParentNode.SelectSingleNode("Method").InnerText, paramArray).Invoke(ObjectToSetPropertyOn, new object[] { setObject });
                            }
                            else if (PropertyXmlNode.ParentNode.SelectSingleNode("Type").InnerText.ToLower() == "dictionary")
                            {
                                Type[] paramArray = null;
                                paramArray = new Type[1];
                                paramArray[0] = ObjectToSetPropertyOn.GetType();
                                MethodInfo m = ObjectToSetPropertyOn.GetType().GetMethod(PropertyXmlNode.ParentNode.SelectSingleNode("Method").InnerText, paramArray);
                                object o = property.GetGetMethod().Invoke(ObjectToSetPropertyOn, null);
                                m.Invoke(o, new object[] { PropertyXmlNode.ParentNode.SelectSingleNode("Name").InnerText, setObject });
                            }
                            else if (PropertyXmlNode.ParentNode.SelectSingleNode("Method").InnerText.ToLower() == "add")
                            {
                                // As in the collection case, only an exact ValueTypePart is
                                // appended to the Parts collection of the value held by the
                                // property named in this element. That property must already hold
                                // an object whose type exposes Parts with a matching Add.
                                if (setObject.GetType().ToString() == "SourceCode.Workflow.Design.ValueTypePart")
                                {
                                    Type[] paramArray = null;
                                    paramArray = new Type[1];
                                    paramArray[0] = setObject.GetType();
                                    ObjectToSetPropertyOn.GetType().GetMethod(PropertyXmlNode.ParentNode.SelectSingleNode("Method").InnerText, paramArray);
                                    property = ObjectToSetPropertyOn.GetType().GetProperty(PropertyXmlNode.SelectSingleNode("Name").InnerText);
                                    type = property.PropertyType;
                                    var valueFiedd1 = property.GetGetMethod().Invoke(ObjectToSetPropertyOn, null);
                                    var pi1 = type.GetProperty("Parts");
                                    var itemA = pi1.PropertyType.GetMethod("Add", paramArray);
                                    object valueFiedd = pi1.GetGetMethod().Invoke(valueFiedd1, null);
                                    itemA.Invoke(valueFiedd, new object[] { setObject });
                                }
                                else
                                {
                                    Type[] paramArray = null;
                                    paramArray = new Type[1];
                                    paramArray[0] = setObject.GetType();
                                    // Other objects are passed to the target's add method, found
                                    // by the object's runtime type.
                                    ObjectToSetPropertyOn.GetType().GetMethod(PropertyXmlNode.ParentNode.SelectSingleNode("Method").InnerText, paramArray).Invoke(ObjectToSetPropertyOn, new object[] { setObject });
                                }
                            }
                            else if (PropertyXmlNode.ParentNode.SelectSingleNode("Method").InnerText.ToLower() == "set")
                            {
                                //set the property
                                property = ObjectToSetPropertyOn.GetType().GetProperty(PropertyXmlNode.SelectSingleNode("Name").InnerText);
                                if (property == null)
                                    throw new Exception(string.Format(SourceCode.WebDesigner.Resources.GetPropertyError, PropertyXmlNode.SelectSingleNode("Name").InnerText, ObjectToSetPropertyOn.GetType().Name));
                                type = property.PropertyType;
                                // Assignment through the named property keeps the
                                // exact-runtime-type rule of Convert.ChangeType.
                                property.SetValue(ObjectToSetPropertyOn, Convert.ChangeType(setObject, type), new object[0]);
                            }
                            else
                            {
                                Type[] paramArray = null;
                                paramArray = new Type[1];
                                paramArray[0] = setObject.GetType();
                                ObjectToSetPropertyOn.GetType().GetMethod(PropertyXmlNode.ParentNode.SelectSingleNode("Method").InnerText, paramArray).Invoke(ObjectToSetPropertyOn, new object[] { setObject });
                            }
                        }
                        else
                        {
                            //set the property
                            property = ObjectToSetPropertyOn.GetType().GetProperty(PropertyXmlNode.SelectSingleNode("Name").InnerText);
                            if (property == null)
                                throw new Exception(string.Format(SourceCode.WebDesigner.Resources.GetPropertyError, PropertyXmlNode.SelectSingleNode("Name").InnerText, ObjectToSetPropertyOn.GetType().Name));
                            type = property.PropertyType;
                            // With no Type on the enclosing element, the object is assigned to the
                            // property named by Name.
                            property.SetValue(ObjectToSetPropertyOn, Convert.ChangeType(setObject, type), new object[0]);
                        }
                        break;
                }
                return;
            }
            else
            {
// object fields and properties
//object name

                string value1 = "";
//Get the name from the xml
                if (PropertyXmlNode.SelectSingleNode("Name").InnerText != "")
                {
                    // The property must exist on the target's runtime type, and its PropertyType
                    // drives the conversion switch below. Name is therefore needed even though an
                    // empty one skips this lookup, because the switch reads type.FullName.
                    property = ObjectToSetPropertyOn.GetType().GetProperty( PropertyXmlNode.SelectSingleNode( "Name" ).InnerText );
                    if ( property == null )
                        throw new Exception(string.Format(SourceCode.WebDesigner.Resources.GetPropertyError, PropertyXmlNode.SelectSingleNode("Name").InnerText, ObjectToSetPropertyOn.GetType().Name));
                    type = property.PropertyType;
                }
// Get value from the xml

                if (PropertyXmlNode.SelectSingleNode("Value") != null)
                {
                    // InnerXml keeps child markup, so a Value holding one element, such as
                    // <a><b/></a>, survives as XML text reformatted with indentation by
                    // XElement.ToString. Plain text Values go through the fallback.
                    value1 = PropertyXmlNode.SelectSingleNode("Value").InnerXml;
                    try
                    {
                        value1 = XElement.Parse(value1).ToString();
                    }
                    catch
                    {
                        // Anything that does not parse as a single element falls back to the text
                        // content. For example, "abc" or "&amp;" become "abc" and "&".
                        value1 = PropertyXmlNode.SelectSingleNode("Value").InnerText;
                    }

                }
                // With ProcessXML set to true in any letter case, the value read from Value is
                // replaced by GetValue's XML counterpart: GetXmlValue on ProcessXml with this
                // element's XPath text. The XPath element must then exist, and only the text true
                // enables this lookup.
                if (PropertyXmlNode.SelectSingleNode("ProcessXML") != null && PropertyXmlNode.SelectSingleNode("ProcessXML").InnerText.ToString().ToLower() == "true")
                {
                    string xpath = PropertyXmlNode.SelectSingleNode("XPath").InnerText;
                    value1 = GetXmlValue(ProcessXml, xpath);
                }

//If we need to replace values in the xml
                if (PropertyXmlNode.SelectSingleNode("ReplaceValue") != null)
                {
                    // Replacement runs last, after any XPath lookup, so it also applies to a value
                    // that came from ProcessXml. GetRepacedValue receives the ReplaceValue text
                    // together with the activity and process.
                    value1 = GetRepacedValue(value1, PropertyXmlNode.SelectSingleNode("ReplaceValue").InnerText, CurrentActivity, K2Process);
                }


                // Conversion is chosen by the property's full type name. Most cases only turn an
                // empty string into a default text and leave the real conversion to
                // Convert.ChangeType in the direct-set path. For example, an Int32 property with
                // an empty Value becomes 0, and with Value 12 becomes 12.
                switch (type.FullName)
                {
                    case "SourceCode.Workflow.Authoring.K2Field":
                        // An Html element is parsed with bool.Parse, which accepts true or false
                        // in any letter case and throws FormatException for anything else. The
                        // result becomes GetValue's html flag.
                        if (PropertyXmlNode.SelectSingleNode("Html") != null)
                        {
                            value = GetValue(value1, K2Process, CurrentActivity, _ExportServer, _ContextType, bool.Parse(PropertyXmlNode.SelectSingleNode("Html").InnerText), CurrentEnvironment);
                        }
                        else if (PropertyXmlNode.SelectSingleNode("FieldName") != null)
                        {
                            // With a FieldName element, the Parts text chooses which kind of field
                            // part wraps the named field; the comparison is exact and
                            // case-sensitive. A Parts text matching none of the three leaves value
                            // null, so a direct set assigns null. The Parts element itself must
                            // exist.
                            if (PropertyXmlNode.SelectSingleNode("Parts").InnerText == "SourceCode.Workflow.Design.XmlFieldPart")
                            {
                                if (PropertyXmlNode.SelectSingleNode("XPath") == null)
                                {
                                    // Without XPath, the part wraps the process XML field found by
                                    // FieldName through the collection indexer. The process comes
                                    // from CurrentActivity.Process rather than the K2Process
                                    // argument, so CurrentActivity must be non-null here.
                                    value = Convert.ChangeType(new K2Field(new XmlFieldPart(((PersistableObjectCollectionBase<K2Object, XmlField>)CurrentActivity.Process.XmlFields)[PropertyXmlNode.SelectSingleNode("FieldName").InnerText])), type);
                                }
                                else
                                {
                                    // With XPath, the part is built from four texts, Scope,
                                    // FieldName, XPath and ExXpath, and all four elements must be
                                    // present. The same XPath element also feeds the ProcessXML
                                    // lookup above when that flag is true.
                                    value = Convert.ChangeType(new K2Field(new XmlFieldPart(PropertyXmlNode.SelectSingleNode("Scope").InnerText, PropertyXmlNode.SelectSingleNode("FieldName").InnerText,
                                                PropertyXmlNode.SelectSingleNode("XPath").InnerText,
                                                PropertyXmlNode.SelectSingleNode("ExXpath").InnerText)),
                                                type);
                                }
                            }
                            else if (PropertyXmlNode.SelectSingleNode("Parts").InnerText == "SourceCode.Workflow.Design.ValueTypePart")
                            {
                                // This path rereads the raw Value text, so the XML reformatting
                                // and the ProcessXML lookup applied to value1 above do not reach
                                // it. ReplaceValue, when present, is applied again to this raw
                                // text.
                                string xvalue = PropertyXmlNode.SelectSingleNode("Value").InnerText;
                                if (PropertyXmlNode.SelectSingleNode("ReplaceValue") != null)
                                {
                                    xvalue = GetRepacedValue(xvalue, PropertyXmlNode.SelectSingleNode("ReplaceValue").InnerText, CurrentActivity, K2Process);
                                }

                                value = Convert.ChangeType(new K2Field(new ValueTypePart(xvalue)), type);
                            }
                            else if (PropertyXmlNode.SelectSingleNode("Parts").InnerText == "SourceCode.Workflow.Design.DataFieldPart")
                            {
                                // The data field is looked up by FieldName on
                                // CurrentActivity.Process.DataFields, through the same kind of
                                // collection indexer as the XML field case.
                                value = Convert.ChangeType(new K2Field(new DataFieldPart(((PersistableObjectCollectionBase<K2Object,
                                    DataField>)CurrentActivity.Process.DataFields)[PropertyXmlNode.SelectSingleNode("FieldName").InnerText])), type);
                            }
                        }
                        else
                        {
                            // Without Html or FieldName, the prepared text goes to GetValue with
                            // html false.
                            value = GetValue(value1 ,K2Process, CurrentActivity, _ExportServer, _ContextType, false, CurrentEnvironment);
                        }
                        break;
                    // An empty Value becomes false, and other text is later converted by
                    // Convert.ChangeType. For Boolean that accepts true or false in any case but
                    // rejects text such as 1 with FormatException.
                    case "System.Boolean":
                        value = (value1 == "") ? "false" : value1;
                        break;
                    case "System.int":
                        value = (value1 == "") ? "0" : value1;
                        break;
                    // Empty text becomes 0. Other text is parsed by Convert.ChangeType with the
                    // current culture, and out-of-range text such as 40000 for Int16 throws
                    // OverflowException.
                    case "System.Int16":
                        value = (value1 == "") ? "0" : value1;
                        break;
                    // Int32 follows the same rule: empty gives 0, 12 gives 12, and 3.5 throws
                    // FormatException.
                    case "System.Int32":
                        value = (value1 == "") ? "0" : value1;
                        break;
                    case "System.Int64":
                        value = (value1 == "") ? "0" : value1;
                        break;
                    // An empty Value gets a fresh random Guid on every call, so repeated runs
                    // produce different values. Non-empty text goes through the Guid constructor,
                    // which throws FormatException on text it cannot read. Guid is not
                    // IConvertible, so the later ChangeType passes it through only because the
                    // types match exactly.
                    case "System.Guid":
                        value = (value1 == "") ? Guid.NewGuid() : new Guid(value1);
                        break;
                    // Any other type keeps the prepared text, and a string property receives it
                    // unchanged. Convert.ChangeType rejects string-to-enum conversion with
                    // InvalidCastException, so enum properties need the Object element with Type
                    // enumerator instead.
                    default:
                        value = value1;
                        break;
                }

//If the parent is null then set the property normaly
                if (ParentObjectToSetPropertyOn == null)
                {
                    // With no parent object, the value is converted to the property type and
                    // assigned directly on the target.
                    property.SetValue(ObjectToSetPropertyOn, Convert.ChangeType(value, type), new object[0]);
                }
                else
                {
//if there is a specifed property type then use it
                    if (PropertyXmlNode.ParentNode.SelectSingleNode("Type") != null)
                    {
//If the parent is a collection
                        if (PropertyXmlNode.ParentNode.SelectSingleNode("Type").InnerText.ToLower() == "collection")
                        {
                            // In this path, and in the add path below, the value is passed as
                            // produced by the switch without conversion to the property type.
                            // Method is resolved on the parent's type with the target's runtime
                            // type as parameter type. The property found on the target's type is
                            // then read from the parent object, and the method runs on that
                            // property value, so the parent must be an instance of a type that has
                            // that property.
                            Type[] paramArray = null;
                            paramArray = new Type[1];
                            paramArray[0] = ObjectToSetPropertyOn.GetType();
                            MethodInfo m = ParentObjectToSetPropertyOn.GetType().GetMethod(PropertyXmlNode.ParentNode.SelectSingleNode("Method").InnerText, paramArray);
                            object o = property.GetGetMethod().Invoke(ParentObjectToSetPropertyOn, null);
                            m.Invoke(o, new object[] { value });
                        }
                        else if (PropertyXmlNode.ParentNode.SelectSingleNode("Type").InnerText.ToLower() == "dictionary")
                        {
                            Type[] paramArray = null;
                            paramArray = new Type[1];
                            paramArray[0] = ObjectToSetPropertyOn.GetType();
                            MethodInfo m = ParentObjectToSetPropertyOn.GetType().GetMethod(PropertyXmlNode.ParentNode.SelectSingleNode("Method").InnerText, paramArray);
                            object o = property.GetGetMethod().Invoke(ParentObjectToSetPropertyOn, null);
                            m.Invoke(o, new object[] { PropertyXmlNode.SelectSingleNode("Name").InnerText, value });
                        }
                        else if (PropertyXmlNode.ParentNode.SelectSingleNode("Method").InnerText.ToLower() == "add")
                        {
                            if (value.GetType().ToString() == "SourceCode.Workflow.Design.ValueTypePart")
                            {
                                Type[] paramArray = null;
                                paramArray = new Type[1];
                                paramArray[0] = ObjectToSetPropertyOn.GetType();
                                ParentObjectToSetPropertyOn.GetType().GetMethod(PropertyXmlNode.ParentNode.SelectSingleNode("Method").InnerText, paramArray);
                                var valueFiedd1 = property.GetGetMethod().Invoke(ParentObjectToSetPropertyOn, null) as object;
                                var pi1 = type.GetProperty("Parts");
                                var itemA = pi1.PropertyType.GetMethod("Add", paramArray) as MethodInfo;
                                object valueFiedd = pi1.GetGetMethod().Invoke(valueFiedd1, null);
                                itemA.Invoke(valueFiedd, new object[] { value });
                            }
                            else
                            {
                                // Any other value under an add method follows the collection
                                // lookup. Method is resolved on the parent's type, and is invoked
                                // on this element's property value read from the parent.
                                Type[] paramArray = null;
                                paramArray = new Type[1];
                                paramArray[0] = ObjectToSetPropertyOn.GetType();
                                MethodInfo method = ParentObjectToSetPropertyOn.GetType().GetMethod(PropertyXmlNode.ParentNode.SelectSingleNode("Method").InnerText, paramArray);
                                object instanceValue = property.GetGetMethod().Invoke(ParentObjectToSetPropertyOn, null);
                                method.Invoke(instanceValue, new object[] { value });
                            }
                        }
                        else if (PropertyXmlNode.ParentNode.SelectSingleNode("Method").InnerText.ToLower() == "set")
                        {
                            //set the property                       
                            property.SetValue(ObjectToSetPropertyOn, Convert.ChangeType(value, type), new object[0]);
                        }
                        else //use the specified method 
                        {
                            // Any other Method text is resolved on the parent's type, with the
                            // target's runtime type as parameter type, and invoked on the parent
                            // itself with the value, so no property getter is involved.
                            Type[] paramArray = null;
                            paramArray = new Type[1];
                            paramArray[0] = ObjectToSetPropertyOn.GetType();
                            ParentObjectToSetPropertyOn.GetType().GetMethod(PropertyXmlNode.ParentNode.SelectSingleNode("Method").InnerText, paramArray).Invoke(ParentObjectToSetPropertyOn, new object[] { value });
                        }
                    }
                    else
                    {
//else set the object
                        Type[] paramArray = null;
                        // An enclosing element without Type must still supply a Method child. The
                        // parent must declare a method of that name that takes the target's type,
                        // and the value is passed to it unconverted.
                        paramArray = new Type[1];
                        paramArray[0] = ObjectToSetPropertyOn.GetType();
                        ParentObjectToSetPropertyOn.GetType().GetMethod(PropertyXmlNode.ParentNode.SelectSingleNode("Method").InnerText, paramArray).Invoke(ParentObjectToSetPropertyOn, new object[] { value });
                    }
                }
            }
        }
    }
}
