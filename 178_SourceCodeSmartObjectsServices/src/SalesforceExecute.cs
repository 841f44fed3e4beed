/*
 * Runs SmartObject service methods against Salesforce. It turns service-object properties into XML
 * requests, passes them to types loaded at run time from configured assembly files, and maps the
 * XML replies back onto the service package. ExecuteSF visits each named method of each service
 * object, checks credentials and configured paths, and then calls the matching build, invoke and
 * pack helpers in that order. Create and Update also enlist the instance's parent in the ambient
 * transaction and leave in sfRollBackInput the XML needed to undo them: a delete by the new Id, or
 * an update back to values read just before the change. RollbackSF later replays that XML and
 * throws if the reply carries an error. The sessionID and sessionURL fields are passed by
 * reference to every invoke call, so calls made through one instance share them.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Serialization;
using System.Net;
using System.Text.RegularExpressions;
using System.Reflection;
using System.CodeDom.Compiler;
using System.IO;
using System.Resources;
using System.Security.Principal;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.SalesForce;
using System.Transactions;
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services
{
    /// <summary>
    /// An instance holds only the two session fields, so the execute, pre-update read and rollback
    /// calls made through the same instance send and receive the same session values.
    /// </summary>
    public class SalesforceExecute
    {
        /// <summary>
        /// Session identifier passed by reference into each loaded service method. It starts empty
        /// and takes whatever value the method leaves in its by-ref argument, so later calls on
        /// this instance send that value again.
        /// </summary>
        String sessionID = "";
        /// <summary>
        /// Server address that travels with sessionID. It is updated and reused in the same way
        /// after every invoke call.
        /// </summary>
        String sessionURL = "";
        #region public functions

        /// <summary>
        /// Nothing to set up; both session fields start as empty strings.
        /// </summary>
        public SalesforceExecute()
        {
        }

        /// <summary>
        /// Writes results into svcPack and may overwrite sfRollBackInput. Only the Create branch
        /// and the Update branch assign sfRollBackInput; Delete, Read and List leave it unchanged.
        /// Configuration problems throw before the remote call for the method being handled. Remote
        /// failures come back as error XML and become package messages rather than exceptions.
        /// </summary>
        public void ExecuteSF(ServiceInstance svcInst, ServicePackage svcPack, ref String sfRollBackInput)
        {
            try
            {
                // A match means the path is refused. The pattern matches any of the characters , !
                // @ # $ % ^ & * ( ) [ ], a semicolon, relative-directory sequences such as ../,
                // ./, /.. or \.., and any colon that does not directly follow an uppercase letter.
                // Example: C:\Services\sf.dll passes, while c:\Services\sf.dll (lowercase drive
                // letter) and C:\a\..\sf.dll are both refused.
                Regex ValidFilePath = new Regex
                (@"([,!@#$%^&*()\[\]]+|\\\.\.|\\\\\.|\.\.\\\||\.\\\||\.\.\/|\.\/|\/\.\.|\/\.|;|(?<![A-Z]):)");

                // These locals are declared once for all branches and reset at the start of each
                // method below.
                string inputUserName;
                string inputPassword;
                string inputWSDLPath;
                string inputWSDLName;
                string inputWSDLFullName;
                string inputCreatePath;
                string inputCreateName;
                string inputCreateFullName;
                string inputUpdatePath;
                string inputUpdateName;
                string inputUpdateFullName;
                string inputDeletePath;
                string inputDeleteName;
                string inputDeleteFullName;
                string inputQueryPath;
                string inputQueryName;
                string inputQueryFullName;
                string inputFormsPath;
                string inputFormsName;
                string inputFormsFullName;
                string inputSFInput;
                string actionResult;

                // The credentials come from the service authentication settings and are handed
                // unchanged to every loaded method as its second and third arguments.
                inputUserName = svcInst.ServiceConfiguration.ServiceAuthentication.UserName;
                inputPassword = svcInst.ServiceConfiguration.ServiceAuthentication.Password;
                // Throws only when the trimmed user name and the untrimmed password are both
                // empty; if either one is set, execution continues. A null user name throws on
                // Trim before this message can be produced.
                if (inputUserName.Trim() == "" && inputPassword == "") { throw new Exception(SOSFresource.ErrorNoUserNamePassword); }

                // The WSDL location is required for every method type. Its joined full name is
                // passed to the loaded assembly as the fourth argument and is not opened here.
                inputWSDLPath = (string)svcInst.ServiceConfiguration["wsdlpath"];
                inputWSDLName = (string)svcInst.ServiceConfiguration["wsdlname"];
                // Both values must be non-blank. A null value throws on Trim instead of reaching
                // the missing-value message.
                if (inputWSDLPath.Trim() != "" && inputWSDLName.Trim() != "")
                {
                    // Appends a backslash when it is missing so path and name join correctly.
                    // Example: C:\wsdl with sf.wsdl becomes C:\wsdl\sf.wsdl. The non-blank check
                    // guarantees a Length of at least 1 for Substring.
                    if (inputWSDLPath.Substring(inputWSDLPath.Length - 1, 1) != "\\") { inputWSDLPath = inputWSDLPath + "\\"; }
                }
                else { throw new Exception("WSDL path or name missing."); }
                inputWSDLFullName = inputWSDLPath + inputWSDLName;
                // The pattern is tested on the joined full name, so a refused sequence in either
                // part, or one formed across the join, rejects it.
                if (ValidFilePath.IsMatch(inputWSDLFullName)) { throw new Exception("WSDL path and name invalid."); }

                
                // Service objects and their methods are visited in collection order. Each named
                // method whose type has a case below runs in this single call.
                foreach (ServiceObject inputServiceObject in svcInst.ServiceObjects)
                {
                    foreach (Method inputMethod in inputServiceObject.Methods)
                    {
                        // Methods with a null or empty name are skipped entirely.
                        if (inputMethod.Name != null && inputMethod.Name != "")
                        {
                            // Resetting the per-method values keeps a path from an earlier
                            // iteration from carrying over.
                            inputCreatePath = "";
                            inputCreateName = "";
                            inputCreateFullName = "";
                            inputUpdatePath = "";
                            inputUpdateName = "";
                            inputUpdateFullName = "";
                            inputDeletePath = "";
                            inputDeleteName = "";
                            inputDeleteFullName = "";
                            inputQueryPath = "";
                            inputQueryName = "";
                            inputQueryFullName = "";
                            inputFormsPath = "";
                            inputFormsName = "";
                            inputFormsFullName = "";
                            inputSFInput = "";
                            actionResult = "";
                            // Reads the ambient transaction separately in the Create branch and in
                            // the Update branch.
                            Transaction txn;

                            // Any type other than Create, Update, Delete, Read or List falls to
                            // default and does nothing.
                            switch (inputMethod.Type)
                            {
                                default:
                                    break;

                                /* CREATE special */
                                case MethodType.Create:
                                    /* location */
                                    inputCreatePath = (string)svcInst.ServiceConfiguration["createpath"];
                                    // The create path and name point to an assembly file;
                                    // invokeSalesforceCreate loads it with Assembly.LoadFrom.
                                    inputCreateName = (string)svcInst.ServiceConfiguration["createname"];
                                    if (inputCreatePath.Trim() != "" && inputCreateName.Trim() != "")
                                    {
                                        if (inputCreatePath.Substring(inputCreatePath.Length - 1, 1) != "\\") { inputCreatePath = inputCreatePath + "\\"; }
                                    }
                                    else { throw new Exception("Create path and name missing."); }
                                    inputCreateFullName = inputCreatePath + inputCreateName;
                                    if (ValidFilePath.IsMatch(inputCreateFullName)) { throw new Exception("Create path and name invalid."); }

                                    // Only Create and Update enlist. The instance's Parent is
                                    // passed as the volatile enlistment notification, so it
                                    // receives the transaction's notifications. When there is no
                                    // ambient transaction, nothing is enlisted.
                                    txn = Transaction.Current;
                                    if (txn != null)
                                    {
                                        txn.EnlistVolatile(svcInst.Parent, EnlistmentOptions.None);
                                    }
                                    
                                    /* build input object */
                                    inputSFInput = buildSalesforceCreateInput(inputServiceObject.Properties, inputServiceObject.Name);
                                    /* Invoke SF create */
                                    actionResult = invokeSalesforceCreate(inputSFInput, inputUserName, inputPassword, inputCreateFullName, inputWSDLFullName, ref sessionID, ref sessionURL);
                                    /* parse and pack output object to package */
                                    packSalesforceCreateResult(inputServiceObject, actionResult, svcPack);
                                    // This must run after packSalesforceCreateResult, because that
                                    // call writes the new record's Id into the Id property. The
                                    // delete XML built here therefore names the record just
                                    // created.
                                    sfRollBackInput = buildSalesforceDeleteInput(inputServiceObject.Properties, inputServiceObject.Name);

                                    break;

                                /* UPDATE special */
                                case MethodType.Update:
                                    /* location */
                                    inputUpdatePath = (string)svcInst.ServiceConfiguration["updatepath"];
                                    // The update path and name are validated exactly like the
                                    // create pair. RollbackSF reads the same settings again when
                                    // it undoes an update.
                                    inputUpdateName = (string)svcInst.ServiceConfiguration["updatename"];
                                    if (inputUpdatePath.Trim() != "" && inputUpdateName.Trim() != "")
                                    {
                                        if (inputUpdatePath.Substring(inputUpdatePath.Length - 1, 1) != "\\") { inputUpdatePath = inputUpdatePath + "\\"; }
                                    }
                                    else { throw new Exception("Update path and name missing."); }
                                    inputUpdateFullName = inputUpdatePath + inputUpdateName;
                                    if (ValidFilePath.IsMatch(inputUpdateFullName)) { throw new Exception("Update path and name invalid."); }

                                    txn = Transaction.Current;
                                    if (txn != null)
                                    {
                                        txn.EnlistVolatile(svcInst.Parent, EnlistmentOptions.None);
                                    }

                                    // Reads the record's current values into sfRollBackInput
                                    // before the update is sent, so the rollback XML reflects the
                                    // state before the change. The call processes each Update
                                    // method on each service object, not only this one. It throws
                                    // when the read fails, and that stops the update.
                                    ExecuteSFrollbackread(ref sfRollBackInput, svcInst);
                                    /* build input object */
                                    inputSFInput = buildSalesforceUpdateInput(inputServiceObject.Properties, inputServiceObject.Name);
                                    /* Invoke SF update */
                                    actionResult = invokeSalesforceUpdate(inputSFInput, inputUserName, inputPassword, inputUpdateFullName, inputWSDLFullName, ref sessionID, ref sessionURL);
                                    /* parse and pack output object to package */
                                    packSalesforceUpdateResult(inputServiceObject, actionResult, svcPack);

                                    break;
                                    
                                /* DELETE special */
                                case MethodType.Delete:
                                    /* location */
                                    inputDeletePath = (string)svcInst.ServiceConfiguration["deletepath"];
                                    inputDeleteName = (string)svcInst.ServiceConfiguration["deletename"];
                                    if (inputDeletePath.Trim() != "" && inputDeleteName.Trim() != "")
                                    {
                                        if (inputDeletePath.Substring(inputDeletePath.Length - 1, 1) != "\\") { inputDeletePath = inputDeletePath + "\\"; }
                                    }
                                    else { throw new Exception("Delete path and name missing."); }
                                    inputDeleteFullName = inputDeletePath + inputDeleteName;
                                    if (ValidFilePath.IsMatch(inputDeleteFullName)) { throw new Exception("Delete path and name invalid."); }

                                    /* build input object */
                                    inputSFInput = buildSalesforceDeleteInput(inputServiceObject.Properties, inputServiceObject.Name);
                                    /* Invoke SF delete */
                                    actionResult = invokeSalesforceDelete(inputSFInput, inputUserName, inputPassword, inputDeleteFullName, inputWSDLFullName, ref sessionID, ref sessionURL);
                                    /* parse and pack output object */
                                    packSalesforceDeleteResult(inputServiceObject, actionResult, svcPack);

                                    // Delete neither enlists nor assigns sfRollBackInput, and
                                    // RollbackSF has no case for Delete methods.
                                    break;

                                /* READ special */
                                case MethodType.Read:
                                    /* location */
                                    inputQueryPath = (string)svcInst.ServiceConfiguration["querypath"];
                                    // Read and List share the querypath and queryname settings and
                                    // load the same query type.
                                    inputQueryName = (string)svcInst.ServiceConfiguration["queryname"];
                                    if (inputQueryPath.Trim() != "" && inputQueryName.Trim() != "")
                                    {
                                        if (inputQueryPath.Substring(inputQueryPath.Length - 1, 1) != "\\") { inputQueryPath = inputQueryPath + "\\"; }
                                    }
                                    else { throw new Exception("Query path and name missing."); }
                                    inputQueryFullName = inputQueryPath + inputQueryName;
                                    if (ValidFilePath.IsMatch(inputQueryFullName)) { throw new Exception("Query path and name invalid."); }


                                    /* build input object */
                                    inputSFInput = buildSalesforceReadInput(inputServiceObject.Properties, inputServiceObject.Name);
                                    /* Invoke SF read */
                                    actionResult = invokeSalesforceRead(inputSFInput, inputUserName, inputPassword, inputQueryFullName, inputWSDLFullName, ref sessionID, ref sessionURL);
                                    /* parse and pack output object */
                                    packSalesforceReadResult(inputServiceObject, actionResult, svcPack);

                                    // packSalesforceReadResult has already overwritten the service
                                    // object's property values with the returned record values.
                                    break;

                                case MethodType.List:

                                    /* location */
                                    inputQueryPath = (string)svcInst.ServiceConfiguration["querypath"];
                                    inputQueryName = (string)svcInst.ServiceConfiguration["queryname"];
                                    if (inputQueryPath.Trim() != "" && inputQueryName.Trim() != "")
                                    {
                                        if (inputQueryPath.Substring(inputQueryPath.Length - 1, 1) != "\\") { inputQueryPath = inputQueryPath + "\\"; }
                                    }
                                    else { throw new Exception("Query path and name missing."); }
                                    inputQueryFullName = inputQueryPath + inputQueryName;
                                    if (ValidFilePath.IsMatch(inputQueryFullName)) { throw new Exception("Query path and name invalid."); }

                                    
                                    // read the filter set from design time
                                    SalesforceFilter filter = (inputMethod.Filter != null) && (inputMethod.Filter != string.Empty) ? new SalesforceFilter(inputMethod.Filter) : null;
                                    // A design-time filter string is parsed by SalesforceFilter
                                    // and rendered back with ToString. A null or empty Filter
                                    // gives an empty string, and buildSalesforceListInput then
                                    // builds conditions from property values instead.
                                    string filterStr = filter != null ? filter.ToString() : string.Empty;

                                    /* build input object */
                                    inputSFInput = buildSalesforceListInput(inputServiceObject.Properties, inputServiceObject.Name, filterStr);
                                    /* Invoke SF read */
                                    actionResult = invokeSalesforceList(inputSFInput, inputUserName, inputPassword, inputQueryFullName, inputWSDLFullName, ref sessionID, ref sessionURL);
                                    /* parse and pack output object */
                                    packSalesforceListResult(inputServiceObject, actionResult, svcPack);

                                    // if successful, remove filters set at design time
                                    if (svcPack.IsSuccessful)
                                    {
                                        // Clears the design-time filter only after a successful
                                        // list; on failure the filter stays on the method.
                                        inputMethod.Filter = null;
                                    }

                                    break;
                            }
                        }
                    }
                }
            }
            catch
            {
                // Rethrows the caught exception unchanged; no handling is added here.
                throw;
            }
        }

        #endregion

        #region Create

        /// <summary>
        /// Build the input XML object for Salesforce creation.
        /// </summary>
        /// <param name="svcProps">Properties from KO.</param>
        /// <returns></returns>
        private string buildSalesforceCreateInput(Properties svcProps, String ObjectName)
        {
            // Produces a root element holding a create element with sfobject set to ObjectName and
            // one sfproperty (sfname, sfvalue, sftype) per property with a non-empty value.
            // Example: Name=Acme and Phone=null give a single sfproperty for Name, and Phone is
            // left out of the request.
            try
            {
                XmlDocument svcDoc = new XmlDocument();
                XmlNode root;
                XmlElement mainElement;

                // The root element is created and appended first. mainElement is then reused for
                // the create element, which is attached to the root only after it has been filled.
                mainElement = svcDoc.CreateElement("K2sForce");
                svcDoc.AppendChild(mainElement);
                root = svcDoc.DocumentElement;

                mainElement = svcDoc.CreateElement("create");
                mainElement.SetAttribute("sfobject", ObjectName);

                XmlElement propElement;

                for (int propsCount = 0; propsCount <= svcProps.Count - 1; propsCount++)
                {
                    // A null value becomes an empty string and is skipped. The exact text scnull
                    // becomes -nill- through testSCNULL; that result is non-empty and is therefore
                    // sent.
                    string propValue = testSCNULL(svcProps[propsCount].Value == null ? "" : svcProps[propsCount].Value.ToString());
                    if (propValue != "")
                    {
                        // Binary properties are recognised by their type name. Their value is
                        // wrapped in a FileProperty, and its Content is sent as sfvalue instead of
                        // the raw value.
                        if (svcProps[propsCount].Type.ToString().Contains("System.Byte[]"))
                        {
                            // if the basic property type is a filetype, extract the content out of
                            // the file XML into a new tempoarary Basicproperty object
                            // This filetype is a postable XML document
                            FileProperty fileProp = new FileProperty();
                            fileProp.Value = svcProps[propsCount].Value;
                            propElement = svcDoc.CreateElement("sfproperty");
                            propElement.SetAttribute("sfname", svcProps[propsCount].Name);
                            propElement.SetAttribute("sfvalue", fileProp.Content);
                            propElement.SetAttribute("sftype", svcProps[propsCount].Type);
                        }
                        else
                        {
                            propElement = svcDoc.CreateElement("sfproperty");
                            propElement.SetAttribute("sfname", svcProps[propsCount].Name);
                            propElement.SetAttribute("sfvalue", propValue);
                            propElement.SetAttribute("sftype", svcProps[propsCount].Type);
                        }

                        // Each accepted property is appended in property-index order, so the
                        // request lists fields in the same order as the service object.
                        mainElement.AppendChild(propElement);

                    }
                }

                root.AppendChild(mainElement);

                // No XML declaration node was added, so OuterXml is just the root element and its
                // contents.
                return svcDoc.OuterXml;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Invokes the dynamically created Assembly - that is, the Salesforce web service, to create a new item.
        /// </summary>
        /// <param name="createXML">XML document describing properties to insert into salesforce.</param>
        /// <param name="userName">Service Account username.</param>
        /// <param name="password">Service Account password.</param>
        /// <param name="typeFullName">Fullname for the Salesforce web services.</param>
        /// <param name="wsdlFullName">Fullname for the Salesforce WSDL.</param>
        /// <param name="sessionID">SessionID to use for Session Persistence.</param>
        /// <param name="sessionURL">SessionURL to use for Session Persistence.</param>
        /// <returns></returns>
        private string invokeSalesforceCreate(string createXML, string userName, string password, string typeFullName, string wsdlFullName, ref string sessionID, ref string sessionURL)
        {
            string result = "";
            // ServicePointManager.SecurityProtocol is a process-wide setting. The current value is
            // saved so the finally block can put it back after TLS 1.2 has been added for this
            // call.
            var originalSecurityProtocol = System.Net.ServicePointManager.SecurityProtocol;
            try
            {
                // OR-ing the flags keeps the protocols already allowed and adds TLS 1.2.
                ServicePointManager.SecurityProtocol = originalSecurityProtocol | SecurityProtocolType.Tls12;
                // Loads the assembly named by the create path. The type is then looked up by its
                // bare name, with no namespace.
                var assembly = Assembly.LoadFrom(typeFullName);
                Type svcType = assembly.GetType("sForceImportCreate");
                // If the type is not found, GetType returns null and CreateInstance throws. The
                // catch below turns that into error XML rather than letting the exception escape.
                object svcObject = Activator.CreateInstance(svcType);

                MethodInfo svcMethodInfo = svcType.GetMethod("sForceCreate");
                // The argument order must match the target method: input XML, user name, password,
                // WSDL full name, session ID, session URL.
                object[] args = new object[6];

                args[0] = createXML;
                args[1] = userName;
                args[2] = password;
                args[3] = wsdlFullName;
                args[4] = sessionID;
                args[5] = sessionURL;

                // The target must return a string. Exceptions it raises arrive wrapped in a
                // TargetInvocationException, which is why the catch walks inner exceptions.
                result = (String)svcMethodInfo.Invoke(svcObject, args);

                // Invoke writes by-ref parameter results back into args, so slots 4 and 5 pick up
                // any session the call opened or changed. If the method did not assign them, the
                // values sent come back.
                sessionID = (String)args[4];
                sessionURL = (String)args[5];
            }
            catch (Exception ex)
            {
                String msg = "";
                Exception tmpEx = ex;
                // The outer message comes first, then each inner exception's message in its own
                // bracketed line, down to the end of the chain. For a reflection call this puts
                // the message raised inside the loaded method after the generic invocation
                // message.
                msg = msg + SOSFresource.ErrorInvokeEx + " " + ex.Message.ToString();

                while (tmpEx.InnerException != null)
                {
                    msg = msg + "\n[" + SOSFresource.ErrorInvokeInnerEx + " " + tmpEx.InnerException.Message.ToString() + "]";
                    tmpEx = tmpEx.InnerException;
                }
                // The failure becomes a createresult/sferror document, the same shape the pack
                // step reads for a remote error.
                result = packException(msg, "create");
            }
            finally
            {
                // Restores the saved protocol setting after both success and failure.
                ServicePointManager.SecurityProtocol = originalSecurityProtocol;
            }

            return result;
        }

        /// <summary>
        /// Processes the SalesforceResult into a Package Result.
        /// </summary>
        /// <param name="svcObj">Properties from Package</param>
        /// <param name="SalesforceResult">The returned XML document with Create Result information.</param>
        /// <param name="svcPackage">Package to return information to.</param>
        private void packSalesforceCreateResult(ServiceObject svcObj, string SalesforceResult, ServicePackage svcPackage)
        {
            XPathDocument xdoc = new XPathDocument(new StringReader(SalesforceResult));
            XPathNavigator xnav = xdoc.CreateNavigator();
            xnav.MoveToRoot();
            xnav.MoveToFirstChild();

            XPathNodeIterator xIT = xnav.Select("createresult/*");

            // Only the first status element is examined.
            xIT.MoveNext();

            // Any name other than sfsuccess counts as failure. Its sferrordescription attribute
            // becomes the message; if the attribute is missing, GetAttribute yields an empty
            // string.
            if (xIT.Current.Name == "sfsuccess")
            {
                //build service object
                if (!svcObj.Properties.Contains("Id"))
                {
                    // Adds a string Id property when the service object lacks one, so the new
                    // record's Id has a place in the result.
                    svcObj.Properties.Add("Id");
                    svcObj.Properties["Id"].SoType = default(SoType);
                    svcObj.Properties["Id"].Type = "System.String";
                }
                // sfidcreated carries the new record's Id. Writing it here also feeds the delete
                // rollback input that ExecuteSF builds next.
                svcObj.Properties["Id"].Value = xIT.Current.GetAttribute("sfidcreated", "");
                // The result table is initialised before the properties are bound to it; every
                // success path uses the same order.
                svcObj.Properties.InitResultTable();
                svcObj.Properties.BindPropertiesToResultTable();
                svcPackage.IsSuccessful = true;
            }
            else
            {
                // On failure no result table is built, and the only output is the error message in
                // the package.
                svcPackage.IsSuccessful = false;
                svcPackage.ServiceMessages.Add(
                    new ServiceMessage
                        (
                        xIT.Current.GetAttribute("sferrordescription", ""),
                            MessageSeverity.Error
                        )
                    );
            }
        }

        #endregion

        #region Update

        /// <summary>
        /// Build the input XML object for Salesforce Update. 
        /// </summary>
        /// <param name="svcProps">Properties from KO.</param>
        /// <returns></returns>
        private string buildSalesforceUpdateInput(Properties svcProps, String ObjectName)
        {
            // Same shape as the create input but with an update element. Only non-empty properties
            // are included, and an Id that is set travels as an ordinary sfproperty.
            // ExecuteSFrollbackread also uses this builder to produce the undo request.
            XmlDocument svcDoc = new XmlDocument();
            XmlNode root;
            XmlElement mainElement;

            mainElement = svcDoc.CreateElement("K2sForce");
            svcDoc.AppendChild(mainElement);
            root = svcDoc.DocumentElement;

            mainElement = svcDoc.CreateElement("update");
            mainElement.SetAttribute("sfobject", ObjectName);

            //add inputs.
            XmlElement propElement;

            for (int propsCount = 0; propsCount <= svcProps.Count - 1; propsCount++)
            {
                string propValue = testSCNULL(svcProps[propsCount].Value == null ? "" : svcProps[propsCount].Value.ToString());
                if (propValue != "")
                {
                    // Binary values are sent as FileProperty content here too, matching the create
                    // request.
                    if (svcProps[propsCount].Type.ToString().Contains("System.Byte[]"))
                    {
                        // if the basic property type is a filetype, extract the content out of
                        // the file XML into a new tempoarary Basicproperty object
                        // This filetype is a postable XML document
                        FileProperty fileProp = new FileProperty();
                        fileProp.Value = svcProps[propsCount].Value;
                        propElement = svcDoc.CreateElement("sfproperty");
                        propElement.SetAttribute("sfname", svcProps[propsCount].Name);
                        propElement.SetAttribute("sfvalue", fileProp.Content);
                        propElement.SetAttribute("sftype", svcProps[propsCount].Type);
                    }
                    else
                    {
                        propElement = svcDoc.CreateElement("sfproperty");
                        propElement.SetAttribute("sfname", svcProps[propsCount].Name);
                        propElement.SetAttribute("sfvalue", propValue);
                        propElement.SetAttribute("sftype", svcProps[propsCount].Type);
                    }

                    mainElement.AppendChild(propElement);
                }
            }

            root.AppendChild(mainElement);

            // The returned string is passed straight to invokeSalesforceUpdate, or parsed again by
            // ExecuteSFrollbackread.
            return svcDoc.OuterXml;
        }

        /// <summary>
        /// Invokes the dynamically created Assembly - that is, the Salesforce web service, to update an existing item.
        /// </summary>
        /// <param name="UpdateXML">XML document describing properties to insert into salesforce.</param>
        /// <param name="userName">Service Account username.</param>
        /// <param name="password">Service Account password.</param>
        /// <param name="typeFullName">Fullname for the Salesforce web services.</param>
        /// <param name="wsdlFullName">Fullname for the Salesforce WSDL.</param>
        /// <param name="sessionID">SessionID to use for Session Persistence.</param>
        /// <param name="sessionURL">SessionURL to use for Session Persistence.</param>
        /// <returns></returns>
        private string invokeSalesforceUpdate(string UpdateXML, string userName, string password, string typeFullName, string wsdlFullName, ref string sessionID, ref string sessionURL)
        {
            string result = "";
            // Saved so the finally block can restore the process-wide protocol setting.
            var originalSecurityProtocol = System.Net.ServicePointManager.SecurityProtocol;
            try
            {
                ServicePointManager.SecurityProtocol = originalSecurityProtocol | SecurityProtocolType.Tls12;
                var assembly = Assembly.LoadFrom(typeFullName);
                // Uses the same loading and argument pattern as create, with the
                // sForceImportUpdate type and its sForceUpdate method. RollbackSF also calls this
                // method to send the saved pre-update values.
                Type svcType = assembly.GetType("sForceImportUpdate");
                object svcObject = Activator.CreateInstance(svcType);

                MethodInfo svcMethodInfo = svcType.GetMethod("sForceUpdate");
                object[] args = new object[6];

                args[0] = UpdateXML;
                args[1] = userName;
                args[2] = password;
                args[3] = wsdlFullName;
                args[4] = sessionID;
                args[5] = sessionURL;

                result = (String)svcMethodInfo.Invoke(svcObject, args);

                // Picks up session values the update call may have changed, for use by later calls
                // on this instance.
                sessionID = (String)args[4];
                sessionURL = (String)args[5];
            }
            catch (Exception ex)
            {
                String msg = "";
                Exception tmpEx = ex;
                msg = msg + SOSFresource.ErrorInvokeEx + " " + ex.Message.ToString();

                while (tmpEx.InnerException != null)
                {
                    msg = msg + "\n[" + SOSFresource.ErrorInvokeInnerEx + " " + tmpEx.InnerException.Message.ToString() + "]";
                    tmpEx = tmpEx.InnerException;
                }
                // Error XML uses updateresult, so packSalesforceUpdateResult and
                // checkRollbackResult find the sferror element where they look.
                result = packException(msg, "update");
            }
            finally
            {
                ServicePointManager.SecurityProtocol = originalSecurityProtocol;
            }

            return result;
        }

        /// <summary>
        /// Processes the SalesforceResult into a Package Result.
        /// </summary>
        /// <param name="svcObj">Properties from Package</param>
        /// <param name="SalesforceResult">The returned XML document with Update Result information.</param>
        /// <param name="svcPackage">Package to return information to.</param>
        private void packSalesforceUpdateResult(ServiceObject svcObj, string SalesforceResult, ServicePackage svcPackage)
        {
            //reading returned XML dosument.
            XPathDocument xdoc = new XPathDocument(new StringReader(SalesforceResult));
            // Reads the reply the same way as the create result, but under updateresult.
            XPathNavigator xnav = xdoc.CreateNavigator();
            xnav.MoveToRoot();
            xnav.MoveToFirstChild();

            XPathNodeIterator xIT = xnav.Select("updateresult/*");

            xIT.MoveNext();

            // On success no reply attributes are read; the properties already on the service
            // object are bound as the result.
            if (xIT.Current.Name == "sfsuccess")
            {
                //build service object
                svcObj.Properties.InitResultTable();
                svcObj.Properties.BindPropertiesToResultTable();
                svcPackage.IsSuccessful = true;
            }
            else
            {
                svcPackage.IsSuccessful = false;
                svcPackage.ServiceMessages.Add(
                    new ServiceMessage
                        (
                        xIT.Current.GetAttribute("sferrordescription", ""),
                            MessageSeverity.Error
                        )
                    );
            }
        }
        #endregion

        #region Delete

        /// <summary>
        /// Builds the XML document to delete a Salesforce item.
        /// </summary>
        /// <param name="svcProps">Properties including Id.</param>
        /// <returns></returns>
        private string buildSalesforceDeleteInput(Properties svcProps, String ObjectName)
        {
            // Produces a root element holding a delete element whose sfid is the Id property's
            // value. Each property named Id adds its own delete element, and with none the root
            // stays empty. The Id value is cast to string, so it must be a string.
            XmlDocument svcDoc = new XmlDocument();
            XmlNode root;
            XmlElement mainElement;

            mainElement = svcDoc.CreateElement("K2sForce");
            svcDoc.AppendChild(mainElement);
            root = svcDoc.DocumentElement;

            // The search is by exact, case-sensitive name, so a property named id does not match.
            for (int propsCount = 0; propsCount <= svcProps.Count - 1; propsCount++)
            {
                if (svcProps[propsCount].Name == "Id")
                {
                    mainElement = svcDoc.CreateElement("delete");
                    mainElement.SetAttribute("sfid", (String)svcProps[propsCount].Value);
                    // Each delete element is appended to the root as soon as it is created.
                    root.AppendChild(mainElement);
                }
            }

            return svcDoc.OuterXml;
        }

        /// <summary>
        /// Invokes the dynamically created Assembly - that is, the Salesforce web service, to delete an existing item.
        /// </summary>
        /// <param name="DeleteXML">XML document delecribing items to delete from Salesforce.</param>
        /// <param name="userName">Service Account username.</param>
        /// <param name="password">Service Account password.</param>
        /// <param name="typeFullName">Fullname for the Salesforce web services.</param>
        /// <param name="wsdlFullName">Fullname for the Salesforce WSDL.</param>
        /// <param name="sessionID">SessionID to use for Session Persistence.</param>
        /// <param name="sessionURL">SessionURL to use for Session Persistence.</param>
        /// <returns></returns>
        private string invokeSalesforceDelete(string DeleteXML, string userName, string password, string typeFullName, string wsdlFullName, ref string sessionID, ref string sessionURL)
        {
            string result = "";
            var originalSecurityProtocol = System.Net.ServicePointManager.SecurityProtocol;
            try
            {
                ServicePointManager.SecurityProtocol = originalSecurityProtocol | SecurityProtocolType.Tls12;
                var assembly = Assembly.LoadFrom(typeFullName);
                // The type and method names here are sForceDelete and deleteSFObject, which do not
                // follow the naming pattern of the other calls. The arguments are arranged the
                // same way.
                Type svcType = assembly.GetType("sForceDelete");
                object svcObject = Activator.CreateInstance(svcType);

                MethodInfo svcMethodInfo = svcType.GetMethod("deleteSFObject");
                object[] args = new object[6];

                args[0] = DeleteXML;
                args[1] = userName;
                args[2] = password;
                args[3] = wsdlFullName;
                args[4] = sessionID;
                args[5] = sessionURL;

                result = (String)svcMethodInfo.Invoke(svcObject, args);

                // Session values returned by the delete are kept. A rollback of a create also goes
                // through this method, so it updates them as well.
                sessionID = (String)args[4];
                sessionURL = (String)args[5];
            }
            catch (Exception ex)
            {
                String msg = "";
                Exception tmpEx = ex;
                msg = msg + SOSFresource.ErrorInvokeEx + " " + ex.Message.ToString();

                while (tmpEx.InnerException != null)
                {
                    msg = msg + "\n[" + SOSFresource.ErrorInvokeInnerEx + " " + tmpEx.InnerException.Message.ToString() + "]";
                    tmpEx = tmpEx.InnerException;
                }
                // Delete failures are packed under deleteresult.
                result = packException(msg, "delete");
            }
            finally
            {
                ServicePointManager.SecurityProtocol = originalSecurityProtocol;
            }

            return result;
        }

        /// <summary>
        /// Processes the SalesforceResult into a Package Result.
        /// </summary>
        /// <param name="svcObj">Properties from Package</param>
        /// <param name="SalesforceResult">The returned XML document with Delete Result information.</param>
        /// <param name="svcPackage">Package to return information to.</param>
        private void packSalesforceDeleteResult(ServiceObject svcObj, string SalesforceResult, ServicePackage svcPackage)
        {
            // Status handling matches the update result, read from deleteresult.
            XPathDocument xdoc = new XPathDocument(new StringReader(SalesforceResult));
            XPathNavigator xnav = xdoc.CreateNavigator();
            xnav.MoveToRoot();
            xnav.MoveToFirstChild();

            XPathNodeIterator xIT = xnav.Select("deleteresult/*");

            xIT.MoveNext();

            // Success binds the service object's current properties; no values are taken from the
            // reply.
            if (xIT.Current.Name == "sfsuccess")
            {
                //build service object
                svcObj.Properties.InitResultTable();
                svcObj.Properties.BindPropertiesToResultTable();
                svcPackage.IsSuccessful = true;
            }
            else
            {
                svcPackage.IsSuccessful = false;
                svcPackage.ServiceMessages.Add(
                    new ServiceMessage
                        (
                        xIT.Current.GetAttribute("sferrordescription", ""),
                            MessageSeverity.Error
                        )
                    );
            }
        }
        #endregion

        #region Read

        /// <summary>
        /// Builds the XML document to Read from Salesforce based on Id property.
        /// </summary>
        /// <param name="svcProps">Properties from KO.</param>
        /// <param name="ObjectName">Name of the Object type being queried.</param>
        /// <returns></returns>
        private string buildSalesforceReadInput(Properties svcProps, String ObjectName)
        {
            // Produces a query holding three parts: a select element listing every property name,
            // a from element naming the object, and a where element with the single condition Id =
            // value. Example: properties Id, Name, Phone give select attributes sffieldname0=Id,
            // sffieldname1=Name, sffieldname2=Phone.
            XmlDocument svcDoc = new XmlDocument();
            XmlNode root;
            XmlElement mainElement;

            mainElement = svcDoc.CreateElement("K2sForce");
            svcDoc.AppendChild(mainElement);
            root = svcDoc.DocumentElement;

            mainElement = svcDoc.CreateElement("query");

            XmlElement selectElement = svcDoc.CreateElement("select");

            for (int svcPropsCount = 0; svcPropsCount <= svcProps.Count - 1; svcPropsCount++)
            {
                // Attribute names carry the property index, so each field gets a distinct
                // attribute on the single select element.
                selectElement.SetAttribute("sffieldname" + svcPropsCount.ToString(), svcProps[svcPropsCount].Name);
            }
            mainElement.AppendChild(selectElement);

            XmlElement fromElement = svcDoc.CreateElement("from");
            fromElement.SetAttribute("sfobject", ObjectName);
            mainElement.AppendChild(fromElement);

            XmlElement whereElement = svcDoc.CreateElement("where");

            // An Id property must exist, and its value is cast to string. The empty operator
            // matches what the list builder uses for its first condition.
            XmlElement subElement = svcDoc.CreateElement("sffields");
            subElement.SetAttribute("sfoperator", "");
            subElement.SetAttribute("sffieldname", svcProps["Id"].Name);
            subElement.SetAttribute("sfcondition", "=");
            subElement.SetAttribute("sfoperatorprefix", "");
            subElement.SetAttribute("sfvalue", (string)svcProps["Id"].Value);
            subElement.SetAttribute("sfoperatorsuffix", "");
            // The property type is sent with the condition alongside the field name and value.
            subElement.SetAttribute("sfpropertytype", svcProps["Id"].Type);

            whereElement.AppendChild(subElement);

            mainElement.AppendChild(whereElement);

            root.AppendChild(mainElement);

            return svcDoc.OuterXml;
        }

        /// <summary>
        /// Invokes the dynamically created Assembly - that is, the Salesforce web service, to read an existing item.
        /// </summary>
        /// <param name="ReadXML">XML document describing properties to search for salesforce.</param>
        /// <param name="userName">Service Account username.</param>
        /// <param name="password">Service Account password.</param>
        /// <param name="typeFullName">Fullname for the Salesforce web services.</param>
        /// <param name="wsdlFullName">Fullname for the Salesforce WSDL.</param>
        /// <param name="sessionID">SessionID to use for Session Persistence.</param>
        /// <param name="sessionURL">SessionURL to use for Session Persistence.</param>
        /// <returns></returns>
        private string invokeSalesforceRead(string ReadXML, string userName, string password, string typeFullName, string wsdlFullName, ref string sessionID, ref string sessionURL)
        {
            string result = "";
            var originalSecurityProtocol = System.Net.ServicePointManager.SecurityProtocol;
            try
            {
                ServicePointManager.SecurityProtocol = originalSecurityProtocol | SecurityProtocolType.Tls12;
                var assembly = Assembly.LoadFrom(typeFullName);
                // Read and List load the same sForceImportQuery type from the query assembly and
                // call sForceQuery.
                Type svcType = assembly.GetType("sForceImportQuery");
                object svcObject = Activator.CreateInstance(svcType);

                MethodInfo svcMethodInfo = svcType.GetMethod("sForceQuery");
                object[] args = new object[6];

                args[0] = ReadXML;
                args[1] = userName;
                args[2] = password;
                args[3] = wsdlFullName;
                args[4] = sessionID;
                args[5] = sessionURL;

                result = (String)svcMethodInfo.Invoke(svcObject, args);

                // Session values from the read are kept for later calls, including the update that
                // follows a pre-update read.
                sessionID = (String)args[4];
                sessionURL = (String)args[5];
            }
            catch (Exception ex)
            {
                String msg = "";
                Exception tmpEx = ex;
                msg = msg + SOSFresource.ErrorInvokeEx + " " + ex.Message.ToString();

                while (tmpEx.InnerException != null)
                {
                    msg = msg + "\n[" + SOSFresource.ErrorInvokeInnerEx + " " + tmpEx.InnerException.Message.ToString() + "]";
                    tmpEx = tmpEx.InnerException;
                }
                // Read failures are packed under queryresult, where packSalesforceReadResult looks
                // for them.
                result = packException(msg, "read");
            }
            finally
            {
                ServicePointManager.SecurityProtocol = originalSecurityProtocol;
            }

            return result;
        }

        /// <summary>
        /// Processes the SalesforceResult into a Package Result.
        /// </summary>
        /// <param name="svcObj">Properties from Package</param>
        /// <param name="SalesforceResult">The returned XML document from Select Result information.</param>
        /// <param name="svcPackage">Package to return information to.</param>
        private void packSalesforceReadResult(ServiceObject svcObj, string SalesforceResult, ServicePackage svcPackage)
        {
            XPathDocument xdoc = new XPathDocument(new StringReader(SalesforceResult));
            XPathNavigator xnav = xdoc.CreateNavigator();
            xnav.MoveToRoot();
            xnav.MoveToFirstChild();

            // Each child of queryresult is one record whose attributes are field name/value pairs,
            // or else a single sferror element.
            XPathNodeIterator xIT = xnav.Select("queryresult/*");

            xIT.MoveNext();

            // Only a first element named sferror is treated as failure; anything else is read as
            // records.
            if (xIT.Current.Name != "sferror")
            {
                //build service object
                for (int svcCount = 0; svcCount <= xIT.Count - 1; svcCount++)
                {
                    // Count is the total number of matched children, so the loop runs once per
                    // record and advances the iterator at the end of each pass. Every attribute
                    // name must match a property on the service object, because the property
                    // indexer is used directly.
                    xIT.Current.MoveToFirstAttribute();
                    do
                    {
                        // The -setasnull- marker becomes a null value instead of being stored as
                        // literal text.
                        if (xIT.Current.Value == "-setasnull-")
                            svcObj.Properties[xIT.Current.Name].Value = null;
                        else if (svcObj.Properties[xIT.Current.Name].Type == "System.Double")
                        {
                            // A System.Double property is parsed into a Decimal using the current
                            // culture. Leading sign, decimal point and exponent are allowed, but
                            // thousands separators are not. The property type then becomes
                            // System.Decimal. Example: under a culture with a dot separator, 1.5E3
                            // becomes 1500, while 1,500 throws a FormatException.
                            svcObj.Properties[xIT.Current.Name].Value = Decimal.Parse(xIT.Current.Value, System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.AllowExponent, System.Globalization.NumberFormatInfo.CurrentInfo);
                            svcObj.Properties[xIT.Current.Name].Type = "System.Decimal";
                        }
                        else
                            svcObj.Properties[xIT.Current.Name].Value = xIT.Current.Value;

                    } while (xIT.Current.MoveToNextAttribute());
                    // After the attributes are copied, binary properties become file values. The
                    // text content and a file name taken from the Name property go into a
                    // FileProperty. The property then becomes a System.String holding the
                    // FileProperty's Value.
                    for (int i = 0; i <= svcObj.Properties.Count - 1; i++)
                    {
                        if (svcObj.Properties[i].Type == "System.Byte[]")
                        {
                            FileProperty serialiseProp = new FileProperty();
                            serialiseProp.Content = svcObj.Properties[i].Value as string;
                            try
                            {
                                // A missing Name property or a null Name value throws here. The
                                // new exception names the service object and keeps the original as
                                // its inner exception.
                                serialiseProp.FileName = svcObj.Properties["Name"].Value.ToString();
                            }
                            catch (Exception ex)
                            {
                                throw new Exception("No file name exists for Object: " + svcObj.Name, ex);
                            }
                            svcObj.Properties[i].Type = "System.String";
                            svcObj.Properties[i].Value = serialiseProp.Value;
                        }
                    }
                    // The table is initialised on the first record only, and each record is bound
                    // after that. Three records therefore mean one initialisation and three binds.
                    if (svcCount == 0)
                    {
                        svcObj.Properties.InitResultTable();
                    }
                    svcObj.Properties.BindPropertiesToResultTable();
                    xIT.MoveNext();
                }
                // The method filter is applied after every record has been bound.
                svcObj.Methods.ApplyFilter();

                svcPackage.IsSuccessful = true;
            }
            else
            {
                // On an sferror reply the properties are left untouched and only the message is
                // returned.
                svcPackage.IsSuccessful = false;
                svcPackage.ServiceMessages.Add(
                    new ServiceMessage
                        (
                        xIT.Current.GetAttribute("sferrordescription", ""),
                            MessageSeverity.Error
                        )
                    );
            }
        }

        #endregion

        #region List

        /// <summary>
        /// Build the input XML object for Salesforce list.
        /// </summary>
        /// <param name="svcProps">Properties from KO.</param>
        /// <param name="sffilter">Salesforce filter for selecting what is returned.</param>
        /// <returns></returns>
        private string buildSalesforceListInput(Properties svcProps, String ObjectName, String sffilter)
        {
            XmlDocument svcDoc = new XmlDocument();
            XmlNode root;
            XmlElement mainElement;
            // Set when any property has a non-empty value. Those values then become equality
            // conditions, unless a design-time filter string is present.
            bool filterOnAllFields = false;

            mainElement = svcDoc.CreateElement("K2sForce");
            svcDoc.AppendChild(mainElement);
            root = svcDoc.DocumentElement;

            mainElement = svcDoc.CreateElement("query");

            XmlElement selectElement = svcDoc.CreateElement("select");
            XmlElement whereElement = svcDoc.CreateElement("where");


            // Every property name goes into the select element whatever its value, so all fields
            // are requested.
            for (int propsCount = 0; propsCount <= svcProps.Count - 1; propsCount++)
            {
                selectElement.SetAttribute("sffieldname" + propsCount.ToString(), svcProps[propsCount].Name);
                // Values are cast to string, so each property value must be a string or null here.
                if (svcProps[propsCount].Value != null && ((string)svcProps[propsCount].Value) != "")
                {
                    filterOnAllFields = true;
                }
            }

            // A non-empty sffilter takes precedence. It becomes the inner text of a
            // salesforcesdkfilter element, and property values are ignored. InnerText escapes XML
            // characters, so the filter text arrives unchanged.
            if (sffilter != "")
            {
                XmlElement subElement = svcDoc.CreateElement("salesforcesdkfilter");
                subElement.InnerText = sffilter;
                whereElement.AppendChild(subElement);
            }
            else if (filterOnAllFields)
            {
                // Conditions are joined with and: the first gets an empty operator and the rest
                // get and. Example: Name=Acme and City=Paris give Name = Acme followed by and City
                // = Paris.
                bool firstCondition = false;
                for (int propsCount = 0; propsCount <= svcProps.Count - 1; propsCount++)
                {
                    if (svcProps[propsCount].Value != null && ((string)svcProps[propsCount].Value) != "")
                    {
                        XmlElement subElement = svcDoc.CreateElement("sffields");
                        if (!firstCondition)
                        {
                            subElement.SetAttribute("sfoperator", "");
                            firstCondition = true;
                        }
                        else
                        {
                            subElement.SetAttribute("sfoperator", "and");
                        }
                        subElement.SetAttribute("sffieldname", svcProps[propsCount].Name);
                        subElement.SetAttribute("sfcondition", "=");
                        subElement.SetAttribute("sfoperatorprefix", "");
                        subElement.SetAttribute("sfvalue", (string)svcProps[propsCount].Value);
                        subElement.SetAttribute("sfoperatorsuffix", "");
                        subElement.SetAttribute("sfpropertytype", svcProps[propsCount].Type);

                        whereElement.AppendChild(subElement);
                    }
                }
            }

            // Parts are appended in the order select, from, where. The where element is included
            // even with no conditions, so an unfiltered list still sends an empty where.
            mainElement.AppendChild(selectElement);

            XmlElement fromElement = svcDoc.CreateElement("from");
            fromElement.SetAttribute("sfobject", ObjectName);
            mainElement.AppendChild(fromElement);

            mainElement.AppendChild(whereElement);

            root.AppendChild(mainElement);

            return svcDoc.OuterXml;
        }

        /// <summary>
        /// Invokes the dynamically created Assembly - that is, the Salesforce web service, to query item(s).
        /// </summary>
        /// <param name="ListXML">XML document describing properties to search for within salesforce.</param>
        /// <param name="userName">Service Account username.</param>
        /// <param name="password">Service Account password.</param>
        /// <param name="typeFullName">Fullname for the Salesforce web services.</param>
        /// <param name="wsdlFullName">Fullname for the Salesforce WSDL.</param>
        /// <param name="sessionID">SessionID to use for Session Persistence.</param>
        /// <param name="sessionURL">SessionURL to use for Session Persistence.</param>
        /// <returns></returns>
        private string invokeSalesforceList(string ListXML, string userName, string password, string typeFullName, string wsdlFullName, ref string sessionID, ref string sessionURL)
        {
            string result = "";
            var originalSecurityProtocol = System.Net.ServicePointManager.SecurityProtocol;
            try
            {
                ServicePointManager.SecurityProtocol = originalSecurityProtocol | SecurityProtocolType.Tls12;
                var assembly = Assembly.LoadFrom(typeFullName);
                // Same query type and method as Read; only the input XML differs.
                Type svcType = assembly.GetType("sForceImportQuery");
                object svcObject = Activator.CreateInstance(svcType);

                MethodInfo svcMethodInfo = svcType.GetMethod("sForceQuery");
                object[] args = new object[6];

                args[0] = ListXML;
                args[1] = userName;
                args[2] = password;
                args[3] = wsdlFullName;
                args[4] = sessionID;
                args[5] = sessionURL;

                result = (String)svcMethodInfo.Invoke(svcObject, args);

                sessionID = (String)args[4];
                sessionURL = (String)args[5];
            }
            catch (Exception ex)
            {
                String msg = "";
                Exception tmpEx = ex;
                msg = msg + SOSFresource.ErrorInvokeEx + " " + ex.Message.ToString();

                while (tmpEx.InnerException != null)
                {
                    msg = msg + "\n[" + SOSFresource.ErrorInvokeInnerEx + " " + tmpEx.InnerException.Message.ToString() + "]";
                    tmpEx = tmpEx.InnerException;
                }
                // List failures share the queryresult wrapper with Read.
                result = packException(msg, "list");
            }
            finally
            {
                ServicePointManager.SecurityProtocol = originalSecurityProtocol;
            }

            return result;
        }

        /// <summary>
        /// Processes the SalesforceResult into a Package.
        /// </summary>
        /// <param name="svcObj">Properties from Package</param>
        /// <param name="SalesforceResult">The returned XML document with List Result information.</param>
        /// <param name="svcPackage">Package to return information to.</param>
        private void packSalesforceListResult(ServiceObject svcObj, string SalesforceResult, ServicePackage svcPackage)
        {
            XPathDocument xdoc = new XPathDocument(new StringReader(SalesforceResult));
            XPathNavigator xnav = xdoc.CreateNavigator();
            xnav.MoveToRoot();
            xnav.MoveToFirstChild();

            // Records are read from queryresult exactly as in packSalesforceReadResult.
            XPathNodeIterator xIT = xnav.Select("queryresult/*");

            xIT.MoveNext();
            // Records whether a result table was created, so an empty reply still yields an
            // initialised, empty table.
            bool bInitResultTable = false;
            // Names of properties that were binary in an earlier record. Converting a binary
            // property rewrites its type to System.String, so later records can recognise it only
            // through this set.
            HashSet<string> fileproptypes = new HashSet<string>();

            if (xIT.Current.Name != "sferror")
            {
                //build service object
                for (int svcCount = 0; svcCount <= xIT.Count - 1; svcCount++)
                {
                    xIT.Current.MoveToFirstAttribute();
                    do
                    {
                        // Unlike Read, Double values are not converted here; each value is copied
                        // as the returned text, except the -setasnull- marker, which becomes null.
                        if (xIT.Current.Value == "-setasnull-")
                            svcObj.Properties[xIT.Current.Name].Value = null;
                        else
                            svcObj.Properties[xIT.Current.Name].Value = xIT.Current.Value;

                    } while (xIT.Current.MoveToNextAttribute());
                    for (int i = 0; i <= svcObj.Properties.Count - 1; i++)
                    {
                        // Example: Body is System.Byte[] in the first record, so it is converted
                        // and its name is recorded. In the second record its type reads
                        // System.String, but the set still marks it, so its content is wrapped
                        // again.
                        if (svcObj.Properties[i].Type == "System.Byte[]" || fileproptypes.Contains(svcObj.Properties[i].Name))
                        {
                            FileProperty serialiseProp = new FileProperty();
                            serialiseProp.Content = svcObj.Properties[i].Value as string;
                            try
                            {
                                // Every file property needs a Name value on the service object;
                                // without one, the whole list fails with this exception.
                                serialiseProp.FileName = svcObj.Properties["Name"].Value.ToString();
                            }
                            catch (Exception ex)
                            {
                                throw new Exception("No file name exists for Object: " + svcObj.Name, ex);
                            }
                            svcObj.Properties[i].Type = "System.String";
                            svcObj.Properties[i].Value = serialiseProp.Value;
                            if (!fileproptypes.Contains(svcObj.Properties[i].Name))
                            {
                                fileproptypes.Add(svcObj.Properties[i].Name);
                            }
                        }
                    }
                    // The result table is initialised with the first record and shared by every
                    // record bound after it.
                    if (svcCount == 0)
                    {
                        svcObj.Properties.InitResultTable();
                        bInitResultTable = true;
                    }
                    svcObj.Properties.BindPropertiesToResultTable();
                    xIT.MoveNext();
                }
                // With zero records the loop never runs, so the table is initialised here and the
                // list returns an empty result.
                if (!bInitResultTable)
                {
                    svcObj.Properties.InitResultTable();
                }

                svcPackage.IsSuccessful = true;
            }
            else
            {
                svcPackage.IsSuccessful = false;
                svcPackage.ServiceMessages.Add(
                    new ServiceMessage
                        (
                        xIT.Current.GetAttribute("sferrordescription", ""),
                            MessageSeverity.Error
                        )
                    );
            }
        }
        #endregion

        /// <summary>
        /// Throws with the error description when a rollback call returned an sferror result.
        /// </summary>
        private void checkRollbackResult(string result)
        {
            // Parses a reply produced by an invoke helper. LoadXml throws if the text is not
            // well-formed XML.
            XmlDocument resultDoc = new XmlDocument();
            resultDoc.LoadXml(result);
            XmlElement errorElement = (XmlElement)resultDoc.DocumentElement.SelectSingleNode("*/sferror");
            // Turns an error reply into an exception, so a failed rollback step is not silent. A
            // reply with no sferror returns normally.
            if (errorElement != null) { throw new Exception(errorElement.GetAttribute("sferrordescription")); }
        }

        /// <summary>
        /// Replaces the exact value scnull with -nill-; any other value, including an empty one,
        /// passes through unchanged. The comparison is case-sensitive, so SCNULL is not replaced.
        /// </summary>
        private string testSCNULL(string value)
        {
            String returnValue = "";

            if (value == "scnull")
            {
                returnValue = "-nill-";
            }
            else
            {
                returnValue = value;
            }

            return returnValue;
        }

        /// <summary>
        /// Wraps an error message in the root, result element and sferror shape that the pack
        /// helpers and checkRollbackResult parse.
        /// </summary>
        private string packException(string exMsg, string actionexecuted)
        {
            String strBuild = "";

            // The result element follows the action name, and the names must match those the
            // invoke helpers pass. Read and list both map to queryresult.
            switch (actionexecuted)
            {
                case "create":
                    strBuild = "createresult";
                    break;
                case "update":
                    strBuild = "updateresult";
                    break;
                case "read":
                    strBuild = "queryresult";
                    break;
                case "delete":
                    strBuild = "deleteresult";
                    break;
                case "list":
                    strBuild = "queryresult";
                    break;
            }
            // SecurityElement.Escape turns <, >, &, double quotes and apostrophes into entities,
            // so a message such as value "x" < 5 cannot break the attribute or the document.
            return "<K2sForce>" +
                        "<" + strBuild + ">" +
                            "<sferror sferrordescription=\"" + System.Security.SecurityElement.Escape(exMsg) + "\"/>" +
                        "</" + strBuild + ">" +
                    "</K2sForce>";
        }
        #region Rollback

        /// <summary>
        /// Rollback steps for during a transaction.
        /// </summary>
        /// <param name="sfRollbackInput">Stores the Input related to the executed action, used to recreated the salesforce item again, i.e. on create action rollback will be delete.</param>
        /// <param name="svcInst">Service instance to gain access to configurations.</param>
        public void RollbackSF(string sfRollbackInput, ServiceInstance svcInst)
        {
            // Undoes the Create and Update methods of the service instance using XML saved during
            // ExecuteSF; Read, List and Delete methods match no case and are skipped. The same
            // credential and path checks run first, and any rollback call whose reply holds an
            // error throws through checkRollbackResult.
            try
            {
                // Uses the same refusal pattern as ExecuteSF, so a path accepted there is accepted
                // here.
                Regex ValidFilePath = new Regex
                (@"([,!@#$%^&*()\[\]]+|\\\.\.|\\\\\.|\.\.\\\||\.\\\||\.\.\/|\.\/|\/\.\.|\/\.|;|(?<![A-Z]):)");

                string inputUserName;
                string inputPassword;
                string inputWSDLPath;
                string inputWSDLName;
                string inputWSDLFullName;
                string inputCreatePath;
                string inputCreateName;
                string inputCreateFullName;
                string inputUpdatePath;
                string inputUpdateName;
                string inputUpdateFullName;
                string inputDeletePath;
                string inputDeleteName;
                string inputDeleteFullName;

                inputUserName = svcInst.ServiceConfiguration.ServiceAuthentication.UserName;
                inputPassword = svcInst.ServiceConfiguration.ServiceAuthentication.Password;
                // Uses the same credential rule as ExecuteSF: it throws only when both the user
                // name and the password are empty.
                if (inputUserName.Trim() == "" && inputPassword == "") { throw new Exception(SOSFresource.ErrorNoUserNamePassword); }

                inputWSDLPath = (string)svcInst.ServiceConfiguration["wsdlpath"];
                inputWSDLName = (string)svcInst.ServiceConfiguration["wsdlname"];
                if (inputWSDLPath.Trim() != "" && inputWSDLName.Trim() != "")
                {
                    if (inputWSDLPath.Substring(inputWSDLPath.Length - 1, 1) != "\\") { inputWSDLPath = inputWSDLPath + "\\"; }
                }
                else { throw new Exception("WSDL path or name missing."); }
                inputWSDLFullName = inputWSDLPath + inputWSDLName;
                if (ValidFilePath.IsMatch(inputWSDLFullName)) { throw new Exception("WSDL path and name invalid."); }

                // Each named Create or Update method on each service object replays the same
                // sfRollbackInput, since only one rollback string is passed in.
                foreach (ServiceObject RollbackServiceObject in svcInst.ServiceObjects)
                {
                    foreach (Method RollbackMethod in RollbackServiceObject.Methods)
                    {
                        if (RollbackMethod.Name != null && RollbackMethod.Name != "")
                        {
                            inputCreatePath = "";
                            inputCreateName = "";
                            inputCreateFullName = "";
                            inputUpdatePath = "";
                            inputUpdateName = "";
                            inputUpdateFullName = "";
                            inputDeletePath = "";
                            inputDeleteName = "";
                            inputDeleteFullName = "";

                            // No default case, so any other method type simply does nothing.
                            switch (RollbackMethod.Type)
                            {
                                /* CREATE special */
                                case MethodType.Create:

                                    // Undoing a create uses the delete assembly, configured by
                                    // deletepath and deletename.
                                    inputDeletePath = (string)svcInst.ServiceConfiguration["deletepath"];
                                    inputDeleteName = (string)svcInst.ServiceConfiguration["deletename"];
                                    if (inputDeletePath.Trim() != "" && inputDeleteName.Trim() != "")
                                    {
                                        if (inputDeletePath.Substring(inputDeletePath.Length - 1, 1) != "\\") { inputDeletePath = inputDeletePath + "\\"; }
                                    }
                                    else { throw new Exception("Delete path and name missing."); }
                                    inputDeleteFullName = inputDeletePath + inputDeleteName;
                                    if (ValidFilePath.IsMatch(inputDeleteFullName)) { throw new Exception("Delete path and name invalid."); }

                                    // The saved input already has the delete shape built after the
                                    // create, so it is passed through without rebuilding.
                                    // sessionID and sessionURL are those left by earlier calls on
                                    // this instance.
                                    checkRollbackResult(invokeSalesforceDelete(sfRollbackInput, inputUserName, inputPassword, inputDeleteFullName, inputWSDLFullName, ref sessionID, ref sessionURL));
                                    break;

                                /* UPDATE special */
                                case MethodType.Update:

                                    // Undoing an update sends an update that carries the values
                                    // captured by ExecuteSFrollbackread.
                                    inputUpdatePath = (string)svcInst.ServiceConfiguration["updatepath"];
                                    inputUpdateName = (string)svcInst.ServiceConfiguration["updatename"];
                                    if (inputUpdatePath.Trim() != "" && inputUpdateName.Trim() != "")
                                    {
                                        if (inputUpdatePath.Substring(inputUpdatePath.Length - 1, 1) != "\\") { inputUpdatePath = inputUpdatePath + "\\"; }
                                    }
                                    else { throw new Exception("Update path and name missing."); }
                                    inputUpdateFullName = inputUpdatePath + inputUpdateName;
                                    if (ValidFilePath.IsMatch(inputUpdateFullName)) { throw new Exception("Update path and name invalid."); }

                                    /* build input object */
                                    String inputSFInput = sfRollbackInput;
                                    /* Invoke SF update */
                                    checkRollbackResult(invokeSalesforceUpdate(inputSFInput, inputUserName, inputPassword, inputUpdateFullName, inputWSDLFullName, ref sessionID, ref sessionURL));
                                    // The update reply is checked the same way as the delete
                                    // reply; an sferror throws.
                                    break;

                            }
                        }

                    }
                }
            }
            catch
            {
                throw;
            }
        }


        /// <summary>
        /// Build the input XML object paremeters for deleting a salesforce object as part of executin the rollback.
        /// </summary>
        /// <param name="svcProps"></param>
        /// <returns></returns>
        private string buildSalesforceCreateRollback(Properties svcProps)
        {
            // Builds the same document as buildSalesforceDeleteInput: one delete element with sfid
            // for each property named Id, or an empty root when there is none.
            XmlDocument svcRollbackDoc = new XmlDocument();
            XmlNode root;
            XmlElement mainElement;

            mainElement = svcRollbackDoc.CreateElement("K2sForce");
            svcRollbackDoc.AppendChild(mainElement);
            root = svcRollbackDoc.DocumentElement;

            for (int propsCount = 0; propsCount <= svcProps.Count - 1; propsCount++)
            {
                if (svcProps[propsCount].Name == "Id")
                {
                    mainElement = svcRollbackDoc.CreateElement("delete");
                    mainElement.SetAttribute("sfid", (String)svcProps[propsCount].Value);
                    root.AppendChild(mainElement);
                }
            }

            // The Id value is cast to string before it is written, as in the delete builder.
            return svcRollbackDoc.OuterXml;
        }


        /// <summary>
        /// Executes a salesforce read, and updates the rollback input with the current values prior to an update rollback being invoked.
        /// </summary>
        /// <param name="sfRollBackInput"></param>
        /// <param name="RollbackSvcInst"></param>
        public void ExecuteSFrollbackread(ref string sfRollBackInput, ServiceInstance RollbackSvcInst)
        {
            // Captures a record's state before an update. For each named Update method it reads
            // the record by Id, builds an update request from the same properties, and replaces
            // each value with the one just read. The result overwrites sfRollBackInput, so with
            // several Update methods the last one processed wins.
            try
            {
                Regex ValidFilePath = new Regex
                (@"([,!@#$%^&*()\[\]]+|\\\.\.|\\\\\.|\.\.\\\||\.\\\||\.\.\/|\.\/|\/\.\.|\/\.|;|(?<![A-Z]):)");

                string inputUserName;
                string inputPassword;
                string inputWSDLPath;
                string inputWSDLName;
                string inputWSDLFullName;
                string inputCreatePath;
                string inputCreateName;
                string inputCreateFullName;
                string inputUpdatePath;
                string inputUpdateName;
                string inputUpdateFullName;
                string inputDeletePath;
                string inputDeleteName;
                string inputDeleteFullName;
                string inputQueryPath;
                string inputQueryName;
                string inputQueryFullName;

                inputUserName = RollbackSvcInst.ServiceConfiguration.ServiceAuthentication.UserName;
                inputPassword = RollbackSvcInst.ServiceConfiguration.ServiceAuthentication.Password;
                // The same credential and WSDL checks as ExecuteSF run again, since this method
                // can also be called on its own.
                if (inputUserName.Trim() == "" && inputPassword == "") { throw new Exception(SOSFresource.ErrorNoUserNamePassword); }

                inputWSDLPath = (string)RollbackSvcInst.ServiceConfiguration["wsdlpath"];
                inputWSDLName = (string)RollbackSvcInst.ServiceConfiguration["wsdlname"];
                if (inputWSDLPath.Trim() != "" && inputWSDLName.Trim() != "")
                {
                    if (inputWSDLPath.Substring(inputWSDLPath.Length - 1, 1) != "\\") { inputWSDLPath = inputWSDLPath + "\\"; }
                }
                else { throw new Exception("WSDL path or name missing."); }
                inputWSDLFullName = inputWSDLPath + inputWSDLName;
                if (ValidFilePath.IsMatch(inputWSDLFullName)) { throw new Exception("WSDL path and name invalid."); }


                // Walks every service object and method, not only the one ExecuteSF is currently
                // handling.
                foreach (ServiceObject inputServiceObject in RollbackSvcInst.ServiceObjects)
                {
                    foreach (Method inputMethod in inputServiceObject.Methods)
                    {
                        if (inputMethod.Name != null && inputMethod.Name != "")
                        {
                            inputCreatePath = "";
                            inputCreateName = "";
                            inputCreateFullName = "";
                            inputUpdatePath = "";
                            inputUpdateName = "";
                            inputUpdateFullName = "";
                            inputDeletePath = "";
                            inputDeleteName = "";
                            inputDeleteFullName = "";
                            String inputSFInput = "";
                            String actionResult = "";


                            switch (inputMethod.Type)
                            {
                                // Only Update methods are handled, and they use the query path and
                                // name configured for Read.
                                case MethodType.Update://READ special
                                    /* location */
                                    inputQueryPath = (string)RollbackSvcInst.ServiceConfiguration["querypath"];
                                    inputQueryName = (string)RollbackSvcInst.ServiceConfiguration["queryname"];
                                    if (inputQueryPath.Trim() != "" && inputQueryName.Trim() != "")
                                    {
                                        if (inputQueryPath.Substring(inputQueryPath.Length - 1, 1) != "\\") { inputQueryPath = inputQueryPath + "\\"; }
                                    }
                                    else { throw new Exception("Query path and name missing."); }
                                    inputQueryFullName = inputQueryPath + inputQueryName;
                                    if (ValidFilePath.IsMatch(inputQueryFullName)) { throw new Exception("Query path and name invalid."); }


                                    /* build input object */
                                    inputSFInput = buildSalesforceReadInput(inputServiceObject.Properties, inputServiceObject.Name);
                                    /* Invoke SF read */
                                    actionResult = invokeSalesforceRead(inputSFInput, inputUserName, inputPassword, inputQueryFullName, inputWSDLFullName, ref sessionID, ref sessionURL);
                                    //rebuilding rollback input

                                    string updateSFInput = buildSalesforceUpdateInput(inputServiceObject.Properties, inputServiceObject.Name);

                                    // The update builder includes only properties with non-empty
                                    // values, so the rollback restores exactly the fields this
                                    // update will send. Example: an update setting Phone=555 on
                                    // record X yields a rollback update with Id=X and Phone
                                    // holding its current server value.
                                    XmlDocument updateDoc = new XmlDocument();
                                    updateDoc.LoadXml(updateSFInput);

                                    // Selects every sfproperty under the update element; each one
                                    // gets its value replaced below.
                                    XmlNodeList updateSFPropertyNodes = updateDoc.DocumentElement.SelectNodes("*/sfproperty");

                                    //Get element Node
                                    XmlDocument readDoc = new XmlDocument();
                                    // The read reply is never an exception; failures arrive here
                                    // as sferror XML from invokeSalesforceRead.
                                    readDoc.LoadXml(actionResult);
                                    XmlElement readElements = (XmlElement)readDoc.DocumentElement.SelectSingleNode("*/*");
                                    // An empty result or an error stops here with an exception,
                                    // before ExecuteSF sends the update.
                                    if (readElements == null || readElements.Name == "sferror")
                                    {
                                        throw new Exception(readElements == null ? "No record found to read before update." : readElements.GetAttribute("sferrordescription"));
                                    }

                                    foreach (XmlElement propertyNode in updateSFPropertyNodes)
                                    {
                                        string propName = propertyNode.GetAttribute("sfname");
                                        // Expects the read reply to carry an attribute named after
                                        // every property in the update input. The read selects
                                        // every property, so each name is requested. A missing
                                        // attribute makes the indexer return null, and the Value
                                        // access then throws.
                                        propertyNode.SetAttribute("sfvalue", readElements.Attributes[propName].Value);
                                    }

                                    // This modified update document becomes the input that
                                    // RollbackSF later sends to the update assembly.
                                    sfRollBackInput = updateDoc.OuterXml;
                                    break;

                            }
                        }

                    }
                }
            }
            catch
            {
                // Rethrows unchanged; ExecuteSF's update branch then stops before calling the
                // update.
                throw;
            }
        }
        #endregion
    }
}
