/*
 * Exposes app generation and related tasks as callable service methods that read input properties,
 * run, and return this same instance so the caller reads the output properties from it. The
 * generation methods hand their inputs and the "Mode" configuration value to AppOverseer and pass
 * the returned string array to StoreExceptionMessage, which maps it by position onto the error and
 * result properties. GetAppDefinition builds XML itself and catches its own exceptions.
 * CheckServiceAccountPermissions reaches the parent ServiceBroker for an authorization check.
 * ServiceConfiguration must be assigned before any method that reads "Mode" or its parent chain,
 * or those calls throw.
 */
using System;
using System.Web;
using System.Web.Configuration;
using System.Linq;
using System.Security.Principal;
using System.IO;

using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;
using SourceCode.SmartObjects.Services.AppWizard.Generation;


namespace SourceCode.SmartObjects.Services.AppWizard
{
    /// <summary>
    /// A SmartObject service object that generates apps from XML definitions.
    /// </summary>
    [ServiceObject("com_K2_AppWizard_Authoring_SmartObject_App",
        "com.K2.AppWizard.Authoring.SmartObject.App",
        "Generates functional apps based on user-created XML definitions.")]
    public class BrokerDefinition
    {
        /// <summary>
        /// Backing fields start as empty strings, so an output a method never sets comes back as
        /// empty text rather than null.
        /// </summary>
        private string _nameDisplay = string.Empty;
        private string _nameSystem = string.Empty;
        private string _nameCategory = string.Empty;
        private string _landingFormSystemName = string.Empty;
        private string _registrationFormSystemName = string.Empty;
        /// <summary>
        /// Stays -1 unless a result array with at least six entries reaches StoreExceptionMessage.
        /// </summary>
        private int _categoryId = -1;
        /// <summary>
        /// Stays Guid.Empty unless a result array with at least seven entries supplies a value.
        /// </summary>
        private Guid _registeredAppId = Guid.Empty;
        private string _errorMessage = string.Empty;
        private string _errorDetail = string.Empty;
        private string _errorTrace = string.Empty;
        private string _appHeaderId = string.Empty;
        private string _inputID = string.Empty;
        private string _fileName = string.Empty;
        private string _xmlDefinition = string.Empty;
        private string _appAbbreviation = string.Empty;
        private string _appDisplayName = string.Empty;

        /// <summary>
        /// Source of the "Mode" setting and the parent chain used to reach the broker.
        /// </summary>
        private ServiceConfiguration _serviceConfig;
        /// <summary>
        /// Remains false until CheckServiceAccountPermissions assigns the authorization result.
        /// </summary>
        private bool _canAccountDeploy = false;
        private string _appDefinition = string.Empty;
        /// <summary>
        /// Null until set through the XmlFile property.
        /// </summary>
        private FileProperty _xmlFile;

        public ServiceConfiguration ServiceConfiguration
        {
            get { return _serviceConfig; }
            set { _serviceConfig = value; }
        }

        public BrokerDefinition()
        {
        }
        [Method("GenerateAppFromDatabase",
            (SourceCode.SmartObjects.Services.ServiceSDK.Types.MethodType)5, 
            "Generate App From Database",
            "Generates an App based on its App definition.",
            new[] { "AppHeaderID" },
            new[] { "AppHeaderID" },
            new[] { "LandingFormSystemName", "RegistrationFormSystemName", "CategoryID", "RegisteredAppID","ErrorMessage", "ErrorDetail", "ErrorTrace" })]
        public BrokerDefinition GenerateAppFromDatabase()
        {
            // Passes the stored appHeaderId text, the "Mode" value and this instance to
            // AppOverseer, then copies the returned array onto the output properties by position.
            StoreExceptionMessage(AppOverseer.GenerateAppFromDatabase(appHeaderId, GetServiceConfigString(ServiceConfiguration["Mode"]), this));
            return this;
        }
        [Method("GenerateAppFromDefinition",
            (SourceCode.SmartObjects.Services.ServiceSDK.Types.MethodType)5,
            "Generate App From Definition",
            "Generates an app based on XML format input string.",
            new[] { "XMLDefinition" },
            new[] { "XMLDefinition" },
            new[] { "ErrorMessage", "ErrorDetail", "ErrorTrace" })]
        public BrokerDefinition GenerateAppFromDefinition()
        {
            // Same flow as GenerateAppFromDatabase, but the XML text in XmlDefinition is the
            // input.
            StoreExceptionMessage(AppOverseer.GenerateAppFromDefinition(XmlDefinition, GetServiceConfigString(ServiceConfiguration["Mode"]), this));
            return this;
        }

