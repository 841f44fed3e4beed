using System;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;

namespace SourceCode.Workflow.Design.Shapes
{
    /// <summary>
    /// Used to encapsulate a collection of CALRELIO data objects.
    /// </summary>
    public class AttachmentCollection : PersistableObjectCollectionBase<PersistableContainerObject, K2Field>
    {
        /// <summary>
        /// Holds attachment fields owned by the given container, which also becomes their parent.
        /// </summary>
        public AttachmentCollection(PersistableContainerObject parent)
            : base(parent)
        { }

        /// <summary>
        /// Returns the numerical index by item name.
        /// </summary>
        /// <param name="name">Item name</param>
        /// <returns>Index of the item whose Guid matches the name, or -1 if none does.</returns>
        /// <seealso cref="ListBase&lt;TParent&gt;.GetItemIndexByName(string)" />
        protected override int GetItemIndexByName(string name)
        {
            int ret = -1;

            for (int i = 0; i < InnerList.Count; i++)
            {
                // Items are looked up by Guid text, ignoring case; if Guids repeat, the first
                // match wins.
                if (string.Compare(this[i].Guid.ToString(), name, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    ret = i;
                    break;
                }
            }

            return ret;
        }

        #region Other Declarations

        /// <summary>
        ///     Makes a copy.
        /// </summary>
        /// <param name="parent">The parent container.</param>
        /// <returns>Returns a copyof this attachment collection.</returns>
        public AttachmentCollection Clone(PersistableContainerObject parent)
        {
            // Every field is cloned into a new collection under the new parent, so the two
            // collections share no fields.
            AttachmentCollection newCollection = new AttachmentCollection(parent);
            foreach (K2Field myAtt in this)
            {
                newCollection.Add(myAtt.Clone<K2Field>());
            }
            return newCollection;
        }

        internal K2Field AsK2Field()
        {
            // Builds <attachments><a/>...</attachments>, one a element holding each item's read
            // data.
            XElement attachments = new XElement("attachments");
            // Every item is cast to IRuntimeDataProvider; an item that is not one throws.
            foreach (object item in this)
            {
                attachments.Add(
                    new XElement("a",
                        ((SourceCode.Framework.Data.IRuntimeDataProvider)item).GetGetRuntimeData()
                    )
                );
            }
            // Stored as one unformatted XML string value.
            return new K2Field(new ValueTypePart(attachments.ToString(SaveOptions.DisableFormatting)));
        }
        #endregion

        /// <summary>
        /// Cleans up allocated resources.
        /// </summary>
        /// <param name="disposing">If this method is being called from Dispose, then whatever its currently doing can be impacted safely.  If this is false, then we're in the finalizer.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The collection owns its fields and disposes each before the base cleanup.
                foreach (K2Field field in this)
                {
                    field?.Dispose();
                }
            }

            base.Dispose(disposing);
        }
    }
}
