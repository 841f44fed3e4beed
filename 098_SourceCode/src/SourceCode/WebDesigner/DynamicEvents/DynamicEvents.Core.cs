using System;
using System.Xml;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.EnvironmentSettings;

namespace SourceCode.WebDesigner.DynamicEvents
{
    /// <summary>
    /// The state the other pieces of DynamicEvents share: the server the generated process reads its
    /// environment from, the designer's input data and the settings the callers set before each event.
    /// </summary>
    public partial class DynamicEvents : IDisposable
    {
        private bool _isDisposed;
        private EnvironmentSettingsManager envSettingsManager;
        private XmlDocument _inputData;
        private K2Field _ExportServer;
        private string _ContextType;
        private Activity _activity;
        private string _xmlField;
        private string _dynamicTypeForDestinationItem;

        public DynamicEvents(string smartObjectServer)
            : this(smartObjectServer, null)
        {
        }

        public DynamicEvents(string smartObjectServer, XmlDocument inputData)
        {
            _inputData = inputData;
            envSettingsManager = new EnvironmentSettingsManager(true, false);
            envSettingsManager.ConnectToServer(smartObjectServer);
            envSettingsManager.InitializeSettingsManager(true);
            envSettingsManager.Refresh();
        }

        /// <summary>The name of the process XML field that holds the form's data.</summary>
        public string XmlFieldName { get; set; }

        /// <summary>Whether dropped SharePoint users and groups are resolved to fully qualified names.</summary>
        public bool ResolveUserGroup { get; set; }

        /// <summary>The kind of destination (User, Group or Role) the next dropped item is for.</summary>
        public string DynamicTypeForDestinationItem
        {
            get { return _dynamicTypeForDestinationItem; }
            set { _dynamicTypeForDestinationItem = value; }
        }

        private void GetEnvironmentMailServer(string[] eventDropData, K2Field SmartObjectServer, K2Field currentField, string CurrentEnvironment)
        {
            AddDefaultEnvironmentField(typeof(SMTPField), currentField, CurrentEnvironment);
        }

        private void GetEnvironmentSmartObjectServer(string[] eventDropData, K2Field SmartObjectServer, K2Field currentField, string CurrentEnvironment)
        {
            AddDefaultEnvironmentField(typeof(SmartObjectField), currentField, CurrentEnvironment);
        }

        private void GetEnvironmentWorkspaceUrl(string[] eventDropData, K2Field SmartObjectServer, K2Field currentField, string CurrentEnvironment)
        {
            AddDefaultEnvironmentField(typeof(WorkspaceUrlField), currentField, CurrentEnvironment);
        }

        // Adds the environment's default field of the given type, as GetEnvironment does for a dropped one.
        private void AddDefaultEnvironmentField(Type fieldType, K2Field currentField, string CurrentEnvironment)
        {
            if (!envSettingsManager.EnvironmentTemplates.DefaultTemplate.Environments.Contains(CurrentEnvironment))
            {
                throw new Exception(SourceCode.WebDesigner.Resources.EnvironmentDoesNotExist + " " + CurrentEnvironment);
            }

            foreach (EnvironmentField field in envSettingsManager.EnvironmentTemplates.DefaultTemplate.Environments[CurrentEnvironment].EnvironmentFields)
            {
                if (field.IsDefaultField && fieldType.IsInstanceOfType(field))
                {
                    currentField.ValueType = typeof(string);
                    currentField.Parts.Add(new ArtifactLibraryFieldPart(field));
                    return;
                }
            }
            throw new Exception(string.Format(SourceCode.WebDesigner.Resources.EnvironmentFieldDoesNotExist, CurrentEnvironment, fieldType.Name));
        }
    }
}
