/*
 * Builds the data that dependent controls need for one returned SmartObject row, as a collection
 * of broker objects. ReturnDependencyResults walks the broker SmartObject's associations and loads
 * each associated SmartObject by GUID through SOIntegrator. It copies a filter value from
 * SmartObjectReturn into that SmartObject, then either runs a composite list at once or adds joins
 * to a shared JoinDetails. The collected joins are reordered and run as one list call, and each
 * returned row's joined properties are grouped into broker objects by joined SmartObject and
 * context. SOIntegrator and SOPropertyResolver default lazily to FormRuntime and FormsApiToXml,
 * and either can be replaced through its setter.
 */
using SourceCode.Forms.Runtime.Execution;
using SourceCode.Forms.Utilities;
using SourceCode.SmartObjects.Client;
using System;
using System.Linq;

namespace SourceCode.Forms.AppFramework
{
    internal class DependencyResult
    {
        private ISmartObjectIntegrator _soIntegrator;
        private ISmartObjectPropertyResolver _soPropertyResolver;

        internal SmartObject SmartObjectReturn { get; set; }
        internal BrokerSmartObject BrokerSmo { get; set; }
        internal string Metadata { get; set; }
        internal BrokerObjectCollection Results { get; set; }
        /// <summary>
        /// Row index given to every broker object built from joined results.
        /// </summary>
        internal int RowCounter { get; set; }
        /// <summary>
        /// Passed to FormRuntime.CanDependenciesBeExcluded to decide whether any dependency work is
        /// done at all.
        /// </summary>
        internal MethodType ExecutedMethodType { get; set; }

        /// <summary>
        /// Creates a FormRuntime on first read if nothing was assigned; assigning null makes the
        /// next read create a new one.
        /// </summary>
        internal ISmartObjectIntegrator SOIntegrator
        {
            get
            {
                if (_soIntegrator == null)
                {
                    _soIntegrator = new FormRuntime();
                }
                return _soIntegrator;
            }
            set
            {
                _soIntegrator = value;
            }
        }

        /// <summary>
        /// Creates a FormsApiToXml on first read if nothing was assigned; it supplies the field
        /// names and values in AddBrokerObjectField.
        /// </summary>
        internal ISmartObjectPropertyResolver SOPropertyResolver
        {
            get
            {
                if (_soPropertyResolver == null)
                {
                    _soPropertyResolver = new FormsApiToXml();
                }
                return _soPropertyResolver;
            }
            set
            {
                _soPropertyResolver = value;
            }
        }

        /// <summary>
        /// Returns an empty collection when dependencies can be excluded, when no join or composite
        /// result was produced, or when any exception is thrown (it is logged, not rethrown). A
        /// composite association replaces the results and ends the loop, but if joins were
        /// collected before it, the joined results then replace the composite ones.
        /// </summary>
        internal BrokerObjectCollection ReturnDependencyResults()
        {
            var results = new BrokerObjectCollection();

            try
            {
                var associations = BrokerSmo.Associations;
                if (FormRuntime.CanDependenciesBeExcluded(associations, ExecutedMethodType)) return results;

                var joinDetails = new JoinDetails();

                foreach (BrokerAssociation association in associations)
                {
                    // Associations whose AssociationSO is not a GUID, or whose SmartObject cannot
                    // be loaded, are skipped without logging.
                    if (Guid.TryParse(association.AssociationSO, out var associationSoGuid))
                    {
                        var associationSO = SOIntegrator.GetSmartObjectFromGuid(associationSoGuid);
                        if (associationSO == null) continue;
                        associationSO.MethodToExecute = association.AssociationMethod;
                        // Result names are later split on '_' and the second part is parsed as a
                        // GUID, so ContextType must not contain '_' and ContextID must be a GUID
                        // string.
                        associationSO.ResultName = association.ContextType + "_" + association.ContextID + "_" + associationSoGuid;
                        if (!string.IsNullOrEmpty(association.OriginalProperty))
                        {
                            //take the context smart objects property that is not being displayed and do the same filter on the displayed SO's input property
                            var soInputPropValue = SmartObjectReturn.Properties[association.OriginalProperty]?.Value;
                            // A missing or empty value leaves this association unfiltered and adds
                            // no display join, but the parent-control check below still runs.
                            if (!string.IsNullOrEmpty(soInputPropValue))
                            {
                                associationSO.Properties[association.ValueProperty].Value = soInputPropValue;

                                if (association.IsComposite)
                                {
                                    results = ExecuteCompositeDependencies(associationSO, association.AssociatedJoinProperty);
                                    break; //no need to keep looping through for composite
                                }

                                AddDisplayJoinDetails(joinDetails, association, associationSO);
                            }
                        }

                        // Runs for every loadable association, whether or not a filter value was
                        // applied above.
                        ApplyDependenciesForParentControl(associations, joinDetails, association, associationSO);
                    }
                }

                // Joins go through SOIntegrator.ReOrderJoins before execution;
                // ExecuteJoinedDependencies runs them in the returned order.
                if (joinDetails.Joins.Count > 0)
                {
                    joinDetails = SOIntegrator.ReOrderJoins(joinDetails);
                    results = ExecuteJoinedDependencies(joinDetails);
                }
            }
            catch (Exception ex)
            {
                Logging.Instance.WriteToLog(LoggingCategoryType.FormRuntime, "FormRuntime", "returnDependencyResults", $"Exception (Dependency results) :{ex.Message}", LogType.Exception);
            }

            return results;
        }

