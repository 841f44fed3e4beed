/*
 * Reads item references from lower-case XML. Each reference takes its name attribute and the
 * optional settings/method/methodName text, then builds one item per items/item child. Each item
 * collects its properties/property and parameters/parameter children into case-insensitive
 * dictionaries keyed by their name attribute. A later entry replaces an earlier one whose name
 * differs only in case. The static FromCollectionXml methods apply FromXml to every node of an
 * iterator, in document order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.XPath;

namespace SourceCode.Forms.Runtime.Server.Model
{
    internal class ItemReferenceItemModel
    {
        #region Constructors

        internal ItemReferenceItemModel()
        {

        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Case-insensitive, so Name and NAME share one entry.
        /// </summary>
        internal Dictionary<string, string> Properties
        {
            get;
            set;
        } = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// Kept apart from Properties, so the same name can appear in both without conflict.
        /// </summary>
        internal Dictionary<string, string> Parameters
        {
            get;
            set;
        } = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
        #endregion

        #region Methods

        /// <summary>
        /// Loads the item from an XML Node
        /// </summary>
        /// <param name="currentNode">Current position of the XML Node</param>
        internal void FromXml(XPathNavigator currentNode)
        {
            XPathNodeIterator iterator = currentNode.Select("properties/property");
            while (iterator.MoveNext())
            {
                XPathNavigator temp = iterator.Current;

                string propertyName = temp.GetAttribute("name", string.Empty);
                string propertyValue = temp.Value;

                // Updating an existing key avoids an exception on repeats: <property
                // name="Id">1</property> followed by <property name="ID">2</property> leaves one
                // entry holding 2.
                if (Properties.ContainsKey(propertyName))
                {
                    Properties[propertyName] = propertyValue;
                }
                else
                {
                    Properties.Add(propertyName, propertyValue);
                }
            }

            #region item parameters
            // Parameters are read the same way as the properties above, but into their own
            // dictionary.
            XPathNodeIterator parameterIterator = currentNode.Select("parameters/parameter");
            while (parameterIterator.MoveNext())
            {
                XPathNavigator temp = parameterIterator.Current;

                string parameterName = temp.GetAttribute("name", string.Empty);
                string parameterValue = temp.Value;

                if (Parameters.ContainsKey(parameterName))
                {
                    Parameters[parameterName] = parameterValue;
                }
                else
                {
                    Parameters.Add(parameterName, parameterValue);
                }
            }
            #endregion
        }

        internal static List<ItemReferenceItemModel> FromCollectionXml(XPathNodeIterator nodeIterator)
        {
            List<ItemReferenceItemModel> result = new List<ItemReferenceItemModel>();

            // An empty iterator yields an empty list; items keep document order.
            while (nodeIterator.MoveNext())
            {
                ItemReferenceItemModel itemReferenceItem = new ItemReferenceItemModel();
                itemReferenceItem.FromXml(nodeIterator.Current);
                result.Add(itemReferenceItem);
            }

            return result;
        }

        #endregion
    }

    internal class ItemReferenceModel
    {
        #region Constructors

        internal ItemReferenceModel()
        {

        }
        #endregion

        #region Public Properties


        /// <summary>
        /// Starts as an empty list and is replaced wholesale by FromXml.
        /// </summary>
        internal List<ItemReferenceItemModel> Items
        {
            get;
            set;
        } = new List<ItemReferenceItemModel>();


        #region Name
        internal string Name
        {
            get;
            set;
        }
        #endregion

        #region MethodName
        internal string MethodName
        {
            get;
            set;
        }
        #endregion
        #endregion

        #region Methods

        /// <summary>
        /// Loads the item reference from an XML Node
        /// </summary>
        /// <param name="currentNode">Current position of the XML Node</param>
        internal void FromXml(XPathNavigator currentNode)
        {
            Name = currentNode.GetAttribute("name", string.Empty);
            // The method name is optional: when the settings path is absent, the null-conditional
            // leaves MethodName null instead of throwing.
            XPathNavigator settings = currentNode.SelectSingleNode("settings/method/methodName");
            MethodName = settings?.Value;

            // Replaces the initial list, so a reference without items/item children still has a
            // non-null, empty Items.
            Items = ItemReferenceItemModel.FromCollectionXml(currentNode.Select("items/item"));
        }

        internal static List<ItemReferenceModel> FromCollectionXml(XPathNodeIterator nodeIterator)
        {
            List<ItemReferenceModel> result = new List<ItemReferenceModel>();

            while (nodeIterator.MoveNext())
            {
                ItemReferenceModel itemReference = new ItemReferenceModel();
                itemReference.FromXml(nodeIterator.Current);
                result.Add(itemReference);
            }

            return result;
        }
        #endregion
    }
}
