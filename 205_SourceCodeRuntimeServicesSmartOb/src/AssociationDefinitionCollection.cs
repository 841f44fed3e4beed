using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml;

namespace SourceCode.Runtime.Services.SmartObjects
{
    /// <summary>
    /// Collection of AssociationDefinitions.
    /// </summary>
    public class AssociationDefinitionCollection : CollectionBaseXmlTextSerializable<AssociationDefinition, SmartObjectDefinition>, IEnumerable<IAssociationDefinition>
    {
        #region Constructors
        /// <summary>
        /// Creates a new instance of the AssociationDefinitionCollection class with a reference to the owning SmartObjectDefinition.
        /// </summary>
        /// <param name="smartObjectDefinition">SmartObjectDefinition that owns the collection of AssociationDefinitions.</param>
        internal AssociationDefinitionCollection(SmartObjectDefinition smartObjectDefinition)
            : base(smartObjectDefinition)
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// List of Associations to Add
        /// </summary>
        public List<AssociationDefinition> AddAssociations
        {
            get
            {
                // A new list is built on every access. Changing it does not affect the collection.
                List<AssociationDefinition> associations = new List<AssociationDefinition>();
                foreach (AssociationDefinition association in this)
                {
                    if (!association.Delete)
                    {
                        associations.Add(association);
                    }
                }
                return associations;
            }
        }

        /// <summary>
        /// List of Associations to delete
        /// </summary>
        public List<AssociationDefinition> DeleteAssociations
        {
            get
            {
                List<AssociationDefinition> associations = new List<AssociationDefinition>();
                foreach (AssociationDefinition association in this)
                {
                    if (association.Delete)
                    {
                        associations.Add(association);
                    }
                }
                return associations;
            }
        }

        /// <summary>
        /// SmartObject that owns these collection of AssociationDefinitions.
        /// </summary>
        private SmartObjectDefinition SmartObjectDefinition
        {
            get { return this.Parent; }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Gets the association with the matching name
        /// </summary>
        /// <param name="name">Association name</param>
        /// <returns></returns>
        public AssociationDefinition GetDeploymentAssociation(string name)
        {
            // Marked-for-delete associations are never returned. The name match ignores case, and
            // the result is null when nothing matches.
            return GetDeploymentAssociations().Where(a => string.Compare(a.Name, name, true) == 0).FirstOrDefault();
        }

        /// <summary>
        /// Returns all associations minus the "Delete" associations
        /// </summary>
        /// <returns>Collection of AssociationDefinition</returns>
        public IEnumerable<AssociationDefinition> GetDeploymentAssociations()
        {
            // Materialized with ToList, so later changes to the collection do not alter the
            // returned sequence.
            return this.Items.Where(a => !a.Delete).ToList();
        }
        #endregion

        #region ReadXml
        /// <summary>
        /// Xml reading method
        /// </summary>
        /// <param name="reader">XmlTextReader object</param>
        public override void ReadXml(XmlTextReader reader)
        {
            XMLHelper.ReadCollectionXml("associations", "association", reader, this, this.GetItemType());
        }
        #endregion

        #region WriteXml
        /// <summary>
        /// Method to write the association definition xml
        /// </summary>
        /// <returns>Returns Xml as string</returns>
        public string ToAddXml()
        {
            // The result is a fragment of attributes and elements. WriteAddXml opens no element of
            // its own.
            using (StringWriter stringWriter = new StringWriter())//The text writer is disposed automatically by the xmlwriter when it is disposed
            using (XmlTextWriter writer = new XmlTextWriter(stringWriter))
            {
                this.WriteAddXml(writer);
                return stringWriter.ToString();
            }
        }

        /// <summary>
        /// Method to write the association definition xml
        /// </summary>
        /// <returns>Returns Xml as string</returns>
        public string ToDeleteXml()
        {
            using (StringWriter stringWriter = new StringWriter())//The text writer is disposed automatically by the xmlwriter when it is disposed
            using (XmlTextWriter writer = new XmlTextWriter(stringWriter))
            {
                this.WriteDeleteXml(writer);
                return stringWriter.ToString();
            }
        }

        /// <summary>
        /// Adds associations Xml to the Xml writer.
        /// </summary>
        /// <param name="writer">Xml Text Writer</param>
        public void WriteAddXml(XmlTextWriter writer)
        {
            // The caller's element start is expected to be written by WriteAttributes. The second
            // WriteEndElement below closes it.
            this.SmartObjectDefinition.WriteAttributes(writer);
            writer.WriteAttributeString("displayname", this.SmartObjectDefinition.Metadata.DisplayName);
            foreach (SmartObjectDefinitionType type in this.SmartObjectDefinition.Types)
            {
                //As long as we are deploying a composite - we ignore any toasted composites
                //as we do not want these to be written
                if (type == SmartObjectDefinitionType.Composite)
                {
                    writer.WriteAttributeString("type", type.ToString().ToLower());
                }
            }
            writer.WriteStartElement("associations");
            foreach (AssociationDefinition association in this.AddAssociations)
            {
                association.WriteXml(writer);
            }
            writer.WriteEndElement();
            // Closes the object element that was opened before the attributes were written.
            writer.WriteEndElement();
        }

        /// <summary>
        /// Deletes associations Xml to the Xml writer.
        /// </summary>
        /// <param name="writer">Xml Text Writer</param>
        public void WriteDeleteXml(XmlTextWriter writer)
        {
            // The same shape as the add output, but it carries only the associations marked for
            // delete.
            this.SmartObjectDefinition.WriteAttributes(writer);
            writer.WriteAttributeString("displayname", this.SmartObjectDefinition.Metadata.DisplayName);
            foreach (SmartObjectDefinitionType type in this.SmartObjectDefinition.Types)
            {
                if (type == SmartObjectDefinitionType.Composite)
                {
                    writer.WriteAttributeString("type", type.ToString().ToLower());
                }
            }
            writer.WriteStartElement("associations");
            foreach (AssociationDefinition association in this.DeleteAssociations)
            {
                association.WriteXml(writer);
            }
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// Xml writing method
        /// </summary>
        /// <param name="writer">XmlTextWriter</param>
        public override void WriteXml(XmlTextWriter writer)
        {
            writer.WriteStartElement("associations");
            foreach (AssociationDefinition association in this)
            {
                association.WriteXml(writer);
            }
            writer.WriteEndElement();
        }
        #endregion

        /// <summary>
        /// Explicit interface enumeration that yields the items as IAssociationDefinition.
        /// </summary>
        IEnumerator<IAssociationDefinition> IEnumerable<IAssociationDefinition>.GetEnumerator()
        {
            foreach (var item in this.Items)
            {
                yield return item;
            }
        }
    }
}
