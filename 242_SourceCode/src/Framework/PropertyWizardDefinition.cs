/*
 * Base for persistable property wizard definitions. Each one holds a generated name, the
 * configuration element it was registered from, an executable item type and a lazily built image.
 * CreateInstance asks ConfigurationManager to build the wizard for RegisteredItem and links the
 * new instance back to this definition before the OnCreateInstance hook runs. OnSave writes only
 * non-default values and OnLoad reads them back, resolving the registered element by name. Inside
 * a wizard, definitions live in the owning WizardDefinition's PropertyWizardDefinitions list,
 * which ContainedList exposes.
 */
namespace SourceCode.Framework
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    using SourceCode.Configuration;
    using SourceCode.Framework.Deployment;

    public abstract class PropertyWizardDefinition : PersistableContainerObject, IDeployable
    {
        #region Fields

        private K2Image _image;
        private string _name;
        private PropertyWizardElement _registeredItem;
        private ExecutableItemType _executableItemType;
        
        #endregion

        #region Constructors

        public PropertyWizardDefinition()
        {
            ExecutableItemType = ExecutableItemType.None;
        }

        public PropertyWizardDefinition(PropertyWizardElement registeredPropertyWizard): this()
        {
            if(registeredPropertyWizard == null)
                throw new ArgumentNullException("registeredPropertyWizard");
            
            RegisteredItem = registeredPropertyWizard;

            // A fresh GUID in "B" form (braces around 32 hyphenated hex digits) gives each new
            // definition a name that will not clash in its collection, which rejects duplicate
            // names.
            Name = Guid.NewGuid().ToString("B");
        }

        #endregion

        #region Methods

        /// <summary>
        /// The clone gets a new GUID name, because PropertyWizardDefinitionCollection.Add rejects
        /// names already present regardless of case. It shares the same RegisteredItem reference as
        /// the source.
        /// </summary>
        public override T Clone<T>()
        {
            PropertyWizardDefinition clone = base.Clone<PropertyWizardDefinition>();

            clone.Name = Guid.NewGuid().ToString("B");
            clone.RegisteredItem = RegisteredItem;
            return clone as T;
        }

        /// <summary>
        /// Both data-object answers default to false; WizardDefinition overrides them to consult
        /// its property wizard definitions.
        /// </summary>
        public virtual bool CanAcceptDataObject(WizardDataObject dataObject)
        {
            return false;
        }

        public virtual bool DataObjectReceived(WizardDataObject dataObject)
        {
            return false;
        }

        #endregion

        #region Protected Properties

        protected internal override string SerializationName => "PropertyWizardDefinition";

                #endregion

                #region Public Properties

                public virtual bool ShowIconInActivityStrip => true;

                public string Name
                {
                    get => _name;
                    set => OnNotifyPropertyChanged("Name", ref _name, value);
                }

                #endregion

                #region Protected Methods

                protected virtual void OnPrepareForDeployment(DeploymentPackage package)
        {
        }

        #endregion

        #region IDeployable Implementation

        void IDeployable.PrepareForDeployment(DeploymentPackage package)
        {
            OnPrepareForDeployment(package);
        }

        public PropertyWizardElement RegisteredItem
        {
            get { return _registeredItem; }
            set { OnNotifyPropertyChanged("RegisteredItem", ref _registeredItem, value); }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Definition is assigned before OnCreateInstance, so an override already sees the link
        /// between instance and definition.
        /// </summary>
        public IPropertyWizard CreateInstance()
        {
            IPropertyWizard instance = ConfigurationManager.CreateInstance(RegisteredItem);

            instance.Definition = this;
            OnCreateInstance(instance);

            return instance;
        }

        protected virtual void OnCreateInstance(IPropertyWizard propertyWizard)
        {
        }

        #endregion

        #region Overrides
        protected internal override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            Name = content.GetPropertyAsString("Name");
            
            // A WizardDefinition keeps a wizard name under the same key and resolves it from
            // ConfigurationManager.Wizards in its own OnLoad, so the property wizard lookup is
            // skipped for it. An absent or empty value leaves RegisteredItem unchanged.
            if (!(this is WizardDefinition) && content.HasProperty("RegisteredItem") && !string.IsNullOrEmpty(content.GetPropertyAsString("RegisteredItem")))
            {
                RegisteredItem = ConfigurationManager.PropertyWizards[content.GetPropertyAsString("RegisteredItem")];
            }

            // An absent value means None, which matches OnSave writing the property only when it
            // differs from None.
            if(content.HasProperty("ExecutableItemType"))
            {
                ExecutableItemType = (ExecutableItemType)content.GetPropertyAsEnum("ExecutableItemType", typeof(ExecutableItemType));
            }
            else
            {
                ExecutableItemType = ExecutableItemType.None;
            }
        }

        protected internal override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            content.SetProperty("Name", Name);
            if(RegisteredItem != null)
                content.SetProperty("RegisteredItem", RegisteredItem.Name);
            if(ExecutableItemType != ExecutableItemType.None)
                content.SetProperty("ExecutableItemType", ExecutableItemType);
        }

        protected internal override IEnumerable ContainedList
        {
            get
            {
                // A definition reports a containing list only when its container is a
                // WizardDefinition; in any other container this returns null.
                if(Container != null && Container is WizardDefinition)
                {
                    return ((WizardDefinition) Container).PropertyWizardDefinitions;
                }

                return null;
            }
        }

        /// <summary>
        /// The image is disposed only on the explicit path, while the references are cleared on
        /// both paths before the base cleanup runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if(disposing)
            {
                if(_image != null)
                    _image.Dispose();
            }

            _name = null;
            _image = null;
            _registeredItem = null;

            base.Dispose(disposing);
        }
        #endregion

        #region Properties
        
        protected virtual K2Image CreateImage()
        {
            return new K2Image(Resources.DefaultWizardImageXAML);
        }
        
        /// <summary>
        /// The first read builds the image through the overridable CreateImage, so a subclass can
        /// supply its own default. Setting a new image disposes the current one first, so earlier
        /// holders of that image must stop using it.
        /// </summary>
        public virtual K2Image Image
        {
            get
            {
                if(_image == null)
                {
                    _image = CreateImage();
                }
                
                return _image;
            }
            protected set
            {
                if (_image != null)
                {
                    _image.Dispose();
                }
                
                OnNotifyPropertyChanged("Image", ref _image, value);
            }
        }

        public ExecutableItemType ExecutableItemType
        {
            get => _executableItemType;
            set => OnNotifyPropertyChanged("ExecutableItemType", ref _executableItemType, value);
        }

        #endregion
    }
}