        [Method("GenerateAppAbbreviation",
            (SourceCode.SmartObjects.Services.ServiceSDK.Types.MethodType)5,
            "Generate App Abbreviation",
            "Generates an app abbreviation from display name.",
            new[] { "DisplayName" },
            new[] { "DisplayName" },
            new[] { "AppAbbreviation" })]
        public BrokerDefinition GenerateAppAbbreviation()
        {
            // The abbreviation is built from NameDisplay, the property exposed as "DisplayName",
            // which this method's attribute lists as its input.
            var helper = new UIHelperFunctions();
            this.AppAbbreviation = helper.BuildAppAbbreviation(this.NameDisplay);
            return this;
        }

        [Method("CheckServiceAccountPermissions",
            (SourceCode.SmartObjects.Services.ServiceSDK.Types.MethodType)0,
            "Check Service Account Permissions",
            "Check if the K2 Service Account has sufficient permissions.",
            new string[] { },
            new string[] { },
            new[] { "CanAccountDeploy" })]
        public BrokerDefinition CheckServiceAccountPermissions()

        {
            // Climbs two Parent levels of the configuration and casts the result to ServiceBroker.
            // The cast throws if that object is another type. ServiceMarshall is only assigned in
            // the broker's Init, so it is null before Init has run.
            var ova = ((SourceCode.SmartObjects.Services.AppWizard.ServiceBroker)ServiceConfiguration.Parent.Parent).ServiceMarshall;
            var smContext = ova.GetSecurityManagerContext();

            // The default server session's primary credentials give the fully qualified name of
            // the account the check is made for.
            var session = smContext.GetDefaultServerSession();
            var ident = smContext.GetSessionPrimaryCredentials(session);
            var userName = ident.FullyQualifiedName.FQN;

            // Asks the security manager whether that account may perform the publish action
            // defined in Constants. Empty strings fill the remaining arguments, and the boolean
            // answer becomes the CanAccountDeploy output.
            this.CanAccountDeploy = smContext.Authorize(userName, "", Constants.SmOPublishAction, Constants.SmOPublishAppName, Constants.SmOPublishDomain, Constants.SmOPublishActionType, "");
                                       
            return this;
        }

        [Method("GetAppDefinition",
            (SourceCode.SmartObjects.Services.ServiceSDK.Types.MethodType)2,
            "Get App Definition",
            "Generates an XML Schema based on App definition.",
            new[] { "AppHeaderID" },
            new[] { "AppHeaderID" },
            new[] { "AppDefinition", "ErrorMessage", "ErrorDetail", "ErrorTrace" })]
        public BrokerDefinition GetAppDefinition()
        {
            // Unlike the AppOverseer methods, this one catches failures itself. A malformed or
            // empty appHeaderId makes Guid.Parse throw FormatException, which ends up in the error
            // properties instead of leaving the method.
            try
            {
                var _xmlObject = new CreateXMLFromDatabase();
                this.AppDefinition = _xmlObject.GenerateAppXML(Guid.Parse(appHeaderId));
            }
            catch(Exception ex)
            {
                // Message, Source and StackTrace fill the same three error outputs that indexes 0
                // to 2 of a result array fill elsewhere.
                this.ErrorMessage = ex.Message;
                this.ErrorDetail = ex.Source;
                this.ErrorTrace = ex.StackTrace;
            }
            return this;
        }
        [Method("GenerateAppFromXMLDev",
            (SourceCode.SmartObjects.Services.ServiceSDK.Types.MethodType)5,
            "(Development Only) Generate App",
            "Generates an app based on XML definition.",
            new[] { "XMLDefinition" },
            new[] { "XMLDefinition", "SystemName" },
            new[] { "LandingFormSystemName", "RegistrationFormSystemName", "CategoryID", "RegisteredAppID", "ErrorMessage", "ErrorDetail", "ErrorTrace" })]
        public BrokerDefinition GenerateAppFromXmlDev()
        {
            // Passes NameSystem (the "SystemName" property) rather than this instance, so only the
            // returned array can update the outputs.
            StoreExceptionMessage(AppOverseer.GenerateAppFromXmlDev(XmlDefinition, NameSystem, GetServiceConfigString(ServiceConfiguration["Mode"])));
            return this;
        }
        [Method("GenerateWorkflowDev",
            (SourceCode.SmartObjects.Services.ServiceSDK.Types.MethodType)5,
            "(Development Only) Generate Workflow",
            "Generates a workflow.",
            new[] { "AppHeaderID", "AppDefinition" },
            new[] { "AppHeaderID", "AppDefinition" },
            new[] { "ErrorMessage", "ErrorDetail", "ErrorTrace" })]
        public BrokerDefinition GenerateProcess()
        {
            // Only AppDefinition is handed on; the returned array sets the error outputs.
            StoreExceptionMessage(AppOverseer.GenerateProcess(AppDefinition));
            return this;
        }
        [Method("DeleteView",
            (SourceCode.SmartObjects.Services.ServiceSDK.Types.MethodType)2,
            "(Development Only) Delete View",
            "Generates an app based on XML definition.",
            new[] { "InputID" },
            new[] { "InputID" },
            new[] { "ErrorMessage", "ErrorDetail", "ErrorTrace" })]
        public BrokerDefinition DeleteView()
        {
            // InputID is passed unchanged as text.
            StoreExceptionMessage(AppOverseer.DeleteView(InputID));
            return this;
        }


