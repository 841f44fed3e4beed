/*
 * Holds one mapping inside an Association: a process data field, kept as its GUID string plus its
 * name, paired with a SmartObject binding property name and an optional display name. The
 * DataField object itself is not kept. ProcessDataField looks it up on each read through the
 * parent Association's ParentDefinition and that definition's process, so the parent link must be
 * set for the lookup to succeed. Binding values raise both the inherited change notification and
 * this class's own PropertyChanged event, and only non-empty strings are persisted.
 */
using System;
using System.ComponentModel;
using System.Collections;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design.Associations
{
    public class AssociationProperty : K2Object, INotifyPropertyChanged
    {
        private Association _parent;
        private String _dataFieldGuid, _bindingProperty, _bindingPropertyDisplayName;

        #region Constructor
        public AssociationProperty()
        {
        }

        public AssociationProperty(Association parent) : this()
        {
            this._parent = parent;
        }

        public AssociationProperty(Association parent, DataField processDataField): this(parent)
        {
            Name = processDataField.Name;
            _dataFieldGuid = processDataField.Guid.ToString();
        }
        #endregion

        #region Property Changed events
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Properties
        public Association Parent
        {
            get
            {
                // Reading Parent on an unparented entry attaches a new default Association. That
                // Association has no ParentDefinition, so ProcessDataField still returns null
                // afterwards.
                if (_parent == null)
                    Parent = new Association();

                return this._parent;
            }
            internal set
            {
                this._parent = value;
            }
        }

        public DataField ProcessDataField
        {
            get
            {
                return FindDataField();
            }
            set
            {
                // value must not be null. Both the GUID and Name are updated, so the GUID lookup
                // and FindAssociationProperty's name match stay consistent.
                DataFieldGuid = value.Guid.ToString();
                Name = value.Name;
            }
        }

        public String BindingPropertyDisplayName
        {
            get
            {
                // Falls back to the raw BindingProperty while no display name is set; an empty
                // display name also counts as unset.
                if (String.IsNullOrEmpty(_bindingPropertyDisplayName))
                {
                    return _bindingProperty;
                }
                else
                {
                    return _bindingPropertyDisplayName;
                }
            }
            set 
            {
                // Raises the inherited notification and then this class's own PropertyChanged
                // event for the same property name.
                OnNotifyPropertyChanged("BindingPropertyDisplayName", ref _bindingPropertyDisplayName, value);
                NotifyPropertyChanged("BindingPropertyDisplayName");
            }
        }

        public String BindingProperty
        {
            get
            {
                return _bindingProperty;
            }
            set 
            {
                OnNotifyPropertyChanged("BindingProperty", ref _bindingProperty, value);
                NotifyPropertyChanged("BindingProperty");
            }
        }

        public String DataFieldGuid
        {
            get { return _dataFieldGuid; }
            set { OnNotifyPropertyChanged("DataFieldGuid", ref _dataFieldGuid, value); }
        }

        #endregion

        protected override IEnumerable ContainedList
        {
            get { return null; }
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty("BindingProperty"))
                _bindingProperty = content.GetPropertyAsString("BindingProperty");

            if (content.HasProperty("BindingPropertyDisplayName"))
                _bindingPropertyDisplayName = content.GetPropertyAsString("BindingPropertyDisplayName");

            if (content.HasProperty("DataFieldGuid"))
                _dataFieldGuid = content.GetPropertyAsString("DataFieldGuid");
        }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            if (!String.IsNullOrEmpty(_bindingProperty))
                content.SetProperty("BindingProperty", _bindingProperty);

            if (!String.IsNullOrEmpty(_bindingPropertyDisplayName))
                content.SetProperty("BindingPropertyDisplayName", _bindingPropertyDisplayName);

            if (!String.IsNullOrEmpty(_dataFieldGuid))
                content.SetProperty("DataFieldGuid", _dataFieldGuid);

        }

        public override T Clone<T>()
        {
            var am = base.Clone<AssociationProperty>();
            // Binding values go through their setters, so the copy raises change events. Parent is
            // not copied here; Association.Clone assigns it.
            am.BindingProperty = _bindingProperty;
            am.BindingPropertyDisplayName = _bindingPropertyDisplayName;
            am._dataFieldGuid = _dataFieldGuid;
            return am as T;
        }

        protected override void Dispose(bool disposing)
        {
            _dataFieldGuid = null;
            _bindingProperty = null;
            _bindingPropertyDisplayName = null;
            _parent = null;
            // Clearing the event drops every subscriber held by the disposed entry.
            PropertyChanged = null;
            base.Dispose(disposing);
        }

        private DataField FindDataField()
        {
            try
            {
                // Reads the _parent field rather than Parent, so a missing parent yields null
                // instead of attaching a default Association.
                if (this._parent == null)
                    return null;

                if (this._parent.ParentDefinition == null)
                    return null;

                if (this._parent.ParentDefinition.Process == null)
                    return null;


                DataField field = null;
                foreach (DataField pField in this._parent.ParentDefinition.Process.DataFields)
                {
                    // GUIDs compare as strings ignoring case, so a stored upper-case GUID still
                    // matches Guid.ToString's lower-case form. The first match wins, and null is
                    // returned when none matches.
                    if (pField.Guid.ToString().Equals(_dataFieldGuid, StringComparison.InvariantCultureIgnoreCase))
                    {
                        field = pField;
                        break;
                    }
                }

                if (field != null)
                    return field;

                return null;
            }
            catch (Exception i)
            {
                throw i;
            }
        }

        public void NotifyPropertyChanged(String info)
        {
            // With no subscribers, nothing is raised.
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(info));
        }
    }
}
