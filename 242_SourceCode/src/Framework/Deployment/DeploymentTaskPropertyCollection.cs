using System;
using System.Collections;

namespace SourceCode.Framework.Deployment
{
    /// <summary>
    /// Task properties' collection
    /// </summary>
    public sealed class DeploymentTaskPropertyCollection : CollectionBase
    {
        /// <summary>
        /// Creates instance of DeploymentTaskPropertyCollection
        /// </summary>
        internal DeploymentTaskPropertyCollection()
        { ; }

        /// <summary>
        /// Adds task property
        /// </summary>
        /// <param name="property">Task property</param>
        public void Add(DeploymentTaskProperty property)
        {
            // Names are unique within the collection ignoring case, so "Name" and "name" conflict.
            // Adding a null property throws a NullReferenceException.
            if (Contains(property.Name))
                throw new Exception(string.Format(Resources.ErrorDeploymentPropertyAlreadyExist, property.Name));

            InnerList.Add(property);
        }

        /// <summary>
        /// Removes task property
        /// </summary>
        /// <param name="property">Task property</param>
        public void Remove(DeploymentTaskProperty property)
        {
            // Removal is by reference equality, and a property not in the collection is ignored
            // silently.
            InnerList.Remove(property);
        }

        /// <summary>
        /// Gets task property at position
        /// </summary>
        /// <param name="index">Task property position</param>
        public DeploymentTaskProperty this[int index]
        {
            get { return (DeploymentTaskProperty)InnerList[index]; }
        }

        /// <summary>
        /// Gets task property by the name
        /// </summary>
        /// <param name="name">Task property name</param>
        public DeploymentTaskProperty this[string name]
        {
            // This is a linear search that returns the first match ignoring case, or null if there
            // is none.
            get
            {
                foreach (DeploymentTaskProperty obj in InnerList)
                    if (string.Compare(obj.Name, name, StringComparison.OrdinalIgnoreCase) == 0)
                        return obj;
                return null;
            }
        }

        /// <summary>
        /// Checks if task property is in the collection
        /// </summary>
        /// <param name="property">Task property</param>
        public bool Contains(DeploymentTaskProperty property)
        {
            return InnerList.Contains(property);
        }

        /// <summary>
        /// Checks if task property with the name is in the collection
        /// </summary>
        /// <param name="name">Task property name</param>
        public bool Contains(string name)
        {
            return this[name] != null;
        }
    }
}
