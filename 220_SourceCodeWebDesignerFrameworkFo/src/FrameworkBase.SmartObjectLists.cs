/*
 * Builds XML strings that describe SmartObjects for a designer: a category tree of objects that
 * have methods, the list of objects saved for a scope, and full method and property details for
 * chosen objects. Each method reads metadata from a SmartObject server opened with
 * ConnectionString and combines it with rows from SQL stored procedures keyed by Scope. The two
 * sources are matched on the text form of each object's Guid. Failures are not thrown to the
 * caller: each method returns an Error XML string instead, and a finally block closes any server
 * connection that is still open.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Xsl;
using System.Web;
using System.Data;
using System.Data.SqlClient;
using SourceCode.SmartObjects;
using SourceCode.SmartObjects.Management;
using SourceCode.Categories.Client;
using System.Xml.Linq;
using SourceCode.Workflow.Management;
using SourceCode.Workflow.Client;
using SourceCode.WebDesigner.Utils;

namespace SourceCode.WebDesigner.FrameworkForms
{
    public partial class FrameworkBase : IFramework
    {
        #region IFramework Members

        /// <summary>
        /// Returns a Categories tree with one Category per direct child of the root category. Each
        /// holds SmartObject elements (Guid, Name and DisplayName attributes) for linked objects
        /// that have at least one method, plus whatever GetAllChildCategories adds. Objects the SQL
        /// procedure returns for Scope get Checked="true".
        /// </summary>
        public virtual string GetAllSmartObjects(string ConnectionString, string SqlConnectionString, string Scope)
        {
            string strResult = "";
            SmartObjectManagementServer so = null;
            SmartObjectExplorer soExplorer = null;
            SmartObjectExplorer soExplorerException = null;
            CategoryServer csServer = null;
            CategoryManager cm = null;
            try
            {
                // Both connections are opened before the using blocks. If the second Open throws,
                // the first stays open until the finally block closes it.
                csServer = new CategoryServer();
                csServer.CreateConnection();
                csServer.Connection.Open(ConnectionString);

                so = new SmartObjectManagementServer();
                so.CreateConnection();
                so.Connection.Open(ConnectionString);

                XElement elRootElement = new XElement("Categories");
                XAttribute atRootName = new XAttribute("Name", Resources.TopCategory);
                elRootElement.Add(atRootName);

                // The nested using blocks dispose both connections once the tree is built. The
                // finally block still covers exceptions raised before or inside them.
                using (csServer.Connection)
                {
                    using (so.Connection)
                    {
                        // The main catalogue is fetched with metadata so that DisplayName can be
                        // read further down.
                        soExplorer = so.GetSmartObjects(new SmartObjectInfoType[] { SmartObjectInfoType.IncludeMetadata }, false, true);

                        // Resources.ExceptionGuids is a '|'-separated list of GUID texts, and
                        // those objects are fetched by id into a second explorer that gets the
                        // same treatment. A segment that is not valid GUID text throws
                        // FormatException, and the method returns Error XML.
                        Guid[] desiredGuids = Array.ConvertAll<string, Guid>(Resources.ExceptionGuids.Split('|'), stringID => new Guid(stringID));
                        soExplorerException = so.GetSmartObjects(desiredGuids);

                        cm = csServer.GetCategoryManager(1, true);

                        // Only the root's direct children become top-level Category elements.
                        // Deeper levels are left to GetAllChildCategories.
                        int topCategoryID = cm.RootCategory.Id;

                        foreach (Category cat in cm.Categories.GetCategoryById(topCategoryID).GetChildCategories())
                        {
                            XElement elCategory = new XElement("Category");
                            XAttribute atCategoryName = new XAttribute("Name", cat.Name);

                            elCategory.Add(atCategoryName);

                            // Collects the ids of objects attached to this category. Category data
                            // of any other type, or data that GuidTryParse rejects, is skipped.
                            List<Guid> soIDs = new List<Guid>();

                            foreach (CategoryData catData in cat.DataList)
                            {
                                Guid objGuid;

                                if (catData.DataType == CategoryServer.dataType.ObjectGuid && GuidTryParse(catData.Data, out objGuid))
                                {
                                    soIDs.Add(objGuid);
                                }
                            }

                            // A category with no linked ids skips both scans but still goes
                            // through GetAllChildCategories below.
                            if (soIDs.Count > 0)
                            {
                                // The whole catalogue is scanned once for every category, so the
                                // cost grows with categories times objects.
                                foreach (SmartObjectInfo obj in soExplorer.SmartObjects)
                                {
                                    if (soIDs.Contains(obj.Guid))
                                    {
                                        // Objects without any method are left out of the tree.
                                        if (obj.Methods.Count > 0)
                                        {
                                            // At this point elCategory holds only SmartObject
                                            // children, so this check keeps one object from being
                                            // listed twice in the same category. That matters when
                                            // the second scan meets an object the first scan
                                            // already added.
                                            if (elCategory.Descendants().Where(x => x.Name == "SmartObject" && x.Attribute("Guid").Value == obj.Guid.ToString()).SingleOrDefault() == null)
                                            {
                                                XElement elSmartObject = new XElement("SmartObject");
                                                XAttribute atID = new XAttribute("Guid", obj.Guid.ToString());
                                                elSmartObject.Add(atID);
                                                XAttribute atName = new XAttribute("Name", obj.Name);
                                                elSmartObject.Add(atName);
                                                XAttribute atDisplayName = new XAttribute("DisplayName", obj.Metadata.DisplayName);
                                                elSmartObject.Add(atDisplayName);

                                                elCategory.Add(elSmartObject);
                                            }
                                        }
                                    }
                                }

                                // The exception-list objects go through the same filters. An
                                // object present in both explorers is kept once, because of the
                                // duplicate check.
                                foreach (SmartObjectInfo obj in soExplorerException.SmartObjects)
                                {
                                    if (soIDs.Contains(obj.Guid))
                                    {
                                        if (obj.Methods.Count > 0)
                                        {
                                            if (elCategory.Descendants().Where(x => x.Name == "SmartObject" && x.Attribute("Guid").Value == obj.Guid.ToString()).SingleOrDefault() == null)
                                            {
                                                XElement elSmartObject = new XElement("SmartObject");
                                                XAttribute atID = new XAttribute("Guid", obj.Guid.ToString());
                                                elSmartObject.Add(atID);
                                                XAttribute atName = new XAttribute("Name", obj.Name);
                                                elSmartObject.Add(atName);
                                                XAttribute atDisplayName = new XAttribute("DisplayName", obj.Metadata.DisplayName);
                                                elSmartObject.Add(atDisplayName);

                                                elCategory.Add(elSmartObject);
                                            }
                                        }
                                    }
                                }
                            }

                            // Called once per explorer so that both the main catalogue and the
                            // exception list feed the descendant categories.
                            GetAllChildCategories(elCategory, cm, cat.Id, so, soExplorer);
                            GetAllChildCategories(elCategory, cm, cat.Id, so, soExplorerException);

                            // A category is empty when it has no qualifying objects and
                            // GetAllChildCategories added nothing. Such categories are left out of
                            // the result.
                            if (elCategory.Elements().Count() == 0)
                            {
                                continue;
                            }
                            else
                            {
                                elRootElement.Add(elCategory);
                            }
                        }
                    }
                }

                // The SQL pass runs after the tree is complete because it only marks elements that
                // already exist. Saved ids with no element in the tree change nothing.
                using (SqlConnection Connection = new SqlConnection(SqlConnectionString))
                {
                    using (SqlCommand Command = new SqlCommand("[Designer].[ProcessGetSmartObjects]", Connection))
                    {
                        Command.CommandType = CommandType.StoredProcedure;
                        Command.Parameters.AddWithValue("@Scope", Scope);

                        Connection.Open();

                        using (SqlDataReader DTReader = Command.ExecuteReader())
                        {
                            while (DTReader.Read())
                            {
                                // Matches saved rows against SmartObject elements anywhere under
                                // the tree, by the Guid attribute's string form. Every match is
                                // marked, because the per-category duplicate check does not rule
                                // out the same object appearing in different categories.
                                foreach (XElement elObject in elRootElement.Descendants().Where(x => x.Name == "SmartObject" && x.Attribute("Guid").Value == DTReader["SmartObjectId"].ToString()))
                                {
                                    // XElement.Add throws if the attribute already exists, so an
                                    // element matched by more than one row has its existing
                                    // attribute overwritten instead.
                                    if (elObject.Attribute("Checked") == null)
                                    {
                                        XAttribute atIsChecked = new XAttribute("Checked", "true");

                                        elObject.Add(atIsChecked);
                                    }
                                    else
                                    {
                                        elObject.Attribute("Checked").Value = "true";
                                    }
                                }
                            }
                        }
                    }
                }

                // XElement.ToString writes no XML declaration, so callers receive just the
                // Categories element.
                strResult = elRootElement.ToString();

                elRootElement = null;
            }
            catch (System.Net.Sockets.SocketException ex)
            {
                // Only socket error code 10061 gets the fixed message from Resources inside an
                // Error element. Every other socket error goes through BuildErrorFromException,
                // like any other exception.
                if (ex.ErrorCode == 10061)
                {
                    XmlDocument xDocError = new XmlDocument();
                    xDocError.LoadXml("<Error></Error>");
                    xDocError.SelectSingleNode("/Error").InnerText = Resources.K2Server;
                    strResult = xDocError.OuterXml;
                }
                else
                {
                    strResult = WebDesigner.Utils.GeneralUtils.BuildErrorFromException(ex);
                }
            }
            catch (Exception ex)
            {
                strResult = WebDesigner.Utils.GeneralUtils.BuildErrorFromException(ex);
            }
            finally
            {
                // Close is called only while IsConnected reports an open connection. This covers
                // exits before or during the using blocks.
                if (so != null)
                {
                    if (so.Connection != null && so.Connection.IsConnected)
                    {
                        so.Connection.Close();
                    }
                    so = null;
                }

                soExplorer = null;
                soExplorerException = null;

                if (csServer != null)
                {
                    if (csServer.Connection != null && csServer.Connection.IsConnected)
                    {
                        csServer.Connection.Close();
                    }
                    csServer = null;
                }

                cm = null;
            }

            return strResult;
        }

        /// <summary>
        /// Returns a SmartObjects list of the objects saved for Scope: Guid and Count come from
        /// SQL, and Name and DisplayName come from the server. Saved ids the server does not return
        /// are dropped from the result, and ProcessSaveSmartObjectMethod is run with Scope and that
        /// id.
        /// </summary>
        public virtual string GetSmartObjectAllSaved(string ConnectionString, string SqlConnectionString, string Scope)
        {
            string strResult = "";
            SourceCode.SmartObjects.Client.SmartObjectClientServer cs = null;

            try
            {
                cs = new SourceCode.SmartObjects.Client.SmartObjectClientServer();
                cs.CreateConnection();
                // The server connection is opened even when SQL returns no rows. In that case the
                // using block below is never entered and the finally block closes the connection.
                cs.Connection.Open(ConnectionString);

                XElement elWholeBody = new XElement("SmartObjects");

                using (SqlConnection con = new SqlConnection(SqlConnectionString))
                {
                    using (SqlCommand cmdSelect = new SqlCommand("[Designer].[ProcessGetSmartObjectsSaved]", con))
                    {
                        cmdSelect.CommandType = CommandType.StoredProcedure;
                        cmdSelect.Parameters.AddWithValue("@Scope", Scope);
                        con.Open();

                        // Holds each saved id as SQL text. Entries are removed as the server
                        // returns them, so whatever remains afterwards are ids the server did not
                        // return.
                        ArrayList guidsList = new ArrayList();

                        using (SqlDataReader dr = cmdSelect.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                XElement elSmartObject = new XElement("SmartObject");

                                XElement elGuid = new XElement("Guid");
                                // Guid and Count stay as raw SQL text. Name and DisplayName are
                                // added later, and only if the server returns the object.
                                elGuid.Value = dr["SmartObjectId"].ToString();
                                elSmartObject.Add(elGuid);

                                XElement elCount = new XElement("Count");
                                elCount.Value = dr["MethodCount"].ToString();
                                elSmartObject.Add(elCount);

                                elWholeBody.Add(elSmartObject);

                                guidsList.Add(dr["SmartObjectId"].ToString());
                            }
                        }

                        // Conversion happens after the reader is closed. Id text that is not a
                        // valid GUID throws FormatException, and the result becomes Error XML.
                        Guid[] desiredGuids = Array.ConvertAll<Object, Guid>(guidsList.ToArray(), stringID => new Guid(stringID.ToString()));

                        // With no saved rows the server is not queried, and the result is an empty
                        // SmartObjects element.
                        if (desiredGuids.Length > 0)
                        {
                            using (cs.Connection)
                            {
                                SourceCode.SmartObjects.Client.SmartObject[] sos = cs.GetSmartObjects(desiredGuids);

                                for (int i = 0; i < sos.Length; i++)
                                {
                                    SourceCode.SmartObjects.Client.SmartObject tmpObj = sos[i];
                                    // Matching is exact string equality with Guid.ToString(),
                                    // which gives lower-case hyphenated text, so ids stored in
                                    // another text form find no element. Two rows with the same id
                                    // make SingleOrDefault throw, which ends in Error XML.
                                    XElement elTmp = (from tmp in elWholeBody.Elements("SmartObject")
                                                      where tmp.Element("Guid").Value == tmpObj.Guid.ToString()
                                                      select tmp).SingleOrDefault();

                                    if (elTmp != null)
                                    {
                                        XElement elTmpName = new XElement("Name");
                                        elTmpName.Value = tmpObj.Name;
                                        elTmp.Add(elTmpName);

                                        XElement elTmpDisplayName = new XElement("DisplayName");
                                        elTmpDisplayName.Value = tmpObj.Metadata.DisplayName;
                                        elTmp.Add(elTmpDisplayName);

                                    }
                                    // ArrayList.Remove drops only the first equal entry and does
                                    // nothing when none matches. Example: saved A, B and C, with
                                    // the server returning A and C, leaves [B].
                                    guidsList.Remove(tmpObj.Guid.ToString());
                                }

                                // Every id left over loses its element and triggers the procedure
                                // below. With [B] from the example, B's element is removed and the
                                // procedure runs once.
                                for (int i = 0; i < guidsList.Count; i++)
                                {
                                    XElement elTmp = (from tmp in elWholeBody.Elements("SmartObject")
                                                      where tmp.Element("Guid").Value == guidsList[i].ToString()
                                                      select tmp).SingleOrDefault();

                                    if (elTmp != null)
                                    {

                                        elTmp.Remove();

                                        // The rethrow hands a failure to the outer catch. The
                                        // result then becomes Error XML, and nothing built so far
                                        // is returned.
                                        try
                                        {
                                            // Reuses the first command and connection, which are
                                            // free now that the reader is closed. CommandType is
                                            // still StoredProcedure, and the parameters are
                                            // cleared so that only Scope and SmartObjectId are
                                            // sent.
                                            cmdSelect.CommandText = "ProcessSaveSmartObjectMethod";
                                            cmdSelect.Parameters.Clear();
                                            cmdSelect.Parameters.AddWithValue("@Scope", Scope);
                                            cmdSelect.Parameters.AddWithValue("@SmartObjectId", guidsList[i].ToString());
                                            cmdSelect.ExecuteNonQuery();
                                        }
                                        catch
                                        {
                                            throw;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                strResult = elWholeBody.ToString();

                elWholeBody = null;
            }
            catch (System.Net.Sockets.SocketException ex)
            {
                if (ex.ErrorCode == 10061)
                {
                    XmlDocument xDocError = new XmlDocument();
                    xDocError.LoadXml("<Error></Error>");
                    xDocError.SelectSingleNode("/Error").InnerText = Resources.K2Server;
                    strResult = xDocError.OuterXml;
                }
                else
                {
                    strResult = WebDesigner.Utils.GeneralUtils.BuildErrorFromException(ex);
                }
            }
            catch (Exception ex)
            {
                strResult = WebDesigner.Utils.GeneralUtils.BuildErrorFromException(ex);
            }
            finally
            {
                // Closes the server connection only if it is still open. That is the case when no
                // rows were saved or a failure came before the using block ended.
                if (cs != null)
                {
                    if (cs.Connection != null && cs.Connection.IsConnected)
                    {
                        cs.Connection.Close();
                    }
                    cs = null;
                }
            }

            return strResult;
        }

        /// <summary>
        /// Returns full descriptions of the objects whose ids appear in SmartObjectGuids: names,
        /// description, Guid, IsList, and every method with its inputs and returns. SQL rows for
        /// Scope then mark saved methods as Checked, with a custom display name and group, and add
        /// DefaultValue and Exposed to saved properties.
        /// </summary>
        public virtual string GetSmartObjectByGuids(string ConnectionString, string SqlConnectionString, string SmartObjectGuids, string Scope)
        {
            string strResult = "";
            SourceCode.SmartObjects.Client.SmartObjectClientServer cs = null;

            try
            {
                cs = new SourceCode.SmartObjects.Client.SmartObjectClientServer();
                cs.CreateConnection();
                cs.Connection.Open(ConnectionString);

                XElement elWholeBody = new XElement("SmartObjects");

                // Ids are separated by ';'; for example, "g1;g2" yields two Guids. Each segment
                // must be valid GUID text, otherwise FormatException leads to an Error result.
                Guid[] desiredGuids = Array.ConvertAll<string, Guid>(SmartObjectGuids.Split(';'), stringID => new Guid(stringID));

                using (cs.Connection)
                {
                    foreach (SourceCode.SmartObjects.Client.SmartObject so in cs.GetSmartObjects(desiredGuids))
                    {
                        // Null entries in the returned array are skipped and produce no element.
                        if (so != null)
                        {
                            XElement elSmartObject = new XElement("SmartObject");

                            XElement elName = new XElement("Name");
                            elName.Value = so.Name;
                            elSmartObject.Add(elName);

                            XElement elDisplayName = new XElement("DisplayName");
                            elDisplayName.Value = so.Metadata.DisplayName;
                            elSmartObject.Add(elDisplayName);

                            XElement elDescription = new XElement("Description");
                            elDescription.Value = so.Metadata.Description;
                            elSmartObject.Add(elDescription);

                            XElement elGuid = new XElement("Guid");
                            elGuid.Value = so.Guid.ToString();
                            elSmartObject.Add(elGuid);

                            XElement elIsList = new XElement("IsList");
                            // bool.ToString gives "True" or "False", capitalised unlike the "true"
                            // and "false" written for Required and Exposed.
                            elIsList.Value = so.IsListSmartObject.ToString();
                            elSmartObject.Add(elIsList);

                            XElement elMethods = new XElement("Methods");

                            // Every method in AllMethods becomes one Method element, in list
                            // order.
                            List<SourceCode.SmartObjects.Client.SmartMethodBase> methodList = so.AllMethods;

                            for (int j = 0; j < methodList.Count; j++)
                            {
                                XElement elMethod = new XElement("Method");

                                XElement elMethodName = new XElement("Name");
                                elMethodName.Value = methodList[j].Name;
                                elMethod.Add(elMethodName);

                                XElement elMethodDisplayName = new XElement("DisplayName");
                                elMethodDisplayName.Value = methodList[j].Metadata.DisplayName;
                                elMethod.Add(elMethodDisplayName);

                                XElement elMethodDescription = new XElement("Description");
                                elMethodDescription.Value = methodList[j].Metadata.Description;
                                elMethod.Add(elMethodDescription);

                                XElement elMethodType = new XElement("Type");
                                elMethodType.Value = methodList[j].Type.ToString();
                                elMethod.Add(elMethodType);

                                // The method is attached to Methods before its Inputs and Returns
                                // exist. XElement keeps the reference, so children added later
                                // still appear in the output.
                                elMethods.Add(elMethod);

                                XElement elInputs = new XElement("Inputs");

                                SourceCode.SmartObjects.Client.PropertyReferenceCollection requiredProperties = methodList[j].RequiredProperties;
                                SourceCode.SmartObjects.Client.PropertyReferenceCollection inputProperties = methodList[j].InputProperties;

                                for (int i = 0; i < inputProperties.Count; i++)
                                {
                                    XElement elInput = new XElement("Input");

                                    XElement elInputName = new XElement("Name");
                                    elInputName.Value = inputProperties[i].Name;
                                    elInput.Add(elInputName);

                                    XElement elInputType = new XElement("Type");
                                    elInputType.Value = inputProperties[i].Type.ToString();
                                    elInput.Add(elInputType);

                                    XElement elInputDisplayName = new XElement("DisplayName");
                                    elInputDisplayName.Value = inputProperties[i].Metadata.DisplayName;
                                    elInput.Add(elInputDisplayName);

                                    XElement elInputDescription = new XElement("Description");
                                    elInputDescription.Value = inputProperties[i].Metadata.Description;
                                    elInput.Add(elInputDescription);

                                    XElement elRequired = new XElement("Required");
                                    // Required is decided by whether the method's
                                    // required-property collection contains this input's name.
                                    if (requiredProperties.Contains(inputProperties[i].Name))
                                    {
                                        elRequired.Value = "true";
                                    }
                                    else
                                    {
                                        elRequired.Value = "false";
                                    }
                                    elInput.Add(elRequired);

                                    elInputs.Add(elInput);
                                }
                                elMethod.Add(elInputs);

                                XElement elReturns = new XElement("Returns");

                                SourceCode.SmartObjects.Client.PropertyReferenceCollection returnProperties = methodList[j].ReturnProperties;

                                for (int i = 0; i < returnProperties.Count; i++)
                                {
                                    XElement elResult = new XElement("Return");

                                    XElement elReturnName = new XElement("Name");
                                    elReturnName.Value = returnProperties[i].Name;
                                    elResult.Add(elReturnName);

                                    XElement elReturnType = new XElement("Type");
                                    elReturnType.Value = returnProperties[i].Type.ToString();
                                    elResult.Add(elReturnType);

                                    XElement elReturnDisplayName = new XElement("DisplayName");
                                    elReturnDisplayName.Value = returnProperties[i].Metadata.DisplayName;
                                    elResult.Add(elReturnDisplayName);

                                    XElement elReturnDescription = new XElement("Description");
                                    elReturnDescription.Value = returnProperties[i].Metadata.Description;
                                    elResult.Add(elReturnDescription);

                                    elReturns.Add(elResult);
                                }
                                elMethod.Add(elReturns);
                            }

                            elSmartObject.Add(elMethods);

                            elWholeBody.Add(elSmartObject);
                        }
                    }
                }

                // Runs only after every object element is built, since the rows below can only
                // enrich elements that already exist.
                using (SqlConnection con = new SqlConnection(SqlConnectionString))
                {
                    con.Open();

                    using (SqlCommand cmdTemp = new SqlCommand("[Designer].[ProcessGetSmartObjectMethods]", con))
                    {
                        cmdTemp.CommandType = CommandType.StoredProcedure;
                        cmdTemp.Parameters.AddWithValue("@Scope", Scope);
                        // The whole ';'-separated string is passed unchanged as a single
                        // parameter.
                        cmdTemp.Parameters.AddWithValue("@SmartObjectId", SmartObjectGuids);

                        using (SqlDataReader DTReader = cmdTemp.ExecuteReader())
                        {
                            while (DTReader.Read())
                            {
                                // Rows are matched to objects by the same Guid text comparison. A
                                // duplicate Guid element would make SingleOrDefault throw.
                                XElement elTmp = (from tmp in elWholeBody.Elements("SmartObject")
                                                  where tmp.Element("Guid").Value == DTReader["SmartObjectId"].ToString()
                                                  select tmp).SingleOrDefault();

                                if (elTmp != null)
                                {
                                    XElement elTmpDetail = (from tmp in elTmp.Element("Methods").Elements()
                                                            where tmp.Element("Name").Value == DTReader["MethodName"].ToString()
                                                            select tmp).SingleOrDefault();

                                    if (elTmpDetail != null)
                                    {
                                        // Add throws if Checked already exists. Two rows for the
                                        // same method of one object therefore end the call with
                                        // Error XML.
                                        XAttribute atIsChecked = new XAttribute("Checked", "true");
                                        elTmpDetail.Add(atIsChecked);

                                        XElement elMethodCustomDisplayName = new XElement("MethodCustomDisplayName");
                                        elMethodCustomDisplayName.Value = DTReader["MethodCustomDisplayName"].ToString();
                                        elTmpDetail.Add(elMethodCustomDisplayName);

                                        XElement elMethodGroup = new XElement("MethodGroup");
                                        elMethodGroup.Value = DTReader["GroupName"].ToString();
                                        elTmpDetail.Add(elMethodGroup);
                                    }
                                }

                                // A second connection is needed because the first is still reading
                                // through DTReader. One connection is opened and closed per method
                                // row.
                                using (SqlConnection con1 = new SqlConnection(SqlConnectionString))
                                {
                                    con1.Open();

                                    // The procedure name given to the constructor is replaced with
                                    // ProcessGetSmartObjectMethodProperties before execution. This
                                    // query runs for every method row, even when no matching
                                    // method element was found above.
                                    using (SqlCommand cmdParam = new SqlCommand("[Designer].[ProcessGetSmartObjectMethods]", con1))
                                    {

                                        cmdParam.CommandText = "ProcessGetSmartObjectMethodProperties";
                                        cmdParam.CommandType = CommandType.StoredProcedure;

                                        cmdParam.Parameters.AddWithValue("@Scope", Scope);
                                        cmdParam.Parameters.AddWithValue("@SmartObjectMethodId", DTReader["Id"]);

                                        using (SqlDataReader DTParamReader = cmdParam.ExecuteReader())
                                        {
                                            while (DTParamReader.Read())
                                            {
                                                // The object and method are looked up again for
                                                // every property row, using the same keys as the
                                                // outer row.
                                                XElement elParentElement = (from tmp in elWholeBody.Elements("SmartObject")
                                                                            where tmp.Element("Guid").Value == DTReader["SmartObjectId"].ToString()
                                                                            select tmp).SingleOrDefault();

                                                if (elParentElement != null)
                                                {
                                                    XElement elTmpDetail = (from tmp in elParentElement.Element("Methods").Elements()
                                                                            where tmp.Element("Name").Value == DTReader["MethodName"].ToString()
                                                                            select tmp).SingleOrDefault();

                                                    if (elTmpDetail != null)
                                                    {
                                                        // PropertyType 1 selects the method's Inputs and any
                                                        // other integer its Returns, with properties matched
                                                        // by Name. Text that is not an integer makes
                                                        // int.Parse throw, and the result becomes Error XML.
                                                        XElement elPrameters = (from tmp in elTmpDetail.Element(int.Parse(DTParamReader["PropertyType"].ToString()) == 1 ? "Inputs" : "Returns").Elements()
                                                                                where tmp.Element("Name").Value == DTParamReader["PropertyName"].ToString()
                                                                                select tmp).SingleOrDefault();

                                                        if (elPrameters != null)
                                                        {
                                                            // Inputs get DefaultValue and Exposed, while return
                                                            // properties get only Exposed.
                                                            if (int.Parse(DTParamReader["PropertyType"].ToString()) == 1)
                                                            {
                                                                XElement elDefaultValue = new XElement("DefaultValue");
                                                                elDefaultValue.Value = DTParamReader["DefaultValue"].ToString();
                                                                elPrameters.Add(elDefaultValue);

                                                                XElement elExposed = new XElement("Exposed");
                                                                // Lower-cased, so text such as True becomes true,
                                                                // the same form used for Required.
                                                                elExposed.Value = DTParamReader["Exposed"].ToString().ToLower();
                                                                elPrameters.Add(elExposed);
                                                            }
                                                            else
                                                            {
                                                                XElement elExposed = new XElement("Exposed");
                                                                elExposed.Value = DTParamReader["Exposed"].ToString().ToLower();
                                                                elPrameters.Add(elExposed);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Serialised without an XML declaration, the same as the other two results.
                strResult = elWholeBody.ToString();
                elWholeBody = null;
            }
            catch (System.Net.Sockets.SocketException ex)
            {
                // Same mapping as the other methods: code 10061 becomes the fixed message from
                // Resources, and anything else goes through BuildErrorFromException.
                if (ex.ErrorCode == 10061)
                {
                    XmlDocument xDocError = new XmlDocument();
                    xDocError.LoadXml("<Error></Error>");
                    xDocError.SelectSingleNode("/Error").InnerText = Resources.K2Server;
                    strResult = xDocError.OuterXml;
                }
                else
                {
                    strResult = WebDesigner.Utils.GeneralUtils.BuildErrorFromException(ex);
                }
            }
            catch (Exception ex)
            {
                strResult = WebDesigner.Utils.GeneralUtils.BuildErrorFromException(ex);
            }
            finally
            {
                // Closes the server connection if it is still open. This covers exits before or
                // inside the using block.
                if (cs != null)
                {
                    if (cs.Connection != null && cs.Connection.IsConnected)
                    {
                        cs.Connection.Close();
                    }
                    cs = null;
                }
            }

            return strResult;
        }

        #endregion
    }
}
