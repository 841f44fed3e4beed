/*
 * A wizard definition is itself a property wizard definition that also owns a list of property
 * wizard definitions, taken from the property wizards named by its registered WizardElement. The
 * constructor and ResetPropertyWizards rebuild that list from configuration. OnLoad reads the
 * saved list, then adds any licensed configured property wizard not yet present. Deployment,
 * data-object handling and disposal fan out from the wizard to each child definition. Validation
 * adds an incomplete-configuration error while the status is NewDelayed or Delayed.
 */
namespace SourceCode.Framework
{
    using System;
    using System.Collections;

    using SourceCode.Configuration;
    using SourceCode.Framework.Collections;
    using SourceCode.Framework.Deployment;

    public abstract class WizardDefinition : PropertyWizardDefinition, IValidationContainer, IDeployable
    {
        #region Fields

        private WizardElement _wizardElement;
        private PropertyWizardDefinitionCollection _propertyWizardDefinitions;
        private WizardStatus _status;

        #endregion

        #region Constructors
        
        /// <summary>
        /// New is the starting status, and OnSave leaves it out of the saved content.
        /// </summary>
        public WizardDefinition() : base()
        {
            _status = WizardStatus.New;
        }

        /// <summary>
        /// Children are disposed, and the list cleared, only on the explicit path; the references
        /// are dropped either way before the base cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if(disposing && _propertyWizardDefinitions != null)
            {
                foreach(object o in _propertyWizardDefinitions)
                {
                    ((PropertyWizardDefinition) o).Dispose();
                }
                
                _propertyWizardDefinitions.Clear();
            }

            _wizardElement = null;
            _propertyWizardDefinitions = null;

            base.Dispose(disposing);
        }

        /// <summary>
        /// RegisteredItem here is the WizardElement property declared in this class, which hides
        /// the base property, so the base RegisteredItem stays unset. The list is then filled from
        /// configuration.
        /// </summary>
        public WizardDefinition(WizardElement registeredWizard) : this()
        {
            if(registeredWizard == null)
                throw new ArgumentNullException("registeredWizard");

            RegisteredItem = registeredWizard;
            ResetPropertyWizards();
        }

        #endregion

        /// <summary>
        /// Requires RegisteredItem. Each name in its PropertyWizards list is looked up in
        /// ConfigurationManager.PropertyWizards. Licensed entries are instantiated, and a clone of
        /// each instance's definition, with a new GUID name, is added in list order. Unlicensed
        /// entries and null instances are skipped.
        /// </summary>
        internal void ResetPropertyWizards()
        {
            PropertyWizardDefinitions.Clear();

            foreach (NamedElement persistedWizardElement in RegisteredItem.PropertyWizards)
            {
                string name = persistedWizardElement.Name;
                PropertyWizardElement wizardElement = ConfigurationManager.PropertyWizards[name];
                if (wizardElement.Licensed)
                {
                    IPropertyWizard se = ConfigurationManager.CreateInstance(wizardElement);
                    if (se != null)
                    {
                        PropertyWizardDefinitions.Add(se.Definition.Clone<PropertyWizardDefinition>());
                    }
                }
            }
        }

        #region IDeployable Implementation

        /// <summary>
        /// The wizard's own deployment hook runs before each child's, in list order.
        /// </summary>
        void IDeployable.PrepareForDeployment(DeploymentPackage package)
        {
            OnPrepareForDeployment(package);

            foreach (PropertyWizardDefinition propertyWizard in PropertyWizardDefinitions)
            {
                ((IDeployable)propertyWizard).PrepareForDeployment(package);
            }
        }
        #endregion

        #region Overrides

        ValidationErrorCollection IValidationContainer.Validate()
        {
            ValidationErrorCollection errors = Validate();

            // Only a delayed status in a container that implements INamedObject adds an error. The
            // display name comes from the first DisplayNameAttribute on the type named by
            // RegisteredItem.Type and RegisteredItem.Assembly joined with ", ", for example
            // "Ns.MyWizard, MyAssembly". If that type does not resolve or has no such name, the
            // message with only the container name is used. Either error is added as a
            // non-warning.
            if (Status == WizardStatus.NewDelayed || Status == WizardStatus.Delayed)
            {
                INamedObject m = Container as INamedObject;
                if (m != null)
                {

                    Type wt = Type.GetType(RegisteredItem.Type + ", " + RegisteredItem.Assembly);
                    string s = String.Empty;
                    if (wt != null)
                    {
                        var attributes = (DisplayNameAttribute[]) wt.GetCustomAttributes(typeof(DisplayNameAttribute),false);
                        s = attributes.Length > 0 ? attributes[0].DisplayName : string.Empty;
                    }

                    if (string.IsNullOrEmpty(s))
                    {
                        errors.Add(new ValidationError(string.Format(Resources.ErrorWizardDefinitionConfigIncomplete, m.Name), false, this));
                    }
                    else
                    {
                        errors.Add(new ValidationError(string.Format(Resources.ErrorWizardDefinitionWithNameConfigIncomplete, s, m.Name), false, this));
                    }
                }
            }

            return errors;
        }

        public virtual void OnAfterDropped()
        {
        }

        /// <summary>
        /// The base call yields false, so the result rests on the children: true at the first child
        /// that accepts, without asking the rest, and false if none does or the list is empty.
        /// </summary>
        public override bool CanAcceptDataObject(WizardDataObject dataObject)
        {
            bool canAccept = base.CanAcceptDataObject(dataObject);

            foreach(PropertyWizardDefinition def in PropertyWizardDefinitions)
            {
                canAccept |= def.CanAcceptDataObject(dataObject);

                if (canAccept)
                    return true;
            }

            return canAccept;
        }

