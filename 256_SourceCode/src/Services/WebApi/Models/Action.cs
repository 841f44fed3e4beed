using System.Xml.Serialization;
using System;
using System.Collections.ObjectModel;
using SourceCode.Client.Tasks;
using SourceCode.Client.Workflow;
using System.Linq;
using System.Runtime.Serialization;
using AutoMapper;

namespace SourceCode.Services.WebApi.Models
{
    /// <summary>
    /// The XML and data contract namespaces must match the published schema, or existing clients
    /// will fail to deserialize.
    /// </summary>
    [XmlRoot(ElementName = "Action", Namespace = "http://schemas.k2.com/2013/web/rest/worklistitem.xsd")]
    [DataContract(Name = "Action", Namespace = "http://schemas.k2.com/2013/web/rest/worklistitem.xsd")]
    // ReSharper disable once DuplicatedStructuralType
    public class Action
    {
        #region Properties
        [XmlElement(ElementName = "Name", Namespace = "http://schemas.k2.com/2013/web/rest/worklistitem.xsd")]
        [DataMember(Name = "Name")]
        public string Name { get; set; }

        [XmlElement(ElementName = "Batchable", Namespace = "http://schemas.k2.com/2013/web/rest/worklistitem.xsd")]
        [DataMember(Name = "Batchable")]
        public bool Batchable { get; set; }

        [XmlElement(ElementName = "Order", Namespace = "http://schemas.k2.com/2013/web/rest/worklistitem.xsd")]
        [DataMember(Name = "Order")]
        public int Order { get; set; }
        #endregion

        #region Transformation Methods
        /// <summary>
        /// Converts a SourceCode.Client.Workflow.Action to SourceCode.Services.WebApi.Models.Action
        /// </summary>
        /// <param name="action">SourceCode.Client.Workflow.Action object to convert.</param>
        /// <returns>SourceCode.Services.WebApi.Models.Action object.</returns>
        public static Action FromApi(SourceCode.Client.Workflow.Action action)
        {
            // Order is not copied here; it is set when the item is inserted into an
            // ActionCollection.
            return new Action
            {
                Batchable = action.Batchable,
                Name = action.Name
            };
        }

        /// <summary>
        /// Converts a SourceCode.Services.WebApi.Models.Action to a SourceCode.Client.Worklfow.Action object.
        /// </summary>
        /// <returns>SourceCode.Client.Workflow.Action instance</returns>
        internal IAction ToApi()
        {
            // Only Name and Batchable are sent back to the server; Order exists only in this
            // model.
            return new SourceCode.Client.Workflow.Action
              {
                 Name = Name,
                 Batchable = Batchable
              };
        }
        #endregion
    }

    /// <summary>
    /// The collection keeps each Action's Order equal to its index on insert and replace.
    /// </summary>
    [XmlRoot(ElementName = "ActionCollection", Namespace = "http://schemas.k2.com/2013/web/rest/worklistitem.xsd")]
    [CollectionDataContract(Name = "ActionCollection", ItemName = "Action", Namespace = "http://schemas.k2.com/2013/web/rest/worklistitem.xsd")]
    // ReSharper disable once DuplicatedStructuralType
    public class ActionCollection : Collection<Action>
    {
        /// <summary>
        /// Overridden to set the Order property on the inserted Action
        /// </summary>
        /// <param name="index">Index of where to put the Action in the collection</param>
        /// <param name="item">Action to insert in the collection</param>
        protected override void InsertItem(int index, Action item)
        {
            // set the Order on the Action that we're inserting to the index
            item.Order = index;
            // Insert the Action
            base.InsertItem(index, item);

            // loop over the rest of the Actions and adjust the order after the one we inserted
            for (int i = index + 1; i < Count; i++)
            {
                // Inserting shifts later items up by one, so their Order values are raised to
                // match their new indexes.
                this[i].Order += 1;
            }
        }

        /// <summary>
        /// Overridden to set the Order property on the Action being replaced
        /// </summary>
        /// <param name="index">Index of the Action being replaced</param>
        /// <param name="item">Action that will go in the index specified.</param>
        protected override void SetItem(int index, Action item)
        {
            // update the item's order
            item.Order = index;
            // set the item
            base.SetItem(index, item);
        }

        /// <summary>
        /// Merges by name, so an action that appears in several slots yields one entry, and its
        /// Batchable value comes from the last slot seen.
        /// </summary>
        internal void FromApi(ITaskActionDictionary dictionary)
        {
            // This is a goofy thing where a CALRELIO server only returns one instance of an action that is batchable across slots.
            // While in the Web API we want to know which ones can be performed in batch, which requires us to check every slot to see
            // if that action they chose is actually batchable (or async as they call it here).  If you find this scenario, it is most
            // likely because you're trying to reverse engineer how one of the dependent elements is being populated.  You're welcome
            // for that tidbit of information.
            //
            // Query the dictionary so that we don't get any John Henry transitions
            foreach (ITaskAction action in dictionary.Values.Where(x => x.ActionType == ActionType.Transition))
            {
                // see if this is one I already have
                Action action2 = this.FirstOrDefault(x => x.Name == action.Name);
                // New names are appended through Add, so InsertItem gives them Order equal to
                // their position.
                if (action2 == null)
                {
                    action2 = new Action { Name = action.Name };
                    Add(action2);
                }
                // Batchable is overwritten on every match, not combined with earlier values.
                action2.Batchable = !action.RequiresRuntimeForm;
            }
        }
    }
}
