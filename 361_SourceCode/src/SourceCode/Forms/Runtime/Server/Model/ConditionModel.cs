/*
 * Builds a condition tree from XML. For a Condition element, its named properties are loaded
 * first; the reader then moves to the first child, and that child's element name becomes the
 * operator. The And, Or and Bracket operators recurse over their child elements as nested
 * conditions without descending again. Any other operator loads its Item children as the values to
 * compare. FromCollectionXml applies this to each node of an iterator and collects the results in
 * document order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.XPath;

namespace SourceCode.Forms.Runtime.Server.Model
{
    internal class ConditionModel
    {
        #region Fields

        private string _operator;
        private List<SourceModel> _items;
        private List<ConditionModel> _conditions;
        /// <summary>
        /// These operators have child elements that are themselves conditions rather than compared
        /// items.
        /// </summary>
        private List<string> _groupingOperators = new List<string>() { "And", "Or", "Bracket" };

        #endregion Fields

        internal ConditionModel()
        {
        }

        #region Properties

        /// <summary>
        /// Keyed by each property's Name attribute; each value is read from that property's
        /// Value/Source element.
        /// </summary>
        internal Dictionary<string, SourceModel> Properties { get; set; } = new Dictionary<string, SourceModel>();

        #region Operator

        /// <summary>
        /// Gets an operator to specify what conditions to be used within the condition
        /// </summary>
        internal string Operator
        {
            get
            {
                return _operator;
            }
            set
            {
                _operator = value;
            }
        }

        #endregion

        #region Items

        /// <summary>
        /// Gets a collection of items to be compared in the condition
        /// </summary>
        internal List<SourceModel> Items
        {
            get
            {
                if (_items == null)
                {
                    _items = new List<SourceModel>();
                }
                return _items;
            }
            set
            {
                _items = value;
            }
        }

        #endregion

        #region Conditions

        internal List<ConditionModel> Conditions
        {
            get
            {
                if (_conditions == null)
                {
                    _conditions = new List<ConditionModel>();
                }
                return _conditions;
            }
            set
            {
                _conditions = value;
            }
        }

        #endregion

        #endregion

        #region Methods

        /// <summary>
        /// Loads the condition from an XML Node
        /// </summary>
        /// <param name="currentNode">Current position of the XML Node</param>
        internal void FromXml(XPathNavigator currentNode, bool moveToChild)
        {
            // True for top-level conditions, where the node is the Condition wrapper; nested
            // grouping children pass false because the node is already the operator element.
            if (moveToChild)
            {
                if (currentNode.Name == "Condition")
                {
                    // Read before descending, while currentNode still sits on the Condition
                    // element.
                    LoadConditionPropertiesFromXml(currentNode.Clone().Select("Properties/Property"));
                }

                // This moves the passed navigator itself; for
                // <Condition><Equals><Item/><Item/></Equals></Condition> it lands on Equals, which
                // becomes the operator.
                currentNode.MoveToFirstChild();
            }

            _operator = currentNode.Name;


            if (_groupingOperators.Contains(_operator))
            {
                // Each child element becomes a nested ConditionModel loaded with moveToChild
                // false, so for <And><Equals/><Or/></And> the child names Equals and Or become
                // their operators directly.
                _conditions = ConditionModel.FromCollectionXml(currentNode.Clone().SelectChildren(XPathNodeType.Element), false);
            }
            else
            {
                // Only direct Item children are read as operands; any other child element of a
                // comparison is ignored.
                _items = SourceModel.FromCollectionXml(currentNode.Select("Item"));
            }
        }

        /// <summary>
        /// Entry point for top-level Condition nodes, which must descend to reach their operator
        /// element.
        /// </summary>
        internal static List<ConditionModel> FromCollectionXml(XPathNodeIterator nodeIterator)
        {
            return FromCollectionXml(nodeIterator, true);
        }

        internal static List<ConditionModel> FromCollectionXml(XPathNodeIterator nodeIterator, bool moveToChild)
        {
            List<ConditionModel> result = new List<ConditionModel>();

            if (nodeIterator == null)
            {
                throw new ArgumentNullException("nodeIterator");
            }

            if (nodeIterator.Count > 0)
            {
                while (nodeIterator.MoveNext())
                {
                    ConditionModel iConditionModel = new ConditionModel();
                    iConditionModel.FromXml(nodeIterator.Current, moveToChild);
                    result.Add(iConditionModel);
                }
            }

            return result;
        }

        internal void LoadConditionPropertiesFromXml(XPathNodeIterator nodeIterator)
        {
            while (nodeIterator.MoveNext())
            {
                // Names must be unique within one Condition, because Dictionary.Add throws on a
                // repeated key.
                string key = nodeIterator.Current.GetAttribute("Name", string.Empty);

                SourceModel sourceModel = new SourceModel();
                // A property without a Value/Source element yields a null node, which
                // SourceModel.FromXml rejects with ArgumentNullException.
                sourceModel.FromXml(nodeIterator.Current.SelectSingleNode("Value/Source"));

                this.Properties.Add(key, sourceModel);
            }
        }

        #endregion
    }
}
