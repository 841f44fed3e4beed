/*
 * Holds a persisted setting made of an Integrate flag, a K2Field and a Name, each with change
 * notification. The constructors set the defaults: false, a new field built with this object, and
 * an empty name. OnLoad overwrites only the properties present in the stored content. OnSave
 * always writes the flag but writes the field and name only when they are not empty. Clone copies
 * the same three values and deep-clones the field.
 */
namespace SourceCode.Workflow.Design.SharePoint.PeopleAndGroups
{
    public class K2FieldIntegration : SourceCode.Framework.PersistableContainerObject
    {
        bool _bIntegrate;
        SourceCode.Workflow.Authoring.K2Field _k2Field;
        string _name;

        public K2FieldIntegration()
        {
            _bIntegrate = false;
            // Assigning through the property setter raises the same notification as any later
            // change, and the new field receives this object in its constructor.
            this.K2Field = new SourceCode.Workflow.Authoring.K2Field(this);
            _name = string.Empty;
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so all defaults exist before the
        /// container is assigned.
        /// </summary>
        public K2FieldIntegration(SourceCode.Framework.PersistableContainerObject Parent) : this()
        {
            this.Container = Parent;
        }

        protected override void OnLoad(SourceCode.Framework.ISerializationInfo content)
        {
            base.OnLoad(content);
            if (content.HasProperty("Integrate"))
            {
                _bIntegrate = content.GetPropertyAsBoolean("Integrate");
            }
            if (content.HasProperty("K2Field"))
            {
                this.K2Field = (SourceCode.Workflow.Authoring.K2Field)content.GetPropertyAsPersistableObject("K2Field");
            }
            if (content.HasProperty("Name"))
            {
                _name = content.GetPropertyAsString("Name");
            }
        }

        protected override void OnSave(SourceCode.Framework.ISerializationInfo content)
        {
            base.OnSave(content);
            content.SetProperty("Integrate", _bIntegrate);
            // An empty field or name is left out of the content, so loading it later keeps the
            // constructor defaults.
            if (!SourceCode.Workflow.Authoring.K2Field.IsNullOrEmpty(_k2Field))
            {
                content.SetProperty("K2Field", _k2Field);
            }
            if (!string.IsNullOrEmpty(_name))
            {
                content.SetProperty("Name", _name);
            }
        }

        protected override System.Collections.IEnumerable ContainedList
        {
            get
            {
                // Returns null, so no collection is reported as holding this object, unlike the
                // item types that return their container's list.
                return null;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_k2Field != null)
                {
                    _k2Field.Dispose();
                }
            }
            // References are cleared on both the disposing and finalizer paths, but the field is
            // disposed only when disposing is true.
            _k2Field = null;
            _name = null;
            base.Dispose(disposing);

        }

        public bool Integrate
        {
            get
            {
                return _bIntegrate;
            }
            set
            {
                OnNotifyPropertyChanged<bool>("Integrate", ref _bIntegrate, value);
            }
        }

        public SourceCode.Workflow.Authoring.K2Field K2Field
        {
            get
            {
                // Recreates a field for this object after Dispose or a null assignment, so this
                // getter never returns null.
                if (_k2Field == null)
                {
                    this.K2Field = new SourceCode.Workflow.Authoring.K2Field(this);
                }
                return _k2Field;
            }
            set
            {
                OnNotifyPropertyChanged<SourceCode.Workflow.Authoring.K2Field>("K2Field", ref _k2Field, value);
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                OnNotifyPropertyChanged<string>("Name", ref _name, value);
            }
        }

        public override T Clone<T>()
        {
            SourceCode.Workflow.Design.SharePoint.PeopleAndGroups.K2FieldIntegration K2FieldIntegration = base.Clone<K2FieldIntegration>();
            K2FieldIntegration.Integrate = this._bIntegrate;
            // An empty field is not cloned, which leaves the clone with whatever field base.Clone
            // produced.
            if (!SourceCode.Workflow.Authoring.K2Field.IsNullOrEmpty(this._k2Field))
            {
                K2FieldIntegration.K2Field = this._k2Field.Clone<SourceCode.Workflow.Authoring.K2Field>();
            }
            if (!string.IsNullOrEmpty(this._name))
            {
                K2FieldIntegration.Name = this._name;
            }
            // The as cast yields null when T is not compatible with this type.
            return K2FieldIntegration as T;
        }
    }
}
