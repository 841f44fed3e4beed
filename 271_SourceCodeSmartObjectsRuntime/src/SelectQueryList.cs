/*
 * Gathers the SelectQuery objects that register themselves with it and turns their entries into
 * smart object definitions to execute. GetSmartObjects collects the distinct entries and their
 * smart object names across all queries, then asks the parser for the matching DirectSmartObject
 * definitions. It attaches a clone to each entry, settles which list method that entry will
 * execute and copies literal property values into input properties. It then returns the configured
 * objects in entry order.
 */
using System;
using System.Collections.Generic;
using SourceCode.Logging;
using SourceCode.SmartObjects.ServiceBroker;
using SourceCode.SmartObjects.ServiceBrokerStore.Model;

namespace SourceCode.SmartObjects.Runtime
{
    internal class SelectQueryList
    {
        #region SelectQueryList

        public SelectQueryList(SelectParserSQL selectParserSQL)
        {
            _selectParserSQL = selectParserSQL;
            _selectQueries = new List<SelectQuery>();
        }

        #endregion

        #region Fields

        private SelectParserSQL _selectParserSQL;
        private List<SelectQuery> _selectQueries;

        #endregion

        #region Methods

        /// <summary>
        /// Entry i is paired with definition i by position, so the parser's result must line up
        /// one-to-one with the distinct entries; autoAlias is passed on to SetSmartObject.
        /// </summary>
        public SourceCode.SmartObjects.ServiceBrokerStore.Model.DirectSmartObject[] GetSmartObjects(bool autoAlias)
        {
            List<ExtractSmartObject> extractSmartObjects = GetExtractSmartObjects();
            string[] smartObjectNames = GetSmartObjectNames();

            List<SourceCode.SmartObjects.ServiceBrokerStore.Model.DirectSmartObject> directSmartObjects = _selectParserSQL.GetDirectSmartObjects(smartObjectNames);
            List<SourceCode.SmartObjects.ServiceBrokerStore.Model.DirectSmartObject> directSmartObjectQuery = new List<SourceCode.SmartObjects.ServiceBrokerStore.Model.DirectSmartObject>();

            for (int i = 0; i < extractSmartObjects.Count; i++)
            {
                ExtractSmartObject extractSmartObject = extractSmartObjects[i];
                SourceCode.SmartObjects.ServiceBrokerStore.Model.DirectSmartObject directSmartObject = directSmartObjects[i];

                extractSmartObject.SetSmartObject((SourceCode.SmartObjects.ServiceBrokerStore.Model.DirectSmartObject)directSmartObject.Clone(), autoAlias);
                extractSmartObject.SmartObject.ResultName = extractSmartObject.ResultName;

                // When no method is named, the default list method is used, or the only list
                // method when there is no default. A named default that is missing from
                // ListMethods also falls back to the only method, and otherwise throws. For
                // example, with one method GetAll and no default, GetAll runs.
                if (String.IsNullOrEmpty(extractSmartObject.MethodName))
                {
                    string listMethod = extractSmartObject.SmartObject.DefaultListMethod;
                    if (string.IsNullOrEmpty(listMethod) && extractSmartObject.SmartObject.ListMethods.Count == 1)
                        listMethod = extractSmartObject.SmartObject.ListMethods[0].Name;

                    if (string.IsNullOrEmpty(listMethod))
                        throw new Exception(string.Format("No list methods on smartobject '{0}'", extractSmartObject.SmartObject.Name));

                    if (extractSmartObject.SmartObject.ListMethods[listMethod] == null)
                        if (extractSmartObject.SmartObject.ListMethods.Count == 1)
                            listMethod = extractSmartObject.SmartObject.ListMethods[0].Name;
                        else
                            throw new Exception(string.Format("SmartObject [{0}] does not contain default list method [{1}]", extractSmartObject.SmartObject.Name, listMethod));

                    extractSmartObject.SmartObject.MethodToExecute = listMethod;
                }
                else
                {
                    // A named method is matched ignoring case and stored with the definition's own
                    // spelling, so getall becomes GetAll; no match throws.
                    bool hasFound = false;
                    foreach (SourceCode.SmartObjects.ServiceBrokerStore.Model.DirectListMethod listMethod in extractSmartObject.SmartObject.ListMethods)
                    {
                        if (string.Compare(listMethod.Name, extractSmartObject.MethodName, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            extractSmartObject.SmartObject.MethodToExecute = listMethod.Name;
                            hasFound = true;
                            break;
                        }
                    }
                    if (!hasFound)
                        throw new Exception(string.Format("SmartObject [{0}] does not contain a list method [{1}]", extractSmartObject.SmartObject.Name, extractSmartObject.MethodName));
                }

                // Each pass over an entry runs this over every entry of every query, setting each
                // input property whose name matches a non-empty PropertyValue, ignoring case; a
                // later matching value overwrites an earlier one.
                foreach (SelectQuery selectQuery in _selectQueries)
                {
                    foreach (ExtractSmartObject extractSO in selectQuery.ExtractSmartObjects)
                    {
                        // ToArray walks a snapshot of the property list.
                        foreach (ExtractProperty extractProperty in extractSO.ExtractProperties.ToArray())
                        {
                            if (!String.IsNullOrEmpty(extractProperty.PropertyValue))
                            {
                                foreach (SourceCode.SmartObjects.ServiceBrokerStore.Model.DirectSmartProperty soInputProperty in extractSO.SmartObject.ExecuteMethodInputProperties)
                                {
                                    if (string.Compare(extractProperty.PropertyName, soInputProperty.Name, StringComparison.OrdinalIgnoreCase) == 0)
                                    {
                                        soInputProperty.Value = extractProperty.PropertyValue;
                                    }
                                }
                            }
                        }
                    }
                }

                directSmartObjectQuery.Add(extractSmartObject.SmartObject);
            }
            return directSmartObjectQuery.ToArray();
        }

        #endregion

        /// <summary>
        /// SelectQuery's constructor calls this for itself; there is no duplicate check.
        /// </summary>
        internal void Add(SelectQuery selectQuery)
        {
            _selectQueries.Add(selectQuery);
        }

        /// <summary>
        /// Returns the distinct entries across all queries in order of first appearance, using
        /// List.Contains to drop repeats.
        /// </summary>
        internal List<ExtractSmartObject> GetExtractSmartObjects()
        {
            List<ExtractSmartObject> extractSmartObjects = new List<ExtractSmartObject>();
            foreach (SelectQuery selectQuery in _selectQueries)
            {
                foreach (ExtractSmartObject extractSmartObject in selectQuery.ExtractSmartObjects)
                {
                    if (extractSmartObjects.Contains(extractSmartObject))
                        continue;

                    extractSmartObjects.Add(extractSmartObject);
                }
            }
            return extractSmartObjects;
        }

        /// <summary>
        /// Joins the names from every query in query order; repeats stay, and entries without a
        /// name are left out by SmartObjectNames.
        /// </summary>
        internal string[] GetSmartObjectNames()
        {
            List<string> smartObjectNames = new List<string>();
            foreach (SelectQuery selectQuery in _selectQueries)
            {
                smartObjectNames.AddRange(selectQuery.ExtractSmartObjects.SmartObjectNames);
            }
            return smartObjectNames.ToArray();
        }
    }
}
