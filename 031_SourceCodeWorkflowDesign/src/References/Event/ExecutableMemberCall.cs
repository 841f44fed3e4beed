/*
 * Persists one constructor or method of a type from an assembly reference of the enclosing
 * workflow Process, together with its parameter and property mappings. The member is stored as a
 * metadata token plus an is-constructor flag and the declaring type's full name. On demand,
 * TryResolveType loads the referenced assembly from its file, and ExecutableMethodItem turns the
 * token back into a MethodBase. OnLoad and OnSave round-trip those identifiers, AddToConfiguration
 * writes them as an XML element, and Clone copies them along with deep copies of the mappings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using SourceCode.ProjectSystem;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using System.Collections;
using System.IO;

namespace SourceCode.Workflow.Design.References.Event
{
    public class ExecutableMemberCall : PersistableContainerObject
    {
        #region const
        /// <summary>
        /// These keys serve both as property names in OnLoad/OnSave and as element and attribute
        /// names in AddToConfiguration, so renaming one stops previously saved content from being
        /// read.
        /// </summary>
        const string _Reference = "_Reference",
         _ReferencePath = "_ReferencePath",
         _Type = "_Type",
         _ParameterMappings = "_ParameterMappings",
         _PropertyMappings = "_PropertyMappings",
         _IsCtor = "_IsCtor",
         _ExecutableMethodItem = "_ExecutableMethodItem",
         _ExecutableMethodCall = "_ExecutableMethodCall",
         _CopyLocal = "_CopyLocal",
         _EncodedType = "_EncodedType";
        #endregion

        /// <summary>
        /// Only the type's full name is serialised, so after loading this stays null until
        /// TryResolveType runs.
        /// </summary>
        private Type _type;
        /// <summary>
        /// After loading, this is rebuilt lazily from _methodToken and _isCtor.
        /// </summary>
        private System.Reflection.MethodBase _executableMethodItem;

        #region fields
        private string _reference = string.Empty;
        bool _copyLocal = false;
        private string _referencePath = string.Empty;
        private PropertyMappingCollection _propertyMappings;
        private ParameterMappingCollection _parameterMappings;
        /// <summary>
        /// A metadata token only identifies a member within its own module. It is refreshed from
        /// _executableMethodItem on save.
        /// </summary>
        private int _methodToken;
        private bool _isCtor;

        /// <summary>
        /// TryResolveType uses this name to pick the type out of the loaded assembly.
        /// </summary>
        private string _typeFullName = string.Empty;
        #endregion

        #region properties
        /// <summary>
        /// A plain flag with no change notification, unlike the other settable properties.
        /// </summary>
        public bool CopyLocal
        {
            get { return _copyLocal; }
            set { _copyLocal = value; }
        }
        public string Reference
        {
            get { return _reference; }
            set { OnNotifyPropertyChanged(_Reference, ref _reference, value); }
        }
        public string ReferencePath
        {
            get
            {
                // Only a null path triggers resolution; the initial empty string does not.
                if (_referencePath == null)
                {
                    TryResolveType();
                }
                return _referencePath;
            }
            set { OnNotifyPropertyChanged(_ReferencePath, ref _referencePath, value); }
        }
        public Type Type
        {
            get
            {
                // Reading Type can load an assembly. It stays null while the object has no
                // enclosing Process or the reference cannot be resolved.
                if (_type == null)
                {
                    TryResolveType();
                }
                return _type;
            }
            set
            {
                _type = value;
            }
        }
        /// <summary>
        /// Does nothing once a type is resolved, or when there is no container or no enclosing
        /// Process. Otherwise it looks the reference up by name in the Process references and
        /// records its path. If that file exists, it loads the assembly from its bytes into the
        /// current AppDomain and picks the type by _typeFullName.
        /// </summary>
        public void TryResolveType()
        {
            if (_type != null)
            {
                return;
            }
            if (Container == null)
            {
                return;
            }

            Authoring.Process WorkflowProject = this.FindContainerOfType<Authoring.Process>();
            if (WorkflowProject == null)
            {
                return;
            }

            if (WorkflowProject.References.Contains(_reference))
            {
                IReference objRef = WorkflowProject.References[_reference];
                if (objRef != null)
                {
                    _referencePath = objRef.Path;
                    if (!string.IsNullOrEmpty(_referencePath))
                    {
                        if (System.IO.File.Exists(_referencePath))
                        {
                            byte[] objFileBytes = File.ReadAllBytes(_referencePath);
                            System.Reflection.Assembly objAssembly = System.AppDomain.CurrentDomain.Load(objFileBytes);
                            // Assembly.GetType returns null when no type has that name, for
                            // example while _typeFullName is still empty, and _type then stays
                            // null.
                            this._type = objAssembly.GetType(_typeFullName);
                        }
                    }
                }
            }
        }
        public System.Reflection.MethodBase ExecutableMethodItem
        {
            get
            {

                // Reading Type runs resolution first, so _type is set before Reflector uses it.
                // _isCtor decides whether the token is looked up as a constructor or as a method.
                if (_executableMethodItem == null && Type != null)
                {
                    if (_isCtor)
                    {
                        _executableMethodItem = Reflector.GetConstructor(_type, _methodToken);
                    }
                    else
                    {
                        _executableMethodItem = Reflector.GetMethod(_type, _methodToken);
                    }
                }
                return _executableMethodItem;
            }
            set { OnNotifyPropertyChanged(_ExecutableMethodItem, ref _executableMethodItem, value); }
        }
        public bool IsConstructor
        {
            get
            {
                // Before the member is resolved, the stored flag is the answer; afterwards the
                // member's actual kind decides.
                if (_executableMethodItem == null)
                {
                    return _isCtor;
                }
                if (_executableMethodItem is System.Reflection.ConstructorInfo)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        public ParameterMappingCollection ParameterMappings
        {
            get
            {
                // Created on first access with this object as owner, so OnLoad can fill it and
                // callers never see null.
                if (_parameterMappings == null)
                {
                    _parameterMappings = new ParameterMappingCollection(this);
                }
                return _parameterMappings;
            }
            set { OnNotifyPropertyChanged(_ParameterMappings, ref _parameterMappings, value); }
        }
        public PropertyMappingCollection PropertyMappings
        {
            get
            {
                if (_propertyMappings == null)
                {
                    _propertyMappings = new PropertyMappingCollection(this);
                }
                return _propertyMappings;
            }
            set { OnNotifyPropertyChanged(_PropertyMappings, ref _propertyMappings, value); }
        }
        internal ReferenceEventItem EventItem
        {
            get
            {
                // Null when the container is anything other than a ReferenceEventItem.
                if (Container is ReferenceEventItem)
                {
                    return Container as ReferenceEventItem;
                }
                return null;
            }
        }
        #endregion

        #region overrides
        protected override void Dispose(bool disposing)
        {
            // The mapping collections are disposed only on explicit disposal; the references are
            // cleared in both cases.
            if (disposing)
            {
                if (_propertyMappings != null)
                {
                    _propertyMappings.Dispose();
                }
                if (_parameterMappings != null)
                {
                    _parameterMappings.Dispose();
                }
            }
            _executableMethodItem =null;
            _referencePath = null;
            _reference = null;
            _parameterMappings = null;
            _propertyMappings = null;
            _type = null;
            _executableMethodItem = null;
            base.Dispose(disposing);
        }

        protected override IEnumerable ContainedList
        {
            get
            {
                // The sibling calls are the ExecutableMemberCalls list of the owning
                // ReferenceEventItem, or null when there is no such owner.
                if (Container is ReferenceEventItem)
                {
                    return ((ReferenceEventItem)Container).ExecutableMemberCalls;
                }
                return null;
            }
        }

        public override T Clone<T>()
        {
            ExecutableMemberCall obj = base.Clone<ExecutableMemberCall>();
            // Reading ExecutableMethodItem may resolve the member first, and the clone then holds
            // the same MethodBase instance.
            obj.ExecutableMethodItem = this.ExecutableMethodItem;
            obj._copyLocal = _copyLocal;
            obj._isCtor = _isCtor;
            obj._methodToken = _methodToken;
            // Mappings are cloned one by one, so the copy can change them without affecting this
            // object.
            foreach (ParameterMapping element in this.ParameterMappings)
            {
                obj.ParameterMappings.Add(element.Clone<ParameterMapping>());
            }
            foreach (PropertyMapping element2 in this.PropertyMappings)
            {
                obj.PropertyMappings.Add(element2.Clone<PropertyMapping>());
            }
            obj._reference = _reference;
            obj._referencePath = _referencePath;
            // When the type name was never recorded, it is taken from the member's ReflectedType
            // and stored on this object as well as on the clone.
            if (_typeFullName == string.Empty && ExecutableMethodItem != null)
            {
                _typeFullName = ExecutableMethodItem.ReflectedType.FullName;
            }
            obj._typeFullName = _typeFullName;

            return obj as T;
        }

        /// <summary>
        /// Adds the node to the given configuration xml document.
        /// </summary>
        /// <param name="writer">The configuration writer.</param>
        internal void AddToConfiguration(XmlPartWriter writer)
        {
            // Writes the member's identity as attributes and the two mapping lists as element
            // values, all inside a single element; the caller supplies the surrounding document.
            writer.WriteStartElement(_ExecutableMethodCall);

            writer.WriteAttributeValue(_IsCtor, new ValueTypePart(IsConstructor));
            writer.WriteAttributeValue(_CopyLocal, new ValueTypePart(this._copyLocal));
            writer.WriteAttributeValue(_Reference, new ValueTypePart(_reference));
            writer.WriteAttributeValue(_ReferencePath, new ValueTypePart(_referencePath));
            // A resolved member supplies its current token; otherwise the token loaded or saved
            // earlier is written.
            if (this._executableMethodItem != null)
            {
                writer.WriteAttributeValue(_ExecutableMethodItem, new ValueTypePart(_executableMethodItem.MetadataToken));
            }
            else
            {
                writer.WriteAttributeValue(_ExecutableMethodItem, new ValueTypePart(_methodToken));
            }

            // The type name and the Base64-encoded type are written only once the type is
            // resolved; an unresolved call carries neither.
            if (_type != null)
            {
                writer.WriteAttributeValue(_Type, new ValueTypePart(_type.FullName));
                writer.WriteElementValue(_EncodedType, new ValueTypePart(SourceCode.Workflow.Design.References.Event.Common.Base64Encode(_type)));
            }

            writer.WriteElementValue(_ParameterMappings, new K2Field(ParameterMappings.GetParts()));
            writer.WriteElementValue(_PropertyMappings, new K2Field(PropertyMappings.GetParts()));
            writer.WriteEndElement();
        }
        #endregion
        /// <summary>
        /// Initializes a new instance of <see cref="ExecutableMemberCall" />.
        /// </summary>
        public ExecutableMemberCall()
        {
        }

        public ExecutableMemberCall(ReferenceEventItem parent)
        {
            // The parent becomes the Container, which TryResolveType later walks to find the
            // enclosing Process.
            this.Container = (PersistableContainerObject)parent;
        }

        public ExecutableMemberCall(ReferenceEventItem parent, System.Reflection.MethodBase executableMethodItem)
        {
            this.Container = (PersistableContainerObject)parent;
            // The member is set directly, without change notification. _isCtor and _methodToken
            // are taken from it only when the object is saved.
            _executableMethodItem = executableMethodItem;
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            // Each value is read only if its key is present, so content saved without a key leaves
            // the field at its default. The reference path is not read here; TryResolveType fills
            // it.
            base.OnLoad(content);
            if (content.HasProperty(_CopyLocal))
            {
                _copyLocal = content.GetPropertyAsBoolean(_CopyLocal);
            }
            if (content.HasProperty(_Reference))
            {
                _reference = content.GetPropertyAsString(_Reference);
            }
            if (content.HasProperty(_IsCtor))
            {
                _isCtor = content.GetPropertyAsBoolean(_IsCtor);
            }

            if (content.HasProperty(_Type))
            {
                // Only the type's name is restored; the Type itself is resolved later on demand.
                _typeFullName = content.GetPropertyAsString(_Type);
            }
            if (content.HasProperty(_ExecutableMethodItem))
            {
                _methodToken = content.GetPropertyAsInteger(_ExecutableMethodItem);
            }

            if (content.HasProperty(_ParameterMappings))
            {
                // Reading ParameterMappings creates the collection first, so loaded items go into
                // a non-null list owned by this object.
                content.GetListProperty(_ParameterMappings, this.ParameterMappings);
            }

            if (content.HasProperty(_PropertyMappings))
            {
                content.GetListProperty(_PropertyMappings, this.PropertyMappings);
            }
        }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
            content.SetProperty(_CopyLocal, this._copyLocal);
            content.SetProperty(_Reference, _reference);
            if (this._executableMethodItem != null)
            {
                // The token is refreshed from the resolved member so the saved content matches it.
                // An unresolved member writes the loaded token back unchanged.
                _methodToken = _executableMethodItem.MetadataToken;
            }
            content.SetProperty(_ExecutableMethodItem, _methodToken);

            // When the member is known, the flag comes from its actual kind. A MethodBase that is
            // neither a ConstructorInfo nor a MethodInfo writes no flag.
            if (this._executableMethodItem == null)
            {
                content.SetProperty(_IsCtor, _isCtor);

            }
            else if (_executableMethodItem is System.Reflection.ConstructorInfo)
            {
                content.SetProperty(_IsCtor, true);
            }
            else if (_executableMethodItem is System.Reflection.MethodInfo)
            {
                content.SetProperty(_IsCtor, false);
            }

            // A resolved type writes its current name. Otherwise the stored name is written, after
            // being filled from the member's ReflectedType if it is empty.
            if (_type != null)
            {
                content.SetProperty(_Type, this._type.FullName);
            }
            else
            {
                if (string.IsNullOrEmpty(_typeFullName) && _executableMethodItem != null && _executableMethodItem.ReflectedType != null)
                {
                    _typeFullName = _executableMethodItem.ReflectedType.FullName;
                }
                content.SetProperty(_Type, _typeFullName);
            }

            // The backing fields are passed as they are, so a collection that was never accessed
            // is passed as null.
            content.SetListProperty(_ParameterMappings, this._parameterMappings);
            content.SetListProperty(_PropertyMappings, this._propertyMappings);
        }
    }
}
