using System;
using System.Collections;
using System.Collections.Generic;

namespace SourceCode.DeploymentTasks
{
    /// <summary>
    /// a collection of deployment resources
    /// </summary>
    public class DeploymentResourceCollection : IEnumerable
    {
        private Dictionary<string, DeploymentResource> _list;

        internal DeploymentResourceCollection()
        {
            // Resource names are matched ignoring case under the current culture, so "Main" and
            // "main" are the same key.
            _list = new Dictionary<string,DeploymentResource>(System.StringComparer.CurrentCultureIgnoreCase);
        }

        internal void Add(DeploymentResource resource)
        {
            // Dictionary.Add throws on a duplicate name, so two package resources with the same
            // Name in one group fail initialization.
            _list.Add(resource.Name,resource);
        }

        public bool Contains(string name)
        {
            return _list.ContainsKey(name);
        }

        public DeploymentResource this[string name]
        {
            // Throws KeyNotFoundException for an unknown name; call Contains first.
            get { return _list[name]; }
        }

        public IEnumerator GetEnumerator()
        {
            // Enumerates the DeploymentResource values, not key/value pairs.
            return _list.Values.GetEnumerator();
        }
    }

    /// <summary>
    /// represents a deployment resource (such as a process)
    /// </summary>
    public class DeploymentResource
    {
        private string _name;
        private string _content;

        /// <summary>
        /// Content is the full text of the packaged file, read once at initialization.
        /// </summary>
        internal DeploymentResource(string name, string content)
        {
            _name = name;
            _content = content;
        }

        public string Name
        {
            get { return _name; }
        }

        public string Content
        {
            get { return _content; }
            set { _content = value; }
        }
    }


    /// <summary>
    /// gets a group of deployment resources
    /// </summary>
    public class DeploymentResourceGroup
    {
        private string _name;
        private DeploymentResourceCollection _resources;

        public DeploymentResourceGroup(string name)
        {
            _name = name;
            _resources = new DeploymentResourceCollection();
        }

        public string Name
        {
            get { return _name; }
        }

        public DeploymentResourceCollection Resources
        {
            get { return _resources; }
        }
    }

    /// <summary>
    /// a collection of resource groups
    /// </summary>
    public class DeploymentResourceGroupCollection : IEnumerable
    {
        /// <summary>
        /// A list rather than a dictionary keeps groups in the order they were first added; lookups
        /// are linear.
        /// </summary>
        private List<DeploymentResourceGroup> _list;

        internal DeploymentResourceGroupCollection()
        {
            _list = new List<DeploymentResourceGroup>();
        }

        internal void Add(DeploymentResourceGroup resource)
        {
            _list.Add(resource);
        }

        /// <summary>
        /// Returns null rather than throwing when no group matches, and callers test for null.
        /// </summary>
        public DeploymentResourceGroup this[string name]
        {
            get
            {
                // Matching ignores case the same way as resource names, so the first group added
                // under any casing wins.
                foreach( DeploymentResourceGroup g in _list )
                    if( String.Compare(g.Name, name, StringComparison.CurrentCultureIgnoreCase) == 0 )
                        return g;
                return null;
            }
        }

        public bool Contains(string name)
        {
            foreach( DeploymentResourceGroup g in _list )
                if( String.Compare(g.Name, name, StringComparison.CurrentCultureIgnoreCase) == 0 )
                    return true;
            return false;
        }

        public IEnumerator GetEnumerator()
        {
            return _list.GetEnumerator();
        }
    }

    /// <summary>
    /// deployment environment
    /// </summary>
    public class DeploymentEnvironment
    {
        private string _name;
        private DeploymentEnvironmentPropertyCollection _properties;
        private bool _testingMode;
        private string _workflowManagementConnectionString;
        private string _deploymentLabelName;
        private string _deploymentLabelDescription;
        private string _smartObjectConnectionString;
        private DeploymentResourceGroupCollection _resourceGroups;

