/*
 * Applies the edits recorded in a designer XML document to a composite SmartObjectDefinition.
 * UpdateCompositeProperties runs in a fixed order: it drops properties the XML no longer keeps,
 * then moves edited properties in or out of the extending object according to their Smartbox flag,
 * renames the extending object, and finally writes the unique flag and service settings for every
 * Smartbox property. UpdateCompositeMethods updates edited methods, creates or refreshes added
 * ones, and can rebuild join details from a preserved method list. DeleteFromSO clears any
 * execution-block mapping that still points at a removed property name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using SourceCode.Data.SmartObjects.Authoring;
using SourceCode.Data.SmartObjectsClient;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.EnvironmentSettings.Exceptions;
using SourceCode.Forms.Management;
using SourceCode.Forms.Management.Designers;
using SourceCode.Forms.Management.Exceptions;
using SourceCode.Forms.Management.Logging;
using SourceCode.Forms.Management.UI;
using SourceCode.Framework.Serialization;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Management;
using System.Xml;
using System.Xml.XPath;
using Categories = SourceCode.SmartObjects.Authoring.Categories;
using Status = SourceCode.Data.SmartObjectsClient.Status;
using System.Data.SqlClient;
using SourceCode.Forms.SFDesigner.SOIntegration;
using SourceCode.SmartObjects.Client;
using Client = Microsoft.SqlServer.Server;
using System.Linq;
using SourceCode.Forms.Utilities;
using SourceCode.HostClientAPI;
using SourceCode.SmartObjects.Validation;
using static SourceCode.Forms.Utilities.XmlHelper;

namespace SourceCode.Forms.AppFramework
{
    public partial class SmartObjectDesigner : IDisposable
    {
        #region property handler

        /// <summary>
        /// Both the XmlDocument and the XPathNavigator are read from the same "SmartObject/Props"
        /// tree; the navigator drives the edited and non-deleted passes.
        /// </summary>
        private void UpdateCompositeProperties(XmlDocument xdoc, XPathNavigator xnav, SmartObjectDefinition soDef)
        {
            // go through all deleted nodes
            var added = xdoc.SelectNodes("SmartObject/Props/Prop[@status != 'added' and @status != 'deleted']");

            // Only Prop nodes whose status attribute is present and is neither 'added' nor
            // 'deleted' count as kept here.
            for (var i = 0; i < soDef.Properties.Count;)
            {
                // The index advances only when a property is kept, because Remove shifts later
                // items down. Example: with properties A, B and C, where the XML keeps A and C, A
                // is found and i becomes 1. B is then removed, C moves to index 1, and C is
                // checked on the next pass.
                var propName = soDef.Properties[i].Name;
                var found = false;

                for (var j = 0; j < added.Count; j++)
                {
                    if (added.Item(j).Attributes["name"].Value != propName) continue;
                    found = true;
                    break;
                }

                if (!found)
                {
                    // Mappings that name the property are cleared before the property leaves the
                    // collection, so execution blocks are not left referring to it.
                    DeleteFromSO(propName, soDef);

                    soDef.Properties.Remove(soDef.Properties[i]);

                    // A property that also lives on the extending object is removed there as well,
                    // keeping both collections in step.
                    if ((soDef.ExtendingObject != null) && (soDef.ExtendingObject.Properties.ContainsName(propName)))
                        soDef.ExtendingObject.Properties.Remove(soDef.ExtendingObject.Properties[propName]);
                }
                else
                {
                    i++;
                }
            }

            // properties...
            var xmlNodes = xnav.Select("SmartObject/Props/Prop[@status = 'edited']");
            foreach (XPathNavigator toNav in xmlNodes)
            {
                // The indexer assumes every edited Prop name already exists in soDef.Properties.
                var prop = soDef.Properties[toNav.GetAttribute("name", "")];
                SetPropertiesDetails(prop, toNav);

                // The Smartbox element is required. Only the text "true", ignoring case, sets
                // shouldDelete; any other text leaves it false.
                var shouldDelete = false;
                if (string.Compare(toNav.SelectSingleNode("Smartbox").InnerXml, "true",
                        StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    shouldDelete = true;
                }

                var hasService = false;
                if ((soDef.ExtendingObject != null) &&
                    (soDef.ExtendingObject.Properties.ContainsName(prop.Name)))
                {
                    hasService = true;
                }

                // If the extending object holds the property but the Smartbox flag is off, the
                // property is taken out of the smartbox methods and the extending object. If the
                // object lacks it and the flag is on, it is added. When both agree, nothing
                // changes.
                if (hasService && !shouldDelete)
                {
                    DeleteFromSmartBoxMethods(prop.Name, soDef);
                    soDef.ExtendingObject.Properties.Remove(soDef.ExtendingObject.Properties[prop.Name]);
                }
                else if (!hasService & shouldDelete)
                {
                    soDef.AddSmartObjectProperties(prop);
                }
            }

            // The name is reset only after all membership changes are done, and only when an
            // extending object exists.
            if (soDef.ExtendingObject != null)
                soDef.SetExtendObjectName();

            // This pass covers every Prop that is not deleted, edited or not, whose Smartbox text
            // is "true" and whose name is in the definition. It requires ExtendingObject to be
            // non-null and to contain that property name.
            var xmlNodes2 = xnav.Select("SmartObject/Props/Prop[@status != 'deleted']");
            foreach (XPathNavigator toNav in xmlNodes2)
            {
                if (string.Compare(toNav.SelectSingleNode("Smartbox").InnerXml, "true",
                        StringComparison.InvariantCultureIgnoreCase) == 0 && soDef.Properties.Contains(
                        toNav.GetAttribute("name", "")))
                {
                    var prop = soDef.Properties[toNav.GetAttribute("name", "")];
                    // "unique" is written as "true" only for Unique text equal to "true" ignoring
                    // case. Anything else, including an empty element, writes "false".
                    if (string.Compare(toNav.SelectSingleNode("Unique").InnerXml, "true",
                            StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        soDef.ExtendingObject.Properties[prop.Name].Metadata.AddServiceElement(
                            "unique", "true");
                    }
                    else
                    {
                        soDef.ExtendingObject.Properties[prop.Name].Metadata.AddServiceElement(
                            "unique", "false");
                    }

                    SetSmartBoxServiceProperties(toNav, soDef.ExtendingObject.Properties[prop.Name]);
                }
            }

        }


        /// <summary>
        /// Passing null for the preserved list means every edited method gets its model updated,
        /// and added methods never reuse preserved data.
        /// </summary>
        private void UpdateCompositeMethods(XmlDocument xdoc, XPathNavigator xnav, SmartObjectDefinition soDef)
        {
            UpdateCompositeMethods(xdoc, xnav, soDef, null);
        }

        private void UpdateCompositeMethods(
            XmlDocument xdoc,
            XPathNavigator xnav,
            SmartObjectDefinition soDef,
            List<SmartMethodDefinition> preservedMethods)
        {
            //xnav gets all the Methods whose status is edited
            var nodes = xnav.Select("SmartObject/Methods/Method[@status = 'edited']");

            foreach (XPathNavigator nav in nodes)
            {
                var svcLinks = nav.SelectSingleNode("SvcLinks[@status = 'edited']");
                var method = soDef.Methods[nav.GetAttribute("name", "")];
                // The model is updated unless a preserved list was supplied and the method's
                // SvcLinks element is not marked edited. Example: with a preserved list and no
                // edited SvcLinks, updateMethodModel is false.
                var updateMethodModel = preservedMethods == null || svcLinks != null;
                // The matching node in xdoc is found by name, with the name passed through
                // XPathParameterEncode before it is placed in the predicate.
                SetMethodDetails(method, nav, xdoc.SelectSingleNode(
                    "SmartObject/Methods/Method[@name = " + XPathParameterEncode(method.Name) + "]"), updateMethodModel);
            }

            // new methods
            var xmlNodes = xnav.Select("SmartObject/Methods/Method[@status = 'added']");
            foreach (XPathNavigator toNav in xmlNodes)
            {
                var methodName = toNav.GetAttribute("name", "");
                SmartMethodDefinition newMethod;

                // Added methods that are not yet in the definition are created and built from the
                // XML. Methods already present are only refreshed in the else branch.
                if (!soDef.Methods.ContainsName(methodName))
                {
                    // service method doesn't exist, create a new one
                    newMethod = new SmartMethodDefinition();
                    soDef.Methods.Add(newMethod);
                    newMethod.Name = methodName;

                    if (preservedMethods != null)
                    {
                        // if there is a preserved method that has the same name
                        // as a new method and it has the same type and it has Join Details
                        // load all the info from the preserved method, and ignore all the changes
                        // except the join details

                        var methodType = MethodDefinitionType.List;
                        // The List value only supplies the enum type. The Type text is trimmed and
                        // parsed case-insensitively, and Enum.Parse throws if it names no member.
                        methodType = (MethodDefinitionType)Enum.Parse(methodType.GetType(),
                            toNav.SelectSingleNode("Type").Value.Trim(), true);
                        // The first preserved method with an ordinal-equal name, the same type and
                        // non-null JoinDetails is chosen.
                        var preservedMethod =
                            preservedMethods.FirstOrDefault(
                                x => x.Name.Equals(newMethod.Name) && x.Type == methodType && x.JoinDetails != null);

                        var svcLinks = toNav.SelectSingleNode("SvcLinks[@status = 'edited']");

                        // Preserved data is used only when a match exists and the service links
                        // were not edited. Otherwise the method is built entirely from the XML.
                        if (preservedMethod != null && svcLinks == null)
                        {
                            SetMethodDetails(newMethod, toNav,
                                xdoc.SelectSingleNode("SmartObject/Methods/Method[@name = " + XPathParameterEncode(newMethod.Name) + "]"),
                                preservedMethod);
                        }
                        else
                        {
                            SetMethodDetails(newMethod, toNav,
                                xdoc.SelectSingleNode("SmartObject/Methods/Method[@name = " + XPathParameterEncode(newMethod.Name) + "]"));
                        }
                    }
                    else
                    {
                        // otherwise, just set all the method details
                        SetMethodDetails(newMethod, toNav,
                            xdoc.SelectSingleNode("SmartObject/Methods/Method[@name = " + XPathParameterEncode(newMethod.Name) + "]"));
                    }
                }
                else
                {
                    // service method exists, just update
                    newMethod = soDef.Methods[methodName];
                    // An existing method keeps its other details; only its parameters, service
                    // method mapping and service joins are refreshed from the XML.
                    DoParameters(newMethod, toNav.SelectSingleNode("Params"),
                        xdoc.SelectSingleNode("SmartObject/Methods/Method[@name=" + XPathParameterEncode(methodName) + "]/Params"));

                    MapServiceMethod(newMethod, toNav);
                    DoServiceJoins(newMethod, toNav);
                }
            }

            // The DefaultListMethod element must be present, since SelectSingleNode returns null
            // when it is missing. An empty value skips the default.
            if (!string.IsNullOrEmpty(xnav.SelectSingleNode("SmartObject/DefaultListMethod").InnerXml))
            {
                var list = xnav.SelectSingleNode("SmartObject/DefaultListMethod").InnerXml;
                // The default list method is set only when the name matches a method in the
                // definition; otherwise the current default is left as it was.
                if (soDef.Methods.Contains(list))
                {
                    soDef.Default.AddDefaultMethod(DefaultMethodType.List, soDef.Methods[list]);
                }
            }
        }

        /// <summary>
        /// Takes a <paramref name="method"/> which has Join Details,
        /// tries to preserve these data with the update method
        /// </summary>
        /// <param name="method">Update method that has the Join Details</param>
        /// <param name="preservedMethod">Preserved method with Join Details that can also contain updated correspodent elements</param>
        /// <remarks>The method in the <paramref name="method"/> must have the same Name, the same type and both must have
        /// Join Details else nothing is preserved </remarks>
        private void PreserveJoinDetails(SmartMethodDefinition method, SmartMethodDefinition preservedMethod)
        {
            // Any failed guard returns without touching the method. Names are compared
            // case-insensitively here, unlike the ordinal match used when choosing the preserved
            // method.
            if (preservedMethod == null || method == null ||
                !method.Name.Equals(preservedMethod.Name, StringComparison.InvariantCultureIgnoreCase) ||
                method.JoinDetails == null ||
                preservedMethod?.JoinDetails?.ServiceJoins == null)
                return;

            // Preserved joins are appended to the method's existing ServiceJoins rather than
            // replacing them.
            var joinDetails = method.JoinDetails;
            foreach (ServiceJoin preservedMethodJoin in preservedMethod.JoinDetails.ServiceJoins)
            {
                // From is copied only inside the loop. With an empty preserved ServiceJoins list,
                // the method's From stays unchanged.
                if (preservedMethod.JoinDetails.From != null)
                    joinDetails.From = preservedMethod.JoinDetails.From;
                // A new ServiceJoin is built, so the method holds its own join objects rather than
                // the preserved method's instances.
                var serviceJoin = new ServiceJoin
                {
                    From = preservedMethodJoin.From,
                    To = preservedMethodJoin.To,
                    FromResultName = preservedMethodJoin.FromResultName,
                    ToResultName = preservedMethodJoin.ToResultName,
                    JoinScope = preservedMethodJoin.JoinScope,
                    JoinType = preservedMethodJoin.JoinType
                };
                // Each condition is re-added through AddCondition in (Name, To, From) order.
                foreach (ServiceJoinCondition current in preservedMethodJoin.Conditions)
                    serviceJoin.AddCondition(current.Name, current.To, current.From);
                joinDetails.ServiceJoins.Add(serviceJoin);
            }
        }

        #endregion

        /// <summary>
        /// Each execution block must have at least one service object, and that object must have at
        /// least one method. Only the first service object and its first method are examined.
        /// </summary>
        private void DeleteFromSO(string propertyName, SmartObjectDefinition soDef)
        {
            foreach (SmartMethodDefinition method in soDef.Methods)
            {
                foreach (ExecutionBlock executionBlock in method.ExecutionBlocks)
                {
                    // Properties are walked from last to first, and each one is checked for a
                    // mapping that names the property.
                    for (var i = executionBlock.ServiceInstance.ServiceObjects[0].Properties.Count - 1; i >= 0; i--)
                    {
                        // A direct mapping is cleared only when it is a SmartObject mapping whose
                        // name equals propertyName. The block's own record of that property
                        // mapping is then cleared too.
                        if (executionBlock.ServiceInstance.ServiceObjects[0].Properties[i].Map != null &&
                            executionBlock.ServiceInstance.ServiceObjects[0].Properties[i].Map.Name != null &&
                            executionBlock.ServiceInstance.ServiceObjects[0].Properties[i].Map.MappingType ==
                            PropertyMappingType.SmartObject &&
                            propertyName ==
                            executionBlock.ServiceInstance.ServiceObjects[0].Properties[i].Map.Name)
                        {
                            executionBlock.ServiceInstance.ServiceObjects[0].Properties[i].ClearMapping();
                            executionBlock.ClearPropertyMapping(propertyName);
                        }
                        else if (executionBlock.ServiceInstance.ServiceObjects[0].Properties[i].Map != null &&
                                 executionBlock.ServiceInstance.ServiceObjects[0].Properties[i].Map.XmlServiceObjectProperty != null)
                        {
                            for (
                                var j = 0;
                                j < executionBlock.ServiceInstance.ServiceObjects[0].Properties[i].Map.XmlServiceObjectProperty.Mappings.Count;
                                j++
                                )
                            {
                                if (executionBlock.ServiceInstance.ServiceObjects[0].Properties[i].Map.XmlServiceObjectProperty.Mappings[j].MappingType ==
                                    PropertyMappingType.SmartObject &&
                                    executionBlock.ServiceInstance.ServiceObjects[0]
                                        .Properties[i].Map.XmlServiceObjectProperty
                                        .Mappings[j].Name == propertyName)
                                {
                                    executionBlock.ServiceInstance.ServiceObjects[0]
                                        .Properties[i].Map.XmlServiceObjectProperty
                                        .ClearMapping(propertyName);
                                    // Once a nested match is found, ClearMapping is given the name
                                    // and the scan of that XML property stops.
                                    break;
                                }
                            }
                        }
                    }

                    // Parameters of the first service method get the same check as the properties
                    // above, but they have no nested XML mapping case.
                    for (var i = executionBlock.ServiceInstance.ServiceObjects[0].Methods[0].Parameters.Count - 1;
                         i >= 0;
                         i--)
                    {
                        if (executionBlock.ServiceInstance.ServiceObjects[0].Methods[0].Parameters[i].Map != null &&
                            executionBlock.ServiceInstance.ServiceObjects[0].Methods[0].Parameters[i].Map.Name != null &&
                            executionBlock.ServiceInstance.ServiceObjects[0].Methods[0].Parameters[i].Map.MappingType ==
                            PropertyMappingType.SmartObject &&
                            propertyName ==
                            executionBlock.ServiceInstance.ServiceObjects[0].Methods[0].Parameters[i].Map.Name)
                        {
                            executionBlock.ServiceInstance.ServiceObjects[0].Methods[0].Parameters[i].ClearMapping();
                            executionBlock.ClearParameterMapping(propertyName);
                        }
                    }
                }
            }
        }
    }
}
