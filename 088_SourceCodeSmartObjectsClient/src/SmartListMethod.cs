using System;
using System.Collections.Generic;
using SourceCode.Serialization;
using System.Xml.XPath;
using SourceCode.SmartObjects.Client.BaseClasses;
using SourceCode.SmartObjects.Client.Filters;

namespace SourceCode.SmartObjects.Client
{
    /// <summary>
    /// A method that can also have an ordered filter
    /// </summary>
    [Serializable]
    public class SmartListMethod : SmartMethodBase
    {
        internal SmartListMethod(SmartObject parentSmartObject) : base( parentSmartObject) { }

        /// <summary>
        /// Gets or sets the filter used by the method.
        /// </summary>
        /// <value>The filter.</value>
        public Filter Filter
        {
            get { return _filter; }
            set { _filter = value; }
        }

        /// <summary>
        /// Gets the smart object.
        /// </summary>
        /// <value>The smart object.</value>
        public SmartObject SmartObject
        {
            // Null when the container is not a SmartObject.
            get { return Container as SmartObject; }
        }

        /// <summary>
        /// Gets the ordering.
        /// The order in which the elements are returned in, all the properties set to order must be in the filters property.
        /// </summary>
        /// <value>The order by.</value>
        /// <remarks>The order in which the elements are returned in, all the properties set to order must be in the filters property.</remarks>
        public Dictionary<SmartProperty, OrderByDirection> OrderBy
        {
            // Read-only reference; callers change ordering by editing this dictionary in place.
            get { return _orderBy; }
        }

        protected internal override System.Collections.IEnumerable ContainedList
        {
            get
            {
                // Without a parent object there is no containing list, and the property write-back
                // paths skip their update.
                if (SmartObject != null)
                {
                    return SmartObject.ListMethods;
                }
                return null;
            }
        }
        /// <summary>
        /// Returns a System.String that represents the current System.Object.
        /// </summary>
        /// <returns>A System.String that represents the current System.Object.</returns>
        public override string ToString()
        {
            // Throws if Metadata or its display name is null.
            return Metadata.DisplayName.ToString();
        }

        /// <summary>
        /// Loads the instance.
        /// </summary>
        /// <param name="ax">The ax.</param>
        protected internal override void LoadInstance(ArchiveX ax)
        {
            base.LoadInstance(ax);
        }

        /// <summary>
        /// Saves the instance.
        /// </summary>
        /// <param name="ax">The ax.</param>
        protected internal override void SaveInstance(ArchiveX ax)
        {
            base.SaveInstance(ax);
        }

        /// <summary>
        /// Implement ICloneable.
        /// </summary>
        /// <returns></returns>
        public override Object DeepClone()
        {
            // The clone keeps the same parent object.
            return DeepClone(ParentObject);
        }

        internal override SmartMethodBase DeepClone(SmartObject parentObject)
        {
            SmartListMethod cloned = (SmartListMethod)this.GetClone(parentObject);

            // The filter is shared by reference, so changes made through either method reach both.
            cloned._filter = this.Filter;
            // A new dictionary is built so order entries can be changed per clone; the
            // SmartProperty keys themselves are still shared.
            cloned._orderBy = new Dictionary<SmartProperty, OrderByDirection>();
            foreach (KeyValuePair<SmartProperty, OrderByDirection> pair in OrderBy)
            {
                cloned.OrderBy.Add(pair.Key, pair.Value);
            }

            return cloned;
        }
        #region Private Members
        private SourceCode.SmartObjects.Client.Filters.Filter _filter = null;
        private Dictionary<SmartProperty, OrderByDirection> _orderBy = new Dictionary<SmartProperty, OrderByDirection>();
        #endregion
    }
}