        internal DeploymentEnvironment(string name)
        {
            // An empty name is rejected as well as null, with the same exception type.
            if( String.IsNullOrEmpty(name) )
                throw new ArgumentNullException("name");
            _name = name;
            _properties = new DeploymentEnvironmentPropertyCollection(this);
            _resourceGroups = new DeploymentResourceGroupCollection();
            _testingMode = false;
        }

        /// <summary>
        /// whether we are in testing mode (i.e. for numerous of the K2 deployment tasks, we skip the actual deployment to the target server)
        /// </summary>
        public bool TestingMode
        {
            get { return _testingMode; }
            internal set { _testingMode = value; }
        }

        public string Name
        {
            get { return _name; }
        }

        public DeploymentResourceGroupCollection ResourceGroups
        {
            get { return _resourceGroups; }
        }

        /// <summary>
        /// gets the configured value of the Workflow Management server connection string
        /// </summary>
        public string WorkflowManagementConnectionString
        {
            get { return _workflowManagementConnectionString; }
            // The stored value is already resolved, so a "$Field=" reference is looked up once, at
            // assignment time.
            internal set { _workflowManagementConnectionString = GetValueFromEnvironment(value); }
        }

        /// <summary>
        /// resolves the property in the brackets into the value from the environment (or if no ${} used it just returns the value passed
        /// </summary>
        /// <param name="value">if null an empty string is returned, if value starts with $Field= the property is returned</param>
        /// <returns>the value of the property in the environment (or the passed string, or an empty string)</returns>
        private string GetValueFromEnvironment(string value)
        {
            if (value != null)
            {
                if (value.StartsWith("$Field="))
                {
                    return Properties[value.Substring("$Field=".Length)];
                }
                else
                {
                    return value;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// gets the configured value of the Deployment Label Name
        /// </summary>
        public string DeploymentLabelName
        {
            get { return _deploymentLabelName; }
            internal set { _deploymentLabelName = value; }
        }

        /// <summary>
        /// gets the configured value of the Deployment Label Description
        /// </summary>
        public string DeploymentLabelDescription
        {
            get { return _deploymentLabelDescription; }
            internal set { _deploymentLabelDescription = value; }
        }

        /// <summary>
        /// gets the configured value of the SmartObject Connection String
        /// </summary>
        public string SmartObjectConnectionString
        {
            get { return _smartObjectConnectionString; }
            // Resolved like the workflow connection string, so it must be assigned after the
            // environment fields are loaded.
            internal set { _smartObjectConnectionString = GetValueFromEnvironment(value); }
        }

        /// <summary>
        /// gets the deployment environment properties
        /// </summary>
        public DeploymentEnvironmentPropertyCollection Properties
        {
            get { return _properties; }
        }
    }

    /// <summary>
    /// collection of deployment environment properties (i.e. Name=Value) to be used by the deployment tasks
    /// </summary>
    public sealed class DeploymentEnvironmentPropertyCollection : DictionaryBase
    {
        private DeploymentEnvironment _environment;

        internal DeploymentEnvironmentPropertyCollection(DeploymentEnvironment environment)
        {
            _environment = environment;
        }

        /// <summary>
        /// gets the value of the named deployment environment property
        /// </summary>
        /// <param name="name">name of the deployment environment property</param>
        public string this[string name]
        {
            // Returns null for a property that was never set.
            get { return (string) InnerHashtable[name]; }
            internal set
            {
                // Assigning null removes the entry instead of storing null, so Contains stays
                // false for cleared properties.
                if (value != null)
                    InnerHashtable[name] = value;
                else
                {
                    if( InnerHashtable.ContainsKey(name) )
                        InnerHashtable.Remove(name);
                }
            }
        }

        /// <summary>
        /// determines whether the indicated deployment environment property has been set
        /// </summary>
        /// <param name="name">name of the deployment environment property</param>
        public bool Contains(string name)
        {
            if( InnerHashtable.ContainsKey(name) )
                return true;
            return false;
        }
    }
}
