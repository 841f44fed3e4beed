using System;
using SourceCode.SmartObjects.Client.BaseClasses;

namespace SourceCode.SmartObjects.Client
{
    /// <summary>Represents the collection of parameters. Parameter is used by the method to filter the result set based on the parameter data.</summary>
    public class SmartParameterCollection : ReadOnlyContainerCollectionBase<SmartMethodBase, SmartParameter>
    {
        #region Constructor (1)

        /// <summary>
        /// Initializes a new instance of the <see cref="SmartParameterCollection"/> class.
        /// </summary>
        /// <param name="method">The SmartMethodBase in which the SmartParameterCollection belongs to.</param>
        internal SmartParameterCollection(SmartMethodBase method)
            : base(method)
        {

        }

        #endregion Constructor

        #region Methods (3)

        // Public Methods (1)

        /// <summary>
        /// Adds the specified parameter.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <returns>The position into which the new element was inserted, or -1 to indicate that the item was not inserted into the collection.</returns>
        internal int Add(SmartParameter parameter)
        {
            return base.Add(parameter);
        }


        /// <summary>
        /// Get the index of the specified SmartParameter by parameter name. 
        /// </summary>
        /// <param name="name">The name of parameter in order to get index.</param>
        /// <returns>The index of the SmartParameter; otherwise, -1.</returns>
        internal int GetIndexByName(string name)
        {
            return GetItemIndexByName(name);
        }

        /// <summary>
        /// Gets the index of the specified Parameter name.
        /// </summary>
        /// <param name="name">The name of the Parameter no search for.</param>
        /// <returns>The zero-based index of the Parameter if found in the collection; otherwise, -1.</returns>
        protected override int GetItemIndexByName(string name)
        {
            // This is a linear scan with a case-insensitive, culture-sensitive comparison. It
            // returns the first match, so if two parameters differ only in case, the later one is
            // never found by name.
            for (int x = 0; x < InnerList.Count; x++)
            {
                if (String.Compare(((SmartParameter)InnerList[x]).Name, name, true) == 0)
                {
                    return x;
                }
            }
            return -1;
        }

        #endregion Methods

    }
}
