/*
 * Describes and runs a data-security lookup that returns, for one user and one object, the list of
 * mapped property values. GetServiceObject builds the service object's shape: two properties, and
 * one method that takes a username and an object name and returns both properties. Execute later
 * reads those two parameters back by position and queries the mapping tables inside a new
 * transaction. It then expands each stored XML id list into result rows and puts the table on the
 * package. Equals lets a caller recognise the matching service object by its name.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using System.Xml.XPath;
using System.Linq;
using SourceCode.Data;
using SourceCode.Data.DacClient;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.SmartBox.Properties;
using SourceCode.SmartObjects.Services.SmartBox.Interfaces;

namespace SourceCode.SmartObjects.Services.SmartBox
{
    internal class SmartBoxDataSecurity 
    {
        /// <summary>
        /// Names both the service object and its result table, and is the only name Equals accepts.
        /// </summary>
        private string objectName = "SB_DataSecurityMapping";

        internal SmartBoxDataSecurity()
        {
        }

        internal ServiceObject GetServiceObject()
        {
            ServiceObject svcObject = new ServiceObject();
            svcObject.Name = objectName;
            svcObject.MetaData.DisplayName = SmartBoxResources.DataSecurityObDispjName;

            Property property = new Property();
            property.Name = SmartBoxResources.DataSecurityPropName;
            property.MetaData.DisplayName = SmartBoxResources.DataSecurityPropDispName;

            svcObject.Properties.Create(property);

            Property property2 = new Property();
            property2.Name = SmartBoxResources.DataSecurityPropNameValue;
            property2.MetaData.DisplayName = SmartBoxResources.DataSecurityPropDispValue;

            svcObject.Properties.Create(property2);

            Method method = new Method();
            method.Name = SmartBoxResources.DataSecurityMethodName;
            method.MetaData.DisplayName = SmartBoxResources.DataSecurityObDispjName;

            svcObject.Methods.Create(method);
            // The method returns both properties. Its two parameters must keep this creation
            // order, because Execute reads the username at index 0 and the object name at index 1.
            method.ReturnProperties.Add(property);
            method.ReturnProperties.Add(property2);

            MethodParameter parameter1 = new MethodParameter();
            parameter1.Name = "username";
            parameter1.MetaData.DisplayName = SmartBoxResources.DataSecurityUserName;

            method.MethodParameters.Create(parameter1);

            MethodParameter parameter2 = new MethodParameter();
            parameter2.Name = "sbobject";
            parameter2.MetaData.DisplayName = SmartBoxResources.DataSecuritySbObject;

            method.MethodParameters.Create(parameter2);

            svcObject.Active = true;

            return svcObject;
        }

        /// <summary>
        /// Returns true only for a ServiceObject whose Name exactly matches objectName
        /// (case-sensitive). Any other object, including null or another SmartBoxDataSecurity,
        /// gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is ServiceObject)
            {
                if ((obj as ServiceObject).Name == objectName)
                    return true;
                else
                    return false;
            } 

            return false; 
        }

        /// <summary>
        /// Uses the default object hash, which is not tied to the name that Equals compares.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode ();
        }

        /// <summary>
        /// Wraps a plain connection string in DacSettings and runs the same lookup.
        /// </summary>
        internal void Execute(ServiceObject svcObj, string connectionString, ServicePackage package, bool differentSQLServer)
        {
            Execute(svcObj, new DacSettings { ConnectionString = connectionString }, package, differentSQLServer);
        }

        internal void Execute(ServiceObject svcObj, DacSettings dacSettings, ServicePackage package, bool differentSQLServer)
        {
            // Parameters are read by position, matching GetServiceObject. A parameter whose Value
            // is null would throw here, before any database work is done.
            string username = ((MethodParameter)(svcObj.Methods[0].MethodParameters[0])).Value.ToString();
            string sbobject = ((MethodParameter)(svcObj.Methods[0].MethodParameters[1])).Value.ToString();
            SqlQueryBuilderHelper queryBuilder = new SqlQueryBuilderHelper(differentSQLServer);

            // The table is created up front with both output columns, so the package receives
            // those columns even when no rows are added.
            DataTable resultTable = new DataTable(this.objectName);
            resultTable.Columns.Add(new DataColumn(SmartBoxResources.DataSecurityPropName));
            resultTable.Columns.Add(new DataColumn(SmartBoxResources.DataSecurityPropNameValue));
            using (Dac dac = dacSettings.Create())
            {
                // Both queries run in a new transaction, and Commit is reached only if every step
                // in the lambda completes without throwing.
                dac.ExecuteInTransaction(
                    AmbientTransactionOption.RequiresNew,
                    x =>
                    {
                        using (var cmd = dac.CreateCommand())
                        {
                            queryBuilder.GetSecurityUserMappings(username, sbobject, cmd);
                            using (var cmd2 = dac.CreateCommand())
                            {
                                queryBuilder.CheckForObjectMappings(sbobject, cmd2);

                                // The user's mappings are read only when the object has at least
                                // one mapping. If it has none, no rows are produced and the
                                // package's success flag is left as it was.
                                if (cmd2.ExecuteScalar<int>() > 0)
                                {
                                    using (var reader = cmd.ExecuteReader())
                                    {
                                        bool found = false;

                                        while (reader.Read())
                                        {
                                            found = true;
                                            // Column 0 holds the property name and column 1 an XML
                                            // id list. Each /ids/id element becomes one row with
                                            // the id lower-cased, so
                                            // <ids><id>A1</id><id>B2</id></ids> gives two rows
                                            // with values a1 and b2. Malformed XML makes LoadXml
                                            // throw.
                                            string tempSmartboxProperty = reader.GetString(0);
                                            string tempSmartboxPropertyValue = reader.GetValue(1).ToString();

                                            XmlDocument xmldoc = new XmlDocument();
                                            xmldoc.LoadXml(tempSmartboxPropertyValue);
                                            XPathNavigator nav = xmldoc.CreateNavigator();
                                            XPathNodeIterator iter = nav.Select("/ids/id");

                                            foreach (XPathNavigator input in iter)
                                            {
                                                DataRow row = resultTable.NewRow();
                                                row[SmartBoxResources.DataSecurityPropName] = tempSmartboxProperty;
                                                row[SmartBoxResources.DataSecurityPropNameValue] = input.Value.ToLower();
                                                resultTable.Rows.Add(row);
                                            }
                                        }

                                        // The object is mapped but this user has no rows, so the
                                        // call is marked unsuccessful and given a formatted
                                        // no-access message. The empty table is still assigned to
                                        // the package afterwards.
                                        if (!found)
                                        {
                                            package.IsSuccessful = false;
                                            package.ServiceMessages.Add(string.Format(SmartBoxResources.DataSecurityNoAccess, username, sbobject));
                                        }
                                    }
                                }
                            }
                        }

                        x.Commit();
                    }
                );
            }

            package.ResultTable = resultTable;
        }
    }
}
