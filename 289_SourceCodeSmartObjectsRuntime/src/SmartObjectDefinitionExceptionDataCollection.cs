using System.Collections;

namespace SourceCode.SmartObjects.Runtime
{
    /// <summary>
    /// Collection class for <see cref="SmartObjectDefinitionExceptionData"/>
    /// </summary>
    public class SmartObjectDefinitionExceptionDataCollection : CollectionBase
    {
        /// <summary>
        /// Default Constructor
        /// </summary>
        public SmartObjectDefinitionExceptionDataCollection() { }

        /// <summary>
        /// Adds an <see cref="SmartObjectDefinitionExceptionData"/> type object to the collection
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public int Add(SmartObjectDefinitionExceptionData data)
        {
            // Adds to InnerList, so the CollectionBase OnInsert hooks are bypassed.
            return this.InnerList.Add(data);
        }

        /// <summary>
        /// Gets and sets an <see cref="SmartObjectDefinitionExceptionData"/>of the collection at a particular index
        /// </summary>
        public SmartObjectDefinitionExceptionData this[int index]
        {
            // Goes through List, so a stored item of another type throws InvalidCastException on
            // read.
            get { return (SmartObjectDefinitionExceptionData)this.List[index]; }
            set { this.List[index] = value; }
        }

    }
}
