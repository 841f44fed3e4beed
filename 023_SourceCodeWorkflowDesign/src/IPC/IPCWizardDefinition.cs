/*
 * Backs the IPC event wizard: it holds the IPC server field, a chosen target process and flags
 * about it, lists and loads process files from every project in the environment, auto-maps fields,
 * and checks that mapped fields still exist. LoadProcesses, LoadProcess and ProcessExists build
 * the same name: project name, then the file's folder path, then the file name. A name returned by
 * LoadProcesses can therefore be passed to the other two, which compare it case-insensitively.
 * LoadProcesses sets IsWFIProcessesPresent when it skips a workflow-integration process, and
 * LoadProcess records in ProcessIsOpen whether the matched file was already open. IPCInternal
 * carries an event, its item, activity and process as one persistable object.
 */
using System;
using System.Reflection;
using SourceCode.Framework.Design;
using SourceCode.Framework;
using SourceCode.Workflow.Common.IPC;
using SourceCode.Workflow.Authoring;
using System.Collections.Generic;
using SourceCode.Configuration;
using SourceCode.ProjectSystem;
using System.IO;
using SourceCode.Workflow.Design.Wizards;

namespace SourceCode.Workflow.Design.IPC
{
    [K2ImageAttribute(typeof(IPCEventImage))]
    public class IPCWizardDefinition : DefaultWizardDefinition
    {
        #region Fields

        /// <summary>
        /// Both constructors create this empty, so it is non-null until disposal or until OnLoad
        /// replaces it with the stored value.
        /// </summary>
        K2Field _ipcServer = null;

        /// <summary>
        /// The wizard's chosen target process; it is set only through the Process property, since
        /// LoadProcess returns its result without storing it here.
        /// </summary>
        Process _process = null;
        /// <summary>
        /// Written by LoadProcess for each matched file: true if the file was open before the
        /// lookup. When false, LoadProcess opened the file itself and leaves it open, unlike
        /// LoadProcesses, which closes what it opened.
        /// </summary>
        bool _bProcessIsOpen = false;
        /// <summary>
        /// Set to true by LoadProcesses when it meets a workflow-integration process and never
        /// reset there, so it stays true across later calls until the setter clears it.
        /// </summary>
        bool _bIsWFIProcessesPresent = false;
        #endregion


        #region Constructors

        public IPCWizardDefinition()
        {
            // Starting from an empty field means OnSave writes nothing until the field is given
            // content.
            IPCServer = new K2Field(this);
        }

        public IPCWizardDefinition(WizardElement wizardElement) :
            base(wizardElement)
        {
            IPCServer = new K2Field(this);
        }

        #endregion


        #region Public Methods



        public K2Field IPCServer
        {
            get
            {
                return _ipcServer;
            }
            set
            {
                // Same name derivation as in IPCPropertyWizardDefinition: the 4-character "set_"
                // prefix is dropped from the setter's name.
                OnNotifyPropertyChanged(MethodBase.GetCurrentMethod().Name.Substring(4), ref _ipcServer, value);
            }
        }

        public Process Process
        {
            get
            {
                return _process;
            }
            set
            {
                // Plain assignment with no change notification, unlike IPCServer.
                _process = value;
            }
        }

        public bool ProcessIsOpen
        {
            get
            {
                return _bProcessIsOpen;
            }
            set
            {
                _bProcessIsOpen = value;
            }
        }

        public bool IsWFIProcessesPresent
        {
            get
            {
                return _bIsWFIProcessesPresent;
            }
            set
            {
                _bIsWFIProcessesPresent = value;
            }
        }
        #endregion


