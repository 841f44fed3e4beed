/*
 * Turns designer external reference definitions (smart object fields, environment fields and smart
 * forms) into a list of process dependencies on deploy, and rebuilds those definitions from stored
 * dependencies on load. On deploy, Deploy picks a path from the definition's runtime type and
 * fetches live smart object metadata from a service. It builds field parts with their inputs and
 * returns and records matching view items in ShapesView, keyed by each definition's internalId.
 * Each dependency is named by the MD5 hex of a lower-cased key, which lets duplicates be dropped.
 * On load, Load reads each dependency's Property, finds the view item saved for that part to
 * recover internal ids, descriptions and isDynamic, and merges the rebuilt definition into
 * DefaultProcessHandler.ExternalReferenceDefinitions. Both directions rely on the view items
 * written during deploy, and the Guid of each Input and Return is the key that ties a stored part
 * to its view item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;
using SourceCode.Designer.Client;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.Forms.FieldParts;
using SourceCode.WebDesigner.Deployment.K2Process.SmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ExternalReferenceDefinitions;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
using SourceCode.WebDesigner.ServerProvider;
using En = SourceCode.Workflow.Design.EnvironmentSettings;
using Model = SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;

namespace SourceCode.WebDesigner.Deployment.K2Process.Processes
{
    /// <summary>
    /// HandlerBase for the ExternalReferences Schema
    /// </summary>
    public class ExternalReferenceDefinitionHandler : HandlerBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ExternalReferenceDefinitionHandler()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="controller">A component controller.</param>
        public ExternalReferenceDefinitionHandler(ComponentController controller)
            : base(controller)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="controller">A component controller.</param>
        /// <param name="shapesView">A view of shapes to be deployed.</param>
        /// <param name="processView">A view of the Process being deployed.</param>
        public ExternalReferenceDefinitionHandler(ComponentController controller, ShapesView shapesView, ProcessView processView)
            : base(controller, shapesView, processView)
        {
        }

        /// <summary>
        /// Deploy a K2.net 2003 Process Artifact.
        /// </summary>
        /// <typeparam name="T">The type to convert the Artifact to.</typeparam>
        /// <param name="modelObject">A new .net 4.0 Process Artifact.</param>
        /// <returns>A K2.net 2003 Process Artifact.</returns>
        public override T Deploy<T>(object modelObject)
        {
            // An object that is not an external reference definition becomes null here, and the
            // inner Deploy rejects null with ArgumentNullException. The inner Deploy returns a
            // List<ProcessDependency>, so T must be a type that list can be cast to.
            return (T)Deploy(Controller, modelObject as Model.ExternalReferenceDefinition);
        }

        /// <summary>
        /// Flags the external reference definition to have a process dependency to it automatically by a method field or property field.
        /// </summary>
        /// <param name="externalRefPointer">An external reference definition.</param>
        /// <exception cref="ArgumentNullException">Thrown when a required parameter is null.</exception>
        public static void FlagExternalReferenceDefinition(Model.ExternalReferenceDefinition externalRefPointer)
        {
            // Flags the definition itself, then walks up its parents so that the owning smart
            // object field is flagged too. DeploySmartObjectFieldPartProcessDependency skips a
            // smart object field that is neither referenced nor dynamic, so if the parent were not
            // flagged, its dependencies would be left out.
            if (externalRefPointer == null)
            {
                throw new ArgumentNullException("externalRefPointer");
            }

            externalRefPointer.hasReference = true;

            var methodField = externalRefPointer as SmartObjectMethodField;
            if (methodField != null)
            {
                // A method field hangs directly under its smart object field. If the parent has
                // another type, only the method field stays flagged.
                var smartObjectField = methodField.parent as SmartObjectField;

                if (smartObjectField != null)
                {
                    smartObjectField.hasReference = true;
                    // Returns early so the property-field branch below is not tried for an object
                    // that has already been handled as a method field.
                    return;
                }
            }

            // A property field sits two levels below the smart object field: property, then
            // method, then smart object. If either parent has another type, only the property
            // itself stays flagged.
            var propertyField = externalRefPointer as SmartObjectPropertyField;
            if (propertyField != null)
            {
                var methodFieldProperty = propertyField.parent as SmartObjectMethodField;

                if (methodFieldProperty != null)
                {
                    var smartObjectFieldProperty = methodFieldProperty.parent as SmartObjectField;

                    if (smartObjectFieldProperty != null)
                    {
                        smartObjectFieldProperty.hasReference = true;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the smart object details.
        /// </summary>
        /// <param name="smartObjectSystemName">Name of the smart object system.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">An exception is thrown if this parameter is null</exception>
        internal JObject GetSmartObjectDetails(string smartObjectSystemName)
        {
            // Rejects whitespace-only names as well as null, although the exception type is still
            // ArgumentNullException.
            if (string.IsNullOrWhiteSpace(smartObjectSystemName))
            {
                throw new ArgumentNullException("smartObjectSystemName");
            }

            // The server client is resolved from the controller's service provider on every call
            // and is not cached on the handler.
            var smartObjectServer = (ISmartObjectClientServerClient)Controller.ServiceProvider.GetService(typeof(ISmartObjectClientServerClient));
            // The server answers with a JSON string, parsed here into a JObject.
            // DeploySmartObjectFieldPartProcessDependency treats a null result as a smart object
            // that cannot be found and adds no dependencies for it.
            JObject smartObjectDetails = BeltaTiaManagementClient.ParseJSON(smartObjectServer.GetSmartObjectDetails(smartObjectSystemName));
            return smartObjectDetails;
        }

        /// <summary>
        /// Gets the smart object method details.
        /// </summary>
        /// <param name="smartObjectSystemName">Name of the smart object system.</param>
        /// <param name="methodSystemName">Name of the method system.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">
        /// An exception is thrown if this parameter is null
        /// </exception>
        internal JObject GetSmartObjectMethodDetails(string smartObjectSystemName, string methodSystemName)
        {
            // Uses the same lookup pattern as GetSmartObjectDetails, but for one method of one
            // smart object. The server can report a failure inside the returned JSON as an
            // exceptionMessage property instead of throwing, and
            // CreateSmartObjectFieldPartProcessDependency checks for that property.
            if (string.IsNullOrWhiteSpace(smartObjectSystemName))
            {
                throw new ArgumentNullException("smartObjectSystemName");
            }

            if (string.IsNullOrWhiteSpace(methodSystemName))
            {
                throw new ArgumentNullException("methodSystemName");
            }


            var smartObjectServer = (ISmartObjectClientServerClient)Controller.ServiceProvider.GetService(typeof(ISmartObjectClientServerClient));
            JObject arMethodDetails = BeltaTiaManagementClient.ParseJSON(smartObjectServer.GetSmartObjectMethodDetails(smartObjectSystemName, methodSystemName));

            return arMethodDetails;
        }

        /// <summary>
        /// Creates the artifact library field part process dependency.
        /// </summary>
        /// <param name="environmentFieldName">Name of the environment field.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">
        /// An exception is thrown if this parameter is null
        /// </exception>
        internal ProcessDependency CreateArtifactLibaryFieldPartProcessDependency(string environmentFieldName)
        {
            // Returns null when no default environment field part has this name.
            // AddProcessDependency ignores a null result, so an unknown field name adds nothing
            // and raises no error.
            if (string.IsNullOrWhiteSpace(environmentFieldName))
            {
                throw new ArgumentNullException("environmentFieldName");
            }

            ProcessDependency result = null;
            ArtifactLibraryFieldPart environmentFieldPart = EnvironmentFieldHandler.GetDefaultEnvironmentFieldPartByName(Controller, environmentFieldName);

            if (environmentFieldPart != null)
            {
                // The name is lower-cased before hashing, so field names that differ only in case
                // produce the same dependency name, and AddProcessDependency keeps only the first
                // of them.
                result = new ProcessDependency(GetMd5Hash(environmentFieldName.ToLower()), environmentFieldPart);
            }

            return result;
        }

        /// <summary>
        /// Creates a process dependency for a smart form part.
        /// </summary>
        /// <param name="smartFormExternalReference">A smart form exernal reference.</param>
        /// <returns>A process dependency.</returns>
        /// <exception cref="ArgumentNullException">
        /// An exception is thrown if the 
        /// smart form external reference is null.
        /// </exception>
        internal ProcessDependency CreateSmartFormPartProcessDependency(SmartForm smartFormExternalReference)
        {
            // When ShapesView is null this returns null without building a form part. A handler
            // built without a shapes view therefore never emits smart form dependencies.
            if (smartFormExternalReference == null)
            {
                throw new ArgumentNullException("smartFormExternalReference");
            }

            ProcessDependency result = null;

            if (ShapesView != null)
            {
                // A temporary SmartFormFieldHandler, sharing this handler's controller and shapes
                // view, builds the form part from the smart form reference.
                var smartFormFieldHandler = new SmartFormFieldHandler(Controller, ShapesView, null);
                var formPart = smartFormFieldHandler.CreateFormPart(smartFormExternalReference);

                if (formPart != null)
                {
                    // The dependency name hashes the lower-cased name of the built form part, not
                    // any field of the incoming smart form reference.
                    result = new ProcessDependency(GetMd5Hash(formPart.Name.ToLower()), formPart);
                }

                if (result != null)
                {
                    // Records a view item keyed by the built form part and tagged with the
                    // reference's internalId. CreateSmartFormExternalReferenceDefinition looks up
                    // this item by the same part on load to restore internalId.
                    ShapesView.AddShapeViewItem<ShapeSmartFormExternalReferenceItem>("ExternalReferenceDefinition", result.Property, smartFormExternalReference.internalId);
                }
            }

            return result;
        }

        /// <summary>
        /// Creates the smart object field part process dependency.
        /// </summary>
        /// <param name="smartObjectDetails">The smart object details.</param>
        /// <param name="methodField">The method field.</param>
        /// <param name="smartObjectExternalReferenceDefinition">The smart object external reference definition.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">
        /// An exception is thrown if any of the following parameters are null
        /// </exception>
        internal ProcessDependency CreateSmartObjectFieldPartProcessDependency(JObject smartObjectDetails, SmartObjectMethodField methodField, SmartObjectField smartObjectExternalReferenceDefinition)
        {
            // smartObjectDetails may be null when the smart object field has no system name. The
            // part is then built with an empty name and display name and Guid.Empty, and its
            // method type and display name come from the method field instead of the server.
            if (methodField == null)
            {
                throw new ArgumentNullException("methodField");
            }

            if (string.IsNullOrWhiteSpace(methodField.systemName))
            {
                throw new ArgumentNullException("systemName");
            }

            if (smartObjectExternalReferenceDefinition == null)
            {
                throw new ArgumentNullException("smartObjectExternalReferenceDefinition");
            }

            // Reads the Name value dynamically from the details JSON. When there are no details,
            // the empty name also skips the method lookup below.
            string smartObjectName = smartObjectDetails == null ? string.Empty : (string)((dynamic)smartObjectDetails).Name.Value;
            JObject arMethodDetails = null;

            if (!string.IsNullOrEmpty(smartObjectName))
            {
                arMethodDetails = GetSmartObjectMethodDetails(smartObjectName, methodField.systemName);
                dynamic methodDetails = arMethodDetails;
                // A non-empty exceptionMessage in the method details is rethrown as an exception.
                // It propagates out of Deploy, so one failing method aborts the whole definition.
                if (arMethodDetails != null && methodDetails.exceptionMessage != null && !string.IsNullOrEmpty(methodDetails.exceptionMessage.Value))
                {
                    throw new System.Exception(methodDetails.exceptionMessage.Value);
                }
            }

            // When the server answered, its method type and display name take precedence over the
            // designer's values. Guid.Parse throws if the details carry no valid Guid string.
            // Server is always the default environment field of the smart object field type.
            var result = new SmartObjectFieldPart
            {
                Name = new K2Field(new ValueTypePart(smartObjectName)),
                SmartObjectGuid = smartObjectDetails == null ? Guid.Empty : Guid.Parse(((dynamic)smartObjectDetails).Guid.Value),
                DisplayName = new K2Field(new ValueTypePart(smartObjectDetails == null ? string.Empty : ((dynamic)smartObjectDetails).DisplayName.Value)),
                Server = EnvironmentFieldHandler.GetDefaultEnvironmentFieldByTypeAsK2Field(Controller, typeof(En.SmartObjectField)),
                MethodName = new K2Field(new ValueTypePart(methodField.systemName)),
                MethodType = new K2Field(new ValueTypePart(arMethodDetails == null ? methodField.type : ((dynamic)arMethodDetails).Type.Value)),
                MethodDisplayName = new K2Field(new ValueTypePart(arMethodDetails == null ? methodField.displayName : ((dynamic)arMethodDetails).DisplayName.Value))
            };

            // Inputs and returns are only added inside this block, together with their view items.
            // Without a ShapesView, or when AddShapeViewItem returns null, the part is deployed
            // with no inputs or returns.
            if (ShapesView != null)
            {
                // The view item is keyed by the new part, which is how
                // CreateSmartObjectFieldExternalReferenceDefinition finds it again on load. It
                // also stores isDynamic, because the part itself does not carry that flag.
                ShapeSmartObjectExternalReferenceItem viewItem = ShapesView.AddShapeViewItem<ShapeSmartObjectExternalReferenceItem>("ExternalReferenceDefinition", result, smartObjectExternalReferenceDefinition.internalId);

                if (viewItem != null)
                {
                    viewItem.Method.InternalId = methodField.internalId;
                    viewItem.Method.Description = methodField.description;
                    viewItem.isDynamic = smartObjectExternalReferenceDefinition.isDynamic;

                    // Parameters are added before inputs, and both go into the same Inputs
                    // dictionary keyed by system name. An input that shares a parameter's system
                    // name is therefore skipped and stays a parameter.
                    foreach (SmartObjectPropertyField parameter in methodField.parameters)
                    {
                        if (!result.Properties.Inputs.ContainsKey(parameter.systemName))
                        {
                            // IsParameter = true is what sends this entry back to the method's
                            // parameters list, and its view item lookup to the Parameters
                            // collection, when
                            // CreateSmartObjectMethodFieldExternalReferenceDefinition rebuilds the
                            // method.
                            var parameterInput = new Input(parameter.systemName, new K2Field[0])
                            {
                                IsParameter = true,
                                Type = parameter.type,
                                DisplayName = parameter.displayName,
                                IsRequired = parameter.isRequired
                            };
                            result.Properties.Inputs.Add(parameter.systemName, parameterInput);

                            // The view item's Name is the Input's Guid as a string. On load this
                            // string is the only link between the stored Input and its internalId
                            // and description.
                            var parameterViewItem = new ShapeSmartObjectPropertyFieldExternalReferenceItem
                            {
                                InternalId = parameter.internalId,
                                Name = parameterInput.Guid.ToString(),
                                Description = parameter.description
                            };
                            viewItem.Method.Parameters.Add(parameterViewItem);
                        }
                    }

                    foreach (SmartObjectPropertyField input in methodField.inputs)
                    {
                        if (!result.Properties.Inputs.ContainsKey(input.systemName))
                        {
                            // For a duplicate system name the first occurrence is kept, and later
                            // duplicates get neither an Input nor a view item.
                            var packageInput = new Input(input.systemName, new K2Field[0])
                            {
                                IsParameter = false,
                                Type = input.type,
                                DisplayName = input.displayName,
                                IsRequired = input.isRequired
                            };
                            result.Properties.Inputs.Add(input.systemName, packageInput);

                            var inputViewItem = new ShapeSmartObjectPropertyFieldExternalReferenceItem
                            {
                                InternalId = input.internalId,
                                Name = packageInput.Guid.ToString(),
                                Description = input.description
                            };
                            viewItem.Method.Inputs.Add(inputViewItem);
                        }
                    }

                    // Returns go into a separate dictionary, so a return may share a system name
                    // with an input or parameter without being dropped.
                    foreach (SmartObjectPropertyField returnField in methodField.returns)
                    {
                        if (!result.Properties.Returns.ContainsKey(returnField.systemName))
                        {
                            var packageReturn = new Return(returnField.systemName, new K2Field())
                            {
                                Type = returnField.type,
                                DisplayName = returnField.displayName
                            };
                            result.Properties.Returns.Add(returnField.systemName, packageReturn);

                            var returnViewItem = new ShapeSmartObjectPropertyFieldExternalReferenceItem
                            {
                                InternalId = returnField.internalId,
                                Name = packageReturn.Guid.ToString(),
                                Description = returnField.description
                            };
                            viewItem.Method.Returns.Add(returnViewItem);
                        }
                    }
                }
            }

            // The name hashes the smart object name, an underscore and the method name,
            // lower-cased. For example, object "Customer" with method "Load" hashes
            // "customer_load"; with no details the object name is empty, so the hash is of
            // "_load". Each method therefore gets its own dependency.
            return new ProcessDependency(GetMd5Hash((smartObjectName + "_" + methodField.systemName).ToLower()), result);
        }

        /// <summary>
        /// Deploys the specified smart object external reference.
        /// </summary>
        /// <param name="controller">A component controller.</param>
        /// <param name="externalReferenceDefinition">The handler object.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">
        /// An exception is thrown if any of the following parameters are null
        /// </exception>
        internal object Deploy(ComponentController controller, Model.ExternalReferenceDefinition externalReferenceDefinition)
        {
            // The controller argument is only null-checked here; the helpers below use the
            // handler's Controller property.
            if (controller == null)
            {
                throw new ArgumentNullException("controller");
            }

            if (externalReferenceDefinition == null)
            {
                throw new ArgumentNullException("externalReferenceDefinition");
            }

            // One list is shared by all three helpers. Each one adds through AddProcessDependency,
            // which skips null dependencies and names already present.
            var result = new List<ProcessDependency>();

            // Smart object fields are handled before the hasReference check because a dynamic
            // field produces dependencies even when it is not referenced.
            DeploySmartObjectFieldPartProcessDependency(externalReferenceDefinition, result);

            // Environment fields and smart forms are only deployed when hasReference is set, for
            // example by FlagExternalReferenceDefinition.
            if (!externalReferenceDefinition.hasReference)
            {
                return result;
            }

            DeployArtifactLibaryFieldPartProcessDependency(externalReferenceDefinition, result);
            DeploySmartFormProcessDependency(externalReferenceDefinition, result);

            return result;
        }

        /// <summary>
        /// Deploys the smart object field part process dependency.
        /// </summary>
        /// <param name="externalReferenceDefinition">The external reference definition.</param>
        /// <param name="result">The result.</param>
        private void DeploySmartObjectFieldPartProcessDependency(Model.ExternalReferenceDefinition externalReferenceDefinition, List<ProcessDependency> result)
        {
            // Any definition that is not a smart object field passes through this method without
            // effect, so Deploy can call it for every definition.
            var smartObjectFieldDefinition = externalReferenceDefinition as SmartObjectField;

            if (smartObjectFieldDefinition == null)
            {
                return;
            }

            JObject smartObjectDetails = null;
            // isDynamic is read before the server lookup because a dynamic field is deployed even
            // when nothing references it.
            bool isDynamic = smartObjectFieldDefinition.isDynamic;
            bool hasSystemName = !string.IsNullOrWhiteSpace(smartObjectFieldDefinition.systemName);

            if (!externalReferenceDefinition.hasReference && !isDynamic)
            {
                return;
            }

            // A field with a system name must resolve on the server. A field without one skips the
            // lookup and continues with null details, producing parts with an empty object name.
            if (hasSystemName)
            {
                smartObjectDetails = this.GetSmartObjectDetails(smartObjectFieldDefinition.systemName);

                if (smartObjectDetails == null)
                {
                    return;
                }
            }

            // Dependencies are created per method, so a smart object field with no methods deploys
            // nothing even when it resolved.
            if (smartObjectFieldDefinition.methods.Count == 0)
            {
                return;
            }

            // Two methods with the same system name get the same dependency name, so
            // AddProcessDependency keeps only the first. A view item is still recorded for both.
            foreach (SmartObjectMethodField methodField in smartObjectFieldDefinition.methods)
            {
                ProcessDependency smoFieldPart = CreateSmartObjectFieldPartProcessDependency(smartObjectDetails, methodField, smartObjectFieldDefinition);
                this.AddProcessDependency(result, smoFieldPart);
            }
        }

        /// <summary>
        /// Deploys the artifact library field part process dependency.
        /// </summary>
        /// <param name="externalReferenceDefinition">The external reference definition.</param>
        /// <param name="result">The result.</param>
        private void DeployArtifactLibaryFieldPartProcessDependency(Model.ExternalReferenceDefinition externalReferenceDefinition, List<ProcessDependency> result)
        {
            // Only environment field definitions are handled here; each is looked up by its name
            // among the default environment field parts.
            var environmentFieldReference = externalReferenceDefinition as EnvironmentField;

            if (environmentFieldReference == null)
            {
                return;
            }

            ProcessDependency artifactLibraryFieldPart = this.CreateArtifactLibaryFieldPartProcessDependency(environmentFieldReference.name);

            // The view item is recorded only when both a ShapesView and a matching default
            // environment field part exist, so load can restore internalId only in that case.
            if (ShapesView != null && artifactLibraryFieldPart != null)
            {
                ShapesView.AddShapeViewItem<ShapeArtifactLibraryExternalReferenceItem>("ExternalReferenceDefinition", artifactLibraryFieldPart.Property, environmentFieldReference.internalId);
            }

            // A null dependency, which comes from an unknown field name, is ignored by
            // AddProcessDependency.
            this.AddProcessDependency(result, artifactLibraryFieldPart);
        }

        /// <summary>
        /// Deploys the smart form process dependency.
        /// </summary>
        /// <param name="externalReferenceDefinition">The external reference definition.</param>
        /// <param name="result">The result.</param>
        private void DeploySmartFormProcessDependency(Model.ExternalReferenceDefinition externalReferenceDefinition, List<ProcessDependency> result)
        {
            var formPart = externalReferenceDefinition as SmartForm;

            if (formPart != null)
            {
                // Nothing is added when ShapesView is null, because
                // CreateSmartFormPartProcessDependency returns null in that case.
                ProcessDependency processDependency = this.CreateSmartFormPartProcessDependency(formPart);
                this.AddProcessDependency(result, processDependency);
            }
        }

        /// <summary>
        /// Adds the process dependency.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <param name="processDependency">The process dependency.</param>
        private void AddProcessDependency(List<ProcessDependency> result, ProcessDependency processDependency)
        {
            // Keeps the first dependency for each name, comparing names without regard to case,
            // and silently ignores null.
            if (processDependency == null)
            {
                return;
            }

            // The list is scanned on every add, so each add takes time proportional to the number
            // of dependencies already collected.
            if (result.FirstOrDefault(x => x.Name.Equals(processDependency.Name, StringComparison.OrdinalIgnoreCase)) != null)
            {
                return;
            }

            result.Add(processDependency);
        }

        /// <summary>
        /// Loads a K2.net 4.0 Process Artifact.
        /// </summary>
        /// <typeparam name="T">The type to convert the Artifact to.</typeparam>
        /// <param name="persistableObject">The object stored on disk.</param>
        /// <returns>The loaded Process Artifact.</returns>
        public override T Load<T>(PersistableObject persistableObject)
        {
            // The protected Load below always returns null, so callers receive the null cast to T.
            // Its real effect is the update to DefaultProcessHandler.ExternalReferenceDefinitions.
            return (T)Load(persistableObject);
        }

        /// <summary>
        /// Loads a K2.net 2003 Process Configuration element.
        /// </summary>
        /// <param name="persistableObject">A .net 4.0 artifact.</param>
        /// <returns>A .net 4.0 Process Configuration element</returns>
        protected override object Load(PersistableObject persistableObject)
        {
            // Objects that are not process dependencies are ignored. The Property is tested
            // against each part type in turn, and a match rebuilds a definition and merges it into
            // the process-level list.
            if (persistableObject == null)
            {
                throw new ArgumentNullException("persistableObject");
            }

            ProcessDependency processDependency = persistableObject as ProcessDependency;
            if (processDependency != null)
            {
                var smartObjectFieldPart = processDependency.Property as SmartObjectFieldPart;
                if (smartObjectFieldPart != null)
                {
                    FindAndAddExternalReferenceDefinition(smartObjectFieldPart);
                }

                var artifactLibraryFieldPart = processDependency.Property as ArtifactLibraryFieldPart;
                if (artifactLibraryFieldPart != null)
                {
                    FindAndAddExternalReferenceDefinition(artifactLibraryFieldPart);
                }

                var formPart = processDependency.Property as FormPart;
                if (formPart != null)
                {
                    FindAndAddExternalReferenceDefinition(formPart);
                }
            }

            return null;
        }

        /// <summary>
        /// Creates the smart object field external reference definition.
        /// </summary>
        /// <param name="smoFieldPart">The smo field part.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">An exception is thrown if this parameter is null</exception>
        public SmartObjectField CreateSmartObjectFieldExternalReferenceDefinition(SmartObjectFieldPart smoFieldPart)
        {
            // Reverses CreateSmartObjectFieldPartProcessDependency. Names and types come from the
            // first ValueTypePart of each stored field, while internal ids, descriptions and
            // isDynamic come from the view item saved for this part.
            if (smoFieldPart == null)
            {
                throw new ArgumentNullException("smoFieldPart");
            }

            // Looked up by the part object itself, the same key AddShapeViewItem received during
            // deploy. If no view item is found, the overload called at the end throws
            // ArgumentNullException for viewData.
            ShapeSmartObjectExternalReferenceItem smoExternalReferenceItem = ShapesView.ItemData.GetViewItem<ShapeSmartObjectExternalReferenceItem>(smoFieldPart);
            SmartObjectMethodField smartObjectMethodFieldDefinition = null;

            // A part with no method name parts is rebuilt with no methods.
            if (smoFieldPart.MethodName != null && smoFieldPart.MethodName.Parts.Count > 0)
            {
                string methodName = string.Empty;
                // The stored parts are treated as ValueTypePart, and only the first part's text is
                // used.
                var firstMethodNamePart = smoFieldPart.MethodName.Parts.Cast<ValueTypePart>().FirstOrDefault();

                if (firstMethodNamePart != null)
                {
                    methodName = firstMethodNamePart.Text;
                }

                // When the stored display name has no parts, the display name falls back to the
                // method name.
                var displayName = methodName;
                var firstMethodDisplayNamePart = smoFieldPart.MethodDisplayName.Parts.Cast<ValueTypePart>().FirstOrDefault();

                if (firstMethodDisplayNamePart != null)
                {
                    displayName = firstMethodDisplayNamePart.Text;
                }

                string methodType = string.Empty;
                var methodNamePart = smoFieldPart.MethodType.Parts.Cast<ValueTypePart>().FirstOrDefault();

                if (methodNamePart != null)
                {
                    methodType = methodNamePart.Text;
                }

                // The method is rebuilt only when a view item exists, because its internal ids and
                // descriptions live only there.
                if (smoExternalReferenceItem != null)
                {
                    smartObjectMethodFieldDefinition = CreateSmartObjectMethodFieldExternalReferenceDefinition(methodName, displayName, methodType, smoExternalReferenceItem, smoFieldPart.Properties);
                }
            }

            // A stored part describes a single method, so this list holds at most one entry.
            // FindAndAddExternalReferenceDefinition and AddExternalReferenceDefinitionToResult
            // merge parts that share a smart object into one field.
            var smartObjectMethodFieldCollection = new List<SmartObjectMethodField>();

            if (smartObjectMethodFieldDefinition != null)
            {
                smartObjectMethodFieldCollection.Add(smartObjectMethodFieldDefinition);
            }

            string smartObjectFieldName = string.Empty;
            // The smart object name stays empty when the part has no name parts, which matches the
            // empty name written for a field with no system name.
            var firstSmartObjectFieldNamePart = smoFieldPart.Name.Parts.Cast<ValueTypePart>().FirstOrDefault();

            if (firstSmartObjectFieldNamePart != null)
            {
                smartObjectFieldName = firstSmartObjectFieldNamePart.Text;
            }

            string displayNameName = string.Empty;
            var firstSmartObjectFieldDisplayNamePart = smoFieldPart.DisplayName.Parts.Cast<ValueTypePart>().FirstOrDefault();

            if (firstSmartObjectFieldDisplayNamePart != null)
            {
                displayNameName = firstSmartObjectFieldDisplayNamePart.Text;
            }

            return CreateSmartObjectFieldExternalReferenceDefinition(smartObjectFieldName, displayNameName, smartObjectMethodFieldCollection, smoExternalReferenceItem);
        }

        /// <summary>
        /// Creates the smart object field external reference definition.
        /// </summary>
        /// <param name="systemName">Name of the system.</param>
        /// <param name="displayName">The method display name.</param>
        /// <param name="smartObjectMethodFieldCollection">The smart object method field collection.</param>
        /// <param name="viewData">The Smart Object View Data</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">
        /// An exception is thrown if this parameter is null
        /// </exception>
        internal SmartObjectField CreateSmartObjectFieldExternalReferenceDefinition(string systemName, string displayName, List<SmartObjectMethodField> smartObjectMethodFieldCollection, ShapeSmartObjectExternalReferenceItem viewData)
        {
            // isDynamic is copied from the view item because the stored part does not carry it.
            if (viewData == null)
            {
                throw new ArgumentNullException("viewData");
            }

            var result = new SmartObjectField
            {
                systemName = systemName,
                displayName = displayName, isDynamic = viewData.isDynamic,
            };

            // Definitions loaded from designer version 2 or lower with no system name are forced
            // to be dynamic. On the next deploy DeploySmartObjectFieldPartProcessDependency then
            // still emits them even when hasReference is false.
            if (this.LoadedDesignerVersion <= 2 && string.IsNullOrWhiteSpace(systemName))
            {
                result.isDynamic = true;
            }

            if (smartObjectMethodFieldCollection != null && smartObjectMethodFieldCollection.Count != 0)
            {
                foreach (var item in smartObjectMethodFieldCollection)
                {
                    result.methods.Add(item);
                }
            }

            return result;
        }

        /// <summary>
        /// Creates the smart object method field external reference definition.
        /// </summary>
        /// <param name="systemName">Name of the system.</param>
        /// <param name="displayName">The method display name.</param>
        /// <param name="methodType">Type of the method.</param>
        /// <param name="viewData">The Smart Object View Data</param>
        /// <param name="properties">The smart format properties.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">
        /// An exception is thrown if any of the following parameters are null
        /// </exception>
        public SmartObjectMethodField CreateSmartObjectMethodFieldExternalReferenceDefinition(string systemName, string displayName, string methodType, ShapeSmartObjectExternalReferenceItem viewData, SmartFormatProperties properties)
        {
            // Rebuilds one method from the stored Inputs and Returns. Each entry's view item is
            // found by the Input or Return Guid string that was written as the view item Name
            // during deploy.
            if (systemName == null)
            {
                throw new ArgumentNullException("systemName");
            }

            if (viewData == null)
            {
                throw new ArgumentNullException("viewData");
            }

            var result = new SmartObjectMethodField
                             {
                                 systemName = systemName,
                                 displayName = displayName,
                                 type = methodType,
                                 internalId = viewData.Method.InternalId,
                                 description = viewData.Method.Description
                             };

            if (properties != null)
            {
                foreach (PersistableObjectDictionaryEntry config in properties.Inputs)
                {
                    var smoFieldRefItem = new SmartObjectPropertyField();
                    Input packageInput = config.Value as Input;

                    if (packageInput != null)
                    {
                        // IsParameter selects both the view item collection used here (Parameters
                        // or Inputs) and the list the rebuilt field goes into below.
                        ShapeSmartObjectPropertyFieldExternalReferenceItem viewItem = !packageInput.IsParameter ? viewData.Method.Inputs[packageInput.Guid.ToString()] : viewData.Method.Parameters[packageInput.Guid.ToString()];
                        smoFieldRefItem.internalId = viewItem.InternalId;
                        smoFieldRefItem.description = viewItem.Description;
                        smoFieldRefItem.systemName = packageInput.Name;
                        smoFieldRefItem.displayName = packageInput.DisplayName;
                        smoFieldRefItem.type = packageInput.Type;
                        smoFieldRefItem.isRequired = packageInput.IsRequired;
                    }

                    if (packageInput.IsParameter)
                    {
                        result.parameters.Add(smoFieldRefItem);
                    }
                    else
                    {
                        result.inputs.Add(smoFieldRefItem);
                    }
                }

                // Returns follow the same pattern as inputs. An entry whose value is not a Return
                // still adds an empty property field to returns.
                foreach (PersistableObjectDictionaryEntry config in properties.Returns)
                {
                    var returnProperty = new SmartObjectPropertyField();
                    Return packageProperty = config.Value as Return;

                    if (packageProperty != null)
                    {
                        // The view item lookup uses the Return's Guid, matching the Name given to
                        // the return view item during deploy.
                        ShapeSmartObjectPropertyFieldExternalReferenceItem viewItem = viewData.Method.Returns[packageProperty.Guid.ToString()];
                        returnProperty.internalId = viewItem.InternalId;
                        returnProperty.description = viewItem.Description;
                        returnProperty.systemName = packageProperty.Name;
                        returnProperty.displayName = packageProperty.DisplayName;
                        returnProperty.type = packageProperty.Type;
                    }

                    result.returns.Add(returnProperty);
                }
            }

            return result;
        }

        /// <summary>
        /// Creates the smart form external reference definition.
        /// </summary>
        /// <param name="formPart">The form part.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">An exception is thrown if this parameter is null</exception>
        public SmartForm CreateSmartFormExternalReferenceDefinition(FormPart formPart)
        {
            // Maps the form part's ID, converted to a string, to id, DisplayName to title and Name
            // to name. internalId is restored from the view item when one exists and is otherwise
            // left unset.
            if (formPart == null)
            {
                throw new ArgumentNullException("formPart");
            }

            var result = new SmartForm
            {
                id = formPart.ID.ToString(),
                title = formPart.DisplayName,
                name = formPart.Name
            };

            // Looked up by the form part itself, the same key used when
            // CreateSmartFormPartProcessDependency recorded the item.
            ShapeSmartFormExternalReferenceItem smartFormExternalReferenceItem = ShapesView.ItemData.GetViewItem<ShapeSmartFormExternalReferenceItem>(formPart);

            if (smartFormExternalReferenceItem != null)
            {
                result.internalId = smartFormExternalReferenceItem.InternalId;
            }

            return result;
        }

        /// <summary>
        /// Finds the and add external reference definition.
        /// </summary>
        /// <param name="artifactLibraryFieldPart">The artifact library field part.</param>
        internal void FindAndAddExternalReferenceDefinition(ArtifactLibraryFieldPart artifactLibraryFieldPart)
        {
            // Adds the environment field only when no environment field with the same name,
            // ignoring case, is already listed. An existing entry is kept unchanged, unlike the
            // smart form overload, which replaces it.
            if (artifactLibraryFieldPart != null)
            {
                var environmentFieldExternalReference = new EnvironmentField
                {
                    name = artifactLibraryFieldPart.FieldName
                };

                // The view item, when present, supplies the internalId that was recorded for this
                // part during deploy.
                ShapeArtifactLibraryExternalReferenceItem externalReferenceItem = ShapesView.ItemData.GetViewItem<ShapeArtifactLibraryExternalReferenceItem>(artifactLibraryFieldPart);

                if (externalReferenceItem != null)
                {
                    environmentFieldExternalReference.internalId = externalReferenceItem.InternalId;
                }

                if (!DefaultProcessHandler.ExternalReferenceDefinitions.Cast<Model.ExternalReferenceDefinition>().Select(x => x as EnvironmentField).Where(x => x != null).Where(x => x.name.Equals(environmentFieldExternalReference.name, StringComparison.OrdinalIgnoreCase)).Any())
                {
                    DefaultProcessHandler.ExternalReferenceDefinitions.Add(environmentFieldExternalReference);
                }
            }
        }

        /// <summary>
        /// Finds the and add external reference definition.
        /// </summary>
        /// <param name="smartObjectFieldPart">The smart object field part.</param>
        internal void FindAndAddExternalReferenceDefinition(SmartObjectFieldPart smartObjectFieldPart)
        {
            // Merges into an existing smart object field with the same system name instead of
            // adding a second one. The merged entry keeps its own internalId and display name.
            if (smartObjectFieldPart != null)
            {
                var itemToAdd = CreateSmartObjectFieldExternalReferenceDefinition(smartObjectFieldPart);
                // Names are compared without regard to case. Empty system names compare equal, so
                // all stored parts for smart object fields without a system name merge into a
                // single entry.
                var existingItem = DefaultProcessHandler.ExternalReferenceDefinitions.Where(x => x is SmartObjectField).Cast<SmartObjectField>().FirstOrDefault(x => x.systemName.Equals(itemToAdd.systemName, StringComparison.OrdinalIgnoreCase));

                if (existingItem != null)
                {
                    UpdateSmartFieldExternalReferenceDefinition(itemToAdd, existingItem);
                    return;
                }

                // Only a new entry takes internalId from the view item. Its display name then
                // comes from the part's DisplayName text, replacing the value read from the first
                // display name part.
                ShapeSmartObjectExternalReferenceItem externalReferenceItem = ShapesView.ItemData.GetViewItem<ShapeSmartObjectExternalReferenceItem>(smartObjectFieldPart);

                if (externalReferenceItem != null)
                {
                    itemToAdd.internalId = externalReferenceItem.InternalId;
                }

                itemToAdd.displayName = smartObjectFieldPart.DisplayName.Text;
                DefaultProcessHandler.ExternalReferenceDefinitions.Add(itemToAdd);
            }
        }

        /// <summary>
        /// Finds the and add external reference definition.
        /// </summary>
        /// <param name="formPart">The form part.</param>
        internal void FindAndAddExternalReferenceDefinition(FormPart formPart)
        {
            // A smart form with the same name, ignoring case, is replaced by the newly built one,
            // so the stored part loaded last wins. The replacement is appended at the end of the
            // list instead of taking the old entry's place.
            if (formPart != null)
            {
                var itemToAdd = CreateSmartFormExternalReferenceDefinition(formPart);
                var existingItem = DefaultProcessHandler.ExternalReferenceDefinitions.Where(x => x is SmartForm).Cast<SmartForm>().FirstOrDefault(x => x.name.Equals(itemToAdd.name, StringComparison.OrdinalIgnoreCase));

                if (existingItem != null)
                {
                    DefaultProcessHandler.ExternalReferenceDefinitions.Remove(existingItem);
                    DefaultProcessHandler.ExternalReferenceDefinitions.Add(itemToAdd);
                    return;
                }

                // For a new entry the internalId comes from the view item, and the title is set
                // again from the form part's DisplayName.
                ShapeSmartFormExternalReferenceItem externalReferenceItem = ShapesView.ItemData.GetViewItem<ShapeSmartFormExternalReferenceItem>(formPart);

                if (externalReferenceItem != null)
                {
                    itemToAdd.internalId = externalReferenceItem.InternalId;
                }

                itemToAdd.title = formPart.DisplayName;
                DefaultProcessHandler.ExternalReferenceDefinitions.Add(itemToAdd);
            }
        }

        /// <summary>
        /// Adds the external reference definition to result.
        /// </summary>
        /// <param name="smartObjectFieldPart">The smart object field part.</param>
        /// <param name="result">The result.</param>
        /// <exception cref="ArgumentNullException">
        /// An exception is thrown if the result parameter is null
        /// </exception>
        internal void AddExternalReferenceDefinitionToResult(SmartObjectFieldPart smartObjectFieldPart, VariantListCollection<Model.ExternalReferenceDefinition> result)
        {
            // Performs the same merge as the smart object overload of
            // FindAndAddExternalReferenceDefinition, but into the caller's collection instead of
            // DefaultProcessHandler's list.
            if (result == null)
            {
                throw new ArgumentNullException("result");
            }

            if (smartObjectFieldPart != null)
            {
                var itemToAdd = this.CreateSmartObjectFieldExternalReferenceDefinition(smartObjectFieldPart);
                var existingItem = result.Where(x => x is SmartObjectField).Cast<SmartObjectField>().FirstOrDefault(x => x.systemName.Equals(itemToAdd.systemName, StringComparison.OrdinalIgnoreCase));

                if (existingItem != null)
                {
                    // The existing entry is removed and re-added after new methods are merged in,
                    // which moves it to the end of the collection.
                    result.Remove(existingItem);
                    
                    foreach (var method in itemToAdd.methods)
                    {
                        // Methods are matched by system name, ignoring case. An existing method is
                        // kept, and an incoming method with the same name is discarded.
                        if (existingItem.methods.FirstOrDefault(x => x.systemName.Equals(method.systemName, StringComparison.OrdinalIgnoreCase)) == null)
                        {
                            existingItem.methods.Add(method);
                        }
                    }
                    result.Add(existingItem);

                    return;
                }

                // Only a new entry receives the internalId from the view item and the display name
                // from the part's DisplayName text.
                ShapeSmartObjectExternalReferenceItem externalReferenceItem = ShapesView.ItemData.GetViewItem<ShapeSmartObjectExternalReferenceItem>(smartObjectFieldPart);

                if (externalReferenceItem != null)
                {
                    itemToAdd.internalId = externalReferenceItem.InternalId;
                }

                itemToAdd.displayName = smartObjectFieldPart.DisplayName.Text;
                result.Add(itemToAdd);
            }
        }

        /// <summary>
        /// Updates the smart field external reference definition.
        /// </summary>
        /// <param name="itemToAdd">The item to add.</param>
        /// <param name="existingItem">The existing item.</param>
        /// <exception cref="System.ArgumentNullException">
        /// An exception is thrown if this parameter is null.
        /// </exception>
        internal void UpdateSmartFieldExternalReferenceDefinition(SmartObjectField itemToAdd, SmartObjectField existingItem)
        {
            // itemToAdd itself is never added; it only supplies methods that existingItem lacks by
            // system name.
            if (itemToAdd == null)
            {
                throw new System.ArgumentNullException("itemToAdd");
            }

            if (existingItem == null)
            {
                throw new System.ArgumentNullException("existingItem");
            }

            // The existing entry is removed and re-added, which moves it to the end of the list
            // even when no method is new.
            DefaultProcessHandler.ExternalReferenceDefinitions.Remove(existingItem);

            foreach (var method in itemToAdd.methods)
            {
                if (existingItem.methods.FirstOrDefault(x => x.systemName.Equals(method.systemName, StringComparison.OrdinalIgnoreCase)) == null)
                {
                    existingItem.methods.Add(method);
                }
            }

            DefaultProcessHandler.ExternalReferenceDefinitions.Add(existingItem);
        }

        /// <summary>
        /// Gets the MD5 hash.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <returns></returns>
        internal static string GetMd5Hash(string input)
        {
            // step 1, calculate MD5 hash from input
            using (var md5 = MD5.Create())
            {
                // Hashes the UTF-8 bytes of the input. Callers lower-case the input first, so
                // inputs that differ only in case give the same name.
                byte[] inputBytes = Encoding.UTF8.GetBytes(input);
                byte[] hash = md5.ComputeHash(inputBytes);

                // step 2, convert byte array to hex string
                var sb = new StringBuilder();

                for (int i = 0; i < hash.Length; i++)
                {
                    // Each of the 16 hash bytes becomes two lowercase hex digits, giving 32
                    // characters; for example, byte 0x0A becomes "0a".
                    sb.Append(hash[i].ToString("x2"));
                }

                return sb.ToString();
            }
        }

        /// <summary>
        /// Gives the controller's process these external reference definitions, so that references
        /// of the form "externalReferenceDefinitions[...]" resolve through the controller. A
        /// controller with no process gets a new, empty one.
        /// </summary>
        public void ResolveExternalReferences(ComponentController controller, VariantListCollection<Model.ExternalReferenceDefinition> externalReferenceDefinitions)
        {
            if (controller == null)
            {
                throw new ArgumentNullException(nameof(controller));
            }

            // A ComponentObject of any other type is also replaced by a new process, not only a
            // null one.
            var process = controller.ComponentObject as Framework.ObjectModel.Workflow.Process.K2Process.K2Process;
            if (process == null)
            {
                process = new Framework.ObjectModel.Workflow.Process.K2Process.K2Process();
                controller.ComponentObject = process;
            }
            // A null collection is replaced by an empty one, so this assignment never leaves the
            // process holding null.
            process.externalReferenceDefinitions = externalReferenceDefinitions ?? new VariantListCollection<Model.ExternalReferenceDefinition>();
        }
    }
}
