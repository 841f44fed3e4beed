/*
 * Describes an Active Directory organizational-unit service object and runs its lookups.
 * DescribeOUObject builds the definition from GetProperties and GetMethods, which call
 * GetInputProperties, GetReturnProperties and GetMethodParameters keyed by method-name strings.
 * GetOrganizationalUnits, GetOrganizationalUnitDetails and GetOrganizationalUnitsWithQuery each
 * create a Common, pass _ldapPaths and _domains to InitAdum, and copy each returned OU's Name and
 * Description into a two-column table named "OrgUnits". Dispose sets both lists to null, so a
 * lookup made after it passes nulls to InitAdum.
 */
using System;
using System.Data;
using System.DirectoryServices.ActiveDirectory;
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using System.IO;
using System.Reflection;
using SourceCode.SmartObjects.Services.ServiceSDK;

namespace SourceCode.SmartObjects.Services.AD
{
    /// <summary>
    ///     This object is used to get information about Organizational Units in AD.
    ///             
    /// </summary>

    public class OrganizationalUnit: IDisposable
    {
        
        #region Variables & Properties

        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// These lists go to InitAdum unchanged on every lookup. The two-list constructor replaces
        /// these empty defaults with the caller's own list references.
        /// </summary>
        internal List<string> _ldapPaths = new List<string>(); 
        internal List<string> _domains = new List<string>();
        /// <summary>
        /// This file only reads this flag. While it is true, GetOrganizationalUnitDetails throws
        /// when the lookup returns no rows.
        /// </summary>
        internal bool _raiseError = true;
        
        /// <summary>
        /// An LDAP AND filter. GetOrganizationalUnitsWithQuery inserts extra clauses just before
        /// its final closing parenthesis, so they are ANDed with the class test.
        /// </summary>
        private const string FILTER_OU = "(&(objectclass=organizationalunit))";
     
        #endregion

        #region Forward Constructors

        /// <summary>
        /// Leaves the LDAP path and domain lists empty. DescribeOUObject uses this form because
        /// building definitions needs no directory access.
        /// </summary>
        public OrganizationalUnit()
        {
            //this interface is used by the framwork to create a new object
        }

        public OrganizationalUnit(List<string> ldapPaths, List<string> domains)
        {
            _ldapPaths = ldapPaths;
            _domains = domains;
        }

        public OrganizationalUnit(string name, string desc)
        {
            Name = name;
            Description = desc;
        }

        #endregion

        #region Service Object Definition

        internal ServiceObject DescribeOUObject()
        {
            // A separate instance is created only to build the property and method definitions.
            // Nothing here contacts the directory.
            OrganizationalUnit activeDirectoryOrganizationalUnit = new OrganizationalUnit();
            
            ServiceObject serviceObject = new ServiceObject(Resources.ADOUSO);
            ServiceFolder rootFolder = new ServiceFolder(Resources.ADOUDisplayName);          
            // The service object is placed in a root folder that carries the same display name as
            // the object.
            rootFolder.Add(serviceObject);
            serviceObject.Type = "OU";
            serviceObject.Active = true;
            serviceObject.MetaData.DisplayName = Resources.ADOUDisplayName;
            serviceObject.MetaData.Description = Resources.ADOUDesc;
            // "Name" and "Description" defined here are also the column names that every lookup
            // method writes into its DataTable.
            serviceObject.Properties = activeDirectoryOrganizationalUnit.GetProperties();
            serviceObject.Methods = activeDirectoryOrganizationalUnit.GetMethods();


            return serviceObject;
        }