        #region Protected Methods
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            // A missing key keeps the empty field made by the constructor; a stored object that is
            // not a K2Field replaces it with null.
            if (content.HasProperty("IPCServer"))
                IPCServer = content.GetPropertyAsPersistableObject("IPCServer") as K2Field;
        }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // Empty fields are skipped, so reloading such a definition keeps the constructor's
            // empty field.
            if (!K2Field.IsNullOrEmpty(_ipcServer))
                content.SetProperty("IPCServer", _ipcServer as PersistableObject);
        }

        protected override void Dispose(bool disposing)
        {
            // Only the K2Field is disposed; the process is just dereferenced, since this wizard
            // does not close or dispose it.
            if (disposing)
                if (_ipcServer != null)
                    _ipcServer.Dispose();

            _ipcServer = null;

            _process = null;
            
            base.Dispose(disposing);
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Works like IPCPropertyWizardDefinition.AutoMap, but writes into the eventItem argument
        /// instead of ev.EventItem. Each new mapping also gets a DestinationFieldValue wrapping the
        /// destination field.
        /// </summary>
        public void AutoMap(IPCEvent ev, IPCEventItem eventItem, Process process, DataDirections direction)
        {
            if (ev == null || ev.Activity == null || ev.Activity.Process == null || process == null)
                return;

            foreach (DataField SourceDataField in ev.Activity.Process.DataFields)
                foreach (DataField DestinationDataField in process.DataFields)
                    if (!eventItem.FieldMappings.HasDestinationField(new DataFieldPart(DestinationDataField), direction) &&
                        IPCFieldMapping.CanAutoMapDataField(SourceDataField, DestinationDataField))
                    {
                        IPCFieldMapping mapping = new IPCFieldMapping();
                        mapping.DataDirection = direction;

                        //Set both source and dest fields because they are not defined in WIZ file
                        mapping.DestinationFieldName = new DataFieldPart(DestinationDataField);
                        mapping.DestinationFieldValue = new K2Field(new DataFieldPart(DestinationDataField));

                        mapping.SourceFieldName = new DataFieldPart(SourceDataField);
                        // ProcInstId makes SourceDataFieldExists search the owning process's data
                        // fields when this mapping is validated.
                        mapping.SourceFieldType = BindFieldTypes.ProcInstId;
                        eventItem.FieldMappings.Add(mapping);
                    }

            foreach (XmlField SourceXmlField in ev.Activity.Process.XmlFields)
                foreach (XmlField DestinationXmlField in process.XmlFields)
                    if (!eventItem.FieldMappings.HasDestinationField(new XmlFieldPart(DestinationXmlField), direction) &&
                        IPCFieldMapping.CanAutoMapXmlField(SourceXmlField, DestinationXmlField))
                    {
                        IPCFieldMapping mapping = new IPCFieldMapping();
                        mapping.DataDirection = direction;
                        mapping.SourceFieldName = new XmlFieldPart(SourceXmlField);
                        
                        //Set both source and dest fields because they are not defined in WIZ file
                        mapping.DestinationFieldValue = new K2Field(new XmlFieldPart(DestinationXmlField));
                        mapping.DestinationFieldName = new XmlFieldPart(DestinationXmlField);
                        
                        // XmlProcInstId makes SourceXmlFieldExists search the owning process's XML
                        // fields.
                        mapping.SourceFieldType = BindFieldTypes.XmlProcInstId;
                        eventItem.FieldMappings.Add(mapping);

                    }
            
        }

        /// <summary>
        /// Returns null only when ev is null; otherwise it returns a possibly empty list of names.
        /// A file is left out when it is missing on disk, cannot be opened, has content that is not
        /// a Process, or carries the workflow-integration property wizard.
        /// </summary>
        public List<string> LoadProcesses(IPCEvent ev)
        {
            if (ev == null)
                return null;

            // Only ev itself is null-checked; its activity, process, project and environment must
            // all be set, unlike in ProcessExists, which tests each.
            IProjectCollection projectCollection = ev.Activity.Process.Project.Environment.Projects;
            List<string> processes = new List<string>();

            foreach (SourceCode.ProjectSystem.Project prj in projectCollection)
            {
                IList<IProjectFile> files = prj.GetAllFiles("KPRX", true);
                foreach (IProjectFile file in files)
                {
                    string projectFileName = "";

                    if (file.ParentFolder != null)
                    {
                        IProjectFolder location = file.ParentFolder;

                        // Walks up to the root, prepending each folder name. For a file in folder
                        // B inside folder A, the loop gives "B\" and then "A\B\", so the final
                        // name is "Proj\A\B\File.kprx".
                        while (location != null)
                        {
                            projectFileName = projectFileName.Insert(0, location.Name + "\\");
                            location = location.ParentFolder;
                        }
                    }
                    
                    
                    
                    // Files listed in the project but absent on disk are skipped entirely.
                    if (File.Exists(file.FullFileName))
                    {
                        SourceCode.Workflow.Authoring.Process process = null;
                        // Remembers the open state so that only files opened by this method are
                        // closed again below.
                        bool state = file.IsOpen;
                        bool isWFIProcess = false;
                        if (state)
                            process = file.Content as Process;
                        else
                            try
                            {
                                file.Open(false);
                                process = file.Content as Process;
                            }
                            catch { }

                        if (process != null)
                        {
                            // With no wizard definition the process counts as an ordinary one and
                            // is listed.
                            if (process.WizardDefinition != null)
                            foreach (PropertyWizardDefinition propertyWizardDefinition in process.WizardDefinition.PropertyWizardDefinitions)
                            {
                                // Matched by name: the SharePoint workflow integration definitions are not in this build.
                                if (propertyWizardDefinition.GetType().FullName == "SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Process.WFIntegrationPropertyWizardDefinition")
                                {
                                    isWFIProcess = true;
                                    // Also raises the instance flag, which callers read through
                                    // IsWFIProcessesPresent.
                                    _bIsWFIProcessesPresent = true;
                                    break;
                                }
                            }
                            
                            // Non-integration processes are listed as "Project\Folders\File", or
                            // as "Project\File" when the file has no parent folder.
                            if (!isWFIProcess)
                            if (projectFileName.Length != 0)
                                processes.Add(string.Format(@"{0}\{1}", prj.Name, projectFileName + file.Name));
                            else
                                processes.Add(string.Format(@"{0}\{1}", prj.Name, file.Name));
                        }

                        // Restores the original state: a file that was already open stays open.
                        if (!state)
                            file.Close();

                        process = null;
                    }
                }
            }

            return processes;
        }

        /// <summary>
        /// Searches project by project and returns the Process content of the first file whose name
        /// matches case-insensitively. It returns null when ev is null, when nothing matches, or
        /// when every match fails to open. A match that cannot be opened does not end the search,
        /// and ProcessIsOpen reflects the last match tried.
        /// </summary>
        public Process LoadProcess(IPCEvent ev, string name)
        {
            if (ev == null)
                return null;

            IProjectCollection projectCollection = ev.Activity.Process.Project.Environment.Projects;

            Process process = null;

            foreach (SourceCode.ProjectSystem.Project prj in projectCollection)
            {
                IList<IProjectFile> files = prj.GetAllFiles("KPRX", true);
                foreach (IProjectFile file in files)
                {
                    string projectFileName = "";

                    if (file.ParentFolder != null)
                    {
                        IProjectFolder location = file.ParentFolder;

                        while (location != null)
                        {
                            projectFileName = projectFileName.Insert(0, location.Name + "\\");
                            location = location.ParentFolder;
                        }
                    }

                    if (projectFileName.Length != 0)
                    {
                        // Both sides are upper-cased, so "proj\a\x.kprx" matches "Proj\A\X.kprx".
                        if (string.Format(@"{0}\{1}", prj.Name, projectFileName + file.Name).ToUpper() == name.ToUpper())
                        {
                            // Read before opening, so the flag tells whether this lookup opened
                            // the file.
                            _bProcessIsOpen = file.IsOpen;
                            if (_bProcessIsOpen)
                                process = file.Content as Process;
                            else
                                try
                                {
                                    file.Open(false);
                                    process = file.Content as Process;
                                }
                                catch { }

                            if (process != null)
                                break;
                        }
                    }
                    else
                        if (string.Format(@"{0}\{1}", prj.Name, file.Name).ToUpper() == name.ToUpper())
                        {
                            _bProcessIsOpen = file.IsOpen;
                            if (_bProcessIsOpen)
                                process = file.Content as Process;
                            else
                                try
                                {
                                    file.Open(false);
                                    process = file.Content as Process;
                                }
                                catch { }

                            if (process != null)
                                break;
                        }
                }

                // The inner break leaves only the file loop; this one stops the project loop once
                // a process is found.
                if (process != null)
                    break;
            }

            return process;
        }

        /// <summary>
        /// Matches names only, without opening files or checking the disk. It can therefore return
        /// true for a file that LoadProcess cannot load, and unlike LoadProcesses it also counts
        /// workflow-integration processes.
        /// </summary>
        public bool ProcessExists(IPCEvent ev, string name)
        {
            // Returns false for a null or empty name and for any missing link from the event to
            // the project environment.
            if (ev == null || string.IsNullOrEmpty(name) || ev.Activity == null || ev.Activity.Process == null || ev.Activity.Process.Project == null || ev.Activity.Process.Project.Environment == null)
                return false;

            foreach (SourceCode.ProjectSystem.Project prj in ev.Activity.Process.Project.Environment.Projects)
            {
                IList<IProjectFile> files = prj.GetAllFiles("KPRX", true);
                foreach (IProjectFile file in files)
                {
                    string projectFileName = "";

                    if (file.ParentFolder != null)
                    {
                        IProjectFolder location = file.ParentFolder;

                        while (location != null)
                        {
                            projectFileName = projectFileName.Insert(0, location.Name + "\\");
                            location = location.ParentFolder;
                        }
                    }

                    if (projectFileName.Length != 0)
                    {
                        if (string.Format(@"{0}\{1}", prj.Name, projectFileName + file.Name).ToUpper() == name.ToUpper())
                        {
                            return true;
                        }
                    }
                    else
                        if (string.Format(@"{0}\{1}", prj.Name, file.Name).ToUpper() == name.ToUpper())
                    {
                       return true;
                    }
                }


            }

            return false;
        }

        /// <summary>
        /// Dispatches on the type of the source part. A null source name gives false, and a part
        /// that is neither a data field nor an XML field is treated as existing.
        /// </summary>
        public bool SourceFieldExists(IPCEvent ev, IPCFieldMapping mapping)
        {
            if (mapping.SourceFieldName == null)
                return false;

            if (mapping.SourceFieldName is DataFieldPart)
                return SourceDataFieldExists(ev, mapping.SourceFieldName as DataFieldPart, mapping);

            if (mapping.SourceFieldName is XmlFieldPart)
                return SourceXmlFieldExists(ev, mapping.SourceFieldName as XmlFieldPart, mapping);

            return true;
        }

        /// <summary>
        /// Where to look depends on SourceFieldType: DestinationField searches the activity's data
        /// fields, ProcInstId searches the owning process's, and any other type gives false. Names
        /// must match exactly, including case.
        /// </summary>
        private bool SourceDataFieldExists(IPCEvent ev, DataFieldPart field, IPCFieldMapping mapping)
        {
            if (mapping.SourceFieldType == BindFieldTypes.DestinationField)
            {
                foreach (DataField dataField in ev.Activity.DataFields)
                    if (dataField.Name.Equals(field.DataFieldName))
                        return true;
            }
            else if (mapping.SourceFieldType == BindFieldTypes.ProcInstId)
            {
                foreach (DataField dataField in ev.Activity.Process.DataFields)
                    if (dataField.Name.Equals(field.DataFieldName))
                        return true;
            }
            return false;
        }

        /// <summary>
        /// Mirrors SourceDataFieldExists for XML fields: DestinationXmlField searches the
        /// activity's fields, XmlProcInstId the process's, and any other type gives false.
        /// </summary>
        private bool SourceXmlFieldExists(IPCEvent ev, XmlFieldPart field, IPCFieldMapping mapping)
        {
            if (mapping.SourceFieldType == BindFieldTypes.DestinationXmlField)
            {
                foreach (XmlField xmlField in ev.Activity.XmlFields)
                    if (xmlField.Name.Equals(field.XmlFieldName))
                        return true;
            }
            else if (mapping.SourceFieldType == BindFieldTypes.XmlProcInstId)
            {
                foreach (XmlField xmlField in ev.Activity.Process.XmlFields)
                    if (xmlField.Name.Equals(field.XmlFieldName))
                        return true;
            }
            return false;
        }

        /// <summary>
        /// Returns false whenever the wizard has no Parent, even if the field exists. Otherwise it
        /// dispatches like SourceFieldExists, and unknown part types count as existing.
        /// </summary>
        public bool DestinationFieldExists(Process process, IPCFieldMapping mapping)
        {
            if (mapping.DestinationFieldName == null || Parent == null)
                return false;

            if (mapping.DestinationFieldName is DataFieldPart)
                return DestinationDataFieldExists(process, mapping.DestinationFieldName as DataFieldPart);

            if (mapping.DestinationFieldName is XmlFieldPart)
                return DestinationXmlFieldExists(process, mapping.DestinationFieldName as XmlFieldPart);

            return true;
        }

        /// <summary>
        /// Checks the target process's data fields by exact, case-sensitive name.
        /// </summary>
        private bool DestinationDataFieldExists(Process process, DataFieldPart field)
        {
            foreach (DataField dataField in process.DataFields)
                if (dataField.Name.Equals(field.DataFieldName))
                    return true;

            return false;
        }

        /// <summary>
        /// Checks the target process's XML fields by exact, case-sensitive name.
        /// </summary>
        private bool DestinationXmlFieldExists(Process process, XmlFieldPart field)
        {
            foreach (XmlField xmlField in process.XmlFields)
                if (xmlField.Name.Equals(field.XmlFieldName))
                    return true;

            return false;
        }

        /// <summary>
        /// The run-time field's design-time value when every part has one, else the stored
        /// design-time value, else an empty string.
        /// </summary>
        public string GetProcessDesignTimeValue(IPCEventItem eventItem)
        {
            // If ProcessRunTime has parts with design-time values "A" and "B", the result is "AB".
            // If either value is empty, the stored ProcessDesignTime is used instead.
            if (HasDesignTimeValue(eventItem.ProcessRunTime))
                return this.GetDesignTimeValue(eventItem.ProcessRunTime);

            if (eventItem.ProcessDesignTime != null)
                return eventItem.ProcessDesignTime;

            return string.Empty;
        }

        private bool HasDesignTimeValue(K2Field field)
        {
            // A field with no parts counts as having no value, so the stored fallback is used
            // rather than an empty concatenation.
            if (field.Parts.Count < 1)
                return false;

            foreach (K2FieldPart part in field.Parts)
                if (string.IsNullOrEmpty(part.DesignTimeValue))
                    return false;

            return true;
        }

        private string GetDesignTimeValue(K2Field field)
        {
            string value = string.Empty;
            // Concatenates the parts in order with no separator.
            foreach (K2FieldPart part in field.Parts)
                value += part.DesignTimeValue;

            return value;
        }
        #endregion
    }

    /// <summary>
    /// Carries an event, its item, activity and process together. It reports no contained objects,
    /// and disposal only drops the four references without disposing them.
    /// </summary>
    public class IPCInternal : PersistableContainerObject
    {
        public IPCEvent _event;
        public IPCEventItem _eventItem;
        public Activity _activity;
        public Process _process;

        public IPCInternal() { }

        public IPCInternal(IPCEvent Event, IPCEventItem eventItem, Activity activity, Process process)
        {
            _event = Event;
            _eventItem = eventItem;
            _activity = activity;
            _process = process;
        }

        public IPCEvent Event
        {
            get
            {
                return _event;
            }
            set
            {
                _event = value;
            }
        }

        public IPCEventItem EventItem
        {
            get
            {
                return _eventItem;
            }
            set
            {
                _eventItem = value;
            }
        }

        public Activity Activity
        {
            get
            {
                return _activity;
            }
            set
            {
                _activity = value;
            }
        }

        public Process Process
        {
            get
            {
                return _process;
            }
            set
            {
                _process = value;
            }
        }

        protected override System.Collections.IEnumerable ContainedList
        {
            get { return null; }
        }

        protected override void Dispose(bool disposing)
        {
            // The referenced objects are only dereferenced, not disposed, so other holders can
            // keep using them.
            _activity = null;
            _event = null;
            _eventItem = null;
            _process = null;

            base.Dispose(disposing);
        }

    }
}