        /// <summary>
        /// Copies results by array position: 0 ErrorMessage, 1 ErrorDetail, 2 ErrorTrace, 3
        /// LandingFormSystemName, 4 RegistrationFormSystemName, 5 CategoryId, 6 RegisteredAppId.
        /// Entries past index 6 are ignored, and a shorter array leaves the later properties
        /// unchanged. For example, a three-entry array sets only the error fields. A null array
        /// throws when Length is read.
        /// </summary>
        private void StoreExceptionMessage(string[] appMessage)
        {
            // Assignments happen in index order, so if a later parse throws, the earlier
            // properties already hold their new values.
            for(int i = 0; i < appMessage.Length; i++)
            {
                switch(i)
                {
                    case 0:
                        ErrorMessage = appMessage[i];
                        break;
                    case 1:
                        ErrorDetail = appMessage[i];
                        break;
                    case 2:
                        ErrorTrace = appMessage[i];
                        break;
                    case 3:
                        LandingFormSystemName = appMessage[i];
                        break;
                    case 4:
                        RegistrationFormSystemName = appMessage[i];
                        break;
                    case 5:
                        // Int32.Parse turns "12" into 12. Non-numeric or out-of-range text throws,
                        // and the exception leaves this method after indexes 0 to 4 are stored.
                        CategoryId = Int32.Parse(appMessage[i]);
                        break;
                    case 6:
                        // The Guid constructor throws FormatException unless the text is in a
                        // recognised Guid format.
                        RegisteredAppId = new Guid(appMessage[i]);
                        break;
                }
            }
        }
        /// <summary>
        /// Returns the service config value as string. Otherwise, returns string.Empty.
        /// </summary>
        /// <param name="serviceConfig"></param>
        /// <returns></returns>
        private string GetServiceConfigString(object serviceConfig)
        {
            // A missing "Mode" entry becomes an empty string. Otherwise the stored value's text is
            // passed on, for example "false", the default that ServiceBroker.GetConfigSection
            // registers.
            if (serviceConfig == null) { return string.Empty; }
            return serviceConfig.ToString();
        }

        #region Service Properties

        /// <summary>
        /// Display Name for apps, workflows, and categories scheduled to be created. Typically contains a friendly, readable name.
        /// </summary>
        [SourceCode.SmartObjects.Services.ServiceSDK.Attributes.PropertyAttribute("DisplayName", (SourceCode.SmartObjects.Services.ServiceSDK.Types.SoType)0, "Display Name", "A friendly, readable name.")]
        public string NameDisplay
        {
            // Exposed as "DisplayName", the input GenerateAppAbbreviation reads.
            get { return _nameDisplay; }
            set { _nameDisplay = value; }
        }
        /// <summary>
        /// The App's abbreviation.
        /// </summary>
        [SourceCode.SmartObjects.Services.ServiceSDK.Attributes.PropertyAttribute("AppAbbreviation", (SourceCode.SmartObjects.Services.ServiceSDK.Types.SoType)0, "App Abbreviation", "The app's abbreviation.")]
        public string AppAbbreviation
        {
            // Set only by GenerateAppAbbreviation within this class.
            get { return _appAbbreviation; }
            set { _appAbbreviation = value; }
        }