        /// <summary>
        /// Unlike CanAcceptDataObject, this does not stop early. Every child that accepts the
        /// object receives it, and the result is true if any of them reports true.
        /// </summary>
        public override bool DataObjectReceived(WizardDataObject dataObject)
        {
            bool result = base.DataObjectReceived(dataObject);

            foreach(PropertyWizardDefinition def in PropertyWizardDefinitions)
            {
                if(def.CanAcceptDataObject(dataObject))
                    result |= def.DataObjectReceived(dataObject);
            }

            return result;
        }

        protected internal override string SerializationName => "WizardDefinition";

                protected internal override IEnumerable ContainedList => null;

                #endregion

        #region Properties

        public WizardElement RegisteredItem
        {
            get { return _wizardElement; }
            set { OnNotifyPropertyChanged("RegisteredItem", ref _wizardElement, value); }
        }

        public WizardStatus Status
        {
            get { return _status; }
            set { OnNotifyPropertyChanged("Status", ref _status, value); }
        }

        /// <summary>
        /// Hides the base CreateInstance and builds an IWizard from the wizard element, linking it
        /// back before OnCreateInstance runs.
        /// </summary>
        public IWizard CreateInstance()
        {
            IWizard instance = ConfigurationManager.CreateInstance(RegisteredItem);
            
            instance.Definition = this;
            OnCreateInstance(instance);

            return instance;
        }

        /// <summary>
        /// The list is created on first read with this wizard as its owner, so reading it never
        /// yields null, even after the internal setter stores null.
        /// </summary>
        public PropertyWizardDefinitionCollection PropertyWizardDefinitions
        {
            get
            {
                if(_propertyWizardDefinitions == null)
                {
                    _propertyWizardDefinitions = new PropertyWizardDefinitionCollection(this);
                }
                
                return _propertyWizardDefinitions;
            }
            internal set { OnNotifyPropertyChanged("PropertyWizardDefinitions", ref _propertyWizardDefinitions, value); }
        }
        #endregion

        /// <summary>
        /// The base call writes Name, plus ExecutableItemType when it is not None. Here Status is
        /// added unless it is New, the child list only when non-empty, and the wizard element's
        /// name under the RegisteredItem key that OnLoad resolves through
        /// ConfigurationManager.Wizards.
        /// </summary>
        protected internal override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
            
            if (Status != WizardStatus.New)
                content.SetProperty("Status", Status);

            if (PropertyWizardDefinitions.Count > 0)
                content.SetListProperty("PropertyWizardDefinitions", PropertyWizardDefinitions);
            
            if (RegisteredItem != null)
                content.SetProperty("RegisteredItem", RegisteredItem.Name);
        }
        
        /// <summary>
        /// The base clone already carries a fresh GUID name. Each child is cloned in turn, so
        /// children get new names too, and the wizard element reference is shared with the source.
        /// </summary>
        public override T Clone<T>()
        {
            WizardDefinition clone = base.Clone<WizardDefinition>();
            clone.Status = this.Status;

            foreach (PropertyWizardDefinition propertyDefinition in PropertyWizardDefinitions)
            {
                clone.PropertyWizardDefinitions.Add(propertyDefinition.Clone<PropertyWizardDefinition>());
            }

            if (RegisteredItem != null)
            {
                clone.RegisteredItem = this.RegisteredItem;
            }

            return clone as T;
        }

        protected internal override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty("RegisteredItem") && !string.IsNullOrEmpty(content.GetPropertyAsString("RegisteredItem")))
            {
                RegisteredItem = ConfigurationManager.Wizards[content.GetPropertyAsString("RegisteredItem")];
            }

            if (content.HasProperty("Status"))
                Status = (WizardStatus) content.GetPropertyAsEnum("Status", typeof(WizardStatus));

            if (content.HasProperty("PropertyWizardDefinitions"))
                content.GetListProperty("PropertyWizardDefinitions", PropertyWizardDefinitions);

            // After the saved children load, each licensed property wizard named by the wizard
            // element is instantiated; any exception from creation is caught and that entry
            // skipped. A clone of its definition is added only when no existing child has a
            // registered item with the same name, ignoring case in the current culture. For
            // example, with saved child A and configured A and B, only B is added and A keeps its
            // saved state.
            if (RegisteredItem != null)
            {
                foreach (NamedElement wizardElement in RegisteredItem.PropertyWizards)
                {
                    PropertyWizardElement registeredPropertyElement =ConfigurationManager.PropertyWizards[wizardElement.Name];
                    if(registeredPropertyElement != null && registeredPropertyElement.Licensed)
                    {
                        IPropertyWizard pw = null;
                        try
                        {
                            pw = ConfigurationManager.CreateInstance(registeredPropertyElement);
                        }
                        catch
                        {
                        }


                        if(pw != null && pw.Definition != null && pw.Definition.RegisteredItem != null)
                        {
                            bool exists = false;
                            foreach (PropertyWizardDefinition definition in PropertyWizardDefinitions)
                            {
                                if (definition.RegisteredItem != null && string.Compare(definition.RegisteredItem.Name, pw.Definition.RegisteredItem.Name, StringComparison.CurrentCultureIgnoreCase) == 0)
                                {
                                    exists = true;
                                    break;
                                }
                            }

                            if (!exists)
                            {
                                PropertyWizardDefinitions.Add(pw.Definition.Clone<PropertyWizardDefinition>());
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the same object as Container.
        /// </summary>
        public PersistableContainerObject Parent => Container;
    }
}
