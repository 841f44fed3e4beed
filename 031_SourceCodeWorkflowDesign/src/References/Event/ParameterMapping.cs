/*
 * Maps one parameter of the member held by an owning ExecutableMemberCall to a K2Field value. The
 * parameter is persisted only as its metadata token and rebuilt lazily through the owner: the
 * Parameter getter first resolves the owner's type and member, then looks the token up with
 * Reflector. MapTo is created on demand with this mapping as its owner. OnLoad, OnSave and Clone
 * carry the token and MapTo across.
 */
using System.Collections.Generic;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Collections;

using SourceCode.Workflow.Authoring;
using SourceCode.Framework;

namespace SourceCode.Workflow.Design.References.Event
{
    public class ParameterMapping : PersistableContainerObject
    {
        #region const
        private const string _MapTo = "_MapTo";
        private const string _ParameterMetadataToken = "_ParameterMetadataToken";
        #endregion

        /// <summary>
        /// Resolved parameter; after loading it stays null until Parameter is read.
        /// </summary>
        System.Reflection.ParameterInfo _parameter;
        SourceCode.Workflow.Authoring.K2Field _mapTo;
        /// <summary>
        /// Metadata token of the parameter, refreshed from Parameter on save.
        /// </summary>
        int _parameterToken;

        #region properties
        private ExecutableMemberCall MemberCall
        {
            get
            {
                if (Container is ExecutableMemberCall)
                {
                    return Container as ExecutableMemberCall;
                }
                else
                {
                    return null;
                }
            }
        }
        /// <summary>
        /// Returns the owning call's ParameterMappings, or null when the container is not an
        /// ExecutableMemberCall.
        /// </summary>
        private ParameterMappingCollection MappingCollection
        {
            get
            {
                if (Container is ExecutableMemberCall)
                {
                    return (Container as ExecutableMemberCall).ParameterMappings;
                }
                return null;
            }
        }
        public K2Field MapTo
        {
            get
            {
                // Created on first read with this mapping passed to the K2Field constructor, so
                // callers always receive a field.
                if (_mapTo == null)
                {
                    _mapTo = new SourceCode.Workflow.Authoring.K2Field(this);
                }
                return _mapTo;
            }
            set { OnNotifyPropertyChanged(_MapTo, ref _mapTo, value); }
        }
        public System.Reflection.ParameterInfo Parameter
        {
            get
            {
                if (_parameter == null)
                {
                    // Resolution needs the container to be an ExecutableMemberCall; otherwise
                    // MemberCall is null and this line throws NullReferenceException. The owner's
                    // type must resolve first so that its member can be rebuilt from its own
                    // token.
                    MemberCall.TryResolveType();
                    _parameter = Reflector.GetParameter(MemberCall.ExecutableMethodItem, _parameterToken);
                }
                return _parameter;
            }
            set
            {
                _parameter = value;
            }
        }
        #endregion

        public ParameterMapping()
        {
        }


        #region overrides
        public override T Clone<T>()
        {
            ParameterMapping obj = base.Clone<ParameterMapping>();
            obj._parameterToken = _parameterToken;
            // MapTo is deep-cloned while the resolved ParameterInfo instance is shared. Reading
            // Parameter here may trigger resolution through the owner.
            obj._mapTo = this.MapTo.Clone<K2Field>();
            obj._parameter = this.Parameter;
            return obj as T;
        }

        protected override void Dispose(bool disposing)
        {
            // MapTo is disposed only on explicit disposal; the references are cleared either way.
            if (disposing)
            {
                if (_mapTo != null)
                {
                    _mapTo.Dispose();
                }
            }
            _mapTo = null;
            _parameter = null;
            base.Dispose(disposing);
        }

        protected override IEnumerable ContainedList
        {
            // A parameter mapping reports no sibling list.
            get { return null; }
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty(_MapTo))
            {
                // A stored value that is not a K2Field loads as null, and MapTo then creates a new
                // empty field on its next read.
                _mapTo = content.GetPropertyAsPersistableObject(_MapTo) as K2Field;
            }
            if (content.HasProperty(_ParameterMetadataToken))
            {
                _parameterToken = content.GetPropertyAsInteger(_ParameterMetadataToken);
            }
        }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
            // The backing field is written directly, so a MapTo that was never read is saved as
            // null.
            content.SetProperty(_MapTo, _mapTo);

            // Reading Parameter may resolve it through the owner. When it resolves, the saved
            // token follows the current parameter; otherwise the loaded token is kept.
            if (Parameter != null)
            {
                _parameterToken = Parameter.MetadataToken;
            }
            content.SetProperty(_ParameterMetadataToken, _parameterToken);
        }
        #endregion
    }
}