        /// <summary>
        /// System Name for apps, workflows, and categories scheduled to be created. Typically contains a namespace or naming convention.
        /// </summary>
        [SourceCode.SmartObjects.Services.ServiceSDK.Attributes.PropertyAttribute("SystemName", (SourceCode.SmartObjects.Services.ServiceSDK.Types.SoType)0, "System Name", "Typically contains a namespace or naming convention.")]
        public string NameSystem
        {
            // Exposed as "SystemName" and read only by GenerateAppFromXmlDev here.
            get { return _nameSystem; }
            set { _nameSystem = value; }
        }
        /// <summary>
        /// K2 category that apps will be built in to.
        /// </summary>
        [SourceCode.SmartObjects.Services.ServiceSDK.Attributes.PropertyAttribute("CategoryName", (SourceCode.SmartObjects.Services.ServiceSDK.Types.SoType)0, "Category Name", "The K2 category that will house the app.")]
        public string NameCategory
        {
            get { return _nameCategory; }
            set { _nameCategory = value; }
        }

        /// <summary>
        /// Held as text; GetAppDefinition parses it as a Guid, while GenerateAppFromDatabase passes
        /// the text unchanged.
        /// </summary>
        [SourceCode.SmartObjects.Services.ServiceSDK.Attributes.PropertyAttribute("AppHeaderID", (SourceCode.SmartObjects.Services.ServiceSDK.Types.SoType)13, "App Header ID", "ID of the App.")]
        public string appHeaderId
        {
            get { return _appHeaderId; }
            set{_appHeaderId = value;}
        }

        /// <summary>
        /// Input for DeleteView.
        /// </summary>
        [SourceCode.SmartObjects.Services.ServiceSDK.Attributes.PropertyAttribute("InputID", (SourceCode.SmartObjects.Services.ServiceSDK.Types.SoType)13, "Input ID", "")]
        public string InputID
        {
            get { return _inputID; }
            set { _inputID = value; }
        }

        /// <summary>
        /// Plain text; no method in this class reads it.
        /// </summary>
        [SourceCode.SmartObjects.Services.ServiceSDK.Attributes.PropertyAttribute("FileName", (SourceCode.SmartObjects.Services.ServiceSDK.Types.SoType)0, "File Name: C:\\App Wizard\\Input\\", "File name of the app's XML schema.")]
        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }

