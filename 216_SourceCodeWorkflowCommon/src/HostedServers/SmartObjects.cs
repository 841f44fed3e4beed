using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Categories.Client;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Management;
using SourceCode.SmartObjects.Authoring.Validation;

namespace SourceCode.Workflow.Common.HostedServers
{
    /// <summary>
    /// Every call creates a new SmartObjectClientServer, SmartObjectManagementServer or Categories
    /// on the Connection held by Common. No server object is kept between calls.
    /// </summary>
    public class SmartObjects : Common
    {
        /// <summary>
        /// Category system under which smartobjects are filed. It is used both to list smartobject
        /// guids and to remove a guid's category entry on delete.
        /// </summary>
        public const string categorySystemName = "SmartObject Categories";
        private const string executedReturnResultXmlRootNode = "ReturnProperties";
        private const string executedReturnResultXmlPropertyNode = "ReturnProperty";

        public SmartObjects()
            : base()
        {
        }

        public SmartObjects(string serverName, int serverPort) : base(serverName, serverPort)
        {
        }

        public SmartObjects(string connectionString)
            : base(connectionString)
        {
        }

        public SmartObjects(BaseAPIConnection connection)
            : base(connection)
        {
        }

        /// <summary>
        /// Check if connection to the smartobject client server is succesful
        /// </summary>
        /// <returns>True if succesful, else, false</returns>
        public bool CanConnectToSmartObjectClientServer()
        {
            // Passes false, so this overload reports failure as false instead of throwing.
            return CanConnectToSmartObjectClientServer(false);
        }

        /// <summary>
        /// Check if connection to the smartobject client server is succesful
        /// </summary>
        public bool CanConnectToSmartObjectClientServer(bool throwError)
        {
            try
            {
                BaseAPIConnection ResolverConnection = this.Connection;
                return CheckIfServerHosted(ResolverConnection, HostedServer.SmartObjectClientServer);
            }
            catch
            {
                // Any failure, including an unreachable server, becomes false unless throwError is
                // true, in which case the original exception is rethrown unchanged.
                if (throwError)
                    throw;
                return false;
            }
        }

        /// <summary>
        /// Check if connection to the SmartObject Management Server is succesful
        /// </summary>
        /// <returns>True if succesful, else, false</returns>
        public bool CanConnectToSmartObjectManagementServer()
        {
            // Passes false, so this overload reports failure as false instead of throwing.
            return CanConnectToSmartObjectManagementServer(false);
        }

        /// <summary>
        /// Check if connection to the SmartObject Management Server is succesful
        /// </summary>
        public bool CanConnectToSmartObjectManagementServer(bool throwError)
        {
            try
            {
                return CheckIfServerHosted(this.Connection, HostedServer.SmartObjectManagementServer);
            }
            catch
            {
                // With throwError, the original exception is rethrown; otherwise every failure
                // reads as "not hosted".
                if (throwError)
                    throw;

                return false;
            }
        }

        /// <summary>
        /// Get a smartobject definition for a smartobject
        /// </summary>
        /// <param name="guid">The guid of the smartobject</param>
        /// <returns>The smartobject definition</returns>
        public SmartObjectDefinition GetSmartObjectDefinition(Guid guid)
        {
            try
            {
                SmartObjectManagementServer smartobjectmanagementserver =
                    new SmartObjectManagementServer { Connection = this.Connection };

                return SmartObjectDefinition.Create(smartobjectmanagementserver.GetSmartObjectDefinition(guid));
            }
            catch (SmartObjectException e)
            {
                // Callers see a plain Exception whose message lists the broker data, not a
                // SmartObjectException, so they must catch Exception.
                throw new Exception(GetSmartObjectExceptionError(e));
            }
        }

        public SmartObjectDefinition[] GetSmartObjectDefinitions(Guid[] guids, bool ignoreSmartObjectErrors)
        {
            // A null or empty guid array returns an empty array without contacting the server.
            if (guids == null || !guids.Any())
                return new SmartObjectDefinition[0];

            SmartObjectDefinition[] sodefs = null;
            SmartObjectManagementServer smartobjectmanagementserver = null;
            try
            {
                smartobjectmanagementserver = new SmartObjectManagementServer();
                smartobjectmanagementserver.Connection = this.Connection;
                // ignoreSmartObjectErrors is passed to the server unchanged, and the returned XML
                // is parsed into definitions.
                string sodefsxml = smartobjectmanagementserver.GetSmartObjectDefinitions(guids, ignoreSmartObjectErrors);
                SmartObjectDefinitionsPublish pub = SmartObjectDefinitionsPublish.Create(sodefsxml);
                return pub.SmartObjects.ToArray();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                smartobjectmanagementserver = null;
            }
        }
   
        public SmartObjectDefinition GetSmartObjectDefinition(Guid guid, bool throwInconsistentException)
        {
            try
            {
                SmartObjectManagementServer smartobjectmanagementserver =
                    new SmartObjectManagementServer { Connection = this.Connection };
                // throwInconsistentException is passed to the server unchanged.
                return SmartObjectDefinition.Create(smartobjectmanagementserver.GetSmartObjectDefinition(throwInconsistentException, guid));
            }
            catch (SmartObjectException e)
            {
                throw new Exception(GetSmartObjectExceptionError(e));
            }
        }

        /// <summary>
        /// Gets the smartobject collection.
        /// </summary>
        /// <param name="guids">The smartobject guids</param>
        /// <returns>A container for holding the smartobject info objects.</returns>
        public SmartObjectInfoCollection GetSmartObjectCollection(Guid[] guids)
        {
            try
            {
                SmartObjectManagementServer smartobjectmanagementserver =
                    new SmartObjectManagementServer { Connection = this.Connection };

                SmartObjectExplorer smartobjectexplorer = smartobjectmanagementserver.GetSmartObjects(guids);

                // A null explorer returns null, not an empty collection, so callers must check for
                // null.
                if (smartobjectexplorer == null)
                {
                    return null;
                }

                return smartobjectexplorer.SmartObjects;
            }
            catch (SmartObjectException e)
            {
                throw new Exception(GetSmartObjectExceptionError(e));
            }
        }

        /// <summary>
        /// Gets the smartobject collection.
        /// </summary>
        /// <param name="names">The smartobject names</param>
        /// <returns>A container for holding the smartobject info objects.</returns>
        public SmartObjectInfoCollection GetSmartObjectCollection(string[] names)
        {
            try
            {
                SmartObjectManagementServer smartobjectmanagementserver = new SmartObjectManagementServer { Connection = this.Connection };
                SmartObjectExplorer smartobjectexplorer = smartobjectmanagementserver.GetSmartObjects(names);

                // As in the guid overload, a null explorer returns null.
                if (smartobjectexplorer == null)
                {
                    return null;
                }

                return smartobjectexplorer.SmartObjects;
            }
            catch (SmartObjectException e)
            {
                throw new Exception(GetSmartObjectExceptionError(e));
            }
        }

