using System;
using System.Security.Principal;
using System.Diagnostics.CodeAnalysis;
using System.Collections;
using System.Xml.XPath;
using System.ComponentModel;
using System.ComponentModel.Design;
using SourceCode.Framework;
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Authoring
{
    /// <summary>
    /// Represents a SmartObject Grid View's Service Method
    /// </summary>
    public class SmartObjectGridViewServiceMethod : PersistableContainerObject, INamedObject, ISupportName, ISupportDisplayName
    {
        private ExecutionBlock _executionBlock;

        /// <summary>
        /// Initialized a new instance of the class.
        /// </summary>
        public SmartObjectGridViewServiceMethod(ExecutionBlock executionBlock)
            : this()
        {
            ExecutionBlock = executionBlock;
            // Requires an execution block with a service instance that has at least one service
            // object, and a first object with at least one method. The display names below read
            // index 0 of each, so anything less throws here.
            if (_executionBlock == null || _executionBlock.ServiceInstance == null || _executionBlock.ServiceInstance.ServiceObjects.Count == 0 || _executionBlock.ServiceInstance.ServiceObjects[0].Methods.Count == 0)
                throw new NullReferenceException("ExecutionBlock");
        }

        internal SmartObjectGridViewServiceMethod()
        {
            // Not publicly creatable. During deserialization this is rebuilt through the parent
            // method's CreateNonPublicInstance, which leaves the execution block unset.
            IsPublicCreatable = false;
        }

        /// <summary>
        /// When implemented in an inheriting class, gets the contained list that should be saved in that object's implementation of OnSave.
        /// </summary>
        protected override IEnumerable ContainedList
        {
            get 
            {
                // The list saved with this entry is the parent method's ServiceMethods. Outside a
                // grid view method there is none, and the result is null.
                if (Container is SmartObjectGridViewMethod)
                    return ((SmartObjectGridViewMethod)Container).ServiceMethods;
                return null; 
            }
        }

        /// <summary>
        /// Gets the execution block for this service method.
        /// </summary>
        public ExecutionBlock ExecutionBlock
        {
            get { return _executionBlock; }
            internal set { OnNotifyPropertyChanged("ServiceMethod", ref _executionBlock, value); }
        }

        public string ServiceInstanceDisplayName
        {
            get
            {
                // Repeats the constructor check, because an instance made by the internal
                // constructor has no execution block.
                if (_executionBlock == null || _executionBlock.ServiceInstance == null || _executionBlock.ServiceInstance.ServiceObjects.Count == 0 || _executionBlock.ServiceInstance.ServiceObjects[0].Methods.Count == 0)
                    throw new NullReferenceException("ExecutionBlock");
                // Display name of the block's service instance.
                return _executionBlock.ServiceInstance.Metadata.DisplayName;
            }
        }

        public string ServiceObjectDisplayName
        {
            get
            {
                if (_executionBlock == null || _executionBlock.ServiceInstance == null || _executionBlock.ServiceInstance.ServiceObjects.Count == 0 || _executionBlock.ServiceInstance.ServiceObjects[0].Methods.Count == 0)
                    throw new NullReferenceException("ExecutionBlock");
                // Always the first service object, even when the instance has more than one.
                return _executionBlock.ServiceInstance.ServiceObjects[0].Metadata.DisplayName;
            }
        }

        public string ServiceMethodDisplayName
        {
            get
            {
                if (_executionBlock == null || _executionBlock.ServiceInstance == null || _executionBlock.ServiceInstance.ServiceObjects.Count == 0 || _executionBlock.ServiceInstance.ServiceObjects[0].Methods.Count == 0)
                    throw new NullReferenceException("ExecutionBlock");
                // Always the first method of the first service object.
                return _executionBlock.ServiceInstance.ServiceObjects[0].Methods[0].Metadata.DisplayName;
            }
        }

        /// <summary>
        /// When implemented in an inheriting class, gets or sets the name for the object.
        /// </summary>
        /// <returns>The name for the instance.</returns>
        public string Name
        {
            get
            {   
                // An instance made by the internal constructor has no block, so the name cannot be
                // derived.
                if (_executionBlock == null)
                    throw new NullReferenceException("ExecutionBlock");
                
                return _executionBlock.Name;
            }
            set
            {
                // The name always comes from the execution block, so it cannot be set here.
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// When overridden in a derived class, deserializes the object's state.
        /// </summary>
        /// <param name="content">The serialization information.</param>
        protected override void OnLoad(ISerializationInfo content) { } 

        /// <summary>
        /// When overridden in a derived class, serializes the object's state.
        /// </summary>
        /// <param name="content">The serialization information.</param>
        protected override void OnSave(ISerializationInfo content){ }

        public string Description
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        string INamedObject.MetaData
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Stored only on this entry and not passed to the execution block.
        /// </summary>
        public string DisplayName { get; set; }
    }

    /// <summary>
    /// Base for views held by a definition. The list saved with a view is the owning definition's
    /// Views, or null when the container is not a definition.
    /// </summary>
    public abstract class SmartObjectView : View
    {
        /// <summary>
        /// When implemented in an inheriting class, gets the contained list that should be saved in that object's implementation of OnSave.
        /// </summary>
        protected override IEnumerable ContainedList
        {
            get
            {
                if (SmartObjectDefinition != null)
                    return SmartObjectDefinition.Views;
                return null;
            }
        }

        /// <summary>
        /// Gets the smartobject definition that this view belong to.
        /// </summary>
        public SmartObjectDefinition SmartObjectDefinition
        {
            get { return Container as SmartObjectDefinition; }
        }
    }   

    /// <summary>
    /// Grid view entry for one property definition. Its setters write through to the wrapped
    /// definition, so an edit here changes that definition as well.
    /// </summary>
    public class SmartObjectGridViewProperty : PersistableContainerObject, INamedObject, ISupportName, ISupportDisplayName
    {
        private SmartPropertyDefinition _smartProperty;

        /// <summary>
        /// Initialized a new instance of the class.
        /// </summary>
        public SmartObjectGridViewProperty(SmartPropertyDefinition smartProperty)
            : this()
        {
            // A null definition is refused here. Only the internal deserialization constructor
            // leaves it unset.
            if (smartProperty == null)
                throw new ArgumentNullException("smartProperty");
            Property = smartProperty;
        }

        internal SmartObjectGridViewProperty()
        {
            // Recreated during load by the grid view's CreateNonPublicInstance.
            IsPublicCreatable = false;
        } 

        /// <summary>
        /// When implemented in an inheriting class, gets the contained list that should be saved in that object's implementation of OnSave.
        /// </summary>
        protected override IEnumerable ContainedList
        {
            get 
            {
                // Saved as part of the owning grid view's GridViewProperties. Outside a grid view
                // the result is null.
                if (Container is SmartObjectGridView)
                    return ((SmartObjectGridView)Container).GridViewProperties;
                return null; 
            }
        }
        
        public bool IsSmartBoxProperty
        {
            get 
            {
                if (_smartProperty == null)
                    throw new NullReferenceException("SmartPropertyDefinition");
                return _smartProperty.IsSmartBox;  
            }
            set 
            {
                if (_smartProperty == null)
                    throw new NullReferenceException("SmartPropertyDefinition");
                _smartProperty.IsSmartBox = value;
            }
        }

        /// <summary>
        /// Indicates whether this is a unique property, and whether the property goes into a unique index/lookup table.
        /// </summary>
        public bool IsUnique
        {
            get
            {
                if (_smartProperty == null)
                    throw new NullReferenceException("SmartPropertyDefinition");
                return _smartProperty.IsUnique; 
            }
            set
            {
                if (_smartProperty == null)
                    throw new NullReferenceException("SmartPropertyDefinition");
                _smartProperty.IsUnique = value;
            }
        }  
      
        /// <summary>
        /// Gets the names metadata information
        /// </summary>
        public MetaDataDefinition MetaData
        {
            get 
            {
                if (_smartProperty == null)
                    throw new NullReferenceException("SmartPropertyDefinition");
                return _smartProperty.Metadata; 
            }
        }

        /// <summary>
        /// When implemented in an inheriting class, gets or sets the name for the object.
        /// </summary>
        /// <returns>The name for the instance.</returns>
        [ReadOnly(true)]
        public string Name
        {
            get
            {
                if (_smartProperty == null)
                    throw new NullReferenceException("SmartPropertyDefinition");
                return _smartProperty.Name;
            }
            set
            {
                if (_smartProperty == null)
                    throw new NullReferenceException("SmartPropertyDefinition");
                _smartProperty.Name = value;
            }
        }

        /// <summary>
        /// Gets the SmartProperty for this GridView Property.
        /// </summary>
        public SmartPropertyDefinition Property
        {
            get { return _smartProperty; }
            internal set { OnNotifyPropertyChanged("Property", ref _smartProperty, value); }
        }
    
        /// <summary>
        /// Gets the type of this property. Whether it is a Named or a Ordinal property
        /// </summary>
        public PropertyDefinitionType Type
        {
            get 
            {
                if (_smartProperty == null)
                    throw new NullReferenceException("SmartPropertyDefinition");
                return _smartProperty.Type; 
            }
            set 
            {
                if (_smartProperty == null)
                    throw new NullReferenceException("SmartPropertyDefinition");
                _smartProperty.Type = value;
            }
        }

        /// <summary>
        /// Determines whether a value is required or optional for this SMO property
        /// </summary>
        public bool UserRequired
        {
            get { return _smartProperty.UserRequired; }
            set { _smartProperty.UserRequired = value; }
        }

        /// <summary>
        /// When overridden in a derived class, deserializes the object's state.
        /// </summary>
        /// <param name="content">The serialization information.</param>
        protected override void OnLoad(ISerializationInfo content)
        {
            // The key "SmartProperty" written by OnSave maps back to the Property member, so the
            // two names must stay paired.
            if (content.HasProperty("SmartProperty"))
                content.RegisterReferenceProperty("Property", "SmartProperty");
        }

        /// <summary>
        /// When overridden in a derived class, serializes the object's state.
        /// </summary>
        /// <param name="content">The serialization information.</param>
        protected override void OnSave(ISerializationInfo content)
        {
            if (_smartProperty != null)
            {
                // Written as a reference to the definition's property, not as a copy of its state.
                content.SetPropertyAsReference("SmartProperty", _smartProperty);
            }
        }

        public string Description
        {
            get { return _smartProperty.Metadata.Description; }
            set { _smartProperty.Metadata.Description = value; }
        }

        string INamedObject.MetaData
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Stored only on this entry and not passed to the property definition.
        /// </summary>
        public string DisplayName { get; set; }
    }

    /// <summary>
    /// Grid view entry for one method definition, listing one service-method entry per execution
    /// block of that method.
    /// </summary>
    public class SmartObjectGridViewMethod : PersistableContainerObject, INamedObject, ISupportName, ISupportDisplayName
    {
        private SmartMethodDefinition _smartMethod;
        private SmartObjectGridViewServiceMethodCollection _serviceMethods;

        /// <summary>
        /// Initialized a new instance of the class.
        /// </summary>
        public SmartObjectGridViewMethod(SmartMethodDefinition smartMethod)
            : this()
        {
            // Builds one service-method entry per execution block, in block order. A block that
            // fails the service-method check makes construction throw.
            if (smartMethod == null)
                throw new ArgumentNullException("smartMethod");
            this.Method = smartMethod;
            _serviceMethods = new SmartObjectGridViewServiceMethodCollection(this);
            for (int i = 0; i < smartMethod.ExecutionBlocks.Count; i++)
            {
                _serviceMethods.Add(new SmartObjectGridViewServiceMethod(smartMethod.ExecutionBlocks[i]));
            }
        }

        internal SmartObjectGridViewMethod()
        {
            // Recreated during load by the grid view's CreateNonPublicInstance. In that case
            // ServiceMethods stays null until OnLoad rebuilds it.
            IsPublicCreatable = false;
        }

        /// <summary>
        /// When implemented in an inheriting class, gets the contained list that should be saved in that object's implementation of OnSave.
        /// </summary>
        protected override IEnumerable ContainedList
        {
            get 
            {
                // Saved as part of the owning grid view's GridViewMethods. Outside a grid view the
                // result is null.
                if (Container is SmartObjectGridView)
                    return ((SmartObjectGridView)Container).GridViewMethods;
                return null; 
            }
        }

        /// <summary>
        /// Gets the serviceMethods in this SmartObjectGridViewMethod
        /// </summary>
        public SmartObjectGridViewServiceMethodCollection ServiceMethods
        {
            get { return _serviceMethods; }
        }

        /// <summary>
        /// Gets the names metadata information
        /// </summary>
        public MetaDataDefinition MetaData
        {
            get 
            {
                if (_smartMethod == null)
                    throw new NullReferenceException("SmartMethodDefinition");
                return _smartMethod.Metadata;
            }
        }

        /// <summary>
        /// Gets the SmartMethod
        /// </summary>
        public SmartMethodDefinition Method
        {
            get { return _smartMethod; }
            internal set { OnNotifyPropertyChanged("Method", ref _smartMethod, value); }
        }

        /// <summary>
        /// When implemented in an inheriting class, gets or sets the name for the object.
        /// </summary>
        /// <returns>The name for the instance.</returns>
        [ReadOnly(true)]
        public string Name
        {
            get
            {
                // Returns null rather than throwing when no method is bound, unlike the other
                // members here.
                if (_smartMethod == null)
                    return null;
                return _smartMethod.Name;
            }
            set
            {
                if (_smartMethod == null)
                    throw new NullReferenceException("SmartMethodDefinition");
                _smartMethod.Name = value;
            }
        }
    
        /// <summary>
        /// Gets the type of the MethodDefinition
        /// </summary>
        public MethodDefinitionType Type
        {
            get 
            {
                if (_smartMethod == null)
                    throw new NullReferenceException("SmartMethodDefinition");
                return _smartMethod.Type; 
            }
            set 
            {
                if (_smartMethod == null)
                    throw new NullReferenceException("SmartMethodDefinition");
                _smartMethod.Type = value;
            }
        }

        /// <summary>
        /// When overridden in a derived class, deserializes the object's state.
        /// </summary>
        /// <param name="content">The serialization information.</param>
        protected override void OnLoad(ISerializationInfo content)
        {
            // Service-method entries are never saved. On load they are rebuilt from the method's
            // execution blocks.
            if (content.HasProperty("SmartMethod"))
            {
                content.RegisterReferenceProperty("Method", "SmartMethod");
                // The rebuild happens only if the method is already set when OnLoad runs.
                // Otherwise ServiceMethods keeps its previous value.
                if (_smartMethod != null)
                {
                    _serviceMethods = new SmartObjectGridViewServiceMethodCollection(this);
                    for (int i = 0; i < _smartMethod.ExecutionBlocks.Count; i++)
                    {
                        _serviceMethods.Add(new SmartObjectGridViewServiceMethod(_smartMethod.ExecutionBlocks[i]));
                    }
                }
            }
        }


        /// <summary>
        /// When overridden in a derived class, serializes the object's state.
        /// </summary>
        /// <param name="content">The serialization information.</param>
        protected override void OnSave(ISerializationInfo content)
        {
            if (_smartMethod != null)
            {
                content.SetPropertyAsReference("SmartMethod", _smartMethod);
            }
        }

        /// <summary>
        /// Create the instance of a non public instance. This method will be called as part of instance deserialization to recreate classes that are not public creatable.
        /// </summary>
        /// <param name="name">The type name of the instance to recreate.</param>
        /// <returns>The instance recreated.</returns>
        protected override PersistableObject CreateNonPublicInstance(string name)
        {
            // Lets deserialization recreate service-method entries, which are not publicly
            // creatable.
            if (name == "SmartObjectGridViewServiceMethod")
                return new SmartObjectGridViewServiceMethod();
            return base.CreateNonPublicInstance(name);
        }

        public string Description
        {
            get { return _smartMethod.Metadata.Description; }
            set { _smartMethod.Metadata.Description = value; }
        }

        string INamedObject.MetaData
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public string DisplayName { get; set; }
    }

    /// <summary>
    /// Represents a SmartObject Grid View
    /// </summary>
    [Designer("SourceCode.SmartObjects.VisualDesigners,SourceCode.SmartObjects.VisualDesigners.SOContentGridDesigner")]
    public class SmartObjectGridView : SmartObjectView
    {
        private SmartObjectGridViewMethodCollection _gridViewMethods;
        private SmartObjectGridViewPropertyCollection _gridViewProperties;

        /// <summary>
        /// Initialized a new instance of the class.
        /// </summary>
        public SmartObjectGridView()
        {
            // Both collections exist from construction, so the getters never return null.
            _gridViewMethods = new SmartObjectGridViewMethodCollection(this);
            _gridViewProperties = new SmartObjectGridViewPropertyCollection(this);
        }

        /// <summary>
        /// Gets the GridViewMethods in this SmartObjectGridView
        /// </summary>
        public SmartObjectGridViewMethodCollection GridViewMethods
        {
            get { return _gridViewMethods; }
        }

        /// <summary>
        /// Gets the GridViewProperties in this SmartObjectGridView
        /// </summary>
        public SmartObjectGridViewPropertyCollection GridViewProperties
        {
            get { return _gridViewProperties; }
        }

        /// <summary>
        /// Returns a collection of the components contained by this component.
        /// </summary>
        public override ComponentCollection SitedChildren
        {
            get
            {
                // Properties are listed before methods, and this order is the order in which the
                // sited children are returned.
                ArrayList arl = new ArrayList();
                arl.AddRange(GridViewProperties);
                arl.AddRange(GridViewMethods);
                return new ComponentCollection((IComponent[])arl.ToArray(typeof(IComponent)));
            }
        }


        /// <summary>
        /// Gets a clone of this instance.
        /// </summary>
        /// <typeparam name="T">A type that derives from <see cref="ISupportClone"/></typeparam>
        /// <returns>A new instance.</returns>
        public override T Clone<T>()
        {
            // The base clone provides a new view whose own collections are filled here with clones
            // of each entry. The result is null if T is not assignable from SmartObjectGridView.
            SmartObjectGridView result = base.Clone<SmartObjectGridView>();
            foreach (SmartObjectGridViewMethod item in this.GridViewMethods)
            {
                result.GridViewMethods.Add(item.Clone<SmartObjectGridViewMethod>());
            }
            foreach (SmartObjectGridViewProperty item in this.GridViewProperties)
            {
                result.GridViewProperties.Add(item.Clone<SmartObjectGridViewProperty>());
            }
            return result as T;
        }

        /// <summary>
        /// Create the instance of a non public instance. This method will be called as part of instance deserialization to recreate classes that are not public creatable.
        /// </summary>
        /// <param name="name">The type name of the instance to recreate.</param>
        /// <returns>The instance recreated.</returns>
        protected override PersistableObject CreateNonPublicInstance(string name)
        {
            // Maps the saved type names back to the internal constructors of the two entry types.
            if (name == "SmartObjectGridViewMethod")
                return new SmartObjectGridViewMethod();
            else if (name == "SmartObjectGridViewProperty")
                return new SmartObjectGridViewProperty();
            return base.CreateNonPublicInstance(name);
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            // The base state is loaded first. The list keys must match the ones written in OnSave.
            base.OnLoad(content);

            content.GetListProperty("GridViewMethods", GridViewMethods);
            content.GetListProperty("GridViewProperties", GridViewProperties);
        }

        /// <summary>
        /// When overridden in a derived class, serializes the object's state.
        /// </summary>
        /// <param name="content">The serialization information.</param>
        protected override void OnSave(ISerializationInfo content)
        {
            // The base state is saved first, then both lists, under the keys that OnLoad reads.
            base.OnSave(content);

            content.SetListProperty("GridViewMethods", GridViewMethods);
            content.SetListProperty("GridViewProperties", GridViewProperties);
        }

    }
}