        /// <summary>
        /// Read by GenerateAppFromDefinition and GenerateAppFromXmlDev.
        /// </summary>
        [SourceCode.SmartObjects.Services.ServiceSDK.Attributes.PropertyAttribute("XMLDefinition", (SourceCode.SmartObjects.Services.ServiceSDK.Types.SoType)1, "XML Definition", "XML schema string.")]
        public string XmlDefinition
        {
            get { return _xmlDefinition; }
            set { _xmlDefinition = value; }
        }
        /// <summary>
        /// A file containing the App schema described in XML
        /// </summary>
        [SourceCode.SmartObjects.Services.ServiceSDK.Attributes.PropertyAttribute("XMLFile", (SourceCode.SmartObjects.Services.ServiceSDK.Types.SoType)8, "XML File", "App schema described in XML.")]
        public FileProperty XmlFile
        {
            get { return _xmlFile; }
            set { _xmlFile = value; }
        }
        /// <summary>
        /// Serves both as GetAppDefinition's output and as GenerateProcess's input.
        /// </summary>
        [SourceCode.SmartObjects.Services.ServiceSDK.Attributes.PropertyAttribute("AppDefinition", (SourceCode.SmartObjects.Services.ServiceSDK.Types.SoType)1, "App Definition", "App schema described in XML.")]
        public string AppDefinition
        {
            get { return _appDefinition; }
            set { _appDefinition = value; }
        }
        /// <summary>
        /// The system name of the generated landing form.
        /// </summary>
        [SourceCode.SmartObjects.Services.ServiceSDK.Attributes.PropertyAttribute("LandingFormSystemName", (SourceCode.SmartObjects.Services.ServiceSDK.Types.SoType)0, "Landing Form Name", "Link to the app's Landing Form.")]
        public string LandingFormSystemName
        {
            // Filled from index 3 of a result array.
            get { return _landingFormSystemName; }
            set { _landingFormSystemName = value; }
        }
        /// <summary>
        /// The system name of the generated registration form.
        /// </summary>
        [SourceCode.SmartObjects.Services.ServiceSDK.Attributes.PropertyAttribute("RegistrationFormSystemName", (SourceCode.SmartObjects.Services.ServiceSDK.Types.SoType)0, "Registration Form Name", "Link to the app's Registration Form.")]
        public string RegistrationFormSystemName
        {
            // Filled from index 4 of a result array.
            get { return _registrationFormSystemName; }
            set { _registrationFormSystemName = value; }
        }
        /// <summary>
        /// The integer ID of the generated category
        /// </summary>
        [SourceCode.SmartObjects.Services.ServiceSDK.Attributes.PropertyAttribute("CategoryID", (SourceCode.SmartObjects.Services.ServiceSDK.Types.SoType)2, "Category ID", "The category's ID integer.")]
        public int CategoryId
        {
            // Filled from index 5 of a result array, after parsing the text as an integer.
            get { return _categoryId; }
            set { _categoryId = value; }
        }
        /// <summary>
        /// The Guid ID of the registered application
        /// </summary>
        [SourceCode.SmartObjects.Services.ServiceSDK.Attributes.PropertyAttribute("RegisteredAppID", (SourceCode.SmartObjects.Services.ServiceSDK.Types.SoType)13, "Registered App ID", "The app's ID as logged in the App Settings.")]
        public Guid RegisteredAppId
        {
            // Filled from index 6 of a result array, after parsing the text as a Guid.
            get { return _registeredAppId; }
            set { _registeredAppId = value; }
        }

        /// <summary>
        /// Filled from index 0 of a result array or from a caught exception's Message.
        /// </summary>
        [SourceCode.SmartObjects.Services.ServiceSDK.Attributes.PropertyAttribute("ErrorMessage", (SourceCode.SmartObjects.Services.ServiceSDK.Types.SoType)0, "Error Message", "Exception message.")]
        public string ErrorMessage
        {
            get { return _errorMessage; }
            set { _errorMessage = value; }
        }

        /// <summary>
        /// Filled from index 1 of a result array or from a caught exception's Source.
        /// </summary>
        [SourceCode.SmartObjects.Services.ServiceSDK.Attributes.PropertyAttribute("ErrorDetail", (SourceCode.SmartObjects.Services.ServiceSDK.Types.SoType)0, "Error Detail", "Exception detail.")]
        public string ErrorDetail
        {
            get { return _errorDetail; }
            set { _errorDetail = value; }
        }

        /// <summary>
        /// Filled from index 2 of a result array or from a caught exception's StackTrace.
        /// </summary>
        [SourceCode.SmartObjects.Services.ServiceSDK.Attributes.PropertyAttribute("ErrorTrace", (SourceCode.SmartObjects.Services.ServiceSDK.Types.SoType)1, "Error Trace", "Exception stack trace.")]
        public string ErrorTrace
        {
            get { return _errorTrace; }
            set { _errorTrace = value; }
        }

        /// <summary>
        /// Indicate wether the service account can deploy new apps
        /// </summary>
        [SourceCode.SmartObjects.Services.ServiceSDK.Attributes.PropertyAttribute("CanAccountDeploy", (SourceCode.SmartObjects.Services.ServiceSDK.Types.SoType)5, "Can Account Deploy", "Indicate wether the service account can deploy new apps.")]
        public bool CanAccountDeploy
        {
            // Only CheckServiceAccountPermissions writes this within the class, so a fresh
            // instance reports false.
            get
            {
                return _canAccountDeploy;
            }
            set
            {
                _canAccountDeploy = value;
            }
        }
        #endregion

    }

}
