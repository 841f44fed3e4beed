/*
 * Holds discovery results as a two-level tree: a list of named WSDL documents, each owning a list
 * of named services, and each service holding its service description and a collection of
 * contracts. Both list classes add a string indexer that scans in order and returns the first
 * entry whose name matches while ignoring case, or null when none does. The child lists are
 * created lazily on first read, so a freshly built document or service never hands back a null
 * collection. The reference control binds these lists to its service tree and walks them to look
 * up endpoint names by contract.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Web.Services.Description;
using System.Web.Services.Discovery;


namespace SourceCode.Workflow.Wizards.References.Project
{
    public class WsdlContainer : List<WsdlDocument>
    {
        /// <summary>
        /// The scan is linear, so lookup cost grows with the list, and when names repeat only the
        /// earliest entry can be reached this way.
        /// </summary>
        public WsdlDocument this[string documentName]
        {
            get
            {
                foreach (WsdlDocument result in this)
                {
                    if (result.Name.Equals(documentName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return result;
                    }
                }
                return null;
            }
        }
    }


    public class WsdlDocument
    {
        private string _name;
        private DiscoveredServiceList _discoveredServiceList;

        public WsdlDocument(string name)
        {
            _name = name;
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public DiscoveredServiceList DiscoveredServiceList
        {
            // Created on first read so callers can add services without a null check; assigning
            // null makes the next read start a fresh empty list.
            get
            {
                if (_discoveredServiceList == null)
                {
                    _discoveredServiceList = new DiscoveredServiceList();
                }
                return _discoveredServiceList;
            }
            set
            {
                _discoveredServiceList = value;
            }
        }
    }

    public class DiscoveredServiceList : List<DiscoveredService>
    {
        /// <summary>
        /// Uses the same first-match, case-insensitive scan as the document indexer and returns
        /// null when no service has the name.
        /// </summary>
        public DiscoveredService this[string serviceName]
        {
            get
            {
                foreach (DiscoveredService result in this)
                {
                    if (result.Name.Equals(serviceName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return result;
                    }
                }
                return null;
            }
        }
    }

    public class DiscoveredService
    {
        private string _name;
        private Service _service;
        private System.Collections.ObjectModel.Collection<DiscoveredContract> _contracts;

        public DiscoveredService(string name)
        {
            _name = name;
        }

        public DiscoveredService(string name, Service service)
            : this(name)
        {
            _service = service;
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public Service Service
        {
            get { return _service; }
            set { _service = value; }
        }

        public System.Collections.ObjectModel.Collection<DiscoveredContract> Contracts
        {
            // Lazily created like the document's service list, so adding a contract never needs a
            // null check and assigning null resets it to empty on the next read.
            get {
                if (_contracts == null)
                {
                    _contracts = new System.Collections.ObjectModel.Collection<DiscoveredContract>();
                }
                return _contracts; 
            }
            set { _contracts = value; }
        }

        /// <summary>
        /// Check if wsdl is for contract (interface) or is it generic wsdl
        /// </summary>
        /// <param name="contractName"></param>
        /// <returns></returns>
        public bool ContainsContract(string contractName)
        {
            // Unlike the name indexers, this comparison is ordinal and case-sensitive, so "ICalc"
            // does not match "icalc".
            foreach (DiscoveredContract contract in this.Contracts)
            {
                if (contract.Name.Equals(contractName))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
