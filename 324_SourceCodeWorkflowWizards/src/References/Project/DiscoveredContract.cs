/*
 * Holds a named contract found at a service endpoint together with the names of its operations.
 * The constructor that takes a ContractDescription copies each operation's name into a
 * DiscoveredOperation list. Without a description, the Operations getter creates an empty list on
 * first read. Because the getter re-creates the list whenever the field is null, callers never get
 * null from it, even after null is assigned.
 */
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Web.Services.Description;
using System.Web.Services.Discovery;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace SourceCode.Workflow.Wizards.References.Project
{
    public class DiscoveredContract
    {
        private string _name;
        private string _endpointName;
        private ContractDescription _contract;
        private Collection<DiscoveredOperation> _operations;


        public DiscoveredContract(string name, string endpointName)
        {
            _name = name;
            _endpointName = endpointName;
        }

        public DiscoveredContract(string name, string endpointName, ContractDescription contract)
            : this(name, endpointName)
        {
            _contract = contract;
            // A null contract leaves _operations unset, and the Operations getter fills it in on
            // first read.
            if (contract != null)
            {
                _operations = new Collection<DiscoveredOperation>();
                foreach (OperationDescription op in contract.Operations)
                {
                    _operations.Add(new DiscoveredOperation(op.Name));
                }
            }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string EndpointName
        {
            get { return _endpointName; }
            set { _endpointName = value; }
        }

        public ContractDescription Contract
        {
            get { return _contract; }
            set { _contract = value; }
        }

        /// <summary>
        /// Reading this never returns null: an empty collection is created and kept if the field is
        /// null.
        /// </summary>
        public Collection<DiscoveredOperation> Operations
        {
            get
            {
                if (_operations == null)
                    _operations = new Collection<DiscoveredOperation>();
                return _operations;
            }
            set
            {
                _operations = value;
            }
        }
    }

    /// <summary>
    /// Carries only an operation name, which DiscoveredContract's constructor takes from
    /// OperationDescription.Name.
    /// </summary>
    public class DiscoveredOperation
    {
        private string _name;

        public DiscoveredOperation(string name)
        {
            _name = name;
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
    }
}
