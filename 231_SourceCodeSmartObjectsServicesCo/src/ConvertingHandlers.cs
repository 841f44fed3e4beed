/*
 * Converts SmartObject request data (properties, method parameters and XML properties) into typed
 * collection and structure objects backed by a DataTable, and converts them back into response
 * properties. The Fill methods create an instance of the given type with Activator, take its
 * DataTable and add rows. Rows come either from an XML property or parameter, after its XPath
 * edits are applied and the "connect/ElementName" nodes are read, or from flat fields named
 * "ElementName_Column" or "p_ElementName_Column". The table is then written back with
 * SetDataTable. The Set methods read the object's DataTable and either serialize its rows into a
 * "connect" XML string stored in XmlProps under the element name, or copy column values into
 * return properties named "ElementName_Column". Errors raised inside each try block are rethrown
 * with the element name, and the original exception is kept as the inner exception.
 */
using System;
using System.Collections.Generic;

using System.Data;
using System.Xml;

using SourceCode.ServiceObjectModel.Server.Runtime.Classes;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.ConnectService
{
    /// <summary>
    /// Contains the main Converting handlers
    /// </summary>
    class ConvertingHandlers
    {
        #region Public methods

        /// <summary>
        /// get a collection from one request object
        /// </summary>
        /// <param name="ElementName"></param>
        /// <param name="Type"></param>
        /// <param name="props"></param>
        /// <returns></returns>
        public static ServiceObjectModelCollection FillCollectionWithObject(string ElementName, Type Type, ServiceSDK.Objects.Properties props)
        {
            // Type must be a ServiceObjectModelCollection subtype with a parameterless
            // constructor. A constructor failure throws here, outside the try. A type of the wrong
            // kind gives null from the as cast, and GetDataTable then fails inside the try, so the
            // error is wrapped.
            ServiceObjectModelCollection tempcol = Activator.CreateInstance(Type) as ServiceObjectModelCollection;

            try
            {
                // fill rows in collection
                DataTable tab = tempcol.GetDataTable();
                // At most one row is added, from the single property whose name equals
                // ElementName. If there is no such property, the table is written back with
                // whatever rows GetDataTable returned.
                if (props.Contains(ElementName))
                {
                    DataRow r = tab.NewRow();
                    Property p = props[ElementName];
                    // The target column is the property's own Name, so the table needs a column
                    // with that name. p.Type is resolved with Type.GetType; an unresolvable type
                    // name gives null, and ChangeType then throws.
                    r[p.Name] = Convert.ChangeType(p.Value, Type.GetType(p.Type));
                    tab.Rows.Add(r);
                    
                }
                // The collection only sees the new row once the modified table is handed back
                // through SetDataTable.
                tempcol.SetDataTable(tab);
            }
            catch (Exception ex)
            {
                // The wrapped message names the collection, and the cause stays available as
                // InnerException.
                throw new Exception("Error filling table for collection '" + ElementName + "'", ex);
            }

            return tempcol;
        }

        /// <summary>
        /// fill a collection with one method parameter or one property or one xml property
        /// </summary>
        /// <param name="ElementName"></param>
        /// <param name="Type"></param>
        /// <param name="props"></param>
        /// <param name="pars"></param>
        /// <returns></returns>
        public static ServiceObjectModelCollection FillCollectionHybridWithObject(string ElementName, Type Type, ServiceSDK.Objects.Properties props, MethodParameters pars)
        {
            // Same construction rule as FillCollectionWithObject: Type must be a
            // ServiceObjectModelCollection subtype that Activator can create.
            ServiceObjectModelCollection tempcol = Activator.CreateInstance(Type) as ServiceObjectModelCollection;

            try
            {
                // Set as soon as an XML property or XML parameter with this name exists, even if
                // none of its XPaths carried data. The flat "ElementName_Column" lookup below is
                // then skipped entirely.
                bool foundXml = false;
                // fill rows in collection
                DataTable tab = tempcol.GetDataTable();
                // Counts cells that were assigned. Only the flat branch reads it, to decide
                // whether its single row is worth adding.
                int fillCount = 0;
                // Holds "System.String", compared with DataColumn.DataType.ToString(), which
                // returns the full type name.
                string strType = typeof(string).FullName;
                // XML property branch: it is taken only when a property named exactly ElementName
                // exists and has SoType Xml.
                if (props.Contains(ElementName) && props[ElementName].SoType == SoType.Xml)
                {
                    XmlProperty props1 = props[ElementName] as XmlProperty;

                    XmlDocument doc = props1.XmlDocument;

                    bool isXmlDataSet = false;
                    // Every XPath entry with non-empty Data patches the property's document in
                    // place before any rows are read. Entries without data leave the document
                    // untouched.
                    foreach (XPath newdata in props1.XPaths)
                    {
                        if (!String.IsNullOrEmpty(newdata.Data))
                        {
                            string path = "";
                            // Paths containing "text()" set plain text. For example,
                            // "connect/Item/Name/text()" becomes "connect/Item/Name", and that
                            // node's InnerText is set to Data. Any other path is treated as a node
                            // whose inner XML is replaced.
                            if (newdata.Path.ToLower().IndexOf("text()") > 0)
                            {
                                path = newdata.Path.Replace("/text()", "");
                                doc.SelectSingleNode(path).InnerText = newdata.Data;
                            }
                            else
                            {
                                // Data is parsed as a complete XML document. The node at the same
                                // path in it supplies the inner XML copied into the target
                                // document, so Data must contain that path from its root.
                                path = newdata.Path;
                                XmlDocument temp = new XmlDocument();
                                // Setting the resolver to null stops LoadXml from fetching
                                // external resources referenced by the data.
                                temp.XmlResolver = null;
                                temp.LoadXml(newdata.Data);
                                // If either document lacks a node at the path, SelectSingleNode
                                // returns null and the assignment throws. The catch below wraps
                                // that error.
                                doc.SelectSingleNode(path).InnerXml = temp.SelectSingleNode(path).InnerXml;
                                temp = null;
                            }

                            isXmlDataSet = true;
                        }                       
                    }

                    // Rows are read only when at least one XPath carried data. An XML property
                    // without data therefore contributes no rows but still blocks the flat
                    // fallback.
                    if (isXmlDataSet)
                    {
                        // Each ElementName child of the root "connect" element becomes one row.
                        // For example, <connect><Item>…</Item><Item>…</Item></connect> with
                        // ElementName "Item" gives two rows.
                        XmlNodeList elems = props1.XmlDocument.SelectNodes("connect/" + ElementName);
                        for (int i = 0; i < elems.Count; i++)
                        {
                            DataRow r = tab.NewRow();
                            foreach (DataColumn col in tab.Columns)
                            {
                                string name = col.ColumnName;
                                // Every table column needs a child element of the same name under
                                // each node. A missing child yields null, and reading InnerText
                                // then throws.
                                string val = elems[i].SelectSingleNode(name).InnerText;

                                // Empty text is skipped for non-string columns because
                                // Convert.ChangeType("", typeof(int)) would throw; such cells stay
                                // at their default. String columns accept the empty string.
                                if (!string.IsNullOrEmpty(val) || col.DataType.ToString() == strType)
                                    r[col.ColumnName] = Convert.ChangeType(val, col.DataType);

                                fillCount++;
                            }
                            tab.Rows.Add(r);
                        }
                    }

                    foundXml = true;
                    doc = null;
                }

                // Same process for an XML method parameter. If both a property and a parameter
                // exist, both add rows to the same table, with the property's rows first.
                if (pars.Contains(ElementName) && pars[ElementName].SoType == SoType.Xml)
                {
                    XmlMethodParameter pars1 = pars[ElementName] as XmlMethodParameter;

                    XmlDocument doc = pars1.XmlDocument;

                    bool isXmlDataSet = false;
                    foreach (XPath newdata in pars1.XPaths)
                    {
                        if (!String.IsNullOrEmpty(newdata.Data))
                        {
                            string path = "";
                            if (newdata.Path.ToLower().IndexOf("text()") > 0)
                            {
                                path = newdata.Path.Replace("/text()", "");
                                doc.SelectSingleNode(path).InnerText = newdata.Data;
                            }
                            else
                            {
                                path = newdata.Path;
                                XmlDocument temp = new XmlDocument();
                                temp.XmlResolver = null;
                                temp.LoadXml(newdata.Data);
                                doc.SelectSingleNode(path).InnerXml = temp.SelectSingleNode(path).InnerXml;
                                temp = null;
                            }

                            isXmlDataSet = true;
                        }
                    }

                    if (isXmlDataSet)
                    {
                        XmlNodeList elems = pars1.XmlDocument.SelectNodes("connect/" + ElementName);
                        for (int i = 0; i < elems.Count; i++)
                        {
                            DataRow r = tab.NewRow();
                            foreach (DataColumn col in tab.Columns)
                            {
                                string name = col.ColumnName;
                                string val = elems[i].SelectSingleNode(name).InnerText;

                                if (!string.IsNullOrEmpty(val) || col.DataType.ToString() == strType)
                                    r[col.ColumnName] = Convert.ChangeType(val, col.DataType);

                                fillCount++;
                            }
                            tab.Rows.Add(r);
                        }
                    }

                    foundXml = true;
                }

                // Flat fallback used when no XML source exists: it builds one row from
                // individually named properties and parameters.
                if (!foundXml)
                {
                    // now start with a flat structure
                    DataRow r = tab.NewRow();

                    foreach (DataColumn col in tab.Columns) // for every column also search for an parameter
                    {
                        // search for the Xml property, may be there are more (sending just the value node for example)
                        string name = ElementName + "_" + col.ColumnName;

                        // Properties are looked up as ElementName_Column, for example "Order_Id"
                        // for column "Id" of element "Order". Missing names simply leave that cell
                        // unset.
                        if (props.Contains(name))
                        {
                            Property p = props[name];

                            // A property counts only when it has a value and is not cleared.
                            if (p.Value != null && !p.IsClear)
                            {
                                r[col.ColumnName] = Convert.ChangeType(p.Value, Type.GetType(p.Type));
                                fillCount++;
                            }
                        }

                        // search also for the parameter
                        string name2 = "p_" + ElementName + "_" + col.ColumnName;

                        // The parameter form "p_Order_Id" is checked after the property. When both
                        // are present and set, the parameter's value overwrites the property's
                        // value in the same cell.
                        if (pars.Contains(name2))
                        {
                            MethodParameter p = pars[name2];

                            // Unlike the property check above, only IsClear is tested here, so a
                            // null parameter value is passed straight to Convert.ChangeType.
                            if (!p.IsClear)
                            {
                                r[col.ColumnName] = Convert.ChangeType(p.Value, Type.GetType(p.Type));             
                                fillCount++;
                            }
                        }
                    }

                    // The row is added only if at least one cell was assigned. With no matching
                    // names, the collection stays empty instead of gaining a blank row.
                    if (fillCount > 0)
                        tab.Rows.Add(r);
                }

                tempcol.SetDataTable(tab);
            }
            catch (Exception ex)
            {
                // Wraps any conversion, XPath or table error with the collection's name.
                throw new Exception("Error filling table for collection '" + ElementName + "'", ex);
            }

            return tempcol;
        }

        /// <summary>
        /// fill one structure from one method parameter resp. property from flatfiles
        /// </summary>
        /// <param name="ElementName"></param>
        /// <param name="Type"></param>
        /// <param name="props"></param>
        /// <param name="pars"></param>
        /// <returns></returns>
        public static ServiceObjectModelStructure FillStructureHybridWithObject(string ElementName, Type Type, ServiceSDK.Objects.Properties props, MethodParameters pars)
        {
            // Works like FillCollectionHybridWithObject, but the result is a
            // ServiceObjectModelStructure. The XML branches can still add several rows when
            // several matching nodes exist.
            ServiceObjectModelStructure tempcol = Activator.CreateInstance(Type) as ServiceObjectModelStructure;

            try
            {
                string strType = typeof(string).FullName;
                bool foundXml = false;
                // fill rows in collection
                DataTable tab = tempcol.GetDataTable();
                int fillCount = 0;
                // XML property branch: XPath data patches the document, then each
                // "connect/ElementName" node becomes a row, with cell values taken from the child
                // nodes' InnerText.
                if (props.Contains(ElementName) && props[ElementName].SoType == SoType.Xml)
                {
                    XmlProperty props1 = props[ElementName] as XmlProperty;

                    XmlDocument doc = props1.XmlDocument;

                    bool isXmlDataSet = false;
                    foreach (XPath newdata in props1.XPaths)
                    {
                        if (!String.IsNullOrEmpty(newdata.Data))
                        {
                            string path = "";
                            if (newdata.Path.ToLower().IndexOf("text()") > 0)
                            {
                                path = newdata.Path.Replace("/text()", "");
                                // The "/text()" suffix is removed so that the text of the element
                                // itself is set.
                                doc.SelectSingleNode(path).InnerText = newdata.Data;
                            }
                            else
                            {
                                path = newdata.Path;
                                XmlDocument temp = new XmlDocument();
                                temp.XmlResolver = null;
                                // Data must be a whole XML document that contains the same path as
                                // the target node.
                                temp.LoadXml(newdata.Data);
                                doc.SelectSingleNode(path).InnerXml = temp.SelectSingleNode(path).InnerXml;
                                temp = null;
                            }

                            isXmlDataSet = true;
                        }                       
                    }

                    if (isXmlDataSet)
                    {
                        XmlNodeList elems = props1.XmlDocument.SelectNodes("connect/" + ElementName);
                        for (int i = 0; i < elems.Count; i++)
                        {
                            DataRow r = tab.NewRow();
                            foreach (DataColumn col in tab.Columns)
                            {
                                string name = col.ColumnName;
                                string val = elems[i].SelectSingleNode(name).InnerText;

                                // Empty values are skipped except for string columns, so
                                // non-string cells without text stay unset instead of failing
                                // conversion.
                                if (!string.IsNullOrEmpty(val) || col.DataType.ToString() == strType)
                                    r[col.ColumnName] = Convert.ChangeType(val, col.DataType);

                                fillCount++;
                            }
                            tab.Rows.Add(r);
                        }
                    }

                    foundXml = true;
                    doc = null;
                }

                // XML method parameter branch, which runs after the property branch and appends to
                // the same table.
                if (pars.Contains(ElementName) && pars[ElementName].SoType == SoType.Xml)
                {
                    XmlMethodParameter pars1 = pars[ElementName] as XmlMethodParameter;

                    XmlDocument doc = pars1.XmlDocument;

                    bool isXmlDataSet = false;
                    foreach (XPath newdata in pars1.XPaths)
                    {
                        if (!String.IsNullOrEmpty(newdata.Data))
                        {
                            string path = "";
                            if (newdata.Path.ToLower().IndexOf("text()") > 0)
                            {
                                path = newdata.Path.Replace("/text()", "");
                                doc.SelectSingleNode(path).InnerText = newdata.Data;
                            }
                            else
                            {
                                path = newdata.Path;
                                XmlDocument temp = new XmlDocument();
                                temp.XmlResolver = null;
                                temp.LoadXml(newdata.Data);
                                doc.SelectSingleNode(path).InnerXml = temp.SelectSingleNode(path).InnerXml;
                                temp = null;
                            }

                            isXmlDataSet = true;
                        }   
                    }

                    if (isXmlDataSet)
                    {
                        XmlNodeList elems = pars1.XmlDocument.SelectNodes("connect/" + ElementName);
                        for (int i = 0; i < elems.Count; i++)
                        {
                            DataRow r = tab.NewRow();
                            foreach (DataColumn col in tab.Columns)
                            {
                                string name = col.ColumnName;
                                // This branch reads InnerXml, whereas the property branch reads
                                // InnerText. Child markup under a column node therefore reaches
                                // the cell as an XML string.
                                string val = elems[i].SelectSingleNode(name).InnerXml;

                                if (!string.IsNullOrEmpty(val) || col.DataType.ToString() == strType)
                                    r[col.ColumnName] = Convert.ChangeType(val, col.DataType);

                                fillCount++;
                            }
                            tab.Rows.Add(r);
                        }
                    }

                    foundXml = true;
                }

                // The flat fallback runs only when neither an XML property nor an XML parameter
                // named ElementName exists.
                if (!foundXml)
                {

                    // now start with a flat structure
                    DataRow r = tab.NewRow();

                    foreach (DataColumn col in tab.Columns) // for every column also search for an parameter
                    {
                        // search for the Xml property, may be there are more (sending just the value node for example)
                        string name = ElementName + "_" + col.ColumnName;

                        if (props.Contains(name))
                        {
                            Property p = props[name];

                            if (p.Value != null && !p.IsClear)
                            {
                                r[col.ColumnName] = Convert.ChangeType(p.Value, Type.GetType(p.Type));
                                fillCount++;
                            }
                        }

                        // search also for the parameter
                        string name2 = "p_" + ElementName + "_" + col.ColumnName;

                        // The "p_"-prefixed parameter is checked second, so its value overwrites a
                        // property value for the same column.
                        if (pars.Contains(name2))
                        {
                            MethodParameter p = pars[name2];

                            if (!p.IsClear)
                            {
                                r[col.ColumnName] = Convert.ChangeType(p.Value, Type.GetType(p.Type));             
                                fillCount++;
                            }
                        }
                    }

                    // An unmatched structure gets no row at all rather than an empty one.
                    if (fillCount > 0)
                        tab.Rows.Add(r);
                }

                tempcol.SetDataTable(tab);
            }
            catch (Exception ex)
            {
                throw new Exception("Error filling table for structure '" + ElementName + "'", ex);
            }

            return tempcol;
        }

        /// <summary>
        /// fill one structure from one property
        /// </summary>
        /// <param name="ElementName"></param>
        /// <param name="Type"></param>
        /// <param name="props"></param>
        /// <returns></returns>
        public static ServiceObjectModelStructure FillStructureWithObject(string ElementName, Type Type, ServiceSDK.Objects.Properties props)
        {
            // Mirrors FillCollectionWithObject for a structure type: it builds at most one row
            // from the property named ElementName.
            ServiceObjectModelStructure tempcol = Activator.CreateInstance(Type) as ServiceObjectModelStructure;

            try
            {
                // fill rows in collection
                DataTable tab = tempcol.GetDataTable();
                if (props.Contains(ElementName))
                {
                    DataRow r = tab.NewRow();
                    Property p = props[ElementName];

                    // The column used is the property's Name, and the value is converted to the
                    // type named by p.Type.
                    r[p.Name] = Convert.ChangeType(p.Value, Type.GetType(p.Type));
                    tab.Rows.Add(r);
                }
                // Writing the table back is what makes the new row visible through the structure
                // object.
                tempcol.SetDataTable(tab);
            }
            catch (Exception ex)
            {
                throw new Exception("Error filling table for structure '" + ElementName + "'", ex);
            }

            return tempcol;
        }

        /// <summary>
        /// Fill one parameter from new object calls with one parameter, defined
        /// </summary>
        /// <param name="ElementName"></param>
        /// <returns></returns>
        public static object FillFlatParameterWithObject(string ElementName, Type Type, ServiceSDK.Objects.Properties props)
        {
            // Returns the property value converted to Type. It returns null when the property is
            // missing, null, cleared, or has an empty string form.
            try
            {
                if (props.Contains(ElementName))
                {
                    string res = "";

                    // The value goes through ToString first, so for example a value 42 with Type
                    // int becomes "42" and then 42. Type must be a target that Convert.ChangeType
                    // supports.
                    if (props[ElementName].Value != null && !props[ElementName].IsClear)
                        res = (props[ElementName].Value).ToString();

                    // The empty-string check also makes null and cleared values fall through to
                    // the null return.
                    if (res.Length > 0)
                        return Convert.ChangeType(res, Type);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error filling parameter '" + ElementName + "'", ex);
            }
            return null;
        }

        /// <summary>
        /// Fill one parameter from old SB calls with one parameter, defined as a 'normal' param (format p_)
        /// </summary>
        /// <param name="ElementName"></param>
        /// <returns></returns>
        public static object FillFlatParameterParamWithObject(string ElementName, Type Type, MethodParameters pars)
        {
            // The prefix is added before lookup, so ElementName "Id" is looked up as "p_Id", and
            // error messages show the prefixed name.
            ElementName = "p_" + ElementName;
            try
            {
                if (pars.Contains(ElementName))
                {
                    string res = "";

                    // Same rules as FillFlatParameterWithObject: it needs a non-null, non-cleared
                    // value whose string form is not empty.
                    if (pars[ElementName].Value != null && !pars[ElementName].IsClear)
                        res = (pars[ElementName].Value).ToString();

                    if (res.Length > 0)
                        return Convert.ChangeType(res, Type);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error filling parameter value '" + ElementName + "'", ex);
            }
            return null;
        }

        /// <summary>
        /// Fill a collection back into the response objects
        /// </summary>
        /// <param name="ParamCount"></param>
        /// <param name="ElementName"></param>
        /// <param name="Parameter"></param>
        /// <param name="sob"></param>
        /// <returns></returns>
        public static bool SetCollectionWithObject(int ParamCount, string ElementName, ServiceObjectModelCollection Parameter, string EntityName,
            ServiceObject sob, Dictionary<string, string> XmlProps)
        {
            try
            {
                // Every row of the collection is written out, either into one XML string or as
                // repeated bindings of the flat return properties.
                DataTable temp = Parameter.GetDataTable();
                int count = 0;
                // The result table is initialised only when the service package has none yet. An
                // existing table is appended to rather than replaced.
                bool initrestable = true;
                bool result = true;
                bool foundXml = false;
                
                if (sob.Parent.Parent.Parent.ServicePackage.ResultTable != null)
                    initrestable = false;

                ServiceSDK.Objects.Properties props = sob.Properties;
                // The XML path is taken only when the property named ElementName exists, is among
                // the first method's return properties and is of SoType Xml.
                if (props.Contains(ElementName) && sob.Methods[0].ReturnProperties.Contains(props[ElementName]))
                {
                    if (props[ElementName].SoType == SoType.Xml)
                    {

                        XmlProperty props1 = props[ElementName] as XmlProperty;

                        // Builds
                        // <connect><ElementName><Column>value</Column>…</ElementName>…</connect>,
                        // one element per row. This is the same shape the Fill methods read from
                        // "connect/ElementName".
                        XmlDocument doc = new XmlDocument();
                        XmlElement root = doc.CreateElement("connect");

                        foreach (DataRow row in temp.Rows)
                        {
                            int i = 0;
                            XmlElement elem = doc.CreateElement(ElementName);
                            foreach (DataColumn col in temp.Columns)
                            {
                                // Cells are read by position i, so the index must advance in step
                                // with the column enumeration.
                                object obj = row[i];

                                if (obj != null)
                                {
                                    XmlElement el = doc.CreateElement(col.ColumnName);
                                    el.InnerText = obj.ToString();
                                    elem.AppendChild(el);
                                }
                                i++;
                            }
                            root.AppendChild(elem);
                        }

                        doc.AppendChild(root);
                        // The XML is stored in the caller's XmlProps dictionary under ElementName,
                        // not in the property itself; an existing entry is overwritten.
                        XmlProps[ElementName] = doc.OuterXml;
                        // The XML path returns false. The flat path returns true unless it stops
                        // early below.
                        result = false;
                        foundXml = true;
                    }
                }

                if (!foundXml)
                {
                    // fill the return collection with the rows
                    foreach (DataRow row in temp.Rows)
                    {
                        // fill one record into the return list
                        int i = 0;
                        bool done = false;
                        foreach (DataColumn col in temp.Columns) // set all parameters with returned values
                        {
                            object obj = row[i];

                            if (obj != null) // don't set the parameter to nothing it was not set before or is now out of range
                            {
                                string tmpName = ElementName + "_" + col.ColumnName;

                                // With more than two parameters, any matching "p_" parameter makes
                                // the method return false at once. Rows already bound before that
                                // point remain in the result table.
                                if ((sob.Methods[0].MethodParameters.Contains("p_" + tmpName)) && (ParamCount > 2))
                                    return false;

                                // Only properties that are return properties of the first method
                                // receive values; other matching names are ignored.
                                if ((sob.Properties.Contains(tmpName)) && (sob.Methods[0].ReturnProperties.Contains(sob.Properties[tmpName])))
                                {
                                    done = true;
                                    // The same set of properties is overwritten for every row.
                                    // Each row must therefore be bound before the next row
                                    // replaces these values.
                                    sob.Properties[tmpName].Value = obj;
                                }
                            }

                            i++;
                        }

                        // A row in which no property was set is neither bound nor counted.
                        if (done)
                        {
                            // count only guards the one-time InitResultTable call before the first
                            // bound row.
                            if (count == 0)
                            {
                                // need to change the res table when it's not set by ExecuteScalar
                                if (initrestable)
                                    sob.Properties.InitResultTable();
                                count++;
                            }
                            // add the record if one parameter was last set
                            sob.Properties.BindPropertiesToResultTable();
                        }
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                throw new Exception("Error filling return table for collection '" + ElementName + "'", ex);
            }
        }

        /// <summary>
        /// Set a parameter back into the response objects
        /// </summary>
        /// <param name="ElementName"></param>
        /// <param name="sob"></param>
        /// <returns></returns>
        public static bool SetFlatParameterWithObject(string ElementName, Object Parameter, ServiceObject sob)
        {
            try
            {
                // Stays false when Parameter is null or when no property named ElementName exists.
                bool result = false;
                // fill the return parameter with the result
                if (Parameter!=null)
                {
                    if (Parameter is DateTime)
                    {

                        if (sob.Properties.Contains(ElementName))
                        {
                            // ToShortDateString uses the current culture and drops the time part.
                            // The property receives only the date as a string.
                            sob.Properties[ElementName].Value = ((DateTime)Parameter).ToShortDateString();
                            result = true;
                        }
                    }
                    else
                    {
                        if (sob.Properties.Contains(ElementName))
                        {
                            // All other values are stored as their ToString result, so the
                            // property receives text, not the original typed value.
                            sob.Properties[ElementName].Value = Parameter.ToString();
                            result = true;
                        }
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                throw new Exception("Error filling return parameter '" + ElementName + "'", ex);
            }
        }

        /// <summary>
        /// Fill Structure object into response object
        /// </summary>
        /// <param name="ElementName"></param>
        /// <param name="Parameter"></param>
        /// <param name="sob"></param>
        /// <returns></returns>
        public static bool SetStructureWithObject(string ElementName, ServiceObjectModelStructure Parameter,
            ServiceObject sob, Dictionary<string, string> XmlProps)
        {
            try
            {
                // Starts as true, so a null Parameter, or an empty table on the flat path, returns
                // true without changing anything.
                bool result = true;
                bool foundXml = false;
                if (Parameter != null)
                {
                    DataTable temp = Parameter.GetDataTable();
                    bool initrestable = sob.Parent.Parent.Parent.ServicePackage.ResultTable == null;
                    ServiceSDK.Objects.Properties props = sob.Properties;

                    // Same XML condition as SetCollectionWithObject: the property must exist, be a
                    // return property of the first method and have SoType Xml.
                    if (props.Contains(ElementName) && sob.Methods[0].ReturnProperties.Contains(props[ElementName]))
                    {
                        if (props[ElementName].SoType == SoType.Xml)
                        {

                            XmlProperty props1 = props[ElementName] as XmlProperty;

                            XmlDocument doc = new XmlDocument();
                            XmlElement root = doc.CreateElement("connect");

                            // Produces the same "connect"/ElementName XML shape as the collection
                            // version, with one element per row.
                            foreach (DataRow row in temp.Rows)
                            {
                                int i = 0;
                                XmlElement elem = doc.CreateElement(ElementName);
                                foreach (DataColumn col in temp.Columns)
                                {
                                    object obj = row[i];

                                    if (obj != null)
                                    {
                                        XmlElement el = doc.CreateElement(col.ColumnName);
                                        el.InnerText = obj.ToString();
                                        elem.AppendChild(el);
                                    }
                                    i++;
                                }
                                root.AppendChild(elem);
                            }

                            doc.AppendChild(root);
                            // The XML goes into XmlProps under ElementName, and the method returns
                            // false in this case.
                            XmlProps[ElementName] = doc.OuterXml;
                            foundXml = true;
                            result = false;
                        }
                    }

                    // Flat path: properties are set but no result-table binding happens. With
                    // several rows, each row overwrites the same properties and the last row's
                    // values remain.
                    if (!foundXml)
                    {
                        // fill the return collection with the rows
                        foreach (DataRow row in temp.Rows)
                        {
                            // fill one record into the return list
                            int i = 0;
                            bool done = false;
                            foreach (DataColumn col in temp.Columns) // set all parameters with returned values
                            {
                                // Columns are read by position, matching the enumeration order of
                                // temp.Columns.
                                object obj = row[i];

                                if (obj != null) // don't set the parameter to nothing it was not set before or is now out of range
                                {
                                    string tmpName = ElementName + "_" + col.ColumnName;
                                    // Only properties named ElementName_Column that are return
                                    // properties of the first method are filled.
                                    if ((sob.Properties.Contains(tmpName)) && (sob.Methods[0].ReturnProperties.Contains(sob.Properties[tmpName])))
                                    {
                                        done = true;
                                        sob.Properties[tmpName].Value = obj;
                                    }
                                }
                                i++;
                            }
                            // The result is overwritten per row, so the return value reflects only
                            // whether the last row set any property.
                            result = done;
                        }
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                throw new Exception("Error filling return table for structure '" + ElementName + "'", ex);
            }
        }

        #endregion
    }
}