        /// <summary>
        /// Gets the smartobject guid based on the name.
        /// </summary>
        /// <param name="name">The smartobject name.</param>
        /// <returns>The smartobject guid.</returns>
        public Guid GetSmartObjectGuid(string name)
        {
            // Both null and "" throw ArgumentNullException.
            if (String.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            SmartObjectClientServer smartobjectclientserver =
                new SmartObjectClientServer { Connection = this.Connection };

            SmartObject smartobject = smartobjectclientserver.GetSmartObject(name);

            // The returned smartobject is dereferenced directly for its Guid.
            return smartobject.Guid;
        }

        public SmartObject GetSmartObject(string name)
        {
            if (String.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            SmartObjectClientServer smartobjectclientserver =
                new SmartObjectClientServer { Connection = this.Connection };

            return smartobjectclientserver.GetSmartObject(name);
        }

        /// <summary>
        /// Gets the smartobject based on guid
        /// </summary>
        /// <param name="guid">The smartobject guid</param>
        /// <returns>The smartobject definition</returns>
        public SmartObject GetSmartObject(Guid guid)
        {
            SmartObjectClientServer smartobjectclientserver =
                new SmartObjectClientServer { Connection = this.Connection };

            return smartobjectclientserver.GetSmartObject(guid);
        }

        /// <summary>
        /// Gets the smartobject based on its xml representation.
        /// </summary>
        /// <param name="instanceXml">The xml of the smartobject.</param>
        /// <returns>The smartobject instance</returns>
        public SmartObject GetSmartObjectFromXml(string instanceXml)
        {
            // Both null and "" throw ArgumentNullException before the server is called.
            if (String.IsNullOrEmpty(instanceXml))
            {
                throw new ArgumentNullException("instanceXml");
            }

            SmartObjectClientServer smartobjectclientserver =
                new SmartObjectClientServer { Connection = this.Connection };

            return smartobjectclientserver.GetSmartObjectInstance(instanceXml);
        }

        /// <summary>
        /// Returns a guid array of all available smartobjects.
        /// </summary>
        /// <returns>Returns an array of smartobject guids</returns>
        public Guid[] GetSmartObjectGuidCollectionForCategory()
        {
            Categories categories = new Categories(this.Connection, categorySystemName);

            using (categories)
            {
                // This instance is only used to find the root category id. The overload opens and
                // disposes its own Categories while this one is still open.
                return GetSmartObjectGuidCollectionForCategory(categories.GetRootCategoryID());
            }
        }

        /// <summary>
        /// Returns a guid array of all applicable smartobjects
        /// </summary>
        /// <param name="categoryId">The category id of the smartobject</param>
        /// <returns>Returns an array of smartobjecct guids</returns>
        public Guid[] GetSmartObjectGuidCollectionForCategory(int categoryId)
        {
            Categories categories = new Categories(this.Connection, categorySystemName);

            using (categories)
            {
                CategoryDataCollection categoryDataCollection = categories.GetCategoryDataCollection(categoryId,
                    CategoryServer.dataType.SmartObject);

                if (categoryDataCollection == null)
                {
                    // A category with no data collection yields an empty array rather than null.
                    return new Guid[0];
                }

                Guid[] results = new Guid[categoryDataCollection.Count];

                for (int i = 0; i < categoryDataCollection.Count; i++)
                {
                    // Each category entry's Data is parsed with new Guid(string). Text that is not
                    // a guid throws FormatException, and the result keeps the category's order.
                    results[i] = new Guid(categoryDataCollection[i].Data);
                }

                return results;
            }
        }

        /// <summary>
        /// Deletes the smartobject.
        /// </summary>
        /// <param name="guid">The smartobject guid.</param>
        public void DeleteSmartObject(Guid guid)
        {
            try
            {
                SmartObjectManagementServer smartobjectmanagementserver =
                    new SmartObjectManagementServer { Connection = this.Connection };

                // The object is deleted before its category entry. If the delete throws, the
                // category entry is left in place.
                smartobjectmanagementserver.DeleteSmartObject(guid, true);

                Categories categories = new Categories(smartobjectmanagementserver.Connection, categorySystemName);

                using (categories)
                {
                    // Category entries are keyed by guid.ToString(), the lower-case hyphenated "D"
                    // form. This is the same text that GetSmartObjectGuidCollectionForCategory
                    // parses back with new Guid(string).
                    categories.DeleteCategoryData(guid.ToString(), CategoryServer.dataType.SmartObject);
                }
            }
            catch (DependancyException e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Sets a property value based on the property value type passed in
        /// </summary>
        /// <param name="propCollection">The property collection.</param>
        /// <param name="propName">Name of the prop.</param>
        /// <param name="propType">Type of the prop.</param>
        /// <param name="propValue">The prop value.</param>
        public void SetPropertyValue(PropertyReferenceCollection propCollection, string propName, string propType, object propValue)
        {
            // Empty values (null, "", or a DateTime on the day of DateTime.MinValue) are never
            // written. The property keeps its previous value, so this method cannot clear a
            // property.
            if (!IsEmptyValueForProperty(propValue))
            {
                // The type name is matched case-insensitively, so "file" and "File" both give
                // PropertyType.File. A name that is not a PropertyType member makes Enum.Parse
                // throw ArgumentException.
                PropertyType type = (PropertyType)Enum.Parse(typeof(PropertyType), propType, true);
                switch (type)
                {
                    case SourceCode.SmartObjects.Client.PropertyType.File:
                        // propName must have the form "Property.Part", for example
                        // "Attachment.FileName", which splits into {"Attachment", "FileName"}.
                        // Without a dot, fileValue[1] throws IndexOutOfRangeException. A part
                        // other than FileName, Content or XML writes nothing.
                        string[] fileValue = propName.Split(new char[] { '.' });
                        SmartFileProperty fileProp = (SmartFileProperty)propCollection[fileValue[0]];
                        switch (fileValue[1])
                        {
                            case "FileName":
                                fileProp.FileName = propValue.ToString();
                                break;
                            case "Content":
                                fileProp.Content = (string)propValue.ToString();
                                break;
                            case "XML":
                                fileProp.Value = propValue.ToString();
                                break;
                        }
                        
                        break;
                    case SourceCode.SmartObjects.Client.PropertyType.Image:
                        string[] imageValue = propName.Split(new char[] { '.' });
                        SmartImageProperty imageProp = (SmartImageProperty)propCollection[imageValue[0]];
                        switch (imageValue[1])
                        {
                            case "FileName":
                                imageProp.FileName = propValue.ToString();
                                break;
                            case "Content":
                                imageProp.Content = (string)propValue.ToString();
                                break;
                            case "XML":
                                imageProp.Value = propValue.ToString();
                                break;
                        }
                        break;
                    case SourceCode.SmartObjects.Client.PropertyType.Hyperlink:
                        // The hyperlink parts are Link and Display. Any other part is ignored, and
                        // as with files the name needs a dot.
                        string[] hyperlinkValue = propName.Split(new char[] { '.' });
                        SmartHyperlinkProperty hyperlinkProp = (SmartHyperlinkProperty)propCollection[hyperlinkValue[0]];
                        switch (hyperlinkValue[1])
                        {
                            case "Link":
                                hyperlinkProp.Link = (string)propValue.ToString();
                                break;
                            case "Display":
                                hyperlinkProp.Display = (string)propValue.ToString();
                                break;
                        }
                        break;
                    default:
                        // The value is written as its ToString() text, so numbers and dates take
                        // the current culture's format.
                        propCollection[propName].Value = propValue.ToString();
                        break;
                }
            }
        }

        /// <summary>
        /// Gets a property value based on the property value type passed in
        /// </summary>
        /// <param name="propCollection">The property collection.</param>
        /// <param name="propName">Name of the prop.</param>
        /// <param name="propType">Type of the prop.</param>
        /// <returns></returns>
        public object GetPropertyValue(PropertyReferenceCollection propCollection, string propName, string propType)
        {
            object returnValue = null;
            PropertyType type = (PropertyType)Enum.Parse(typeof(PropertyType), propType, true);
            switch (type)
            {
                case SourceCode.SmartObjects.Client.PropertyType.File:
                    string[] fileValue = propName.Split(new char[] { '.' });
                    SmartFileProperty fileProp = (SmartFileProperty)propCollection[fileValue[0]];
                    // A name without a part, for example "Attachment", returns FileName. An
                    // unrecognised part returns null.
                    if (fileValue.Length > 1)
                    {
                        switch (fileValue[1])
                        {
                            case "FileName":
                                returnValue = fileProp.FileName;
                                break;
                            case "Content":
                                returnValue = fileProp.Content;
                                break;
                            case "XML":
                                returnValue = fileProp.Value;
                                break;
                        }
                    }
                    else
                    {
                        returnValue = fileProp.FileName;
                    }
                    break;
                case SourceCode.SmartObjects.Client.PropertyType.Image:
                    string[] imageValue = propName.Split(new char[] { '.' });
                    SmartImageProperty imageProp = (SmartImageProperty)propCollection[imageValue[0]];
                    if (imageValue.Length > 1)
                    {
                        switch (imageValue[1])
                        {
                            case "FileName":
                                returnValue = imageProp.FileName;
                                break;
                            case "Content":
                                returnValue = imageProp.Content;
                                break;
                            case "XML":
                                returnValue = imageProp.Value;
                                break;
                        }
                    }
                    else
                    {
                        returnValue = imageProp.FileName;
                    }
                    break;
                case SourceCode.SmartObjects.Client.PropertyType.Hyperlink:
                    string[] hyperlinkValue = propName.Split(new char[] { '.' });
                    SmartHyperlinkProperty hyperlinkProp = (SmartHyperlinkProperty)propCollection[hyperlinkValue[0]];
                    if (hyperlinkValue.Length > 1)
                    {
                        switch (hyperlinkValue[1])
                        {
                            case "Link":
                                returnValue = hyperlinkProp.Link;
                                break;
                            case "Display":
                                returnValue = hyperlinkProp.Display;
                                break;
                        }
                    }
                    else
                    {
                        // A hyperlink name without a part returns Link.
                        returnValue = hyperlinkProp.Link;
                    }
                    break;
                case SourceCode.SmartObjects.Client.PropertyType.DateTime:
                case SourceCode.SmartObjects.Client.PropertyType.Decimal:
                case SourceCode.SmartObjects.Client.PropertyType.Number:
                case SourceCode.SmartObjects.Client.PropertyType.Autonumber:
                case SourceCode.SmartObjects.Client.PropertyType.MultiValue:
                case SourceCode.SmartObjects.Client.PropertyType.Guid:
                    // For these types, an empty value (null, "" or a DateTime on the day of
                    // DateTime.MinValue) returns null. The default branch returns Value unchanged,
                    // including "".
                    if (!IsEmptyValueForProperty(propCollection[propName].Value))
                    {
                        returnValue = propCollection[propName].Value;
                    }
                    break;
                default:
                    returnValue = propCollection[propName].Value;
                    break;
            }
            return returnValue;
        }

        /// <summary>
        /// Gets a property value based on the property value type passed in
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <param name="propCollection">The property collection.</param>
        /// <param name="propName">Name of the prop.</param>
        /// <param name="propType">Type of the prop.</param>
        /// <returns></returns>
        public object GetPropertyValue(SmartObjectReader reader, PropertyReferenceCollection propCollection, string propName, string propType)
        {
            object returnValue = null;
            string[] splittedPropName = propName.Split(new char[] { '.' });
            // Reader columns are looked up by the property's display name, not its system name.
            // For "Attachment.FileName" the property is "Attachment", and the column is named
            // after its display name, or after "Attachment" when no display name is set.
            string propDisplayName = propCollection[splittedPropName[0]].Metadata.DisplayName;

            // Get displayname, if not set just use the name. Note, that this should never happen as we always should have a displayname
            if (string.IsNullOrEmpty(propDisplayName))
            {
                propDisplayName = propCollection[splittedPropName[0]].Name;
            }

            //Just return a empty value, as DBNull is ugly
            if (reader[propDisplayName].GetType().ToString() == "System.DBNull")
            {
                return returnValue;
            }
            PropertyType type = (PropertyType)Enum.Parse(typeof(PropertyType), propType, true);
            switch (type)
            {
                case SourceCode.SmartObjects.Client.PropertyType.File:
                    // Each row is parsed through a Clone() of the collection's property rather
                    // than the property itself. FileName, Content and Value therefore come from
                    // this row's column, not from whatever the collection's property last held.
                    SmartFileProperty fileProp = (SmartFileProperty)propCollection[splittedPropName[0]].Clone();
                    // The column holds the property's full value, the same text returned for the
                    // "XML" part. FileName and Content are read back only after this assignment.
                    fileProp.Value = reader[propDisplayName].ToString();
                    if (splittedPropName.Length > 1)
                    {
                        switch (splittedPropName[1])
                        {
                            case "FileName":
                                returnValue = fileProp.FileName;
                                break;
                            case "Content":
                                returnValue = fileProp.Content;
                                break;
                            case "XML":
                                returnValue = fileProp.Value;
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        returnValue = fileProp.FileName;
                    }
                    break;
                case SourceCode.SmartObjects.Client.PropertyType.Image:
                    SmartImageProperty imageProp = (SmartImageProperty)propCollection[splittedPropName[0]].Clone();
                    imageProp.Value = reader[propDisplayName].ToString();
                    if (splittedPropName.Length > 1)
                    {
                        switch (splittedPropName[1])
                        {
                            case "FileName":
                                returnValue = imageProp.FileName;
                                break;
                            case "Content":
                                returnValue = imageProp.Content;
                                break;
                            case "XML":
                                returnValue = imageProp.Value;
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        returnValue = imageProp.FileName;
                    }
                    break;
                case SourceCode.SmartObjects.Client.PropertyType.Hyperlink:
                    SmartHyperlinkProperty hyperlinkProp = (SmartHyperlinkProperty)propCollection[splittedPropName[0]].Clone();
                    hyperlinkProp.Value = reader[propDisplayName].ToString();
                    if (splittedPropName.Length > 1)
                    {
                        switch (splittedPropName[1])
                        {
                            case "Link":
                                returnValue = hyperlinkProp.Link;
                                break;
                            case "Display":
                                returnValue = hyperlinkProp.Display;
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        returnValue = hyperlinkProp.Link;
                    }
                    break;
                case SourceCode.SmartObjects.Client.PropertyType.DateTime:
                case SourceCode.SmartObjects.Client.PropertyType.Decimal:
                case SourceCode.SmartObjects.Client.PropertyType.Number:
                case SourceCode.SmartObjects.Client.PropertyType.Autonumber:
                case SourceCode.SmartObjects.Client.PropertyType.MultiValue:
                case SourceCode.SmartObjects.Client.PropertyType.Guid:
                    // For these types, an empty column value (null, "" or a date on the day of
                    // DateTime.MinValue) returns null. Anything else is returned as its ToString()
                    // text, not as the typed value.
                    if (!IsEmptyValueForProperty(reader[propDisplayName]))
                    {
                        returnValue = reader[propDisplayName].ToString();
                    }
                    break;
                default:
                    // Other types return the column's text even when it is "", unlike the typed
                    // cases above, which return null for empty.
                    returnValue = reader[propDisplayName].ToString();
                    break;
            }
            return returnValue;
        }

        /// <summary>
        /// Checks if the property value is empty
        /// </summary>
        /// <param name="propValue">The property value.</param>
        /// <returns></returns>
        public bool IsEmptyValueForProperty(object propValue)
        {
            // Null is empty for every property type. Callers use this both to skip writes and to
            // return null on reads.
            if (propValue == null)
            {
                return true;
            }

            // Only null or "" strings are empty. A string of spaces, such as " ", counts as a
            // value.
            if (propValue is string && string.IsNullOrEmpty((string)propValue))
            {
                return true;
            }

            if (propValue is DateTime)
            {
                // Only the date is compared, so DateTime.MinValue plus any time of day also counts
                // as empty. A DateTime one day later does not.
                if (((DateTime)propValue).Date == System.DateTime.MinValue)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Gets the single methods collection.
        /// </summary>
        /// <param name="guid">The smartobject guid.</param>
        /// <returns>The collection of single methods.</returns>
        public SmartMethodCollection GetSingleMethodCollection(Guid guid)
        {
            SmartObjectClientServer smartobjectclientserver =
                new SmartObjectClientServer { Connection = this.Connection };

            return GetSingleMethodCollection(smartobjectclientserver.GetSmartObject(guid));
        }

        /// <summary>
        /// Gets the single methods collection.
        /// </summary>
        /// <param name="smartObject">The smartobject definition.</param>
        /// <returns>The collection of single methods.</returns>
        public SmartMethodCollection GetSingleMethodCollection(SmartObject smartObject)
        {
            // A null smartObject returns null instead of throwing.
            if (smartObject == null)
            {
                return null;
            }
            return smartObject.Methods;
        }

        /// <summary>
        /// Gets the single method based on the method name.
        /// </summary>
        /// <param name="guid">The smartobject guid.</param>
        /// <param name="methodName">The method name.</param>
        /// <returns>The method</returns>
        public SmartMethod GetSingleMethod(Guid guid, string methodName)
        {
            if (string.IsNullOrEmpty(methodName))
            {
                throw new ArgumentNullException("methodName");
            }

            SmartObjectClientServer smartobjectclientserver =
                new SmartObjectClientServer { Connection = this.Connection };

            SmartObject smartObject = smartobjectclientserver.GetSmartObject(guid);
            return GetSingleMethod(smartObject, methodName);
        }

        /// <summary>
        /// Gets the single method based on the method name.
        /// </summary>
        /// <param name="smartObject">The smartobject definition.</param>
        /// <param name="methodName">The method name.</param>
        /// <returns>The method</returns>
        public SmartMethod GetSingleMethod(SmartObject smartObject, string methodName)
        {
            // The method name is checked before smartObject, so an empty name throws even when
            // smartObject is null.
            if (string.IsNullOrEmpty(methodName))
            {
                throw new ArgumentNullException("methodName");
            }
            
            // Unlike the property getters below, a null smartObject throws here instead of
            // returning null.
            if (smartObject == null)
            {
                throw new ArgumentNullException("smartObject");
            }

            return smartObject.Methods[methodName];
        }

        /// <summary>
        /// Executes the single method based on the method supplied.
        /// </summary>
        /// <param name="method">The smartobject method.</param>
        /// <returns>The executed smartobject</returns>
        public SmartObject ExecuteSingleMethod(SmartMethod method)
        {
            // The short overload always throws on an empty result.
            return ExecuteSingleMethod(method, true);
        }

        /// <summary>
        /// Executes the single method based on the method supplied.
        /// </summary>
        /// <param name="method">The smartobject method.</param>
        /// <param name="throwIsEmptyException">If true, Throws an exception if the response is empty.,</param>
        /// <returns>The executed smartobject</returns>
        public SmartObject ExecuteSingleMethod(SmartMethod method, bool throwIsEmptyException)
        {
            try
            {
                // Runs the method on its owning SmartObject. That object's MethodToExecute is set
                // to method.Name.
                return ExecuteSingleMethod(method.SmartObject, method.Name, throwIsEmptyException);
            }
            catch (SmartObjectException e)
            {
                throw new Exception(GetSmartObjectExceptionError(e));
            }
        }

        /// <summary>
        /// Executes a single method based on the smartobject and method name supplied to be done.
        /// </summary>
        /// <param name="smartobject">The smartobject.</param>
        /// <param name="methodtoexecute">The methodtoexecute.</param>
        /// <returns>The executed smartobject</returns>
        public SmartObject ExecuteSingleMethod(SmartObject smartobject, string methodtoexecute)
        {
            if (string.IsNullOrEmpty(methodtoexecute))
            {
                throw new ArgumentNullException("methodtoexecute");
            }

            // This overload throws on an empty result.
            return ExecuteSingleMethod(smartobject, methodtoexecute, true);
        }

        /// <summary>
        /// Executes a single method based on the smartobject and method name supplied to be done.
        /// </summary>
        /// <param name="smartObject">The smartobject.</param>
        /// <param name="methodtoexecute">The methodtoexecute.</param>
        /// <param name="throwIsEmptyException">If true, Throws an exception if the response is empty.</param>
        /// <returns>The executed smartobject</returns>
        public SmartObject ExecuteSingleMethod(SmartObject smartObject, string methodtoexecute, bool throwIsEmptyException)
        {
            if (smartObject == null)
            {
                throw new ArgumentNullException("smartobject");
            }

            if (string.IsNullOrEmpty(methodtoexecute))
            {
                throw new ArgumentNullException("methodtoexecute");
            }

            try
            {
                SmartObjectClientServer smartobjectclientserver =
                    new SmartObjectClientServer { Connection = this.Connection };

                // The server runs whichever method name is set on the object, so this must be
                // assigned before ExecuteScalar. It changes the caller's SmartObject, and a later
                // execute on that same object without a new name runs this method again.
                smartObject.MethodToExecute = methodtoexecute;

                SmartObject returnObject = smartobjectclientserver.ExecuteScalar(smartObject);

                if (throwIsEmptyException)
                {
                    // IsEmpty is read only when throwIsEmptyException is true. With false, an
                    // empty object is returned as is, and the caller must check IsEmpty itself.
                    bool isEmpty = returnObject.IsEmpty;

                    if (isEmpty)
                    {
                        // An empty result from a Create, Update or Delete method is expected and
                        // does not trigger the "SmartObject is empty." exception. For any other
                        // method type, the exception is thrown only when the method also declares
                        // return properties.
                        if (returnObject.Methods[methodtoexecute].Type == MethodType.create
                            || returnObject.Methods[methodtoexecute].Type == MethodType.update
                            || returnObject.Methods[methodtoexecute].Type == MethodType.delete
                        )
                        {
                            isEmpty = false;
                        }

                        // A method without return properties is not expected to return any results
                        if (returnObject.Methods[methodtoexecute].ReturnProperties.Count == 0)
                        {
                            isEmpty = false;
                        }
                    }

                    if (isEmpty)
                    {
                        throw new Exception("SmartObject is empty.");
                    }
                }

                return returnObject;
            }
            catch (SmartObjectException e)
            {
                throw new Exception(GetSmartObjectExceptionError(e));
            }
        }

        /// <summary>
        /// Gets the single method input properties.
        /// </summary>
        /// <param name="guid">The smartobject guid.</param>
        /// <param name="methodName">The method name.</param>
        /// <returns>The method input properties.</returns>
        public PropertyReferenceCollection GetSingleMethodInputProperties(Guid guid, string methodName)
        {
            if (string.IsNullOrEmpty(methodName))
            {
                throw new ArgumentNullException("methodName");
            }

            SmartObjectClientServer smartobjectclientserver =
                new SmartObjectClientServer { Connection = this.Connection };

            return GetSingleMethodInputProperties(smartobjectclientserver.GetSmartObject(guid), methodName);
        }

        /// <summary>
        /// Gets the single method input properties.
        /// </summary>
        /// <param name="smartObject">The smartobject definition</param>
        /// <param name="methodName">The method name.</param>
        /// <returns>The method input properties.</returns>
        public PropertyReferenceCollection GetSingleMethodInputProperties(SmartObject smartObject, string methodName)
        {
            if (string.IsNullOrEmpty(methodName))
            {
                throw new ArgumentNullException("methodName");
            }
            
            // A null smartObject returns null, but an empty method name has already thrown above.
            if (smartObject == null)
            {
                return null;
            }

            return GetSingleMethodInputProperties(smartObject.Methods[methodName]);
        }

        /// <summary>
        /// Gets the single method input properties.
        /// </summary>
        /// <param name="smartMethod">The smartobject method.</param>
        /// <returns>The smartobject method input properties.</returns>
        public PropertyReferenceCollection GetSingleMethodInputProperties(SmartMethod smartMethod)
        {
            if (smartMethod == null)
            {
                return null;
            }
            return smartMethod.InputProperties;
        }

        /// <summary>
        /// Gets the single method return properties.
        /// </summary>
        /// <param name="guid">The smartobject guid</param>
        /// <param name="methodName">Name of the method.</param>
        /// <returns>The smartobject return properties</returns>
        public PropertyReferenceCollection GetSingleMethodReturnProperties(Guid guid, string methodName)
        {
            // methodName is validated only by the overload, after the smartobject has been fetched
            // from the server.
            SmartObjectClientServer smartobjectclientserver =
                new SmartObjectClientServer { Connection = this.Connection };

            return GetSingleMethodReturnProperties(smartobjectclientserver.GetSmartObject(guid), methodName);
        }

        /// <summary>
        /// Gets the single method return properties.
        /// </summary>
        /// <param name="smartObject">The smartobject definition.</param>
        /// <param name="methodName">Name of the method.</param>
        /// <returns>The smartobject return properties</returns>
        public PropertyReferenceCollection GetSingleMethodReturnProperties(SmartObject smartObject, string methodName)
        {
            if (string.IsNullOrEmpty(methodName))
            {
                throw new ArgumentNullException("methodName");
            }

            if (smartObject == null)
            {
                return null;
            }

            return GetSingleMethodReturnProperties(smartObject.Methods[methodName]);
        }

        /// <summary>
        /// Gets the single method return properties.
        /// </summary>
        /// <param name="smartMethod">The smartobject method.</param>
        /// <returns>The smartobject method return properties.</returns>
        public PropertyReferenceCollection GetSingleMethodReturnProperties(SmartMethod smartMethod)
        {
            if (smartMethod == null)
            {
                return null;
            }
            return smartMethod.ReturnProperties;
        }

        /// <summary>
        /// Gets the single method required properties
        /// </summary>
        /// <param name="guid">The smartobject guid</param>
        /// <param name="methodName">Name of the method.</param>
        /// <returns>The single method required properties</returns>
        public PropertyReferenceCollection GetSingleMethodRequiredProperties(Guid guid, string methodName)
        {
            if (string.IsNullOrEmpty(methodName))
            {
                throw new ArgumentNullException("methodName");
            }

            SmartObjectClientServer smartobjectclientserver =
                new SmartObjectClientServer { Connection = this.Connection };

            return GetSingleMethodRequiredProperties(smartobjectclientserver.GetSmartObject(guid), methodName);
        }

        /// <summary>
        /// Gets the single method required properties.
        /// </summary>
        /// <param name="smartObject">The smartobject definition.</param>
        /// <param name="methodName">Name of the method.</param>
        /// <returns>The single method required properties.</returns>
        public PropertyReferenceCollection GetSingleMethodRequiredProperties(SmartObject smartObject, string methodName)
        {
            if (string.IsNullOrEmpty(methodName))
            {
                throw new ArgumentNullException("methodName");
            }

            if (smartObject == null)
            {
                return null;
            }

            return GetSingleMethodRequiredProperties(smartObject.Methods[methodName]);
        }

        /// <summary>
        /// Gets the single method required properties.
        /// </summary>
        /// <param name="smartMethod">The smartobject method.</param>
        /// <returns>The single method required properties.</returns>
        public PropertyReferenceCollection GetSingleMethodRequiredProperties(SmartMethod smartMethod)
        {
            if (smartMethod == null)
            {
                return null;
            }

            return smartMethod.RequiredProperties;
        }

        /// <summary>
        /// Gets the list methods collection.
        /// </summary>
        /// <param name="guid">The smartobject guid.</param>
        /// <returns>The collection of list methods.</returns>
        public SmartListMethodCollection GetListMethodCollection(Guid guid)
        {
            SmartObjectClientServer smartobjectclientserver =
                new SmartObjectClientServer { Connection = this.Connection };

            return GetListMethodCollection(smartobjectclientserver.GetSmartObject(guid));
        }

        /// <summary>
        /// Gets the list methods collection.
        /// </summary>
        /// <param name="smartObject">The smartobject definition.</param>
        /// <returns>The collection of list methods.</returns>
        public SmartListMethodCollection GetListMethodCollection(SmartObject smartObject)
        {
            if (smartObject == null)
            {
                return null;
            }
            return smartObject.ListMethods;
        }

        /// <summary>
        /// Gets the list method based on the method name.
        /// </summary>
        /// <param name="guid">The smartobject guid.</param>
        /// <param name="methodName">The method name.</param>
        /// <returns>The list method</returns>
        public SmartListMethod GetListMethod(Guid guid, string methodName)
        {
            if (string.IsNullOrEmpty(methodName))
            {
                throw new ArgumentNullException("methodName");
            }

            SmartObjectClientServer smartobjectclientserver =
                new SmartObjectClientServer { Connection = this.Connection };

            return GetListMethod(smartobjectclientserver.GetSmartObject(guid), methodName);
        }

        /// <summary>
        /// Gets the list method based on the method name.
        /// </summary>
        /// <param name="smartObject">The smartobject definition.</param>
        /// <param name="methodName">The method name.</param>
        /// <returns>The list method</returns>
        public SmartListMethod GetListMethod(SmartObject smartObject, string methodName)
        {
            if (string.IsNullOrEmpty(methodName))
            {
                throw new ArgumentNullException("methodName");
            }

            // A null smartObject returns null here, whereas GetSingleMethod throws for the same
            // input.
            if (smartObject == null)
            {
                return null;
            }

            return smartObject.ListMethods[methodName];
        }

        /// <summary>
        /// Executes the list method based on the method supplied.
        /// </summary>
        /// <param name="listmethod">The smartobject list method.</param>
        /// <returns>The executed smartobjects</returns>
        public SmartObjectCollection ExecuteListMethod(SmartListMethod listmethod)
        {
            try
            {
                // Runs on the list method's owning SmartObject, whose MethodToExecute becomes
                // listmethod.Name.
                return ExecuteListMethod(listmethod.SmartObject, listmethod.Name);
            }
            catch (SmartObjectException e)
            {
                throw new Exception(GetSmartObjectExceptionError(e));
            }
        }

        /// <summary>
        /// Executes a list method based on the smartobject and method name supplied to be done.
        /// </summary>
        /// <param name="smartObject">The smartobject definition.</param>
        /// <param name="methodtoexecute">The list method name.</param>
        /// <returns>The executed smartobjects</returns>
        public SmartObjectCollection ExecuteListMethod(SmartObject smartObject, string methodtoexecute)
        {
            if (smartObject == null)
            {
                throw new ArgumentNullException("smartObject");
            }

            if (string.IsNullOrEmpty(methodtoexecute))
            {
                throw new ArgumentNullException("methodtoexecute");
            }

            try
            {
                SmartObjectClientServer smartobjectclientserver =
                    new SmartObjectClientServer { Connection = this.Connection };

                // As for single methods, the name must be set before ExecuteList, and it stays on
                // the caller's object.
                smartObject.MethodToExecute = methodtoexecute;
                // Only the object collection is returned. The SmartObjectList returned by
                // ExecuteList is not kept.
                return smartobjectclientserver.ExecuteList(smartObject).SmartObjectsList;
            }
            catch (SmartObjectException e)
            {
                throw new Exception(GetSmartObjectExceptionError(e));
            }
        }

        /// <summary>
        /// Executes a list method based on the smartobject and method name supplied to be done.
        /// </summary>
        /// <param name="smartObject">The smartobject definition.</param>
        /// <param name="methodToExecute">The list method name.</param>
        /// <param name="pageNumber">The page number.</param>
        /// <param name="pageSize">The page size.</param>
        /// <returns>The executed smartobject list</returns>
        public SmartObjectList ExecuteListMethod(SmartObject smartObject, string methodToExecute, int pageNumber, int pageSize)
        {
            if (smartObject == null)
            {
                throw new ArgumentNullException("smartObject");
            }

            if (string.IsNullOrEmpty(methodToExecute))
            {
                throw new ArgumentNullException("methodToExecute");
            }

            try
            {
                SmartObjectClientServer smartobjectclientserver =
                    new SmartObjectClientServer { Connection = this.Connection };

                smartObject.MethodToExecute = methodToExecute;

                // pageNumber and pageSize are passed to the server as given, with no range check
                // here.
                return smartobjectclientserver.ExecuteList(smartObject, pageNumber, pageSize);
            }
            catch (SmartObjectException e)
            {
                throw new Exception(GetSmartObjectExceptionError(e));
            }
        }

        /// <summary>
        /// Executes the list reader method based on the method supplied.
        /// </summary>
        /// <param name="listmethod">The smartobject list method.</param>
        /// <returns>The executed smartobject reader</returns>
        public SmartObjectReader ExecuteListReaderMethod(SmartListMethod listmethod)
        {
            try
            {
                return ExecuteListReaderMethod(listmethod.SmartObject, listmethod.Name);
            }
            catch (SmartObjectException e)
            {
                throw new Exception(GetSmartObjectExceptionError(e));
            }
        }

        /// <summary>
        /// Executes a list reader method based on the smartobject and method name supplied to be done.
        /// </summary>
        /// <param name="smartObject">The smartobject definition.</param>
        /// <param name="methodtoexecute">The list method name.</param>
        /// <returns>The executed smartobject reader</returns>
        public SmartObjectReader ExecuteListReaderMethod(SmartObject smartObject, string methodtoexecute)
        {
            if (smartObject == null)
            {
                throw new ArgumentNullException("smartObject");
            }

            if (string.IsNullOrEmpty(methodtoexecute))
            {
                throw new ArgumentNullException("methodtoexecute");
            }

            try
            {
                SmartObjectClientServer smartobjectclientserver =
                    new SmartObjectClientServer { Connection = this.Connection };

                smartObject.MethodToExecute = methodtoexecute;

                // The reader is returned open; this method does not close it.
                return smartobjectclientserver.ExecuteListReader(smartObject);
            }
            catch (SmartObjectException e)
            {
                throw new Exception(GetSmartObjectExceptionError(e));
            }
        }

        /// <summary>
        /// Executes a list reader method based on the smartobject and method name supplied to be done.
        /// </summary>
        /// <param name="smartObject">The smartobject definition.</param>
        /// <param name="methodToExecute">The list method name.</param>
        /// <param name="pageNumber">The page number.</param>
        /// <param name="pageSize">The page size.</param>
        /// <returns>The executed smartobject reader</returns>
        public SmartObjectReader ExecuteListReaderMethod(SmartObject smartObject, string methodToExecute, int pageNumber, int pageSize)
        {
            if (smartObject == null)
            {
                throw new ArgumentNullException("smartObject");
            }

            if (string.IsNullOrEmpty(methodToExecute))
            {
                throw new ArgumentNullException("methodToExecute");
            }

            try
            {
                SmartObjectClientServer smartobjectclientserver =
                    new SmartObjectClientServer { Connection = this.Connection };

                smartObject.MethodToExecute = methodToExecute;

                // The reader is returned open; paging values are passed through unchecked.
                return smartobjectclientserver.ExecuteListReader(smartObject, pageNumber, pageSize);
            }
            catch (SmartObjectException e)
            {
                throw new Exception(GetSmartObjectExceptionError(e));
            }
        }

        /// <summary>
        /// Gets the number of records the smartobject's list method returns.
        /// </summary>
        /// <param name="smartObject">The smartobject definition.</param>
        /// <returns>The number of records</returns>
        public int ExecuteNumberOfRecords(SmartObject smartObject)
        {
            try
            {
                SmartObjectClientServer smartobjectclientserver =
                    new SmartObjectClientServer { Connection = this.Connection };

                // No method name is set here, so the count is for whichever method the caller last
                // set on smartObject.
                return smartobjectclientserver.GetNumberOfRecords(smartObject);
            }
            catch (SmartObjectException e)
            {
                throw new Exception(GetSmartObjectExceptionError(e));
            }
        }

        /// <summary>
        /// Gets the list method input properties.
        /// </summary>
        /// <param name="guid">The smartobject guid.</param>
        /// <param name="methodName">The list method name.</param>
        /// <returns>The list method input properties.</returns>
        public PropertyReferenceCollection GetListMethodInputProperties(Guid guid, string methodName)
        {
            if (string.IsNullOrEmpty(methodName))
            {
                throw new ArgumentNullException("methodName");
            }

            SmartObjectClientServer smartobjectclientserver =
                new SmartObjectClientServer { Connection = this.Connection };

            return GetListMethodInputProperties(smartobjectclientserver.GetSmartObject(guid), methodName);
        }

        /// <summary>
        /// Gets the list method input properties.
        /// </summary>
        /// <param name="smartObject">The smartobject definition.</param>
        /// <param name="methodName">The list method name.</param>
        /// <returns>The list method input properties.</returns>
        public PropertyReferenceCollection GetListMethodInputProperties(SmartObject smartObject, string methodName)
        {
            if (string.IsNullOrEmpty(methodName))
            {
                throw new ArgumentNullException("methodName");
            }

            if (smartObject == null)
            {
                return null;
            }

            return GetListMethodInputProperties(smartObject.ListMethods[methodName]);
        }

        /// <summary>
        /// Gets the list method input properties.
        /// </summary>
        /// <param name="smartListMethod">The smartobject list method.</param>
        /// <returns>The list method input properties.</returns>
        public PropertyReferenceCollection GetListMethodInputProperties(SmartListMethod smartListMethod)
        {
            if (smartListMethod == null)
            {
                return null;
            }
            return smartListMethod.InputProperties;
        }

        /// <summary>
        /// Gets the list method return properties.
        /// </summary>
        /// <param name="guid">The smartobject guid.</param>
        /// <param name="methodName">The list method name.</param>
        /// <returns>The list method return properties.</returns>
        public PropertyReferenceCollection GetListMethodReturnProperties(Guid guid, string methodName)
        {
            if (string.IsNullOrEmpty(methodName))
            {
                throw new ArgumentNullException("methodName");
            }

            SmartObjectClientServer smartobjectclientserver =
                new SmartObjectClientServer { Connection = this.Connection };

            return GetListMethodReturnProperties(smartobjectclientserver.GetSmartObject(guid), methodName);
        }

        /// <summary>
        /// Gets the list method return properties.
        /// </summary>
        /// <param name="smartObject">The smartobject definition.</param>
        /// <param name="methodName">The list method name.</param>
        public PropertyReferenceCollection GetListMethodReturnProperties(SmartObject smartObject, string methodName)
        {
            if (string.IsNullOrEmpty(methodName))
            {
                throw new ArgumentNullException("methodName");
            }

            if (smartObject == null)
            {
                return null;
            }

            return GetListMethodReturnProperties(smartObject.ListMethods[methodName]);
        }

        /// <summary>
        /// Gets the list method return properties.
        /// </summary>
        /// <param name="smartListMethod">The smartobject list method.</param>
        /// <returns>The list method return properties.</returns>
        public PropertyReferenceCollection GetListMethodReturnProperties(SmartListMethod smartListMethod)
        {
            if (smartListMethod == null)
            {
                return null;
            }
            return smartListMethod.ReturnProperties;
        }

        /// <summary>
        /// Gets the list method required properties.
        /// </summary>
        /// <param name="guid">The smartobject guid.</param>
        /// <param name="methodName">The single method name.</param>
        /// <returns>The smartobject required properties.</returns>
        public PropertyReferenceCollection GetListMethodRequiredProperties(Guid guid, string methodName)
        {
            if (string.IsNullOrEmpty(methodName))
            {
                throw new ArgumentNullException("methodName");
            }

            SmartObjectClientServer smartobjectclientserver =
                new SmartObjectClientServer { Connection = this.Connection };

            return GetListMethodRequiredProperties(smartobjectclientserver.GetSmartObject(guid), methodName);
        }

        /// <summary>
        /// Gets the list method required properties.
        /// </summary>
        /// <param name="smartObject">The smartobject definition.</param>
        /// <param name="methodName">The single list method name.</param>
        /// <returns>The smartobject required properties.</returns>
        public PropertyReferenceCollection GetListMethodRequiredProperties(SmartObject smartObject, string methodName)
        {
            if (string.IsNullOrEmpty(methodName))
            {
                throw new ArgumentNullException("methodName");
            }

            if (smartObject == null)
            {
                return null;
            }

            return GetListMethodRequiredProperties(smartObject.ListMethods[methodName]);
        }

        /// <summary>
        /// Gets the list method required properties.
        /// </summary>
        /// <param name="smartListMethod">The smartobject list method.</param>
        /// <returns>The smartobject required properties.</returns>
        public PropertyReferenceCollection GetListMethodRequiredProperties(SmartListMethod smartListMethod)
        {
            if (smartListMethod == null)
            {
                return null;
            }

            return smartListMethod.RequiredProperties;
        }

        /// <summary>
        /// Gets the error description of the smartobject exceptions.
        /// </summary>
        /// <param name="ex">The smartobject exception.</param>
        /// <returns>The smartobject exception error.</returns>
        private string GetSmartObjectExceptionError(SmartObjectException ex)
        {
            string error = "";
            // Each broker entry adds one line such as "Message: m; ServiceName: s; ServiceGuid: g;
            // InnerExceptionMessage: i; " followed by "\n". No broker entries give "".
            foreach (SmartObjectExceptionData soed in ex.BrokerData)
            {
                error += "Message: " + soed.Message.ToString() + "; ";
                error += "ServiceName: " + soed.ServiceName.ToString() + "; ";
                error += "ServiceGuid: " + soed.ServiceGuid.ToString() + "; ";
                error += "InnerExceptionMessage: " + soed.InnerExceptionMessage.ToString() + "; ";
                error += "\n";
            }
            return error;
        }

        /// <summary>
        /// Via reflection, call the mySmartObject.IsEmpty
        /// </summary>
        /// <param name="smartobject">The smartobject.</param>
        /// <returns>Weather the smartobject is empty.</returns>
        private bool GetIsEmptyViaReflection(SmartObject smartobject)
        {
            // The property is looked up on the runtime type. GetGetMethod() returns only a public
            // getter, and a missing property or getter yields false.
            System.Reflection.PropertyInfo p = smartobject.GetType().GetProperty("IsEmpty");
            if (p != null)
            {
                System.Reflection.MethodInfo m = p.GetGetMethod();
                if (m != null)
                {
                    return (bool)m.Invoke(smartobject, null);
                }
            }

            return false;
        }

        /// <summary>
        /// Converts the container collection of smartobject info to a usable ArrayList of a specified container.
        /// </summary>
        /// <param name="smartobjectinfocollection">The container of objects of smartobject info.</param>
        /// <returns>An arraylist of smartobject info objects.</returns>
        public List<SmartObjectInfo> Sort(SmartObjectInfoCollection smartobjectinfocollection)
        {
            // The items are copied into a new list, so the source collection's order is left
            // unchanged. List.Sort is unstable, so items with equal display names may come out in
            // any order.
            List<SmartObjectInfo> list = new List<SmartObjectInfo>();

            foreach (SmartObjectInfo smartobjectinfo in smartobjectinfocollection)
            {
                list.Add(smartobjectinfo);
            }

            list.Sort(new Comparison<SmartObjectInfo>(CompareCollectionByDisplayName));

            return list;
        }

        /// <summary>
        /// Converts the container collection of smartobject info to a usable ArrayList of a specified container.
        /// </summary>
        /// <param name="smartobjectcollection">The container of objects of smartobject info.</param>
        /// <returns>An arraylist of smartobject info objects.</returns>
        public List<SmartObject> Sort(SmartObjectCollection smartobjectcollection)
        {
            List<SmartObject> list = new List<SmartObject>();

            foreach (SmartObject so in smartobjectcollection)
            {
                list.Add(so);
            }

            list.Sort(new Comparison<SmartObject>(CompareCollectionByDisplayName));

            return list;
        }

        /// <summary>
        /// Converts the container collection of smartobject info to a usable ArrayList of a specified container.
        /// </summary>
        /// <param name="smartmethodcollection">The container of objects of smartobject info.</param>
        /// <returns>An arraylist of smartobject info objects.</returns>
        public List<SmartMethod> Sort(SmartMethodCollection smartmethodcollection)
        {
            List<SmartMethod> list = new List<SmartMethod>();

            foreach (SmartMethod sm in smartmethodcollection)
            {
                list.Add(sm);
            }

            list.Sort(new Comparison<SmartMethod>(CompareCollectionByDisplayName));

            return list;
        }

        /// <summary>
        /// Converts the container collection of smartobject info to a usable ArrayList of a specified container.
        /// </summary>
        /// <param name="smartlistmethodcollection">The container of objects of smartobject info.</param>
        /// <returns>An arraylist of smartobject info objects.</returns>
        public List<SmartListMethod> Sort(SmartListMethodCollection smartlistmethodcollection)
        {
            List<SmartListMethod> list = new List<SmartListMethod>();

            foreach (SmartListMethod slm in smartlistmethodcollection)
            {
                list.Add(slm);
            }

            list.Sort(new Comparison<SmartListMethod>(CompareCollectionByDisplayName));

            return list;
        }

        /// <summary>
        /// Converts the container collection of smartobject info to a usable ArrayList of a specified container.
        /// </summary>
        /// <param name="propertyreferencecollection">The container of objects of smartobject info.</param>
        /// <returns>An arraylist of smartobject info objects.</returns>
        public List<SmartProperty> Sort(PropertyReferenceCollection propertyreferencecollection)
        {
            List<SmartProperty> list = new List<SmartProperty>();

            foreach (SmartProperty sp in propertyreferencecollection)
            {
                list.Add(sp);
            }

            list.Sort(new Comparison<SmartProperty>(CompareCollectionByDisplayName));

            return list;
        }

        /// <summary>
        /// Sorts 
        /// </summary>
        /// <param name="obj1">The first object</param>
        /// <param name="obj2">The second object</param>
        /// <returns></returns>
        private int CompareCollectionByDisplayName(object obj1, object obj2)
        {
            // Nulls sort before all other items, and two nulls compare equal.
            if (obj1 == null)
            {
                if (obj2 == null)
                    return 0;
                return -1;
            }

            if (obj2 == null)
                return 1;

            // obj2 is cast to obj1's type, so both arguments must be the same type, as every Sort
            // overload supplies.
            if (obj1.GetType().Equals(typeof(SmartObjectInfo)))
            {
                // The comparison ignores case in the current culture, so "alpha" and "Alpha"
                // compare equal.
                return String.Compare((obj1 as SmartObjectInfo).Metadata.DisplayName, (obj2 as SmartObjectInfo).Metadata.DisplayName, true);
            }
            else if (obj1.GetType().Equals(typeof(SmartMethod)))
            {
                return String.Compare((obj1 as SmartMethod).Metadata.DisplayName, (obj2 as SmartMethod).Metadata.DisplayName, true);
            }
            else if (obj1.GetType().Equals(typeof(SmartListMethod)))
            {
                return String.Compare((obj1 as SmartListMethod).Metadata.DisplayName, (obj2 as SmartListMethod).Metadata.DisplayName, true);
            }
            else if (obj1 is SmartProperty)
            {
                return String.Compare((obj1 as SmartProperty).Metadata.DisplayName, (obj2 as SmartProperty).Metadata.DisplayName, true);
            }
            else if (obj1.GetType().Equals(typeof(SmartObject)))
            {
                return String.Compare((obj1 as SmartObject).Metadata.DisplayName, (obj2 as SmartObject).Metadata.DisplayName, true);
            }
            return 1;
        }
    }
}