        /// <summary>
        /// Sets From to the association SmartObject even when DisplaySO is not a GUID or cannot be
        /// loaded. Reassigning joinDetails here changes only the local parameter, so the caller
        /// sees only the changes AddJoin makes to the instance passed in.
        /// </summary>
        private void AddDisplayJoinDetails(JoinDetails joinDetails, BrokerAssociation association, SmartObject associationSO)
        {
            joinDetails.From = associationSO;
            if (Guid.TryParse(association.DisplaySO, out var displaySoGuid))
            {
                var displaySO = SOIntegrator.GetSmartObjectFromGuid(displaySoGuid);
                if (displaySO == null) return;

                displaySO.ResultName = association.ContextType + "_" + association.ContextID + "_" + association.DisplaySO;
                joinDetails = SOIntegrator.AddJoin(joinDetails
                    , associationSO
                    , association.AssociationMethod
                    , association.AssociatedJoinProperty
                    , displaySO
                    , association.DisplayMethod
                    , association.DisplayJoinProperty
                    );
            }
        }

        /// <summary>
        /// Joins the association SmartObject (ChildJoinProperty) to the SmartObject of the
        /// association whose SourceControlID matches this ParentControlID (ParentJoinProperty). It
        /// adds nothing when no parent control is set, no match exists, or the parent's GUID cannot
        /// be parsed or loaded.
        /// </summary>
        private void ApplyDependenciesForParentControl(BrokerAssociationCollection associations, JoinDetails joinDetails, BrokerAssociation association, SmartObject associationSO)
        {
            //check if a forms parent control is set also see if the property input is present
            var parentControlID = association.ParentControlID; //this is the control id that holds the parent control
            if (string.IsNullOrEmpty(parentControlID)) return;

            //get the association
            var parentAssociation = associations.FirstOrDefault(ass => string.Equals(ass.SourceControlID, parentControlID, StringComparison.OrdinalIgnoreCase) && !String.Equals(ass.AssociationSO, SmartObjectReturn.Guid.ToString(), StringComparison.OrdinalIgnoreCase));
            if (null == parentAssociation || !Guid.TryParse(parentAssociation.AssociationSO, out var parentSoGuid)) return;

            var parentSO = SOIntegrator.GetSmartObjectFromGuid(parentSoGuid);
            if (parentSO == null) return;

            var parentSOProperty = association.ParentJoinProperty;
            var childSOProperty = association.ChildJoinProperty;
            var parentMethodToExecute = parentAssociation.AssociationMethod;
            var childMethodToExecute = association.AssociationMethod;

            parentSO.ResultName = $"{parentAssociation.ContextType}_{parentAssociation.ContextID}_{parentAssociation.AssociationSO}";
            joinDetails = SOIntegrator.AddJoin(joinDetails, associationSO, childMethodToExecute, childSOProperty, parentSO, parentMethodToExecute, parentSOProperty);
        }

