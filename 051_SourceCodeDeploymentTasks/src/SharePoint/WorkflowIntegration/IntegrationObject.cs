/*
 * Holds the settings for one workflow integration deployment as plain get/set properties over
 * private fields, with no checks or logic. Callers fill it before deployment. ConfigureInfoPath
 * and WorkflowIntegrationService then read it and also write back into it: Execute overwrites
 * FeatureID, and AssociateWorkflow stores the new AssociationID. The first five strings start as
 * string.Empty and both Guids as Guid.Empty, while the other reference fields start null, the
 * bools false and the enums at their zero value.
 */
using System;
using System.Collections.Generic;
using SourceCode.Workflow.Common.WorkflowIntegration;
using System.Net;

namespace SourceCode.DeploymentTasks.SharePoint.WorkflowIntegration
{
    public class IntegrationObject
    {
        /// <summary>
        /// Passed to every template registration and workflow association. For ASPX or InfoPath
        /// forms, Execute first sets it from the fixed GUID constant. It then replaces it with the
        /// ConfigureEvent.AddFeature result when the association form is generated or comes from a
        /// file.
        /// </summary>
        private Guid _featureID = Guid.Empty;

        private string _siteURL = string.Empty;
        private string _folio = string.Empty;
        private string _k2ServerName = string.Empty;
        private string _k2ManagementServerName = string.Empty;
        /// <summary>
        /// Stays Guid.Empty until AssociateWorkflow stores the ID returned by the association call.
        /// </summary>
        private Guid _associationID = Guid.Empty;

        private TargetTypes _targetType;
        private FormsTechnologies _formsTechnology;
        private FormsSources _formsSource;
        private string _associationName;
        private string _assocationDescription;
        private AssociatedSPList _associatedList;
        private TasksContentType _associatedContentType;
        private TasksList _taskList;
        private AssociatedHistoryList _historyList;
        private WorkflowStartOptions _startOption;
        private WorkflowFormEventItem _associationForm;
        private WorkflowFormEventItem _instantiationForm;
        private List<WorkflowFormEventItem> _taskForms;
        private List<WorkflowFormEventItem> _modificationForms;
        private string _webServicesSiteURL;
        private string _metaData;
        private string _webSitePath;
        private string _workflowFullName;
        private WorkflowProcess _workflowProcess;

        private bool _updateSiteAndListContentTypes;
        private CredentialCache _credCache;
        private bool _setUserPermissionsOnStart;



        public Guid FeatureID 
        {
            set
            {
                _featureID = value;
            }
            get
            {
                return _featureID;
            }
        }


        /// <summary>
        /// List or Library selects association through AssociatedList; any other value selects
        /// association through AssociatedContentType.
        /// </summary>
        public TargetTypes TargetType
        {
            set
            {
                _targetType = value;
            }
            get
            {
                return _targetType;
            }
        }

        /// <summary>
        /// ASPX or InfoPath decides the form-technology code that Execute sends, and only InfoPath
        /// lets start-form templates be registered.
        /// </summary>
        public FormsTechnologies FormsTechnology
        {
            set
            {
                _formsTechnology = value;
            }
            get
            {
                return _formsTechnology;
            }
        }

        /// <summary>
        /// The source checks in ConfigureInfoPath and WorkflowIntegrationService read each form's
        /// own FormsSource instead of this value.
        /// </summary>
        public FormsSources FormsSource
        {
            set
            {
                _formsSource = value;
            }
            get
            {
                return _formsSource;
            }

        }

        /// <summary>
        /// Used to open FormsServices, WorkflowAssociations and the workflow-list connection, and
        /// passed again when the list entry is added.
        /// </summary>
        public string SiteURL
        {
            set
            {
                _siteURL = value;
            }
            get
            {
                return _siteURL;
            }
        }

        public string Folio
        {
            set
            {
                _folio = value;
            }
            get
            {
                return _folio;
            }
        }

        public string AssociationName
        {
            set
            {
                _associationName = value;
            }
            get
            {
                return _associationName;
            }
        }

        public string AssociationDescription
        {
            set
            {
                _assocationDescription = value;
            }
            get
            {
                return _assocationDescription;
            }
        }


        /// <summary>
        /// Name must be set when TargetType is List or Library, and it also goes into the
        /// list-not-found error message.
        /// </summary>
        public AssociatedSPList AssociatedList
        {

            set
            {
                _associatedList = value;
            }
            get
            {
                return _associatedList;
            }

        }

