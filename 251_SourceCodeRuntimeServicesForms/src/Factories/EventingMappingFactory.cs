/*
 * Records, in a GetItemResult, references to everything an eventing Mapping points at: controls,
 * view and form parameters, environment fields, SmartObjects and their properties, and list and
 * term settings. Later it writes refreshed IDs, names and values back into the mapping from a root
 * ComplexType's reference list. Generate does the gathering, almost all of it only when the
 * Hydrate option is set, and passes any nested source mappings parsed from a string source value
 * to the imported source-mapping factory. ApplyChanges is the reverse path: it hands TryUpdate
 * setters for the mapping's ID, name and display-name fields. Both paths share helpers that find a
 * view GUID through panel area items and a SmartObject GUID through action properties, controls
 * and view sources. The imported services are the shared state; Dispose clears them, and both
 * entry points then throw ObjectDisposedException.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

using SourceCode.ComponentModel;
using XmlHelper = SourceCode.Forms.Authoring.XmlHelper;
using IBaseNamedObject = SourceCode.Forms.Authoring.IBaseNamedObject;
using View = SourceCode.Forms.Authoring.View;
using DataType = SourceCode.ComponentModel.DataType;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Management;
using SourceCode.Forms.Utilities;
using SourceCode.Framework;
using SourceCode.Logging.Configuration;

using Action = SourceCode.Forms.Authoring.Eventing.Action;

namespace SourceCode.Runtime.Services.Forms.Factories
{
  /// <summary>
  /// Exported through MEF as IEventingMappingFactory. The imported fields below are only set when a
  /// composition container creates the instance.
  /// </summary>
  [Export(typeof(IEventingMappingFactory))]
  public class EventingMappingFactory : BaseFactory<Mapping>, IEventingMappingFactory
  {
    /// <summary>
    /// Set once by Dispose. Both Generate and ApplyChanges test it first.
    /// </summary>
    private bool _isDisposed;

    /// <summary>
    /// Resolves GUIDs and names into PropertyRef entries and looks up views, forms and view primary
    /// sources. Nearly every branch below depends on it.
    /// </summary>
    [Import(typeof(SourceCode.Runtime.Services.Forms.IFormsFindReference))]
    private IFormsFindReference _findReference;

    /// <summary>
    /// Takes the SourceMappingCollection parsed from a string SourceValue, in both Generate and
    /// ApplyChanges.
    /// </summary>
    [Import(typeof(IEventingSourceMappingCollectionFactory))]
    private IEventingSourceMappingCollectionFactory _sourceMappingsFactory;

    /// <summary>
    /// Gives the action's full display name that is attached to each added reference, and decides
    /// whether a Method name is a view system method.
    /// </summary>
    [Import(typeof(IFormsSessionData))]
    internal IFormsSessionData _formsSessionData;

    #region Overrides
    /// <summary>
    /// Adds to itemResult a reference for each artifact the mapping uses. A null instance adds
    /// nothing. Each block below tests the source and target types on its own, so one mapping can
    /// add several references, for example one for a control and one for a parameter.
    /// </summary>
    public override void Generate(Mapping instance, GetItemOptions options, ref GetItemResult itemResult)
    {
      if (_isDisposed)
      {
        throw new ObjectDisposedException(GetType().FullName);
      }

      if (itemResult == null)
      {
        throw new ArgumentNullException("itemResult");
      }

      if (options == null)
      {
        throw new ArgumentNullException("options");
      }

      if (instance != null)
      {
        // This is a direct cast, so a non-null Result that is not a ComplexType throws
        // InvalidCastException.
        ComplexType inputComplexType = (ComplexType)itemResult.Result;
        ComplexType eventComplexType = null;

        // Stays empty unless hydrating with an action present. Most blocks below pass it to
        // AddReference as the display name.
        string fullDisplayName = string.Empty;
        if (options.Contains(GetOptionFlags.Hydrate) && instance.Action != null)
        {
          fullDisplayName = _formsSessionData.GetActionFullDisplayName(instance.Action);

          if (instance.Action.Handler?.Event != null)
          {
            // Stays null when the handler or its event is missing. Whatever it holds is passed to
            // every AddReference call below.
            eventComplexType = itemResult.Result<ComplexType>().GetComplexType(instance.Action.Handler.Event);
          }
        }

        if (options.Contains(GetOptionFlags.Hydrate))
        {
          // handle controls here.
          if (instance.TargetType == MappingTargetType.Prop || instance.SourceType == MappingSourceType.Prop || instance.TargetType == MappingTargetType.Inst || instance.SourceType == MappingSourceType.Inst)
          {
            // With Prop or Inst on one side, the control's GUID sits in the other side's ID: a
            // Prop target reads SourceID, and a Prop source reads TargetID. When both sides
            // qualify, the TargetID parse wins because it runs second.
            Guid targetGuid = Guid.Empty;
            if (instance.TargetType == MappingTargetType.Prop || instance.TargetType == MappingTargetType.Inst)
            {
              targetGuid = TryParseGuid(inputComplexType, instance, "Generate(SF.Eventing.Mapping instance, GetItemOptions options, ref GetItemResult itemResult)", "SourceID", instance.SourceID, false);
            }

            if (instance.SourceType == MappingSourceType.Prop || instance.SourceType == MappingSourceType.Inst)
            {
              targetGuid = TryParseGuid(inputComplexType, instance, "Generate(SF.Eventing.Mapping instance, GetItemOptions options, ref GetItemResult itemResult)", "TargetID", instance.TargetID, false);
            }

            // An empty GUID from either parse skips the control and container lookups without any
            // log entry.
            if (targetGuid != Guid.Empty)
            {
              // GetViewGuid picks the instance GUID from the side opposite the Prop or Inst side,
              // then finds the area item with that GUID to get the view.
              Guid viewGuid = GetViewGuid(instance);

              if (viewGuid != Guid.Empty)
              {
                if (instance.TargetType == MappingTargetType.Prop || instance.SourceType == MappingSourceType.Prop)
                {
                  // Looks up the control's property inside the view that the area item shows.
                  PropertyRef viewControlProp = _findReference.FindReferenceSource(viewGuid, targetGuid, options, FindOptionFlags.ConstructDummyIfNotFound);
                  if (viewControlProp != null)
                  {
                    itemResult.AddReference(viewControlProp, fullDisplayName, eventComplexType);
                  }
                }

                // Container case: an Inst side paired with a Data side, for example TargetType
                // Inst and SourceType Data. This adds a view field reference instead of a control
                // property.
                if ((instance.TargetType == MappingTargetType.Inst || instance.SourceType == MappingSourceType.Inst) && (instance.TargetType == MappingTargetType.Data || instance.SourceType == MappingSourceType.Data))
                {
                  // handle container
                  PropertyRef viewField = _findReference.FindReferenceField(viewGuid, targetGuid, options, FindOptionFlags.ConstructDummyIfNotFound);
                  if (viewField != null)
                  {
                    itemResult.AddReference(viewField, fullDisplayName, eventComplexType);
                  }
                }
              }
              else
              {
                // Only logged, so the references that later blocks gather are still added.
                Logger.LogErrorInfo("EventingMappingFactory", "Generate", Properties.Resources.LoggingUnableToRetrieveViewGuid);
              }
            }
          }
        }

        if (options.Contains(GetOptionFlags.Hydrate))
        {
          // Only receives TryParse output. Any parameter whose ID parses as a GUID is skipped, so
          // only parameters given by name get a reference.
          Guid parameterGuid;

          // PrmC parameters resolve as view parameters (forViewParameter true). Prm parameters
          // resolve as form parameters. Names found in SystemParameter.SystemParameters are
          // ignored on both sides.
          if (instance.TargetType == MappingTargetType.PrmC && !IsSystemParameter(instance.TargetID))
          {
            // For open-form actions (OpnF, OprF), a target instance that differs from the action's
            // own instance is looked up as an area item on the action's form. An empty target
            // instance uses the action's ViewID property. A target instance equal to the action's
            // instance leaves this empty, so AddParameterReference finds the artifact itself.
            Guid mappingArtifactID = Guid.Empty;
            if (instance.Action?.Properties != null)
            {
              if (instance.Action.ActionType == ActionType.OpnF || instance.Action.ActionType == ActionType.OprF)
              {
                if (!instance.TargetInstanceGuid.Equals(Guid.Empty))
                {
                  if (!instance.TargetInstanceGuid.Equals(instance.Action.InstanceGuid))
                  {
                    mappingArtifactID = GetViewGuidForFormAreaItem(instance.Action.FormGuid, instance.TargetInstanceGuid);
                  }
                }
                else
                {
                  mappingArtifactID = instance.Action.Properties.GetGuid("ViewID", Guid.Empty);
                }
              }
            }

            if (!Guid.TryParse(instance.TargetID, out parameterGuid))
            {
              AddParameterReference(instance, options, itemResult, eventComplexType, true, instance.TargetID, instance.TargetInstanceGuid, instance.TargetSubFormGuid, instance.TargetSubFormInstanceGuid, mappingArtifactID);
            }
          }

          // A source-side parameter gets no artifact hint, so AddParameterReference always finds
          // the artifact from the source instance and subform GUIDs.
          if (instance.SourceType == MappingSourceType.PrmC && !IsSystemParameter(instance.SourceID) && !Guid.TryParse(instance.SourceID, out parameterGuid))
          {
            AddParameterReference(instance, options, itemResult, eventComplexType, true, instance.SourceID, instance.SourceInstanceGuid, instance.SourceSubFormGuid, instance.SourceSubFormInstanceGuid, Guid.Empty);
          }

          if (instance.TargetType == MappingTargetType.Prm && !IsSystemParameter(instance.TargetID))
          {
            // Form parameters of an open-form action are looked up on the form named by the
            // action's FormID property. Other actions leave this empty.
            Guid mappingArtifactID = Guid.Empty;
            if (instance.Action?.Properties != null)
            {
              if (instance.Action.ActionType == ActionType.OpnF || instance.Action.ActionType == ActionType.OprF)
              {
                mappingArtifactID = instance.Action.Properties.GetGuid("FormID", Guid.Empty);
              }
            }

            if (!Guid.TryParse(instance.TargetID, out parameterGuid))
            {
              AddParameterReference(instance, options, itemResult, eventComplexType, false, instance.TargetID, instance.TargetInstanceGuid, instance.TargetSubFormGuid, instance.TargetSubFormInstanceGuid, mappingArtifactID);
            }
          }

          if (instance.SourceType == MappingSourceType.Prm && !IsSystemParameter(instance.SourceID) && !Guid.TryParse(instance.SourceID, out parameterGuid))
          {
            AddParameterReference(instance, options, itemResult, eventComplexType, false, instance.SourceID, instance.SourceInstanceGuid, instance.SourceSubFormGuid, instance.SourceSubFormInstanceGuid, Guid.Empty);
          }
        }

        if (options.Contains(GetOptionFlags.Hydrate))
        {
          // Control (Com) and control-path (Path) references, on the source side first and then on
          // the target side.
          PropertyRef viewControlProper = null;

          if (Guid.TryParse(instance.SourceID, out Guid guidValue) && instance.SourceType == MappingSourceType.Com)
          {
            // The artifact holding the source control is found from the source instance and
            // subform GUIDs. Its type decides whether the control is looked up on a view or on a
            // form.
            Tuple<Guid, FormsArtifactType> artifact = _findReference.FindSourceArtifactTypeAndGuid(instance, instance.SourceInstanceGuid, instance.SourceSubFormGuid, instance.SourceSubFormInstanceGuid);
            if (artifact.Item2 == FormsArtifactType.View)
            {
              viewControlProper = _findReference.FindReferenceViewControl(artifact.Item1, guidValue, options, FindOptionFlags.ConstructDummyIfNotFound, instance.SourceName, instance.SourceDisplayName);
            }
            else if (artifact.Item2 == FormsArtifactType.Form)
            {
              viewControlProper = _findReference.FindReferenceFormControl(artifact.Item1, guidValue, options, FindOptionFlags.ConstructDummyIfNotFound, instance.SourceName, instance.SourceDisplayName);
            }

            fullDisplayName = _formsSessionData.GetActionFullDisplayName(instance.Action);
            itemResult.AddReference(viewControlProper, fullDisplayName, eventComplexType);
          }

          // && binds tighter than ||, so this reads as (TargetID parses and TargetType is Com) or
          // (TargetType is Path and TargetPath parses). guidValue therefore holds the control GUID
          // from TargetID for Com, or from TargetPath for Path.
          if (Guid.TryParse(instance.TargetID, out guidValue) && instance.TargetType == MappingTargetType.Com || (instance.TargetType == MappingTargetType.Path && Guid.TryParse(instance.TargetPath, out guidValue)))
          {
            // For open-form actions the artifact comes from the action itself. A target instance
            // that differs from the action's instance is an area-item view on the action's form.
            // An equal instance is the view in ViewID. An empty instance is the form in FormID.
            // For example, OpnF with an empty TargetInstanceGuid resolves to (FormID, Form).
            Tuple<Guid, FormsArtifactType> artifact = null;
            if (instance.Action?.Properties != null)
            {
              if (instance.Action.ActionType == ActionType.OpnF || instance.Action.ActionType == ActionType.OprF)
              {
                if (!instance.TargetInstanceGuid.Equals(Guid.Empty))
                {
                  if (!instance.TargetInstanceGuid.Equals(instance.Action.InstanceGuid))
                  {
                    artifact = new Tuple<Guid, FormsArtifactType>(GetViewGuidForFormAreaItem(instance.Action.FormGuid, instance.TargetInstanceGuid), FormsArtifactType.View);
                  }
                  else
                  {
                    artifact = new Tuple<Guid, FormsArtifactType>(instance.Action.Properties.GetGuid("ViewID", Guid.Empty), FormsArtifactType.View);
                  }
                }
                else
                {
                  artifact = new Tuple<Guid, FormsArtifactType>(instance.Action.Properties.GetGuid("FormID", Guid.Empty), FormsArtifactType.Form);
                }
              }
            }

            // Other action types, or an empty GUID in those properties, fall back to a search by
            // the target instance and subform GUIDs.
            if (artifact == null || artifact.Item1.Equals(Guid.Empty))
            {
              artifact = _findReference.FindSourceArtifactTypeAndGuid(instance, instance.TargetInstanceGuid, instance.TargetSubFormGuid, instance.TargetSubFormInstanceGuid);
            }

            string element;
            string displayName;

            // Com keeps the control's name in TargetName and TargetDisplayName. Path uses the
            // path-specific name fields.
            if (instance.TargetType == MappingTargetType.Com)
            {
              element = instance.TargetName;
              displayName = instance.TargetDisplayName;
            }
            else
            {
              element = instance.TargetPathName;
              displayName = instance.TargetPathDisplayName;
            }

            // The artifact type picks a view or a form control lookup, in the same way as the
            // source side above.
            if (artifact.Item2 == FormsArtifactType.View)
            {
              viewControlProper = _findReference.FindReferenceViewControl(artifact.Item1, guidValue, options, FindOptionFlags.ConstructDummyIfNotFound, element, displayName);
            }
            else if (artifact.Item2 == FormsArtifactType.Form)
            {
              viewControlProper = _findReference.FindReferenceFormControl(artifact.Item1, guidValue, options, FindOptionFlags.ConstructDummyIfNotFound, element, displayName);
            }

            fullDisplayName = _formsSessionData.GetActionFullDisplayName(instance.Action);
            itemResult.AddReference(viewControlProper, fullDisplayName, eventComplexType);
          }
        }

        if (options.Contains(GetOptionFlags.Hydrate))
        {
          // A DtLc source names an environment field whose GUID is parsed from SourceID.
          if (instance.SourceType == MappingSourceType.DtLc)
          {
            Guid parentTypeGuid = TryParseGuid(inputComplexType, instance, "Generate(SF.Eventing.Mapping instance, GetItemOptions options, ref GetItemResult itemResult)", "SourceID", instance.SourceID, true);

            if (parentTypeGuid != Guid.Empty)
            {
              PropertyRef parentProperty = _findReference.FindReferenceEnvironmentField(parentTypeGuid, options, FindOptionFlags.ConstructDummyIfNotFound);
              if (parentProperty != null)
              {
                itemResult.AddReference(parentProperty, fullDisplayName, eventComplexType);
              }
            }
          }
        }

        Guid smartObjectGuid;
        // An XO source whose SourceID is a non-empty GUID references that SmartObject directly.
        if (options.Contains(GetOptionFlags.Hydrate) && instance.SourceType == MappingSourceType.XO && !string.IsNullOrEmpty(instance.SourceID) && Guid.TryParse(instance.SourceID, out smartObjectGuid) && smartObjectGuid != Guid.Empty)
        {
          PropertyRef smartObjectProperty = _findReference.FindReferenceSmartObject(smartObjectGuid, options, FindOptionFlags.ConstructDummyIfNotFound);
          if (smartObjectProperty != null)
          {
            itemResult.AddReference(smartObjectProperty, fullDisplayName, eventComplexType);
          }
        }

        if (options.Contains(GetOptionFlags.Hydrate))
        {
          // For service (Srv) actions with an XOP side, GetSmartObjectGuid finds the owning
          // SmartObject, and that SmartObject's reference is added first. A source XOP then
          // resolves to a method return property, and a target XOP to a method input property.
          // When neither applies, a plain SmartObject property is used.
          Action mappingAction = instance.Action;

          if (mappingAction != null && mappingAction.ActionType == ActionType.Srv)
          {
            if (instance.SourceType == MappingSourceType.XOP || instance.TargetType == MappingTargetType.XOP)
            {
              Guid correctSmartObject = GetSmartObjectGuid(instance, inputComplexType);
              if (correctSmartObject != Guid.Empty)
              {
                PropertyRef objSmartObjectProperty = _findReference.FindReferenceSmartObject(correctSmartObject, options, FindOptionFlags.ConstructDummyIfNotFound);
                if (objSmartObjectProperty != null)
                {
                  itemResult.AddReference(objSmartObjectProperty, fullDisplayName, eventComplexType);
                  // Properties are looked up under the type that owns the SmartObject reference.
                  // Without that type, no property reference is added.
                  TypeRef parentType = objSmartObjectProperty.FindParentTargetOfType<TypeRef>();
                  if (parentType != null)
                  {
                    PropertyRef refXOProperty = null;
                    // Null when the action has no Method property. The checks below then skip the
                    // method-specific lookups.
                    string method = mappingAction.Properties.Get("Method")?.Value;

                    if (instance.SourceType == MappingSourceType.XOP)
                    {
                      string propertyName = instance.SourceID;
                      string displayName = string.IsNullOrEmpty(instance.SourceDisplayName) ? instance.SourceName : instance.SourceDisplayName;
                      // Ends true when Method is a view system method and ObjectID is empty, or
                      // when a method return property was found. In either case no plain property
                      // is looked up. Example: with Method and ObjectID both set, the return
                      // property is tried first, and the plain property is used only if that
                      // lookup gives null.
                      bool systemViewMethod = false;
                      if (!string.IsNullOrEmpty(method))
                      {
                        if (string.IsNullOrEmpty(mappingAction.Properties["ObjectID"]) && _formsSessionData.IsViewSystemMethod(method))
                        {
                          systemViewMethod = true;
                        }
                        else
                        {
                          PropertyRef injectedMethodProperty = _findReference.FindReferenceSmartObjectMethodReturnProperty(parentType, method, propertyName, null, options, FindOptionFlags.ConstructDummyIfNotFound, displayName);
                          if (injectedMethodProperty != null)
                          {
                            itemResult.AddReference(injectedMethodProperty, fullDisplayName, eventComplexType);
                            systemViewMethod = true;
                          }
                        }
                      }

                      if (!systemViewMethod)
                      {
                        refXOProperty = _findReference.FindReferenceSmartObjectProperty(parentType, propertyName, null, options, FindOptionFlags.ConstructDummyIfNotFound, displayName);
                      }
                    }

                    if (instance.TargetType == MappingTargetType.XOP)
                    {
                      // Target properties are looked up only when the action names an ObjectID or
                      // Method is not a view system method. Otherwise the target adds nothing
                      // beyond the SmartObject reference.
                      if (!string.IsNullOrEmpty(mappingAction.Properties["ObjectID"]) || !_formsSessionData.IsViewSystemMethod(method))
                      {
                        string propertyName = instance.TargetID;
                        string displayName = string.IsNullOrEmpty(instance.TargetDisplayName) ? instance.TargetName : instance.TargetDisplayName;
                        bool systemViewMethod = false;
                        if (!string.IsNullOrEmpty(method))
                        {
                          if (string.IsNullOrEmpty(mappingAction.Properties["ObjectID"]) && _formsSessionData.IsViewSystemMethod(method))
                          {
                            systemViewMethod = true;
                          }
                          else
                          {
                            PropertyRef injectedMethodParameterProperty = _findReference.FindReferenceSmartObjectMethodInputProperty(parentType, method, propertyName, null, options, FindOptionFlags.ConstructDummyIfNotFound, displayName);
                            if (injectedMethodParameterProperty != null)
                            {
                              itemResult.AddReference(injectedMethodParameterProperty, fullDisplayName, eventComplexType);
                              systemViewMethod = true;
                            }
                          }
                        }

                        if (!systemViewMethod)
                        {
                          refXOProperty = _findReference.FindReferenceSmartObjectProperty(parentType, propertyName, null, options, FindOptionFlags.ConstructDummyIfNotFound, displayName);
                        }
                      }
                    }

                    // When both sides are XOP and the target's plain lookup runs, it replaces the
                    // source's result, so this adds at most one plain property reference.
                    if (refXOProperty != null)
                    {
                      itemResult.AddReference(refXOProperty, fullDisplayName, eventComplexType);
                    }
                  }
                }
              }
            }
          }
        }

        if (options.Contains(GetOptionFlags.Hydrate))
        {
          // Literal list and term settings passed to an action. The check uses Contains as a
          // substring test, and the exact Equals checks further down then choose which settings
          // are handled.
          string[] sharePointProperties = new[] { "SiteURL", "TermSetId", "TermStoreId" };
          if (!string.IsNullOrEmpty(instance.TargetID) && sharePointProperties.Any(s => instance.TargetID.Contains(s)) && instance.SourceType == MappingSourceType.Str && !string.IsNullOrEmpty(instance.SourceValue) && instance.Action != null)
          {
            // The control container (for example a view) that holds the mapping supplies the list
            // control. Without it only an error is logged.
            IControlContainer controlContainer = instance.FindContainerOfType<IControlContainer>();
            if (controlContainer != null)
            {
              string siteURL = string.Empty;
              string listId = string.Empty;

              IBaseNamedObject parentNamed = controlContainer as IBaseNamedObject;
              // Uses the control whose key is the container's own GUID. Its SiteURL and ListID
              // properties feed every list and term lookup below.
              Control parentControl = controlContainer.Controls[parentNamed.Guid];
              if (parentNamed != null && parentControl != null)
              {
                siteURL = parentControl.Properties["SiteURL"] ?? string.Empty;
                listId = parentControl.Properties["ListID"];

                if (!string.IsNullOrEmpty(listId))
                {
                  // A ListID that parses is rewritten with Guid.ToString, which gives the
                  // lower-case hyphenated form.
                  Guid listGuid = TryParseGuid(inputComplexType, parentControl, "Generate(SF.Eventing.Mapping instance, GetItemOptions options, ref GetItemResult itemResult)", "ListID", listId, true);
                  if (listGuid != Guid.Empty)
                  {
                    listId = listGuid.ToString();
                  }
                }
              }

              // SiteURL: first a ListID reference is added, then a site setting under that list's
              // type. Both site and list must be known for the ListID reference.
              if (instance.TargetID.Equals("SiteURL"))
              {
                PropertyRef siteListIdProperty = null;
                // A sibling ListID mapping with a literal value on the same action is preferred
                // over the control's ListID as the looked-up value. This match ignores case.
                Mapping listIdMapping = instance.Action.Parameters.OfType<Mapping>().FirstOrDefault(m => m.TargetID.Equals("ListID", StringComparison.OrdinalIgnoreCase) && m.SourceType == MappingSourceType.Str && !string.IsNullOrEmpty(m.SourceValue));
                if (!string.IsNullOrEmpty(siteURL) && !string.IsNullOrEmpty(listId))
                {
                  if (listIdMapping == null)
                  {
                    siteListIdProperty = _findReference.FindReferenceSharepoint2013ListSettingProperty("ListID", listId, null, DataType.Url, siteURL, listId, options, FindOptionFlags.ConstructDummyIfNotFound);
                  }
                  else
                  {
                    siteListIdProperty = _findReference.FindReferenceSharepoint2013ListSettingProperty("ListID", listIdMapping.SourceValue, null, DataType.Url, siteURL, listId, options, FindOptionFlags.ConstructDummyIfNotFound);
                  }
                }

                if (siteListIdProperty != null)
                {
                  itemResult.AddReference(siteListIdProperty, fullDisplayName, eventComplexType);
                  TypeRef listIdTypeRef = siteListIdProperty.GetTargetOfType<TypeRef>();

                  bool isSiteSettingFound = false;
                  // Tries SiteURL first and ListSiteRootwebUrl second with FindOptionFlags.None,
                  // keeping the first non-null result. Only when both give null is SiteURL looked
                  // up again with ConstructDummyIfNotFound.
                  string[] siteNamesPriority = new[] { instance.TargetID, "ListSiteRootwebUrl" };
                  foreach (string siteName in siteNamesPriority)
                  {
                    PropertyRef siteProperty = _findReference.FindReferenceSharepoint2013ListSettingProperty(siteName, instance.SourceValue, listIdTypeRef, DataType.Text, siteURL, listId, options, FindOptionFlags.None);
                    if (siteProperty != null)
                    {
                      itemResult.AddReference(siteProperty, fullDisplayName, eventComplexType);
                      isSiteSettingFound = true;
                      break;
                    }
                  }

                  if (!isSiteSettingFound)
                  {
                    PropertyRef siteProperty = _findReference.FindReferenceSharepoint2013ListSettingProperty(instance.TargetID, instance.SourceValue, listIdTypeRef, DataType.Text, siteURL, listId, options, FindOptionFlags.ConstructDummyIfNotFound);
                    if (siteProperty != null)
                    {
                      itemResult.AddReference(siteProperty, fullDisplayName, eventComplexType);
                    }
                  }
                }
              }

              // Term set and term store IDs belong to a field. The action's ControlID names the
              // control whose field identifies which field setting to look up.
              if (instance.TargetID.Equals("TermSetId") || instance.TargetID.Equals("TermStoreId"))
              {
                string fieldName = null;
                string controlId = instance.Action.Properties["ControlID"];

                // An empty ControlID skips the parse and goes straight to the error log below.
                Guid editActionControlGuid = string.IsNullOrEmpty(controlId) ? Guid.Empty : TryParseGuid(inputComplexType, instance.Action, "Generate(SF.Eventing.Mapping instance, GetItemOptions options, ref GetItemResult itemResult)", "ControlID", controlId, true);
                if (editActionControlGuid != Guid.Empty)
                {
                  Control editActionControl = controlContainer.Controls[editActionControlGuid];
                  if (editActionControl != null)
                  {
                    if (editActionControl.Field != null)
                    {
                      // For example, a field with Name Category and FieldName cat gives "Category
                      // (cat)".
                      fieldName = string.Format("{0} ({1})", editActionControl.Field.Name, editActionControl.Field.FieldName);
                    }
                    else
                    {
                      Logger.LogErrorInfo("EventingMappingFactory", "Generate", string.Format(Properties.Resources.LoggingControlFieldPropertyNull, editActionControl.Name));
                    }
                  }
                  else
                  {
                    Logger.LogErrorInfo("EventingMappingFactory", "Generate", string.Format(Properties.Resources.LoggingUnableToRetrieveControlWithID, instance.Action.Properties["ControlID"]));
                  }
                }
                else
                {
                  Logger.LogErrorInfo("EventingMappingFactory", "Generate", Properties.Resources.LoggingUnableToRetrieveControlIDFromAction);
                }

                // If the field name, the site or the list is missing, the error is logged and no
                // reference is added.
                if (!string.IsNullOrEmpty(fieldName) && !string.IsNullOrEmpty(siteURL) && !string.IsNullOrEmpty(listId))
                {
                  PropertyRef siteListPropertySetting = _findReference.FindReferenceSharepoint2013FieldProperty(instance.TargetID, instance.SourceValue, null, DataType.Text, siteURL, listId, fieldName, options, FindOptionFlags.ConstructDummyIfNotFound);
                  if (siteListPropertySetting != null)
                  {
                    itemResult.AddReference(siteListPropertySetting, fullDisplayName, eventComplexType);
                  }
                }
                else
                {
                  Logger.LogErrorInfo("EventingMappingFactory", "Generate", Properties.Resources.LoggingSP2013UnableToRetrieveMetaDataFieldName);
                }
              }
            }
            else
            {
              Logger.LogErrorInfo("EventingMappingFactory", "Generate", Properties.Resources.LoggingUnableToRetrieveControlContainer);
            }
          }
        }

        // Runs whether or not Hydrate is set. The string is wrapped in a SourceValue element and
        // read as XML, so it may contain nested source mappings, and any found are passed to the
        // source-mapping factory with the same options and result. Plain text such as abc parses
        // as text content, but a value like a<b makes XElement.Parse throw XmlException.
        if (instance.SourceType == MappingSourceType.Str && instance.SourceValue != null)
        {
          XElement container = XElement.Parse(string.Format("<SourceValue>{0}</SourceValue>", instance.SourceValue), LoadOptions.PreserveWhitespace);
          using (SourceMappingCollection mappingCollection = new SourceMappingCollection(instance))
          {
            using (XmlReader reader = container.CreateReader())
            {
              mappingCollection.ReadXml(reader);
            }

            if (mappingCollection != null && mappingCollection.Count > 0)
            {
              _sourceMappingsFactory.Generate(mappingCollection, options, ref itemResult);
            }
          }
        }
      }
    }

    /// <summary>
    /// The reverse of Generate. For each kind of reference the mapping uses, it finds the matching
    /// entry in rootComplexType.References and hands TryUpdate setters that write the entry's ID,
    /// name and display name back into the mapping. There is no Hydrate check here, and instance is
    /// changed in place.
    /// </summary>
    public override void ApplyChanges(ComplexType rootComplexType, Mapping instance)
    {
      if (_isDisposed)
      {
        throw new ObjectDisposedException(GetType().FullName);
      }

      if (rootComplexType == null)
      {
        throw new ArgumentNullException("rootComplexType");
      }

      if (instance != null)
      {
        if (instance.SourceType == MappingSourceType.DtLc)
        {
          // Guid.Parse throws FormatException when a DtLc SourceID is not a GUID.
          _findReference.FindReferenceEnvironmentFieldByValue(rootComplexType.References, Guid.Parse(instance.SourceID)).TryUpdate((id) => { instance.SourceID = id; }, (n) => { instance.SourceName = n; }, (ds) => { instance.SourceDisplayName = ds; });
        }

        if (instance.SourceType == MappingSourceType.XO && !string.IsNullOrEmpty(instance.SourceID) && Guid.TryParse(instance.SourceID, out Guid smartObject))
        {
          _findReference.FindReferenceSmartObjectByValue(rootComplexType.References, smartObject).TryUpdate((id) => { instance.SourceID = id; }, (n) => { instance.SourceName = n; }, (ds) => { instance.SourceDisplayName = ds; });
        }

        // Both XOP sides resolve against the SmartObject that GetSmartObjectGuid finds. When none
        // is found, a warning is logged and both sides stay unchanged.
        if (instance.Action?.ActionType == ActionType.Srv)
        {
          if (instance.SourceType == MappingSourceType.XOP || instance.TargetType == MappingTargetType.XOP)
          {
            Guid smartObjectGuid = GetSmartObjectGuid(instance, rootComplexType);
            if (smartObjectGuid != Guid.Empty)
            {
              if (instance.SourceType == MappingSourceType.XOP)
              {
                _findReference.FindReferenceSmartObjectPropertyByValue(rootComplexType.References, instance.SourceID, null, smartObjectGuid).TryUpdate((id) => { instance.SourceID = id; }, (n) => { instance.SourceName = n; }, (ds) => { instance.SourceDisplayName = ds; }, true);
              }

              if (instance.TargetType == MappingTargetType.XOP)
              {
                _findReference.FindReferenceSmartObjectPropertyByValue(rootComplexType.References, instance.TargetID, null, smartObjectGuid).TryUpdate((id) => { instance.TargetID = id; }, (n) => { instance.TargetName = n; }, (ds) => { instance.TargetDisplayName = ds; }, true);
              }
            }
            else
            {
              Logger.LogWarningInfo("EventingMappingFactory", "ApplyChanges", Properties.Resources.LoggingUnableToRetrieveSmartObjectGuid);
            }
          }
        }

        // The outer test uses an exact match that ignores case. Inside, SiteURL is compared with
        // case but ListID is not, so a TargetID of siteurl passes the outer test and then matches
        // neither branch.
        string[] sharePointProperties = new[] { "SiteURL", "ListID" };
        if (!string.IsNullOrEmpty(instance.TargetID) && sharePointProperties.Any(s => instance.TargetID.Equals(s, StringComparison.OrdinalIgnoreCase)) && instance.SourceType == MappingSourceType.Str && !string.IsNullOrEmpty(instance.SourceValue))
        {
          if (instance.TargetID.Equals("SiteURL"))
          {
            // The stored SiteURL value replaces SourceValue only when it differs. If it matches,
            // the ListSiteRootwebUrl setting is tried instead. Example: SiteURL gives back the
            // same value A, ListSiteRootwebUrl gives B, and B replaces A.
            string referenceValue = _findReference.FindReferenceSharepoint2013ListSettingValue(rootComplexType.References, instance.TargetID, instance.SourceValue, DataType.Text);
            if (!string.IsNullOrEmpty(referenceValue) && instance.SourceValue.Equals(referenceValue, StringComparison.OrdinalIgnoreCase))
            {
              referenceValue = _findReference.FindReferenceSharepoint2013ListSettingValue(rootComplexType.References, "ListSiteRootwebUrl", instance.SourceValue, DataType.Text);
            }

            if (!string.IsNullOrEmpty(referenceValue) && !instance.SourceValue.Equals(referenceValue, StringComparison.OrdinalIgnoreCase))
            {
              instance.SourceValue = referenceValue;
            }
          }

          if (instance.TargetID.Equals("ListID", StringComparison.OrdinalIgnoreCase))
          {
            instance.SourceValue = _findReference.FindReferenceSharepoint2013ListSettingValue(rootComplexType.References, instance.TargetID, instance.SourceValue, DataType.Url);
          }
        }

        // Service methods that fetch a list by ID (a substring match on Method) and map into an Id
        // target get the stored ListID value, the same as a ListID target does.
        string[] listMethods = new[] { "GetContentTypesByListId", "GetListById" };
        if (instance.Action != null)
        {
          Action mappingAction = instance.Action;
          if (!string.IsNullOrEmpty(instance.SourceValue) && !string.IsNullOrEmpty(mappingAction.Properties["Method"]) && listMethods.Any(s => mappingAction.Properties["Method"].Contains(s)) && !string.IsNullOrEmpty(instance.TargetID) && instance.TargetID.Equals("Id", StringComparison.OrdinalIgnoreCase))
          {
            instance.SourceValue = _findReference.FindReferenceSharepoint2013ListSettingValue(rootComplexType.References, "ListID", instance.SourceValue, DataType.Url);
          }
        }

        // Term set and term store values (a substring match on TargetID) are replaced by the
        // stored field value.
        string[] sharePointTermProperties = new[] { "TermSetId", "TermStoreId" };
        if (!string.IsNullOrEmpty(instance.TargetID) && sharePointTermProperties.Any(s => instance.TargetID.Contains(s)) && instance.SourceType == MappingSourceType.Str && !string.IsNullOrEmpty(instance.SourceValue))
        {
          instance.SourceValue = _findReference.FindReferenceSharepoint2013FieldValue(rootComplexType.References, instance.TargetID, instance.SourceValue, DataType.Text);
        }

        // Control IDs and control paths on both sides are refreshed one at a time from the stored
        // control references. The instance and subform GUIDs choose among items that share a
        // control GUID.
        if (instance.SourceType == MappingSourceType.Com && Guid.TryParse(instance.SourceID, out Guid parametersGuid) && parametersGuid != Guid.Empty)
        {
          _findReference.FindReferenceItemByValue(rootComplexType.References, instance, FormsItemType.Control, parametersGuid, instance.SourceInstanceGuid, instance.SourceSubFormGuid, instance.SourceSubFormInstanceGuid, true).TryUpdate((id) => { instance.SourceID = id; }, (n) => { instance.SourceName = n; }, (dn) => { instance.SourceDisplayName = dn; });
        }

        if (instance.SourceType == MappingSourceType.Com || instance.SourceType == MappingSourceType.Path)
        {
          if (Guid.TryParse(instance.SourcePath, out Guid sourcePathParameterGuid) && sourcePathParameterGuid != Guid.Empty)
          {
            _findReference.FindReferenceItemByValue(rootComplexType.References, instance, FormsItemType.Control, sourcePathParameterGuid, instance.SourceInstanceGuid, instance.SourceSubFormGuid, instance.SourceSubFormInstanceGuid, true).TryUpdate((id) => { instance.SourcePath = id; }, (n) => { instance.SourcePathName = n; }, (dn) => { instance.SourcePathDisplayName = dn; });
          }
        }

        if (instance.TargetType == MappingTargetType.Com && Guid.TryParse(instance.TargetID, out Guid targetParameterGuid) && targetParameterGuid != Guid.Empty)
        {
          _findReference.FindReferenceItemByValue(rootComplexType.References, instance, FormsItemType.Control, targetParameterGuid, instance.TargetInstanceGuid, instance.TargetSubFormGuid, instance.TargetSubFormInstanceGuid, true).TryUpdate((id) => { instance.TargetID = id; }, (n) => { instance.TargetName = n; }, (dn) => { instance.TargetDisplayName = dn; });
        }

        if (instance.TargetType == MappingTargetType.Com || instance.TargetType == MappingTargetType.Path)
        {
          if (Guid.TryParse(instance.TargetPath, out Guid targetPathParametersGuid) && targetPathParametersGuid != Guid.Empty)
          {
            _findReference.FindReferenceItemByValue(rootComplexType.References, instance, FormsItemType.Control, targetPathParametersGuid, instance.TargetInstanceGuid, instance.TargetSubFormGuid, instance.TargetSubFormInstanceGuid, true).TryUpdate((id) => { instance.TargetPath = id; }, (n) => { instance.TargetPathName = n; }, (dn) => { instance.TargetPathDisplayName = dn; });
          }
        }

        if (instance.SourceType == MappingSourceType.Str && !string.IsNullOrEmpty(instance.SourceValue))
        {
          // This target holds a SmartObject property name. When the property is found, its stored
          // value replaces SourceValue and the method ends.
          if (!string.IsNullOrEmpty(instance.TargetID) && instance.TargetID.Equals("K2_Int_LookupDisplayColumnName"))
          {
            PropertyRef dataProperty = _findReference.FindReferenceSmartObjectPropertyByValue(rootComplexType.References, instance.SourceValue, null, GetSmartObjectGuid(instance, rootComplexType));
            if (dataProperty != null)
            {
              instance.SourceValue = dataProperty.GetValue<string>();
              return;
            }
          }
          else
          {
            // Other string values make a round trip through SourceMappingCollection. They are
            // parsed as in Generate, updated by the source-mapping factory, then written back as
            // an XML fragment with no declaration and with newlines entitised. When no nested
            // mappings are found, SourceValue is left as it was.
            XElement container = XElement.Parse(string.Format("<SourceValue>{0}</SourceValue>", instance.SourceValue), LoadOptions.PreserveWhitespace);
            using (SourceMappingCollection mappingCollection = new SourceMappingCollection(instance))
            {
              using (XmlReader reader = container.CreateReader())
              {
                mappingCollection.ReadXml(reader);
              }

              if (mappingCollection.Count > 0)
              {
                _sourceMappingsFactory.ApplyChanges(rootComplexType, mappingCollection);

                StringBuilder sourceValue = new StringBuilder();
                XmlWriterSettings settings = new XmlWriterSettings()
                {
                  OmitXmlDeclaration = true,
                  NewLineHandling = NewLineHandling.Entitize,
                  ConformanceLevel = ConformanceLevel.Fragment
                };

                using (XmlWriter xmlWriter = XmlHelper.CreateXmlWriter(sourceValue, settings))
                {
                  mappingCollection.WriteXml(xmlWriter, "Source");
                }

                instance.SourceValue = sourceValue.ToString();
              }
            }
          }
        }
      }
    }
    #endregion

    #region Common Routines
    /// <summary>
    /// Finds the SmartObject that an XOP property belongs to. The candidates, in order, are: the
    /// action's ObjectID; properties of the action's ControlID control in the view; the primary
    /// source of the ViewID view; and the containing view's primary source. Each later step runs
    /// only while the GUID is still empty. The result is Empty when no side is XOP or its ID is
    /// empty. Otherwise instance.Action must be non-null.
    /// </summary>
    private Guid GetSmartObjectGuid(Mapping instance, ComplexType rootComplexType)
    {
      Guid returnValue = Guid.Empty;
      string propertyById = null;
      if (instance.SourceType == MappingSourceType.XOP)
      {
        propertyById = instance.SourceID;
      }

      // The target wins when both sides are XOP.
      if (instance.TargetType == MappingTargetType.XOP)
      {
        propertyById = instance.TargetID;
      }

      if (string.IsNullOrEmpty(propertyById))
      {
        return Guid.Empty;
      }

      // Guid.Parse throws for an ObjectID that is not a GUID.
      if (returnValue == Guid.Empty && !string.IsNullOrEmpty(instance.Action.Properties["ObjectID"]))
      {
        returnValue = Guid.Parse(instance.Action.Properties["ObjectID"]);
      }

      // The view holding the mapping is used unless ViewID names a different view, which is then
      // fetched by FindView.
      View view = instance.FindContainerOfType<View>();
      if (!string.IsNullOrEmpty(instance.Action.Properties["ViewID"]))
      {
        if (view == null || !view.Guid.Equals(Guid.Parse(instance.Action.Properties["ViewID"])))
        {
          view = _findReference.FindView(Guid.Parse(instance.Action.Properties["ViewID"]));
        }
      }

      if (returnValue == Guid.Empty && view != null)
      {
        Control control = null;

        if (!string.IsNullOrEmpty(instance.Action.Properties["ControlID"]))
        {
          control = view.FindChild(Guid.Parse(instance.Action.Properties["ControlID"]), true) as Control;
        }

        // These checks do not exclude each other: each later match overwrites returnValue, and a
        // failed TryParse resets it to Empty. For example, an ID equal to both ValueProperty and
        // the Field's FieldName ends with the field source's GUID.
        if (control != null)
        {
          if (propertyById.Equals(control.Properties["AssociatedJoinProperty"]) || propertyById.Equals(control.Properties["ValueProperty"]))
          {
            Guid.TryParse(control.Properties["AssociationSO"], out returnValue);
          }

          if (propertyById.Equals(control.Properties["DisplayJoinProperty"]))
          {
            Guid.TryParse(control.Properties["DisplaySO"], out returnValue);
          }

          if (propertyById.Equals(control.Properties["OriginalProperty"]) && !control.IsComposite())
          {
            // An association-bound field with an AssociationSO uses that SmartObject. Otherwise
            // the view's primary source is used.
            if (control.Field?.Source.ContextType == ViewSourceContextType.Association && !string.IsNullOrEmpty(control.Properties["AssociationSO"]))
            {
              Guid.TryParse(control.Properties["AssociationSO"], out returnValue);
            }
            else
            {
              returnValue = _findReference.FindViewPrimarySource(view.Guid);
            }
          }

          if (!string.IsNullOrEmpty(control.Properties["Field"]))
          {
            Field field = view.FindChild(Guid.Parse(control.Properties["Field"]), true) as Field;
            if (field != null && propertyById.Equals(field.FieldName) && field.Source != null)
            {
              Guid.TryParse(field.Source.SourceID, out returnValue);
            }
          }
        }
      }

      // Fallbacks in order: the containing view's primary source if it is the ViewID view, then
      // FindViewPrimarySource for ViewID, then the containing view's primary source whatever
      // ViewID says.
      if (returnValue == Guid.Empty && !string.IsNullOrEmpty(instance.Action.Properties["ViewID"]))
      {
        view = instance.FindContainerOfType<View>();
        if (view != null)
        {
          if (view.Guid.Equals(Guid.Parse(instance.Action.Properties["ViewID"])))
          {
            returnValue = view.GetPrimarySourceID();
          }
        }
      }

      if (returnValue == Guid.Empty && !string.IsNullOrEmpty(instance.Action.Properties["ViewID"]))
      {
        returnValue = _findReference.FindViewPrimarySource(Guid.Parse(instance.Action.Properties["ViewID"]));
      }

      if (returnValue == Guid.Empty)
      {
        view = instance.FindContainerOfType<View>();
        if (view != null)
        {
          returnValue = view.GetPrimarySourceID();
        }
      }

      Logger.LogDebugInfo("EventingMappingFactory", "GetSmartObjectGuid()", string.Format(Properties.Resources.LoggingItemReturnValue, returnValue));

      return returnValue;
    }

    /// <summary>
    /// Follows Generate's side choice: a Prop or Inst target uses the source instance GUID, and a
    /// Prop or Inst source uses the target one, which wins when both apply. The first panel of the
    /// containing IPanelContainer with an area item of that GUID gives the view GUID. Otherwise the
    /// result is Empty.
    /// </summary>
    private static Guid GetViewGuid(Mapping instance)
    {
      Guid instanceGuid = Guid.Empty;
      if (instance.TargetType == MappingTargetType.Prop || instance.SourceType == MappingSourceType.Prop || instance.TargetType == MappingTargetType.Inst || instance.SourceType == MappingSourceType.Inst)
      {
        if (instance.TargetType == MappingTargetType.Prop || instance.TargetType == MappingTargetType.Inst)
        {
          instanceGuid = instance.SourceInstanceGuid;
        }

        if (instance.SourceType == MappingSourceType.Prop || instance.SourceType == MappingSourceType.Inst)
        {
          instanceGuid = instance.TargetInstanceGuid;
        }

        if (instanceGuid != Guid.Empty)
        {
          IPanelContainer panelContainer = instance.FindContainerOfType<IPanelContainer>();
          if (panelContainer != null)
          {
            foreach (Panel panel in panelContainer.Panels)
            {
              AreaItem areaItem = panel.FindChild(instanceGuid, true) as AreaItem;
              if (areaItem != null)
              {
                return areaItem.ViewGuid;
              }
            }
          }
        }
      }

      return Guid.Empty;
    }

    /// <summary>
    /// The same panel search, but on the form fetched by GUID. It returns Empty when no panel holds
    /// an area item with targetInstanceGuid.
    /// </summary>
    private Guid GetViewGuidForFormAreaItem(Guid formGuid, Guid targetInstanceGuid)
    {
      IPanelContainer panelContainer = _findReference.FindForm(formGuid).FindContainerOfType<IPanelContainer>();
      if (panelContainer != null)
      {
        foreach (Panel panel in panelContainer.Panels)
        {
          AreaItem areaItem = panel.FindChild(targetInstanceGuid, true) as AreaItem;
          if (areaItem != null)
          {
            return areaItem.ViewGuid;
          }
        }
      }

      return Guid.Empty;
    }

    /// <summary>
    /// Adds one view or form parameter reference. With no artifact GUID given, it is found from the
    /// instance and subform GUIDs. A null artifact, an empty GUID, or a mapping without an action
    /// adds nothing.
    /// </summary>
    private void AddParameterReference(Mapping instance, GetItemOptions options, GetItemResult itemResult, ComplexType referenceComplexType, bool forViewParameter, string name, Guid instanceGuid, Guid subFormGuid, Guid subFormInstanceGuid, Guid parameterMappingArtifactID)
    {
      if (instance.Action != null)
      {
        if (parameterMappingArtifactID.Equals(Guid.Empty))
        {
          Tuple<Guid, FormsArtifactType> artifact = _findReference.FindSourceArtifactTypeAndGuid(instance, instanceGuid, subFormGuid, subFormInstanceGuid);
          if (artifact == null)
          {
            return;
          }

          parameterMappingArtifactID = artifact.Item1;
        }

        if (!parameterMappingArtifactID.Equals(Guid.Empty))
        {
          string fullDisplayName = _formsSessionData.GetActionFullDisplayName(instance.Action);
          PropertyRef paramProperty;
          if (forViewParameter)
          {
            paramProperty = _findReference.FindReferenceViewParameter(parameterMappingArtifactID, name, options, FindOptionFlags.ConstructDummyIfNotFound);
          }
          else
          {
            paramProperty = _findReference.FindReferenceFormParameter(parameterMappingArtifactID, name, options, FindOptionFlags.ConstructDummyIfNotFound);
          }

          // The display name is read here from the session data for each parameter, not taken from
          // Generate.
          itemResult.AddReference(paramProperty, fullDisplayName, referenceComplexType);
        }
      }
    }

    /// <summary>
    /// Compares the upper-invariant form of the name with SystemParameter.SystemParameters. Null or
    /// empty returns false.
    /// </summary>
    public bool IsSystemParameter(string parameter)
    {
      bool returnValue = false;
      if (!string.IsNullOrEmpty(parameter))
      {
        returnValue = SystemParameter.SystemParameters.Contains(parameter.ToUpperInvariant());
      }

      return returnValue;
    }
    #endregion

    #region IDisposable
    /// <summary>
    /// Clears the imported services and Logger only on the first call and marks the instance
    /// disposed. base.Dispose runs on every call.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (!_isDisposed)
      {
        _findReference = null;
        _sourceMappingsFactory = null;
        Logger = null;
        _formsSessionData = null;

        _isDisposed = true;
      }

      base.Dispose(disposing);
    }
    #endregion
  }
}
