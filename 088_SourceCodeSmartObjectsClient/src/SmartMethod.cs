using System;
using System.Collections.Generic;
using System.Xml.XPath;
using SourceCode.Serialization;
using SourceCode.SmartObjects.Client.BaseClasses;


namespace SourceCode.SmartObjects.Client
{
    /// <summary>
    /// Specific method, with a defined method type and only the properties that are of direction in.
    /// </summary>
    [Serializable]
    public class SmartMethod : SmartMethodBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SmartMethod"/> class.
        /// </summary>
        /// <param name="parentSmartObject">The parent smart object.</param>
        public SmartMethod(SmartObject parentSmartObject) : base(parentSmartObject) { } 

        /// <summary>
        /// Gets the smart object.
        /// </summary>
        /// <value>The smart object.</value>
        public SmartObject SmartObject
        {
            get { return Container as SmartObject; }
        }

        protected internal override System.Collections.IEnumerable ContainedList
        {
            get
            {
                // Without a parent object there is no containing list, so property write-back is
                // skipped.
                if (SmartObject != null)
                {
                    return SmartObject.Methods;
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
            // Throws if Metadata is null.
            return Metadata.DisplayName;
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
            return DeepClone( this.ParentObject);
        }

        internal override SmartMethodBase DeepClone(SmartObject parentObject)
        {
            // Unlike list methods, there is no filter or ordering state to copy beyond the base
            // clone.
            return (GetClone( parentObject));
        }
    }
}
