/*
 * Builds category trees for a designer context browser and supplies the lookup helpers used while
 * filling them. Three generic builders each create one parent node flagged as a category and give
 * it a fresh child collection. They fill it from a string array, a name-to-title dictionary or
 * ready-made nodes, then return the parent for the caller to attach or serialize. Switch-based
 * helpers turn type names, control names and field types into .NET type names, display labels or
 * icon paths under "Forms/", and test field type ids against a fixed set. The remaining members
 * look up an environment id in a database, pick a SmartObject method for a view type, and write
 * objects to JSON without null or default values; no state is kept between calls.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Utilities;
using SourceCode.Framework;
using SourceCode.Framework.Serialization;
using SourceCode.SmartObjects.Authoring;
using SourceCode.WebDesigner.Framework.ObjectModel.SmartForms.DataItem;
using System.Data.SqlClient;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ItemProvider;
using SourceCode.WebDesigner.Framework.ObjectModel.SmartForms.ItemProvider;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ItemProvider;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.ServerProvider;
using SourceCode.Data.SmartObjectsClient;
using SourceCode.Data.Management.DataTransform;
using SourceCode.SmartObjects.Client;
using SourceCode.WebDesigner.Config.CtxPlugin;

namespace SourceCode.WebDesigner.Config.CtxPlugin
{
    /// <summary>
    /// Holds no fields; every member works only on its arguments and on the connections it opens
    /// itself, so one instance can serve any number of calls.
    /// </summary>
    public class CtxPluginGeneral
    {
        /// <summary>
        /// Makes a category node with one child per entry of fields, in array order. Each child
        /// gets only its title, so its name stays unset and its other members keep the defaults
        /// from new T(). For fields {"Name","Age"} the result is a category with two children
        /// titled "Name" and "Age". An empty array gives a category with an empty child list,
        /// duplicate entries become separate children, and a null array throws when the loop
        /// starts.
        /// </summary>
        public T CreateCategory<T>(string categoryName, int order, string title, int? hash, string[] fields) where T : ItemBase<T, WorkflowContextBrowserItemTypes>, new()
        {
            T category = new T();
            category.groupOrder = order;
            category.name = categoryName;
            category.title = title;
            category.isCategory = true;//true for category node and false for sub-node
            // The checksum is copied straight from the caller; nothing here computes it, and null
            // is stored as null.
            category.checksum = hash;
            category.items = new VariantListCollection<T>();//creating node container

            // categoryNode is the same object as category, so children added through it land in
            // the collection created above.
            T categoryNode = category;
            //passing fields array values into the nest node
            foreach (string field in fields)
            {
                T node = new T();
                node.title = field;//inside node object value

                T fieldNode = node;
                categoryNode.items.Add(fieldNode);//adding node item to the category
            }

            return categoryNode;
        }

        /// <summary>
        /// Works like CreateCategory, but each dictionary entry becomes a child whose name is the
        /// key and whose title is the value, in the dictionary's enumeration order. For {"ProcId":
        /// "Process Id"} the single child has name "ProcId" and title "Process Id". Dictionary keys
        /// are unique, so no two children share a name; a null dictionary throws.
        /// </summary>
        public T CreateWorkflowCategory<T>(string categoryName, int order, string title, int? hash, Dictionary<string, string> dict) where T : ItemBase<T, WorkflowContextBrowserItemTypes>, new()
        {
            T category = new T();
            category.groupOrder = order;
            category.name = categoryName;
            category.title = title;
            category.isCategory = true;//true for category node and false for sub-node
            category.checksum = hash;
            category.items = new VariantListCollection<T>();//creating node container

            T categoryNode = category;
            //passing dictionary values into the nest node
            foreach (KeyValuePair<string, string> item in dict)
            {
                T node = new T();
                node.title = item.Value;
                node.name = item.Key;

                T fieldNode = node;
                categoryNode.items.Add(fieldNode);//adding node item to the category
            }

            return categoryNode;
        }

        /// <summary>
        /// Wraps nodes the caller has already built. Each item is added as the same reference, not
        /// a copy, and nothing on it is changed, so any name, title or nested items set by the
        /// caller survive, and later changes to those objects show in the tree. An empty list gives
        /// a category without children; a null list throws.
        /// </summary>
        public T CreateWorkflowCategory<T>(string categoryName, int order, string title, int? hash, List<T> items) where T : ItemBase<T, WorkflowContextBrowserItemTypes>, new()
        {
            T category = new T();
            category.groupOrder = order;
            category.name = categoryName;
            category.title = title;
            category.isCategory = true;//true for category node and false for sub-node
            category.checksum = hash;
            category.items = new VariantListCollection<T>();//creating node container

            T categoryNode = category;
            //passing list items into the nest node
            foreach (T item in items)
            {
                categoryNode.items.Add(item);//adding node item to the category
            }

            return categoryNode;
        }

        public int ReturnEnvironmentId(string hostEnvironment)
        {
            using (SQLConnectionClass sqlCon = new SQLConnectionClass(string.Empty))
            {
                List<SqlParameter> _parameters = new List<SqlParameter>();
                _parameters.Add(new SqlParameter("@Env", hostEnvironment));

                // The unboxing cast only works when the scalar is a boxed int. A null result
                // throws NullReferenceException, and DBNull or another numeric type throws
                // InvalidCastException, so a missing environment shows up as an exception rather
                // than as a sentinel id.
                int envId = (int)sqlCon.ExecuteScalar(true, "[Designer].[GetEnvironmentId]", _parameters);
                return envId;
            }
        }

        /// <summary>
        /// Returns true when the id equals one of seven fixed values and false otherwise, so
        /// callers can use it to drop fields of those types. A null argument throws on ToUpper.
        /// </summary>
        public bool ExcludeFieldType(string FieldTypeId)
        {
            // The cases are written in upper case, so this step is what lets an id given in lower
            // case still match; braces or surrounding whitespace are not stripped, so such an id
            // returns false.
            string fieldType = FieldTypeId.ToUpper();

            switch (fieldType)
            {
                case ("EE44826F-FD7D-470B-BC60-80EDD0FFC09D"):
                    return true;
                case ("6D20200E-547D-491F-8122-7E4D34274421"):
                    return true;
                case ("92DA5683-F208-4731-99ED-CF90F6FFC9C8"):
                    return true;
                case ("96D7DCE5-C397-4E81-8B6E-8607AD12E13D"):
                    return true;
                case ("19DD6103-95A9-4F3A-88CF-7895642FE10B"):
                    return true;
                case ("6ACEC7B7-C52D-43BA-B08E-C886B8828AFB"):
                    return true;
                case ("6B03DB1F-F477-41A7-A101-942DD81E2326"):
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Maps a full .NET type name to a display label using an exact, case-sensitive match.
        /// "System.Boolean" gives "YesNo", while "system.boolean", "System.Int64" or null all fall
        /// through to "DotNet"; every path assigns ret, so the empty start value is never returned.
        /// </summary>
        public string GetFriendlyType(string SOType)
        {
            string ret = string.Empty;
            switch (SOType)
            {
                case "System.String":
                    ret = "Text";
                    break;
                case "System.Decimal":
                    ret = "Decimal";
                    break;
                case "System.Object":
                    ret = "Any";
                    break;
                case "System.DateTime":
                    ret = "DateTime";
                    break;
                case "System.Boolean":
                    ret = "YesNo";
                    break;
                default:
                    ret = "DotNet";
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Lower-cases a field type name and maps it to a .NET type name. "Number" and "AutoNumber"
        /// give "System.Int64", "YesNo" gives "System.Boolean", and text-like kinds such as memo,
        /// guid, file, image, hyperlink and multivalue give "System.String". Any unlisted name
        /// keeps the start value "System.String"; null throws on ToLower.
        /// </summary>
        public string GetDotNetType(string SOType)
        {
            string ret = "System.String";
            switch (SOType.ToLower())
            {
                case "text":
                    ret = "System.String";
                    break;
                case "number":
                    ret = "System.Int64";
                    break;
                case "autonumber":
                    ret = "System.Int64";
                    break;
                case "autoguid":
                    ret = "System.String";
                    break;
                case "guid":
                    ret = "System.String";
                    break;
                case "decimal":
                    ret = "System.Decimal";
                    break;
                case "memo":
                    ret = "System.String";
                    break;
                case "datetime":
                    ret = "System.DateTime";
                    break;
                case "hyperlink":
                    ret = "System.String";
                    break;
                case "file":
                    ret = "System.String";
                    break;
                case "image":
                    ret = "System.String";
                    break;
                case "multivalue":
                    ret = "System.String";
                    break;
                case "yesno":
                    ret = "System.Boolean";
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Builds a relative icon path by appending a file name to "Forms/", matched on the
        /// lower-cased control type. "DropDown" gives "Forms/DropdownList16.png"; "textarea" and
        /// "textbox" share the text box icon, and "image" and "imagepostback" share the picture
        /// icon. Unknown types fall back to "Forms/TextBoxControl16.png", and null throws.
        /// </summary>
        public string GetTypedControlImage(string controlType)
        {
            string ret = "Forms/";

            switch (controlType.ToLower())
            {
                case "label":
                    ret += "Label16_02.png";
                    break;
                case "picture":
                    ret += "Picture16_02.png";
                    break;
                case "calendar":
                    ret += "CalendarControl16.png";
                    break;
                case "checkbox":
                    ret += "CheckBoxControl16.png";
                    break;
                case "multiselectcheckbox":
                    ret += "MultiSelectCheckBoxes16.png";
                    break;
                case "datalabel":
                    ret += "DataLabel16.png";
                    break;
                case "dropdown":
                    ret += "DropdownList16.png";
                    break;
                case "hyperlink":
                    ret += "Hyperlink.png";
                    break;
                case "listdisplay":
                    ret += "ListDisplay16.png";
                    break;
                case "lookup":
                    ret += "Lookup16.png";
                    break;
                case "radiobuttonlist":
                    ret += "RadioButtonList16.png";
                    break;
                case "rating":
                    ret += "Rating16.png";
                    break;
                case "slider":
                    ret += "SliderControl16.png";
                    break;
                case "textarea":
                    ret += "TextBoxControl16.png";
                    break;
                case "textbox":
                    ret += "TextBoxControl16.png";
                    break;
                case "tree":
                    ret += "Tree16.png";
                    break;
                case "file":
                    ret += "File16.png";
                    break;
                case "filepostback":
                    ret += "FileAttachmentControl16.png";
                    break;
                case "imagepostback":
                    ret += "Picture16_02.png";
                    break;
                case "image":
                    ret += "Picture16_02.png";
                    break;
                case "table":
                    ret += "TableControl16.png";
                    break;
                default:
                    ret += "TextBoxControl16.png";
                    break;
            }
            return ret;
        }
        /// <summary>
        /// Returns the icon path for a field data type, with the same "Forms/" prefix and
        /// lower-casing as GetTypedControlImage. "YesNo" gives "Forms/Boolean16.png" and
        /// "Auto-Guid" gives "Forms/AutoGuid16.png". Anything unmatched, including "autoguid"
        /// without the hyphen, falls back to "Forms/Text16.png".
        /// </summary>
        public string GetTypedImage(string fieldDataType)
        {
            string ret = "Forms/";

            switch (fieldDataType.ToLower())
            {
                case "number":
                    ret += "Number16.png";
                    break;
                case "decimal":
                    ret += "Decimal16.png";
                    break;
                case "datetime":
                    ret += "DateTime16.png";
                    break;
                case "file":
                    ret += "File16.png";
                    break;
                case "guid":
                    ret += "Guid16.png";
                    break;
                case "hyperlink":
                    ret += "Hyperlink16.png";
                    break;
                case "image":
                    ret += "InsertImage16.png";
                    break;
                case "memo":
                    ret += "Memo16.png";
                    break;
                case "multivalue":
                    ret += "MultiValue16.png";
                    break;
                case "yesno":
                    ret += "Boolean16.png";
                    break;
                case "text":
                    ret += "Text16.png";
                    break;
                case "autonumber":
                    ret += "AutoNumber16.png";
                    break;
                case "auto-guid":
                    ret += "AutoGuid16.png";
                    break;
                default:
                    ret += "Text16.png";
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Maps a form parameter type name, ignoring case, to a .NET type name. "Integer" and
        /// "Number" both give "System.Int64", and "Float" gives "System.Double". "text" and every
        /// unlisted name give "System.String"; null throws.
        /// </summary>
        public string GetFormParamType(string p)
        {
            string ret = "System.String";
            switch (p.ToLower())
            {
                case "text":
                    ret = "System.String";
                    break;
                case "integer":
                    ret = "System.Int64";
                    break;
                case "datetime":
                    ret = "System.DateTime";
                    break;
                case "boolean":
                    ret = "System.Boolean";
                    break;
                case "float":
                    ret = "System.Double";
                    break;
                case "number":
                    ret = "System.Int64";
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Picks one method of the SmartObject with the given id for a view of the given type and
        /// returns it as "Name|DisplayName|Type", or an empty string when none fits. It first
        /// checks the default methods for a Read method (Read views), then for a Create method
        /// (Create or Edit views), then makes the same two passes over all methods; the first match
        /// wins. For a Read view whose defaults include a Read method "Load" shown as "Load Item",
        /// the result is "Load|Load Item|Read".
        /// </summary>
        public string GetSmartObjectMethods(string SmartObjectId, string ViewType)
        {

            // The using on Connection disposes the connection when the method returns, whether it
            // returns a result or throws.
            SmartObjectClientServer soClient = ServerConnectionClass.GetBaseApi<SmartObjectClientServer>();
            using (soClient.Connection)
            {
                string defaultMethod = "";
                // new Guid throws FormatException on a string that is not a valid GUID, before any
                // lookup is made.
                SmartObject so = soClient.GetSmartObject(new Guid(SmartObjectId));
                if (so != null)
                {
                    DefaultMethodCollection dMethods = so.Default.DefaultMethods;
                    bool found = false;
                    //logic for using smart object default methods
                    if (dMethods.Count > 0)
                    {
                        foreach (DefaultMethod dm in dMethods)
                        {
                            // ViewType is compared with the enum's ToString names, exactly and
                            // case-sensitively, so "read" in lower case never matches and the
                            // method returns an empty string.
                            if (dm.Type == SourceCode.SmartObjects.Client.DefaultsMethodType.Read && ViewType == SourceCode.Forms.Management.ViewType.Read.ToString())
                            {
                                defaultMethod = dm.Method.Name + "|" + dm.Method.Metadata.DisplayName + "|" + dm.Type;
                                found = true;
                                break;
                            }
                        }
                        if (found == false)
                        {
                            foreach (DefaultMethod dm in dMethods)
                            {
                                // Edit views are served by a Create method; this method checks no
                                // separate Edit method type.
                                if (dm.Type == SourceCode.SmartObjects.Client.DefaultsMethodType.Create && (ViewType == SourceCode.Forms.Management.ViewType.Create.ToString() || ViewType == SourceCode.Forms.Management.ViewType.Edit.ToString()))
                                {
                                    defaultMethod = dm.Method.Name + "|" + dm.Method.Metadata.DisplayName + "|" + dm.Type;
                                    found = true;
                                    break;
                                }
                            }
                        }
                    }
                    //logic for using smart object methods as the default method
                    if (found == false)
                    {
                        List<SmartMethodBase> smartMethods = so.AllMethods;
                        if (smartMethods.Count > 0)
                        {
                            foreach (var sm in smartMethods)
                            {
                                if (sm.Type == SourceCode.SmartObjects.Client.MethodType.Read && ViewType == SourceCode.Forms.Management.ViewType.Read.ToString())
                                {
                                    defaultMethod = sm.Name + "|" + sm.Metadata.DisplayName + "|" + sm.Type;
                                    found = true;
                                    break;
                                }
                            }
                            if (found == false)
                            {
                                foreach (var sm in smartMethods)
                                {
                                    if (sm.Type == SourceCode.SmartObjects.Client.MethodType.Create && (ViewType == SourceCode.Forms.Management.ViewType.Create.ToString() || ViewType == SourceCode.Forms.Management.ViewType.Edit.ToString()))
                                    {
                                        defaultMethod = sm.Name + "|" + sm.Metadata.DisplayName + "|" + sm.Type;
                                        found = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }

                // The result is empty when the SmartObject is null, when the view type is not
                // Read, Create or Edit, or when no method of the needed type exists.
                return defaultMethod;
            }
        }

        /// <summary>
        /// Writes the object as JSON with Newtonsoft.Json, leaving out members that are null or
        /// still equal to their type's default. A child node from CreateCategory, for example, is
        /// written without its unset name and without members still at 0 or false, such as
        /// isCategory. Readers of this JSON must therefore treat a missing member as having its
        /// default value.
        /// </summary>
        public string SerializeObject(object obj)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(obj
                                                       , new JsonSerializerSettings
                                                       {
                                                           NullValueHandling = NullValueHandling.Ignore,
                                                           DefaultValueHandling = DefaultValueHandling.Ignore
                                                       });
        }
    }
}
