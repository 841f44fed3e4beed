/*
 * Holds the IPC server field for an IPC property wizard, persists it, and builds automatic field
 * mappings from the event's own process to a target process. The IPCServer setter goes through
 * OnNotifyPropertyChanged, so loading from content also raises a change notification. Saving
 * writes the field only when it is neither null nor empty, so such a field leaves no stored
 * property behind. AutoMap tries every pairing of the event's process fields with the target's
 * fields of the same kind. It adds a mapping to ev.EventItem for each pair that can auto-map and
 * whose destination is not yet mapped in that direction.
 */
using System.Reflection;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Common.IPC;
using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Workflow.Design.Wizards;

namespace SourceCode.Workflow.Design.IPC
{
    [K2ImageAttribute(typeof(IPCEventImage))]
    public class IPCPropertyWizardDefinition : DefaultPropertyWizardDefinition
    {
        #region Fields

        K2Field _ipcServer = null;

        Process _process = null;
        bool _bProcessIsOpen = false;
        #endregion


        #region Constructors

        public IPCPropertyWizardDefinition()
        {
        }

        public IPCPropertyWizardDefinition(PropertyWizardElement registeredPropertyWizard) :
            base(registeredPropertyWizard)
        {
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
                // The notified name comes from the setter's own method name:
                // "set_IPCServer".Substring(4) gives "IPCServer", so it follows any rename of the
                // property.
                OnNotifyPropertyChanged(MethodBase.GetCurrentMethod().Name.Substring(4), ref _ipcServer, value);
            }
        }
        #endregion


        #region Protected Methods
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            // When the key is absent the current value is kept; a stored object that is not a
            // K2Field sets the property to null through the as cast.
            if (content.HasProperty("IPCServer"))
                IPCServer = content.GetPropertyAsPersistableObject("IPCServer") as K2Field;
        }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // Null or empty fields are not written, so a later OnLoad finds no key and leaves
            // IPCServer at whatever value it already had.
            if (!K2Field.IsNullOrEmpty(_ipcServer))
                content.SetProperty("IPCServer", _ipcServer as PersistableObject);
        }

        protected override void Dispose(bool disposing)
        {
            // Only the K2Field is disposed, and only on the disposing path; both references are
            // cleared on either path before the base class runs.
            if (disposing)
                if (_ipcServer != null)
                    _ipcServer.Dispose();

            _ipcServer = null;

            _process = null;

            base.Dispose(disposing);
        }
        #endregion


        #region Public Methods

        public void AutoMap(IPCEvent ev, Process process, DataDirections direction)
        {
            // Returns without adding anything when the event, its activity, the activity's process
            // or the target process is null.
            if (ev == null || ev.Activity == null || ev.Activity.Process == null || process == null)
                return;

            foreach (DataField SourceDataField in ev.Activity.Process.DataFields)
                foreach (DataField DestinationDataField in process.DataFields)
                    if (!ev.EventItem.FieldMappings.HasDestinationField(new DataFieldPart(DestinationDataField), direction) &&
                        IPCFieldMapping.CanAutoMapDataField(SourceDataField, DestinationDataField))
                    {
                        IPCFieldMapping mapping = new IPCFieldMapping();
                        mapping.DataDirection = direction;
                        mapping.SourceFieldName = new DataFieldPart(SourceDataField);
                        mapping.DestinationFieldName = new DataFieldPart(DestinationDataField);
                        // Data field mappings are tagged ProcInstId and XML mappings
                        // XmlProcInstId; these are the types under which
                        // IPCWizardDefinition.SourceFieldExists looks the source up among the
                        // owning process's fields.
                        mapping.SourceFieldType = BindFieldTypes.ProcInstId;

                        ev.EventItem.FieldMappings.Add(mapping);
                    }

            // XML fields are paired the same way, with the destination check made against XML
            // field parts only.
            foreach (XmlField SourceXmlField in ev.Activity.Process.XmlFields)
                foreach (XmlField DestinationXmlField in process.XmlFields)
                    if (!ev.EventItem.FieldMappings.HasDestinationField(new XmlFieldPart(DestinationXmlField), direction) &&
                        IPCFieldMapping.CanAutoMapXmlField(SourceXmlField, DestinationXmlField))
                    {
                        IPCFieldMapping mapping = new IPCFieldMapping();
                        mapping.DataDirection = direction;
                        mapping.SourceFieldName = new XmlFieldPart(SourceXmlField);
                        mapping.DestinationFieldName = new XmlFieldPart(DestinationXmlField);
                        mapping.SourceFieldType = BindFieldTypes.XmlProcInstId;

                        ev.EventItem.FieldMappings.Add(mapping);

                    }
        }

        #endregion
    }

}
