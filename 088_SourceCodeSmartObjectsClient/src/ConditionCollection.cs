using System;
using System.Xml.XPath;
using SourceCode.SmartObjects.Client.BaseClasses;
using SourceCode.SmartObjects.Client.Properties;

namespace SourceCode.SmartObjects.Client
{
    /// <summary>
    /// The condition collection class.
    /// </summary>
    public class ConditionCollection : ReadOnlyContainerCollectionBase<Join, Condition>
    {
        internal ConditionCollection(Join join) : base(join)
        {
        }

        /// <summary>
        /// Adds the condition.
        /// </summary>
        /// <param name="condition">The condition to add.</param>
        /// <returns>the index of the item</returns>
        internal int Add(Condition condition)
        {
            // Conditions have no name, so adding does not check for duplicates.
            return base.Add(condition);
        }

        /// <summary>
        /// Gets the index of the item by its name.
        /// </summary>
        /// <param name="name">The name of the item to find.</param>
        /// <returns>the index of the item</returns>
        protected override int GetItemIndexByName(string name)
        {
            // Conditions have no names, so any lookup by name throws.
            throw (new Exception(String.Format(Resources.ErrorMethodNotImplemented, this.GetType().Name)));
        }
    }
}
