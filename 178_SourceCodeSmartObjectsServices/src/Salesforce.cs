/*
 * Exposes a Salesforce integration as a SmartObject service. GetConfigSection registers path and
 * name settings and a .NET-to-SoType map. DescribeSchema builds the metadata file path and passes
 * it to SalesforceDescribe, which reads the metadata XML and adds one service object, with its
 * properties and methods, for each child element of the root. Execute and Rollback both delegate
 * to SalesforceExecute, and the _RollbackInput field, passed by reference to ExecuteSF, is the
 * only value carried from one call to the other.
 */
using System;
using System.Collections.Generic;
using System.Transactions;
using System.Xml;
using System.Xml.XPath;

using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services
{
    public class Salesforce:ServiceAssemblyBase
    {
        /// <summary>
        /// Starts empty and is passed by ref to ExecuteSF, so ExecuteSF can set it; Rollback hands
        /// whatever it holds to RollbackSF, so a Rollback with no earlier Execute on this instance
        /// passes an empty string.
        /// </summary>
        string _RollbackInput = "";
        public Salesforce()
        {
        }
        public override string DescribeSchema()
        {
            string MetaFullname = (Service.ServiceConfiguration["metapath"]).ToString();
            string MetaFilename = (Service.ServiceConfiguration["metaname"]).ToString();
            // The path is joined only when both settings are non-blank, with a backslash added if
            // missing: "C:\meta" plus "sf.xml" gives "C:\meta\sf.xml", and "C:\meta\" gets no
            // second slash. If either is blank, only a message is added and the bare folder value
            // still goes on to the check and the build.
            if (MetaFullname.Trim() != "" && MetaFilename.Trim() != "")
            {
                if (MetaFullname.Substring(MetaFullname.Length - 1, 1) != "\\") { MetaFullname += "\\"; }
                MetaFullname += MetaFilename;
            }
            else
                ServicePackage.ServiceMessages.Add("MetaData path or name missing.");

            // Matches the listed punctuation, relative segments such as "..\" or "./", semicolons,
            // and any colon not directly after an uppercase letter. So "C:\meta" passes but
            // "c:\meta" matches, because the regex is case-sensitive.
            System.Text.RegularExpressions.Regex invalidPath = new System.Text.RegularExpressions.Regex(
             @"([,!@#$%^&*\[\]]+|\\\.\.|\\\\\.|\.\.\\\|\.\\\|\.\.\/|\.\/|\/\.\.|\/\.|;|(?<![A-Z]):)");
            // A match only records a message; the schema build below still runs with the same
            // path.
            if (invalidPath.IsMatch(MetaFullname))
            {
                ServicePackage.ServiceMessages.Add("Metadata fullname is invalid.");
            }
            Service.Name = "Salesforce";
            Service.MetaData.DisplayName = "Salesforce";
            Service.MetaData.Description = "Salesforce integration component";

            SalesforceDescribe CreateSchema = new SalesforceDescribe();
            // Any exception from the build becomes an error message, so base.DescribeSchema still
            // runs with whatever objects were added before the failure.
            try
            {
                CreateSchema.BuildSalesForceSchema(Service, MetaFullname);
            }
            catch (Exception e) { ServicePackage.ServiceMessages.Add(e.Message, MessageSeverity.Error, e.ToString()); }
            return base.DescribeSchema();
        }
        public override string GetConfigSection()
        {
            // Every setting is registered as required with an empty default; of these, only
            // metapath and metaname are read in DescribeSchema.
            Service.ServiceConfiguration.Add("metapath", true, "");
            Service.ServiceConfiguration.Add("wsdlpath", true, "");
            Service.ServiceConfiguration.Add("createpath", true, "");
            Service.ServiceConfiguration.Add("updatepath", true, "");
            Service.ServiceConfiguration.Add("deletepath", true, "");
            Service.ServiceConfiguration.Add("querypath", true, "");
            Service.ServiceConfiguration.Add("metaname", true, "");
            Service.ServiceConfiguration.Add("wsdlname", true, "");
            Service.ServiceConfiguration.Add("createname", true, "");
            Service.ServiceConfiguration.Add("updatename", true, "");
            Service.ServiceConfiguration.Add("deletename", true, "");
            Service.ServiceConfiguration.Add("queryname", true, "");
            // The keys are .NET type names as they appear in the metadata's MSNETtype attribute.
            // setSoType maps the same names and also maps System.String[], which this table lacks.
            var MSNETSFproptypemap = new TypeMappings();
            MSNETSFproptypemap.Add("System.String", SoType.Text);
            MSNETSFproptypemap.Add("System.Object", SoType.Memo);
            MSNETSFproptypemap.Add("System.Byte[]", SoType.Memo);
            MSNETSFproptypemap.Add("System.Int16", SoType.Number);
            MSNETSFproptypemap.Add("System.Int32", SoType.Number);
            MSNETSFproptypemap.Add("System.Int64", SoType.Number);
            MSNETSFproptypemap.Add("System.Double", SoType.Decimal);
            MSNETSFproptypemap.Add("System.Decimal", SoType.Decimal);
            MSNETSFproptypemap.Add("System.Boolean", SoType.YesNo);
            MSNETSFproptypemap.Add("System.DateTime", SoType.DateTime);

            Service.ServiceConfiguration.Add("MSNETSFproptypemap", true, MSNETSFproptypemap);
            // Callers must supply credentials, and the service runs under the caller's identity.
            Service.ServiceConfiguration.ServiceAuthentication.IsRequired = true;
            Service.ServiceConfiguration.ServiceAuthentication.Impersonate = true;
            return base.GetConfigSection();
        }
        public override void Execute()
        {
            SalesforceExecute sfexecute = new SalesforceExecute();
            sfexecute.ExecuteSF(Service,ServicePackage,ref _RollbackInput);
        }
        public override void Extend()
        {
            // Extending the schema is not supported; this always throws.
            throw new Exception(SmartObjects.Services.SalesForce.SOSFresource.ErrorExtendNotSupported);
        }
        public override void Rollback(Enlistment enlistment)
        {
            // A fresh SalesforceExecute is used, so _RollbackInput is the only state it gets from
            // the earlier Execute.
            SalesforceExecute sfexecute = new SalesforceExecute();
            sfexecute.RollbackSF(_RollbackInput,Service);
        }
    }
    /// <summary>
    /// Holds no fields, so one instance can build schemas for any number of services.
    /// </summary>
    public class SalesforceDescribe
    {
        public SalesforceDescribe()
        {
        }

        /// <summary>
        /// Expects a root element whose children are objects with name, label, createable,
        /// updateable and deletable attributes, and whose grandchildren are fields named by their
        /// element names and carrying MSNETtype, label and the flags used in the XPath filters.
        /// </summary>
        public void BuildSalesForceSchema(ServiceInstance svcInstance, string MetaFullname)
        {
            try
            {
                XPathDocument xpdocMetaData = null;
                try
                {
                    XmlReaderSettings xrsMetaData = new XmlReaderSettings();
                    // DTDs are ignored and no resolver is set, so loading does not fetch external
                    // resources. Any load failure is rethrown with the path included in the
                    // message.
                    xrsMetaData.DtdProcessing = DtdProcessing.Ignore;
                    xrsMetaData.XmlResolver = null;
                    using (XmlReader xrMetaData = XmlReader.Create(MetaFullname, xrsMetaData))
                    {
                        xpdocMetaData = new XPathDocument(xrMetaData);
                    }
                }
                catch (Exception contE) { throw new Exception("Could not load the Meta data xml file at the path indicated." + Environment.NewLine + "File path provided: " + MetaFullname, contE); }

                XPathNavigator xpnavMetaData = xpdocMetaData.CreateNavigator();

                // MoveToRoot then MoveToFirstChild puts the navigator on the document element, so
                // "*" selects its children, the objects.
                xpnavMetaData.MoveToRoot();
                xpnavMetaData.MoveToFirstChild();
                XPathNodeIterator xpniObject = xpnavMetaData.Select(@"*");
                // Each loop in this class uses the same pattern. One MoveNext positions the
                // iterator on the first node, then Count iterations each read Current and advance.
                // With no matches, Count is 0 and the body never runs.
                xpniObject.MoveNext();
                for (int i = 0; i <= xpniObject.Count - 1; i++)
                {
                    // BuildServiceObject reads the iterator's Current, so it must be called before
                    // the MoveNext that follows.
                    svcInstance.ServiceObjects.Add(BuildServiceObject(xpniObject));
                    xpniObject.MoveNext();
                }
                // When a security provider is set, the stored user name and password are blanked
                // after the build.
                if (!String.IsNullOrEmpty(svcInstance.ServiceConfiguration.ServiceAuthentication.SecurityProvider))
                {
                    svcInstance.ServiceConfiguration.ServiceAuthentication.UserName = "";
                    svcInstance.ServiceConfiguration.ServiceAuthentication.Password = "";
                }
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Create is added only when createable is exactly "True", since the comparison is
        /// case-sensitive. Update and Delete also need a property named "Id". Read and GetList are
        /// always added, and in that order after the others.
        /// </summary>
        private ServiceObject BuildServiceObject(XPathNodeIterator xpiObj)
        {
            var svcobjObject = new ServiceObject();
            svcobjObject.Name = xpiObj.Current.GetAttribute("name", "");
            svcobjObject.MetaData.DisplayName = xpiObj.Current.GetAttribute("label", "");
            svcobjObject.MetaData.Description = "";
            svcobjObject.Active = true;
            XPathNodeIterator xpiProp = xpiObj.Current.Select(@"*");
            xpiProp.MoveNext();
            // One property per child element, so field element names become property names and are
            // later used as lookup keys in the method builders.
            for (int i = 0; i <= xpiProp.Count - 1; i++)
            {
                svcobjObject.Properties.Add(BuildServiceObjectProperty(xpiProp));
                xpiProp.MoveNext();
            }
            if (xpiObj.Current.GetAttribute("createable", "") == "True")
            {
                svcobjObject.Methods.Add(BuildServiceObjectCreateMethod(svcobjObject.Properties, xpiObj));
            }
            if (xpiObj.Current.GetAttribute("updateable", "") == "True" && svcobjObject.Properties.Contains("Id"))
            {
                svcobjObject.Methods.Add(BuildServiceObjectUpdateMethod(svcobjObject.Properties, xpiObj));
            }
            if (xpiObj.Current.GetAttribute("deletable", "") == "True" && svcobjObject.Properties.Contains("Id"))
            {
                svcobjObject.Methods.Add(BuildServiceObjectDeleteMethod(svcobjObject.Properties, xpiObj));
            }
            svcobjObject.Methods.Add(BuildServiceObjectReadMethod(svcobjObject.Properties, xpiObj));
            svcobjObject.Methods.Add(BuildServiceObjectListMethod(svcobjObject.Properties, xpiObj));
            return svcobjObject;
        }
        private Property BuildServiceObjectProperty(XPathNodeIterator xpiProp)
        {

            var svcpropProperty = new Property();
            svcpropProperty.Name = (xpiProp.Current.Name).ToString();
            // If the MSNETtype attribute is absent, GetAttribute yields an empty string and
            // setSoType throws. That aborts the whole build, which DescribeSchema turns into an
            // error message.
            svcpropProperty.Type = xpiProp.Current.GetAttribute("MSNETtype", "");
            svcpropProperty.SoType = setSoType(svcpropProperty.Type);
            svcpropProperty.MetaData.DisplayName = xpiProp.Current.GetAttribute("label", "");
            svcpropProperty.MetaData.Description = "";
            return svcpropProperty;
        }

        private Method BuildServiceObjectCreateMethod(Properties svcProps, XPathNodeIterator xpiObj)
        {
            var svcmethoMethod = new Method();
            svcmethoMethod.Name = "Create";
            svcmethoMethod.Type = MethodType.Create;
            svcmethoMethod.MetaData.DisplayName = "Create " + xpiObj.Current.GetAttribute("label", "");
            svcmethoMethod.MetaData.Description = "Create a new " + xpiObj.Current.GetAttribute("label", "") + " record";

            int i = 0;
            // Required means createable and either a name field or not nillable. A field with
            // createable='True' and nillable='False' is required and an input; with
            // nillable='True' and nameField='False' it is only an input.
            XPathNodeIterator xpiProp = xpiObj.Current.Select(@"*[@createable='True' and (@nameField='True' or @nillable='False')]");
            xpiProp.MoveNext();
            for (i = 0; i <= xpiProp.Count - 1; i++)
            {
                // The indexer lookup uses the element name, so it finds the property that
                // BuildServiceObjectProperty created from the same element.
                svcmethoMethod.Validation.RequiredProperties.Add(svcProps[xpiProp.Current.Name]);
                xpiProp.MoveNext();
            }

            XPathNodeIterator xpiInput = xpiObj.Current.Select(@"*[@createable='True']");
            xpiInput.MoveNext();
            for (i = 0; i <= xpiInput.Count - 1; i++)
            {
                svcmethoMethod.InputProperties.Add(xpiInput.Current.Name);
                xpiInput.MoveNext();
            }

            // Returns the id-typed fields, those with soapType tnsID and type id, so the new
            // record's id comes back.
            XPathNodeIterator xpiReturn = xpiObj.Current.Select(@"*[@soapType='tnsID' and @type='id']");
            xpiReturn.MoveNext();
            for (i = 0; i <= xpiReturn.Count - 1; i++)
            {
                svcmethoMethod.ReturnProperties.Add(svcProps[xpiReturn.Current.Name]);
                xpiReturn.MoveNext();
            }
            return svcmethoMethod;
        }
        private Method BuildServiceObjectUpdateMethod(Properties svcProps, XPathNodeIterator xpiObj)
        {
            var svcmethoMethod = new Method();
            svcmethoMethod.Name = "Update";
            svcmethoMethod.Type = MethodType.Update;
            svcmethoMethod.MetaData.DisplayName = "Update " + xpiObj.Current.GetAttribute("label", "");
            svcmethoMethod.MetaData.Description = "Update " + xpiObj.Current.GetAttribute("label", "");

            int i = 0;
            // Id-typed fields must be supplied so the record to change can be identified.
            XPathNodeIterator xpiProp = xpiObj.Current.Select(@"*[@soapType='tnsID' and @type='id']");
            xpiProp.MoveNext();
            for (i = 0; i <= xpiProp.Count - 1; i++)
            {
                svcmethoMethod.Validation.RequiredProperties.Add(svcProps[xpiProp.Current.Name]);
                xpiProp.MoveNext();
            }

            // Inputs are the updateable fields plus the id fields; the id is included even when it
            // is not updateable itself.
            XPathNodeIterator xpiInput = xpiObj.Current.Select(@"*[@updateable='True' or (@soapType='tnsID' and @type='id')]");
            xpiInput.MoveNext();
            for (i = 0; i <= xpiInput.Count - 1; i++)
            {
                svcmethoMethod.InputProperties.Add(xpiInput.Current.Name);
                xpiInput.MoveNext();
            }

            // "Id" is present here because BuildServiceObject only calls this method after
            // checking Properties.Contains("Id").
            svcmethoMethod.ReturnProperties.Add(svcProps["Id"]);
            
            return svcmethoMethod;
        }
        private Method BuildServiceObjectDeleteMethod(Properties svcProps, XPathNodeIterator xpiObj)
        {
            var svcmethoMethod = new Method();
            svcmethoMethod.Name = "Delete";
            svcmethoMethod.Type = MethodType.Delete;
            svcmethoMethod.MetaData.DisplayName = "Delete " + xpiObj.Current.GetAttribute("label", "");
            svcmethoMethod.MetaData.Description = "Delete " + xpiObj.Current.GetAttribute("label", "");
            int i = 0;
            // Id-typed fields are both the only required properties and the only inputs; as with
            // Update, the caller has already confirmed that "Id" exists.
            XPathNodeIterator xpiProp = xpiObj.Current.Select(@"*[@soapType='tnsID' and @type='id']");
            xpiProp.MoveNext();
            for (i = 0; i <= xpiProp.Count - 1; i++)
            {
                svcmethoMethod.Validation.RequiredProperties.Add(svcProps[xpiProp.Current.Name]);
                xpiProp.MoveNext();
            }

            XPathNodeIterator xpiInput = xpiObj.Current.Select(@"*[@soapType='tnsID' and @type='id']");
            xpiInput.MoveNext();
            for (i = 0; i <= xpiInput.Count - 1; i++)
            {
                svcmethoMethod.InputProperties.Add(xpiInput.Current.Name);
                xpiInput.MoveNext();
            }

            svcmethoMethod.ReturnProperties.Add(svcProps["Id"]);

            return svcmethoMethod;
        }
        private Method BuildServiceObjectReadMethod(Properties svcProps, XPathNodeIterator xpiObj)
        {
            var svcmethoMethod = new Method();
            svcmethoMethod.Name = "Read";
            svcmethoMethod.Type = MethodType.Read;
            svcmethoMethod.MetaData.DisplayName = "Get single " + xpiObj.Current.GetAttribute("label", "");
            svcmethoMethod.MetaData.Description = "Get single " + xpiObj.Current.GetAttribute("label", "") + " record";

            int i = 0;
            // Only id fields are required, while every field is accepted as input and returned.
            XPathNodeIterator xpiProp = xpiObj.Current.Select(@"*[@soapType='tnsID' and @type='id']");
            xpiProp.MoveNext();
            for (i = 0; i <= xpiProp.Count - 1; i++)
            {
                svcmethoMethod.Validation.RequiredProperties.Add(svcProps[xpiProp.Current.Name]);
                xpiProp.MoveNext();
            }

            XPathNodeIterator xpiInput = xpiObj.Current.Select(@"*");
            xpiInput.MoveNext();
            for (i = 0; i <= xpiInput.Count - 1; i++)
            {
                svcmethoMethod.InputProperties.Add(xpiInput.Current.Name);
                xpiInput.MoveNext();
            }

            XPathNodeIterator xpiReturn = xpiObj.Current.Select(@"*");
            xpiReturn.MoveNext();
            for (i = 0; i <= xpiReturn.Count - 1; i++)
            {
                svcmethoMethod.ReturnProperties.Add(svcProps[xpiReturn.Current.Name]);
                xpiReturn.MoveNext();
            }
            return svcmethoMethod;
        }
        private Method BuildServiceObjectListMethod(Properties svcProps, XPathNodeIterator xpiObj)
        {
            var svcmethoMethod = new Method();
            svcmethoMethod.Name = "GetList";
            svcmethoMethod.Type = MethodType.List;
            svcmethoMethod.MetaData.DisplayName = "List " + xpiObj.Current.GetAttribute("label", "") + "(s)";
            svcmethoMethod.MetaData.Description = "List " + xpiObj.Current.GetAttribute("label", "") + " record(s)";

            // No required properties are set, so every field is an optional input and every field
            // is returned for each record.
            int i = 0;
            XPathNodeIterator xpiInput = xpiObj.Current.Select(@"*");
            xpiInput.MoveNext();
            for (i = 0; i <= xpiInput.Count - 1; i++)
            {
                svcmethoMethod.InputProperties.Add(xpiInput.Current.Name);
                xpiInput.MoveNext();
            }

            XPathNodeIterator xpiReturn = xpiObj.Current.Select(@"*");
            xpiReturn.MoveNext();
            for (i = 0; i <= xpiReturn.Count - 1; i++)
            {
                svcmethoMethod.ReturnProperties.Add(svcProps[xpiReturn.Current.Name]);
                xpiReturn.MoveNext();
            }
            return svcmethoMethod;
        }
        private SoType setSoType(string MSNETtype)
        {
            // Matches the exact .NET type name. Unlike the map in GetConfigSection, it also maps
            // System.String[] to Memo; any other name, including an empty one, throws with the
            // name appended to the message.
            switch (MSNETtype)
            {
                case "System.String":
                    return SoType.Text;
                case "System.Object":
                    return SoType.Memo;
                case "System.String[]":
                    return SoType.Memo;
                case "System.Byte[]":
                    return SoType.Memo;
                case "System.Int16":
                    return SoType.Number;
                case "System.Int32":
                    return SoType.Number;
                case "System.Int64":
                    return SoType.Number;
                case "System.Double":
                    return SoType.Decimal;
                case "System.Decimal":
                    return SoType.Decimal;
                case "System.Boolean":
                    return SoType.YesNo;
                case "System.DateTime":
                    return SoType.DateTime;
                default:
                    throw new Exception(SmartObjects.Services.SalesForce.SOSFresource.ErrorUnsupportedMSType + " " + MSNETtype);
            }
        }


    }
}