        /// <summary>
        /// Name is used only for content-type targets, together with UpdateSiteAndListContentTypes.
        /// </summary>
        public TasksContentType AssociatedContentType
        {
            set
            {
                _associatedContentType = value;
            }
            get
            {
                return _associatedContentType;
            }
        }

        /// <summary>
        /// Title is required for both list and content-type association, as is HistoryList.Title.
        /// </summary>
        public TasksList TaskList
        {
            set
            {
                _taskList = value;
            }
            get
            {
                return _taskList;
            }
        }

        public AssociatedHistoryList HistoryList
        {
            set
            {
                _historyList = value;
            }
            get
            {
                return _historyList;
            }
        }

        public WorkflowStartOptions StartOptions
        {
            set
            {
                _startOption = value;
            }
            get
            {
                return _startOption;
            }
        }

        /// <summary>
        /// Must be non-null. Its FormsSource decides whether Execute adds a feature and whether
        /// start forms are registered, and BuildIPStartForms reads its fields.
        /// </summary>
        public WorkflowFormEventItem AssociationForm
        {
            set
            {
                _associationForm = value;
            }
            get
            {
                return _associationForm;
            }
        }

        /// <summary>
        /// Must be non-null when BuildIPStartForms runs.
        /// </summary>
        public WorkflowFormEventItem InstantiationForm
        {
            set
            {
                _instantiationForm = value;
            }
            get
            {
                return _instantiationForm;
            }
        }

        /// <summary>
        /// Iterated by CheckToRegisterTaskForms, which throws if the list is null.
        /// </summary>
        public List<WorkflowFormEventItem> TaskForms
        {
            set
            {
                _taskForms = value;
            }
            get
            {
                return _taskForms;
            }
        }

        public List<WorkflowFormEventItem> ModificationForms
        {
            set
            {
                _modificationForms = value;
            }
            get
            {
                return _modificationForms;
            }
        }

        public string K2ServerName
        {
            set
            {
                _k2ServerName = value;
            }
            get
            {
                return _k2ServerName;
            }
        }
        /// <summary>
        /// Set as SmartObjectServerConnectionString on both the association and workflow-list
        /// connections, and also passed as an argument to AddK2WorkflowListItem.
        /// </summary>
        public string K2ManagementServerName
        {
            set
            {
                _k2ManagementServerName = value;
            }
            get
            {
                return _k2ManagementServerName;
            }
        }
        /// <summary>
        /// Passed unchanged to AddK2WorkflowListItem, as are MetaData, Folio and
        /// SetUserPermissionsOnStart.
        /// </summary>
        public string WebServicesSiteURL
        {
            set
            {
                _webServicesSiteURL = value;
            }
            get
            {
                return _webServicesSiteURL;
            }
        }
        public string MetaData
        {
            set
            {
                _metaData = value;
            }
            get
            {
                return _metaData;
            }
        }


        public string WebSitePath
        {
            set
            {
                _webSitePath = value;
            }
            get
            {
                return _webSitePath;
            }
        }

        /// <summary>
        /// Passed to both the association call and the workflow-list entry.
        /// </summary>
        public string WorkflowFullName
        {
            set
            {
                _workflowFullName = value;
            }
            get
            {
                return _workflowFullName;
            }
        }

        public WorkflowProcess WorkflowProcess
        {
            set
            {
                _workflowProcess = value;
            }
            get
            {
                return _workflowProcess;
            }
        }

        public Guid AssociationID
        {
            set
            {
                _associationID = value;
            }
            get
            {
                return _associationID;
            }
        }

        public bool UpdateSiteAndListContentTypes
        {
            set
            {
                _updateSiteAndListContentTypes = value;
            }
            get
            {
                return _updateSiteAndListContentTypes;
            }
        }

        /// <summary>
        /// Passed to each RegisterTemplate call, to the association call and to
        /// AddK2WorkflowListItem.
        /// </summary>
        public CredentialCache CredCache
        {
            set
            {
                _credCache = value;
            }
            get
            {
                return _credCache;
            }
        }

        public bool SetUserPermissionsOnStart
        {
            set
            {
                _setUserPermissionsOnStart = value;
            }
            get
            {
                return _setUserPermissionsOnStart;
            }
        }
    }
}
