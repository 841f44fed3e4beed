/*
 * Holds how one property of an executable member call is handled: four Boolean flags for assigning
 * and retrieving before or after, plus Assign and Retrieve K2 fields. The PropertyInfo itself is
 * not persisted; only its metadata token is saved, and the property is looked up lazily from the
 * owning call's Type when first read. The K2 fields are also created on first read, so the Assign
 * and Retrieve getters never return null. OnSave writes every value, and OnLoad reads back only
 * the keys that are present.
 */
using SourceCode.Framework;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;

namespace SourceCode.Workflow.Design.References.Event
{
    public class PropertyMapping : PersistableContainerObject
    {
        /// <summary>
        /// These values are the keys under which OnSave stores each value and OnLoad finds it, so
        /// changing one stops previously saved content from being read back into that field.
        /// </summary>
        private const string _AssignBefore = "_AssignBefore";
        private const string _AssignAfter = "_AssignAfter";
        private const string _RetrieveBefore = "_RetrieveBefore";
        private const string _RetrieveAfter = "_RetrieveAfter";
        private const string _Assign = "_Assign";
        private const string _Retrieve = "_Retrieve";
        private const string _PropertyMetadataToken = "_ParameterMetadataToken";

        private bool _assignBefore;
        private bool _assignAfter;
        private bool _retrieveBefore;
        private bool _retrieveAfter;
        /// <summary>
        /// Metadata token of the mapped property, kept so the property can be resolved again after
        /// loading; the Property setter does not update it, but OnSave does.
        /// </summary>
        private int _propertyToken;
        private K2Field _assign;
        private K2Field _retrieve;
        private PropertyInfo _property;

        public PropertyMapping() : base() { }

        public bool AssignBefore
        {
            get { return _assignBefore; }
            set { _assignBefore = value; }
        }

        public bool AssignAfter
        {
            get { return _assignAfter; }
            set { _assignAfter = value; }
        }


        public bool RetrieveBefore
        {
            get { return _retrieveBefore; }
            set { _retrieveBefore = value; }
        }

        public bool RetrieveAfter
        {
            get { return _retrieveAfter; }
            set { _retrieveAfter = value; }
        }

        public K2Field Assign
        {
            get
            {
                // Created on demand, passing this mapping to the K2Field constructor, so a fresh
                // mapping, or a loaded one without saved data, still returns a usable field.
                if (_assign == null)
                {
                    _assign = new K2Field(this);
                }
                return _assign;
            }
            // The setter goes through OnNotifyPropertyChanged under the same key that is used for
            // persistence.
            set { OnNotifyPropertyChanged(_Assign, ref _assign, value); }
        }

        public K2Field Retrieve
        {
            get
            {
                if (_retrieve == null)
                {
                    _retrieve = new K2Field(this);
                }
                return _retrieve;
            }
            set { OnNotifyPropertyChanged(_Retrieve, ref _retrieve, value); }
        }

        public PropertyInfo Property
        {
            get
            {
                // Resolves the property from the stored token against the owning call's Type on
                // first use and caches it; while Type is null nothing is cached, and the lookup is
                // retried on the next read.
                if (_property == null)
                {
                    Type t = MappingCollection.MemberCall.Type;
                    if (t != null)
                    {
                        _property = Reflector.GetProperty(t, _propertyToken);
                    }
                }
                return _property;
            }
            set { _property = value; }
        }


        /// <summary>
        /// Reaches the collection through the container only when the container is an
        /// ExecutableMemberCall; otherwise the result is null.
        /// </summary>
        PropertyMappingCollection MappingCollection
        {
            get
            {
                if (Container is ExecutableMemberCall)
                {
                    return (Container as ExecutableMemberCall).PropertyMappings;
                }
                return null;
            }
        }

        /// <summary>
        /// Flags and token are copied directly, but Assign and Retrieve are read through their
        /// getters. The clone therefore always gets its own cloned K2 fields, and reading them
        /// creates empty fields on this instance if none existed yet; reading Property here also
        /// triggers its lazy resolution.
        /// </summary>
        public override T Clone<T>()
        {
            PropertyMapping t = base.Clone<PropertyMapping>();
            t._assign = this.Assign.Clone<K2Field>();
            t._assignBefore = this._assignBefore;
            t._assignAfter = this._assignAfter;
            t._retrieve = this.Retrieve.Clone<K2Field>();
            t._retrieveBefore = this._retrieveBefore;
            t._retrieveAfter = this._retrieveAfter;
            t._propertyToken = this._propertyToken;
            t._property = this.Property;

            return t as T;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_assign != null)
                {
                    _assign.Dispose();
                }
                if (_retrieve != null)
                {
                    _retrieve.Dispose();
                }
            }

            // The owned K2 fields are disposed only on an explicit dispose, but the references are
            // dropped in both cases.
            _retrieve = null;
            _assign = null;
            _property = null;
            base.Dispose(disposing);
        }

        protected override IEnumerable ContainedList
        {
            get { return null; }
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);
            
            // Each key is read only when present, so content saved without some keys leaves those
            // fields unchanged.
            if(content.HasProperty(_AssignBefore))
            {
                _assignBefore = content.GetPropertyAsBoolean(_AssignBefore);
            }

            if (content.HasProperty(_AssignAfter))
            {
                _assignAfter = content.GetPropertyAsBoolean(_AssignAfter);
            }

            if (content.HasProperty(_RetrieveBefore))
            {
                _retrieveBefore = content.GetPropertyAsBoolean(_RetrieveBefore);
            }

            if (content.HasProperty(_RetrieveAfter))
            {
                _retrieveAfter = content.GetPropertyAsBoolean(_RetrieveAfter);
            }

            if (content.HasProperty(_Assign))
            {
                _assign = (K2Field)content.GetPropertyAsPersistableObject(_Assign);
            }

            if (content.HasProperty(_Retrieve))
            {
                _retrieve = (K2Field)content.GetPropertyAsPersistableObject(_Retrieve);
            }

            if (content.HasProperty(_PropertyMetadataToken))
            {
                _propertyToken = content.GetPropertyAsInteger(_PropertyMetadataToken);
            }
        }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            content.SetProperty(_AssignBefore, _assignBefore);
            content.SetProperty(_AssignAfter, _assignAfter);
            content.SetProperty(_RetrieveBefore, _retrieveBefore);
            content.SetProperty(_RetrieveAfter, _retrieveAfter);
            content.SetProperty(_Assign, _assign);
            content.SetProperty(_Retrieve, _retrieve);
            // Refreshes the token from the current property before writing, so a property assigned
            // through the setter is persisted by its token; when Property cannot be resolved, the
            // previously loaded token is written unchanged.
            if (Property != null)
            {
                _propertyToken = Property.MetadataToken;
            }
            content.SetProperty(_PropertyMetadataToken, _propertyToken);
        }
    }
}