        private BrokerObjectCollection ExecuteJoinedDependencies(JoinDetails joinDetails)
        {
            var results = new BrokerObjectCollection();

            if (joinDetails.Joins.Count <= 0) return results;

            var smoResults = SOIntegrator.SmoClientServer.ExecuteList(joinDetails, Metadata);
            if (smoResults.SmartObjectsList.Count <= 0) return results;

            // Grouping restarts for each row. A new broker object begins whenever the joined GUID,
            // context type or context ID differs from the previous non-empty property. For
            // example, the sequence SO1, SO1, SO2, SO1 yields three objects, because grouping only
            // compares neighbours.
            foreach (SmartObject returnSO in smoResults.SmartObjectsList)
            {
                //Create an object per contextID
                string currentJoinSOIdGuid = string.Empty;
                string currentContextType = string.Empty;
                string currentContextID = string.Empty;
                BrokerObject brokerObject = null;

                var joinedSmartPropertyCollection = returnSO.JoinedProperties;

                foreach (SmartProperty joinedProperty in joinedSmartPropertyCollection)
                {
                    // Empty values are skipped completely, so they neither add a field nor start a
                    // new group.
                    if (string.IsNullOrEmpty(joinedProperty.Value)) continue;

                    // Expects ResultName as ContextType_ContextID_...; a non-GUID second part
                    // makes Guid.Parse throw, which ReturnDependencyResults catches and logs.
                    var resultArray = joinedProperty.ResultName.Split('_');
                    var resultContext = resultArray[0];
                    var resultID = resultArray[1];
                    if (joinedProperty.JoinedSmartObjectGuid != currentJoinSOIdGuid || resultContext != currentContextType || resultID != currentContextID)
                    {
                        if (brokerObject != null)
                        {
                            results.Add(brokerObject);
                        }

                        currentContextType = resultContext;
                        currentContextID = resultID;
                        currentJoinSOIdGuid = joinedProperty.JoinedSmartObjectGuid;
                        brokerObject = FormsApiToXml.BuildBrokerObject(RowCounter, Guid.Parse(currentJoinSOIdGuid), joinedProperty.JoinedSmartObjectName, true, resultContext, Guid.Parse(resultID), Guid.Empty);
                    }

                    AddBrokerObjectField(brokerObject, joinedProperty);
                }

                if (brokerObject != null)
                {
                    results.Add(brokerObject);
                }
            }

            return results;
        }

        /// <summary>
        /// Does nothing when brokerObject is null; the field name and value come from
        /// SOPropertyResolver.
        /// </summary>
        internal void AddBrokerObjectField(BrokerObject brokerObject, SmartProperty property)
        {
            brokerObject?.Fields.Add(new BrokerField
            {
                Name = SOPropertyResolver.ReturnPropertyName(property),
                Type = "ObjectProperty",
                Value = SOPropertyResolver.ReturnPropertyValue(property, false)
            });
        }

        /// <summary>
        /// Runs the composite SmartObject's list method on its own and returns one single-field
        /// broker object for each row that has returnProperty. counter also advances on skipped
        /// rows, so indexes keep gaps. For example, if row 1 lacks the property, the objects get
        /// indexes 0 and 2.
        /// </summary>
        private BrokerObjectCollection ExecuteCompositeDependencies(SmartObject so, string returnProperty)
        {
            var results = new BrokerObjectCollection();
            int counter = 0;
            var smoResults = SOIntegrator.SmoClientServer.ExecuteList(so);
            if (smoResults.SmartObjectsList.Count <= 0) return results;

            foreach (SmartObject returnSO in smoResults.SmartObjectsList)
            {
                var soProperty = returnSO.Properties[returnProperty];
                if (soProperty != null)
                {
                    var resultArray = returnSO.ResultName.Split('_');
                    var brokerObject = FormsApiToXml.BuildBrokerObject(counter, returnSO.Guid, returnSO.Name, true, resultArray[0], Guid.Parse(resultArray[1]), Guid.Empty);
                    AddBrokerObjectField(brokerObject, soProperty);
                    results.Add(brokerObject);
                }
                counter++;
            }

            return results;
        }
    }
}
