/*
 * Holds the destination sets of a parent object, looks a set up by name without regard to case,
 * and flattens all sets into one XML string field for the build.
 */
using System;
using System.Xml.Linq;

using SourceCode.Framework;
using SourceCode.Framework.Collections;
using SourceCode.Framework.Data;

using SourceCode.Workflow.Authoring;

using ComponentModel = System.ComponentModel;

namespace SourceCode.Workflow.Design.Shapes
{
    public class UserTaskDestinationSetCollection : PersistableObjectCollectionBase<PersistableContainerObject, UserTaskDestinationSet>
    {
        public UserTaskDestinationSetCollection(PersistableContainerObject parent)
            : base(parent)
        { }

        /// <summary>
        /// Linear search in which the first case-insensitive name match wins; returns -1 when no
        /// name matches.
        /// </summary>
        protected override int GetItemIndexByName(string name)
        {
            int itemIndex = -1;
            for (int i = 0; i < this.InnerList.Count; i++)
            {
                if (String.Compare(this[i].Name, name, StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    itemIndex = i;
                    break;
                }
            }
            return (itemIndex);
        }

        /// <summary>
        /// Wraps each set's runtime data in a "ds" element whose "id" attribute is the set's
        /// Identifier. These elements go under one "destinationSets" root, and the unformatted XML
        /// is stored as the text of a single string field. With no sets, the text is an empty
        /// destinationSets element.
        /// </summary>
        internal K2Field AsK2Field()
        {
            XElement innerXml = new XElement("destinationSets");
            foreach (UserTaskDestinationSet set in this)
            {
                K2Field destinationSetItem = set.ToK2Field();
                XAttribute destinationSetIdentifier = new XAttribute("id", set.Identifier);
                XElement destinationSet = new XElement("ds", destinationSetIdentifier, ((IRuntimeDataProvider)destinationSetItem).GetGetRuntimeData());
                innerXml.Add(destinationSet);
            }
            K2Field destinationSets = new K2Field(new ValueTypePart(innerXml.ToString(SaveOptions.DisableFormatting))) { ValueType = typeof(string) };
            return destinationSets;

        }
    }
}
