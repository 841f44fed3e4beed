// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// The event receivers registered on a list.
    /// </summary>
    public class SPEventReceiverDefinitionCollection : IEnumerable
    {
        readonly Guid _hostId;
        /// <summary>
        /// Registered receivers are only kept in this list and are never run, unlike SharePoint,
        /// which calls a registered receiver's class when its event happens on the list.
        /// </summary>
        readonly List<SPEventReceiverDefinition> _definitions = new List<SPEventReceiverDefinition>();

        internal SPEventReceiverDefinitionCollection(Guid hostId)
        {
            _hostId = hostId;
        }

        public int Count
        {
            get { return _definitions.Count; }
        }

        public SPEventReceiverDefinition this[int index]
        {
            get { return _definitions[index]; }
        }

        public SPEventReceiverDefinition this[Guid id]
        {
            get
            {
                SPEventReceiverDefinition definition = _definitions.Find(d => d.Id == id);
                if (definition == null)
                    throw new ArgumentException("No event receiver has the id " + id + ".");
                return definition;
            }
        }

        public SPEventReceiverDefinition Add()
        {
            return new SPEventReceiverDefinition(this, _hostId);
        }

        public void Add(SPEventReceiverType receiverType, string assembly, string className)
        {
            SPEventReceiverDefinition definition = Add();
            definition.Type = receiverType;
            definition.Assembly = assembly;
            definition.Class = className;
            definition.Update();
        }

        internal void Register(SPEventReceiverDefinition definition)
        {
            if (!_definitions.Contains(definition))
                _definitions.Add(definition);
        }

        internal void Unregister(SPEventReceiverDefinition definition)
        {
            _definitions.Remove(definition);
        }

        public IEnumerator GetEnumerator()
        {
            return new List<SPEventReceiverDefinition>(_definitions).GetEnumerator();
        }
    }
}