        public Properties GetProperties()
        {
            try
            {
                Properties activeDirectoryOrganizationalUnitProperties = new Properties();

                activeDirectoryOrganizationalUnitProperties.Create(new Property("Name", "System.String", SoType.Text, new MetaData("Name", "OU Name")));
                activeDirectoryOrganizationalUnitProperties.Create(new Property("Description", "System.String", SoType.Text, new MetaData("Description", "Description")));

                return activeDirectoryOrganizationalUnitProperties;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        ///<summary>
        /// This method returns the methods for an Organizational Unit
        ///</summary>
        public Methods GetMethods()
        {
            Methods organizationalUnitMethods = new Methods();

            // The list method has no required parameters and takes an optional Name input. It
            // returns Name and Description for each OU.
            Method getOrganizationalUnitsMethod = new Method("GetOrganizationalUnits", MethodType.List, new MetaData("GetOrganizationalUnits", "Gets all the Organizational Units in AD"), null, null, this.GetInputProperties("GetOrganizationalUnits"), this.GetReturnProperties("GetOrganizationalUnits"));
            organizationalUnitMethods.Create(getOrganizationalUnitsMethod);

            // The read method requires the OrganizationalUnit parameter. GetInputProperties
            // returns null for this name, so the method gets no input properties.
            Method getOrganizationalUnitDetailMethod = new Method("GetOrganizationalUnitDetails", MethodType.Read, new MetaData("GetOrganizationalUnitDetails", "Gets the details of he Organizational Unit"), null, this.GetMethodParameters("GetOrganizationalUnitDetails"), this.GetInputProperties("GetOrganizationalUnitDetails"), this.GetReturnProperties("GetOrganizationalUnitDetails"));
            organizationalUnitMethods.Create(getOrganizationalUnitDetailMethod);

            return organizationalUnitMethods;
        }

        ///<summary>
        /// This method determines the inputs for an OU job.
        ///</summary>
        private InputProperties GetInputProperties(string type)
        {
            try
            {
                InputProperties inputProperties = new InputProperties();

                // The list names and their WithQuery variant get a single Name input. Every other
                // name, including the detail methods, gets null.
                if (type == "GetOrganizationalUnits" || type == "GetOrganizationalUnitsWithQuery")
                {
                    inputProperties.Add(new Property("Name", "System.String", SoType.Text, new MetaData("Name", "OU Name")));

                    return inputProperties;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        ///<summary>
        /// This method determines the return types for a job.
        ///</summary>
        private ReturnProperties GetReturnProperties(string type)
        {
            try
            {
                ReturnProperties returnProperties = new ReturnProperties();

                // The list and detail names return the same two properties. Any name that is not
                // listed returns null instead of an empty collection.
                switch (type)
                {
                    case "GetOrganizationalUnits":
                    case "GetOrganizationalUnitsWithQuery":
                        returnProperties.Add(new Property("Name", "System.String", SoType.Text, new MetaData("Name", "OU Name")));
                        returnProperties.Add(new Property("Description", "System.String", SoType.Text, new MetaData("Description", "Description")));
                        
                        return returnProperties;
                    case "GetOrganizationalUnitDetails":
                    case "GetOrganizationalUnitDetailsWithQuery":
                        returnProperties.Add(new Property("Name", "System.String", SoType.Text, new MetaData("Name", "OU Name")));
                        returnProperties.Add(new Property("Description", "System.String", SoType.Text, new MetaData("Description", "Description")));

                        return returnProperties;

                    default:
                        return null;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        ///<summary>
        /// This method determines the method parameters required for an Get.
        ///</summary>
        private MethodParameters GetMethodParameters(string type)
        {
            MethodParameters methodParameters = new MethodParameters();

            // Only the detail names get the required OrganizationalUnit parameter. Other names
            // return null, not an empty collection.
            if (type == "GetOrganizationalUnitDetails" || type == "GetOrganizationalUnitDetailsWithQuery")
            {
                methodParameters.Create(new MethodParameter("OrganizationalUnit", "System.String", SoType.Text, new MetaData("OrganizationalUnit", "Organizational Unit Name")));
            }
            else
            {
                return null;
            }

            return methodParameters;
        }

        #endregion

        public DataTable GetOrganizationalUnits(Dictionary<string, object> filter)
        {
            // The filter dictionary must not be null. If the Name key is missing or holds null,
            // null is passed as the name to FindSecurityOrganizationalUnits.
            object Name = null;
            //Get the input parameters from the dictionary 
            if (filter.ContainsKey("Name"))
            {
                filter.TryGetValue("Name", out Name);
            }
            
            //Initialize the Active directory DataService to return a list of organizational units
            Common iCommon = new Common();
            // A non-string Name value is converted with ToString before the search.
            var adorg = iCommon.InitAdum(_ldapPaths, _domains).FindSecurityOrganizationalUnits(Name == null ? null: Name.ToString(), null, null);
            System.Data.DataTable DT = new System.Data.DataTable("OrgUnits");

            //Create the Name and Description Columns
            DT.Columns.Add("Name", typeof(System.String));
            DT.Columns.Add("Description", typeof(System.String));
            
            //Parse the data returned from ADUM and add it t the datatable.
            if (adorg != null)
                foreach (ADUM.K2UserManager2.OrganizationalUnit ou in adorg)
                {
                    System.Data.DataRow DR = DT.NewRow();

                    DR["Name"] = ou.Name;
                    DR["Description"] = ou.Description;

                    DT.Rows.Add(DR);
                }

            //Return the list of organizational units as datatable
            return DT;
        }

        public DataTable GetOrganizationalUnitDetails(Dictionary<string, object> filter)
        {
            object OrganizationalUnit = null;

            //Get the input parameters from the dictionary 
            if (filter.ContainsKey("OrganizationalUnit"))
            {
                filter.TryGetValue("OrganizationalUnit", out OrganizationalUnit);
            }


            //Determine if an organizational unit was specified.
            string OrganizationalUnitName = OrganizationalUnit != null ? OrganizationalUnit.ToString() : null;

            //If it was not specified them throw an error.
            if (String.IsNullOrEmpty(OrganizationalUnitName))
            {
                // The message text comes from the Resources.ex_PrimaryGroup entry.
                throw new Exception(Resources.ex_PrimaryGroup);
            }

            //Initialize the Active directory DataService to return a list of organizational units
            Common iCommon = new Common();
            // This is the same search that the list method runs, but here the name is always
            // non-empty.
            var adorg = iCommon.InitAdum(_ldapPaths, _domains).FindSecurityOrganizationalUnits(OrganizationalUnitName, null, null);
            System.Data.DataTable DT = new System.Data.DataTable("OrgUnits");

            //Create the Name and Description Columns
            DT.Columns.Add("Name", typeof(System.String));
            DT.Columns.Add("Description", typeof(System.String));

            //Parse the data returned from ADUM and add it t the datatable.
            if (adorg != null)
                foreach (ADUM.K2UserManager2.OrganizationalUnit ou in adorg)
                {
                    System.Data.DataRow DR = DT.NewRow();

                    DR["Name"] = ou.Name;
                    DR["Description"] = ou.Description;

                    DT.Rows.Add(DR);
                }

            //Check if there are any rows in the datatable.
            if (DT.Rows.Count == 0 && _raiseError)
            {
                //Raise an execption if the OU can not be resolved.
                throw new Exception(String.Format(Resources.ex_CouldNotResolve, "OrganizationalUnit", OrganizationalUnitName));
            }

            return DT;
        }

        internal System.Data.DataTable GetOrganizationalUnitsWithQuery(Dictionary<string, object> props, Dictionary<string, object> parms, string query, List<string> requestedproperties)
        {
            Common iCommon = new Common();
            var adum = iCommon.InitAdum(_ldapPaths, _domains);
            // Puts the caller's clause before the last ')'. For example, "(name=Sales)" becomes
            // "(&(objectclass=organizationalunit)(name=Sales))". A null query makes Insert throw,
            // and an empty one leaves the filter unchanged.
            query = FILTER_OU.Insert(FILTER_OU.Length - 1, query);
            // The mapping uses the parms values and requestedproperties for the OU query type. Its
            // result is ANDed into the filter only when it is non-empty.
            string filterdefault = iCommon.MapServicePropertiesToADUMPropertiesForQueryType(parms, Common.eQueryType.OU, requestedproperties);
            if (!string.IsNullOrEmpty(filterdefault))
            {
                // Again inserted before the final ')', so every clause stays inside the outer AND.
                // For example, "(&(objectclass=organizationalunit)(name=Sales)X)" for a mapped
                // clause X.
                query = query.Insert(query.Length - 1, filterdefault);
            }
            // requestedproperties must not be null, because it is converted to an array for the
            // attributes to load.
            var adOU = adum.FindSecurityOUsWithQuery(query, requestedproperties.ToArray());
            // The table starts empty with the same schema, so a null result returns zero rows
            // rather than null.
            DataTable DT = GetDataTable();
            if (adOU != null)
            {
                DT = MergeOUWithDataTable(adOU, DT);
            }

            adum = null;
            adOU = null;
            return DT;
        }
       
        /// <summary>
        /// Builds the same table name and columns that the two public lookups create inline.
        /// </summary>
        private DataTable GetDataTable()
        {
            //Initialize the Organization datatable
            DataTable DT = new System.Data.DataTable("OrgUnits");

            //Create the Name and Description Columns
            DT.Columns.Add("Name", typeof(System.String));
            DT.Columns.Add("Description", typeof(System.String));
            return DT;
        }

        /// <summary>
        /// Appends one row per OU to the table passed in and returns that same instance, not a
        /// copy.
        /// </summary>
        private DataTable MergeOUWithDataTable(ADUM.K2UserManager2.OrganizationalUnits ous, DataTable datatable)
        {
            foreach (ADUM.K2UserManager2.OrganizationalUnit ou in ous)
            {
                System.Data.DataRow DR = datatable.NewRow();

                DR["Name"] = ou.Name;
                DR["Description"] = ou.Description;

                datatable.Rows.Add(DR);
            }
            return datatable;
        }

        /// <summary>
        /// Only drops this object's references. The lists themselves are not cleared, so callers
        /// that still hold them keep their contents.
        /// </summary>
        public void Dispose()
        {
            this._ldapPaths = null;
            this._domains = null;
        }
    }
}
