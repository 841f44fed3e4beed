/*
 * Exposes conditional start rules that hang off SharePoint workflow event settings as model types,
 * and writes edited rules back to SharePoint. On the read side, FindTypeReferences lists one type
 * reference per event setting that carries a rule. GetComplexType fetches a single rule as XML
 * through GetCSRXmlString and parses it, then ToComplexType and AddProperties turn its filter
 * lines and filter groups into nested complex types, along with references to the list fields they
 * use and to the owning event setting. On the write side, Deploy clears the data service cache and
 * reloads the event setting. AlterConditionalStartRule then regenerates filter line names and the
 * rule name, and CSRComplexTypeToXml rebuilds the rule before it is saved through the same
 * SPDataService. Reading and writing depend on every filter line member being present under its
 * canonical name, because the write side finds members by name.
 */
namespace SourceCode.Runtime.Services.SharePoint.ConditionalStartRule
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel.Composition;
  using System.Globalization;
  using System.Linq;
  using System.Security.Principal;
  using System.Text;
  using System.Xml.Linq;
  using SourceCode.ComponentModel;
  using SourceCode.ComponentModel.Design;
  using SourceCode.ComponentModel.Services;
  using SourceCode.Logging;
  using SourceCode.Runtime.Services.Extensibility;
  using SourceCode.Runtime.Services.SharePoint.Interfaces;
  using SourceCode.Runtime.Services.SharePoint.Objects;
  using SourceCode.SharePoint15.WorkflowIntegration.Objects.ConditionalStartRules;
  using SourceCode.Text.RegularExpressions;

  /// <summary>
  /// Registers the class as a runtime service for the ConditionalStartRule type in the SharePoint
  /// urn, with Get, GetOperations and name matching, and also for the Items urn, which is the root
  /// of every namespace this class builds.
  /// </summary>
  [RuntimeServiceExport]
  [HandlesType("ConditionalStartRule", "urn:SourceCode/SharePoint", HandlesTypeFlags.Get | HandlesTypeFlags.GetOperations | HandlesTypeFlags.NameMatch)]
  [HandlesType("urn:SourceCode/SharePoint/Items")]
  public class ConditionalStartRuleRuntimeService : SharePointRuntimeService
  {
    /// <summary>
    /// Filled by composition through the Import when the parameterless constructor is used, and
    /// assigned directly by the other constructor; every SharePoint read and the final save in
    /// Deploy go through this field.
    /// </summary>
    [Import(typeof(ISPDataService))]
    internal ISPDataService SPDataService;

    /// <summary>
    /// Leaves SPDataService unset, so it is only usable once composition has filled the Import; the
    /// base logger may also be absent, which is why Deploy checks _logger before logging.
    /// </summary>
    public ConditionalStartRuleRuntimeService()
      : base()
    {
    }

    /// <summary>
    /// The arguments reach the base constructor before the checks below run; sessionName is passed
    /// on without any check.
    /// </summary>
    public ConditionalStartRuleRuntimeService(ISPDataService spDataService, IQueryContext queryContext, ILogger logger, string sessionName)
      : base(spDataService, queryContext, logger, sessionName)
    {
      if (spDataService == null)
      {
        throw new ArgumentException("spDataService");
      }

      if (queryContext == null)
      {
        throw new ArgumentException("queryContext");
      }

      if (logger == null)
      {
        throw new ArgumentException("logger");
      }

      this.SPDataService = spDataService;
    }

    /// <summary>
    /// Returns type references for the conditional start rules of one workflow event setting,
    /// located by the five names packed into the requested item's namespace. It returns an empty
    /// list when the item's base type is set but does not inherit from ConditionalStartRule, when
    /// the root namespace does not match the Items urn, or when any of the five names is empty.
    /// </summary>
    public override IEnumerable<TypedItemRefBase> FindTypeReferences(QueryItemOptions options)
    {
      if (options == null)
      {
        throw new ArgumentNullException(nameof(options));
      }

      // A direct cast, so an Item that is not a TypeRef throws InvalidCastException; a TypeRef
      // with a null BaseType is still examined below.
      TypeRef itemTypeRef = (TypeRef)options.Item;

      if (itemTypeRef.BaseType != null && !itemTypeRef.BaseType.IsInheritedFrom("ConditionalStartRule", "urn:SourceCode/SharePoint"))
      {
        return new List<TypeRef>();
      }

      List<TypeRef> typeReferences = new List<TypeRef>();
      // The extracted root namespace is the wildcard pattern and the fixed Items urn is the input,
      // so a root given as a pattern can still select this service; the context sets name-match,
      // precompiled and culture-invariant matching for Wildcard.Create inside it.
      using (Wildcard.OpenContext(WildcardOptions.NameMatch | WildcardOptions.PreCompile | WildcardOptions.CultureInvariant))
      {
        TypeRef csrTypeRef;
        // Reading the dictionary by key throws KeyNotFoundException if ExtractObjects did not
        // supply one of the keys used below.
        Dictionary<string, string> sharePointObjects = Helper.ExtractObjects(itemTypeRef, out csrTypeRef);

        if (Wildcard.Create(sharePointObjects["RootNamespace"]).IsMatch("urn:SourceCode/SharePoint/Items"))
        {
          string workflowEventSettingName = sharePointObjects["WorkflowEventSettingName"];
          string workflowSettingName = sharePointObjects["WorkflowSettingName"];
          string listTitle = sharePointObjects["ListTitle"];
          string siteURL = sharePointObjects["SiteURL"];
          string serverURL = sharePointObjects["ServerURL"];
          // All five segments must be non-empty, otherwise control falls out of the block to the
          // empty list at the end.
          if (!string.IsNullOrEmpty(workflowEventSettingName) && !string.IsNullOrEmpty(workflowSettingName) && !string.IsNullOrEmpty(listTitle) && !string.IsNullOrEmpty(siteURL) && !string.IsNullOrEmpty(serverURL))
          {
            IEnumerable<ISPWorkflowEventSetting> workflowEventSettings = this.SPDataService.GetWorkflowEventSettings(serverURL, siteURL, listTitle, workflowSettingName, workflowEventSettingName);

            List<TypeRef> conditionalStartRules = new List<TypeRef>();

            // Built once from the requested names before the loop, so every returned reference
            // gets this same parent namespace, ending in the requested event setting name under
            // the conditional start rule atom.
            FormalNamespace parentNamespace = GetParentNamespaceInternal(serverURL, siteURL, listTitle, workflowSettingName, workflowEventSettingName);

            foreach (ISPWorkflowEventSetting workflowEventSetting in workflowEventSettings)
            {
              // Event settings without a rule are skipped, so the result can be empty even when
              // settings exist.
              if (workflowEventSetting.ConditionalStartRule != null)
              {
                conditionalStartRules.Add(this.ToTypeRef(workflowEventSetting.ConditionalStartRule, parentNamespace, options));
              }
            }

            return conditionalStartRules;
          }
        }
      }

      return new List<TypeRef>();
    }

    /// <summary>
    /// Builds the reference from constants and the namespace only; the rule's contents and the
    /// options are null-checked but do not change the result.
    /// </summary>
    public TypeRef ToTypeRef(IConditionalStartRule conditionalStartRule, FormalNamespace formalNamespace, QueryItemOptions options)
    {
      if (conditionalStartRule == null)
      {
        throw new ArgumentNullException(nameof(conditionalStartRule));
      }

      if (formalNamespace == null)
      {
        throw new ArgumentNullException(nameof(formalNamespace));
      }

      if (options == null)
      {
        throw new ArgumentNullException(nameof(options));
      }

      // The name is always Helper.SmartObjectNames.CSR, so rules are told apart only by
      // formalNamespace; ToComplexType uses the same name and base type so the full type matches
      // this reference.
      TypeRef typeRef = new TypeRef(Helper.SmartObjectNames.CSR, formalNamespace.ToString(), Helper.BaseTypes.ConditionalStartRuleItemTypeBase);

      return typeRef;
    }

    /// <summary>
    /// Loads the rule named by options.Item and returns it as a complex type, or returns an empty
    /// GetItemResult when GetCSRXmlString finds no rule.
    /// </summary>
    public override GetItemResult GetComplexType(GetItemOptions options)
    {
      if (options == null)
      {
        throw new ArgumentNullException(nameof(options));
      }

      FormalNamespace formalNamespace;
      // On failure this returns an empty string and a null namespace, so the whitespace check
      // below also covers the null formalNamespace that ToComplexType would reject.
      string csrString = GetCSRXmlString(options, out formalNamespace);

      if (!string.IsNullOrWhiteSpace(csrString))
      {
        // The rule is round-tripped through XML so that the concrete ConditionalStartRule, with
        // its Filters and Groups collections, is available to ToComplexType and AddProperties.
        ConditionalStartRule cs = ConditionalStartRule.Parse(XElement.Parse(csrString));

        TypeRef csrTypeRef;
        // Extracted a second time to get the list, site and workflow names; the as-cast yields
        // null for a non-TypeRef item.
        Dictionary<string, string> sharePointObjects = Helper.ExtractObjects(options.Item as TypeRef, out csrTypeRef);

        // The constructor takes the list title, server URL and site URL in that order; the site
        // URL is later read back as SiteRelativeUrl when the reference namespaces are built.
        SharePointNamespaceContext sharePointNamespaceContext = new SharePointNamespaceContext(sharePointObjects["ListTitle"], sharePointObjects["ServerURL"], sharePointObjects["SiteURL"]);
        sharePointNamespaceContext.WorkflowName = sharePointObjects["WorkflowSettingName"];
        sharePointNamespaceContext.EventType = sharePointObjects["WorkflowEventSettingName"];

        GetItemResult result = new GetItemResult(this.ToComplexType(cs, formalNamespace, options, sharePointNamespaceContext));
        return result;
      }

      return new GetItemResult();
    }

    /// <summary>
    /// Maps a parsed rule into a complex type whose members and references depend on the option
    /// flags: Properties adds the rule and filter members, References adds field and event setting
    /// references. The display name and the CustomUI flag are always set.
    /// </summary>
    public ComplexType ToComplexType(ConditionalStartRule conditionalStartRule, FormalNamespace parentNamespace, GetItemOptions options, SharePointNamespaceContext sharePointNamespaceContext)
    {
      if (conditionalStartRule == null)
      {
        throw new ArgumentNullException(nameof(conditionalStartRule));
      }

      if (parentNamespace == null)
      {
        throw new ArgumentNullException(nameof(parentNamespace));
      }

      if (options == null)
      {
        throw new ArgumentNullException(nameof(options));
      }

      if (sharePointNamespaceContext == null)
      {
        throw new ArgumentNullException(nameof(sharePointNamespaceContext));
      }

      // Same name, namespace and base type as ToTypeRef produces, so the full type lines up with
      // the reference returned by FindTypeReferences.
      ComplexType csrComplexType = new ComplexType(Helper.SmartObjectNames.CSR, parentNamespace.ToString(), Helper.BaseTypes.ConditionalStartRuleItemTypeBase);

      if (options.Contains(GetOptionFlags.Properties))
      {
        FormalNamespace propertyNamespace = Helper.GetPropertyNamespace(options);
        // The property namespace comes from the options rather than from parentNamespace, and each
        // filter line and group derives its own namespace from its root.
        this.AddProperties(csrComplexType, conditionalStartRule, propertyNamespace);
      }

      // add field references since the conditional start rule has a reference on a field
      if (options.Contains(GetOptionFlags.References))
      {
        // Field references come first, then the single reference to the owning event setting,
        // which Deploy later finds by its base type.
        this.AddFieldReferencesForConditionalStartRules(csrComplexType, conditionalStartRule, sharePointNamespaceContext);

        // Builds Items, then server, then site, then list (with the workflow setting atom), then
        // workflow name (with the event setting atom); this is the chain from
        // GetParentNamespaceInternal without its last level.
        FormalNamespace eventsTypeNamespace = new FormalNamespace(new FormalNamespace(new FormalNamespace(new FormalNamespace(Helper.SmartObjectNames.ItemsNamespace, sharePointNamespaceContext.ServerUrl).ToString(), sharePointNamespaceContext.SiteRelativeUrl).ToString(), sharePointNamespaceContext.ListTitle, new FormalNamespaceAtom(Helper.SmartObjectNames.NamespaceAtomWFSetting)).ToString(), sharePointNamespaceContext.WorkflowName, new FormalNamespaceAtom(Helper.SmartObjectNames.NamespaceAtomWFEventSetting));

        // The event type string is the type name here, so the reference points at the event
        // setting that owns this rule.
        TypeRef typeReference = new TypeRef(sharePointNamespaceContext.EventType, eventsTypeNamespace.ToString(), Helper.BaseTypes.WorkflowEventSettingItemTypeBase);

        // Deploy finds this reference again by checking that its base type inherits from
        // WorkflowEventSettingItemTypeBase.
        csrComplexType.References.Add(typeReference);
      }

      // For example, WorkflowName "Approval" and EventType "ItemAdded" give "ConditionalStartRule
      // for Approval on ItemAdded"; the invariant culture keeps the format the same on every
      // server.
      csrComplexType.DisplayName = string.Format(CultureInfo.InvariantCulture, "{0} for {1} on {2}", "ConditionalStartRule", sharePointNamespaceContext.WorkflowName, sharePointNamespaceContext.EventType);
      // Added with OR, so any flags already on the new type are kept.
      csrComplexType.Flags |= ComplexTypeFlags.CustomUI;

      return csrComplexType;
    }

    /// <summary>
    /// Adds the rule's Name and EventType, then one nested complex type per filter line, then one
    /// per filter group. Every filter line gets the full set of left and right properties, whatever
    /// its sources are. This matters because CTtoFilterLine, SetConditionElement and
    /// RefactorFilterLine look members up by name and call GetValue on the result.
    /// </summary>
    private void AddProperties(ComplexType conditionalStartRuleCT, ConditionalStartRule conditionalStartRule, FormalNamespace propertyNamespace)
    {
      if (conditionalStartRuleCT == null)
      {
        throw new ArgumentNullException(nameof(conditionalStartRuleCT));
      }

      if (conditionalStartRule == null)
      {
        throw new ArgumentNullException(nameof(conditionalStartRule));
      }

      if (propertyNamespace == null)
      {
        throw new ArgumentNullException(nameof(propertyNamespace));
      }

      // Name (calculated through FilterLines hence ReadOnly)
      Property nameProperty = new Property(Helper.SmartObjectNames.PropertyCanonicalNames.Name, propertyNamespace.ToString(), new TypeRef(DataType.Text), AssignableModifiers.ReadOnly, new ValueRef(DataType.Text, conditionalStartRule.Name));
      // Read-only because AlterCSRNameProperty rebuilds it from the filter line names on each
      // deploy.
      conditionalStartRuleCT.Members.Add(nameProperty);

      // EventType
      Property eventTypeProperty = new Property(Helper.SmartObjectNames.PropertyCanonicalNames.EventType, propertyNamespace.ToString(), new TypeRef(DataType.Number), AssignableModifiers.ReadOnly, new ValueRef(DataType.Number, conditionalStartRule.EventType));
      // Stored as a Number property; CSRComplexTypeToXml reads it back with int.Parse.
      conditionalStartRuleCT.Members.Add(eventTypeProperty);

      // Filter lines are added in collection order, and CSRComplexTypeToXml rebuilds Filters in
      // member order, so the order survives the round trip.
      foreach (FilterLine filterLine in conditionalStartRule.Filters)
      {
        // Named after the filter line, so line names must be unique to stay distinguishable among
        // the rule's members.
        ComplexType filterLineCT = new ComplexType(filterLine.Name, propertyNamespace.ToString(), Helper.BaseTypes.ConditionalStartRuleFilterItemTypeBase);

        // Each line gets its own namespace made from the root, the line name and the filter
        // property atom, so the same canonical property names on different lines do not collide.
        FormalNamespace filterLinePropertyNamespace = new FormalNamespace(propertyNamespace.RootNamespace, filterLine.Name, new FormalNamespaceAtom(Helper.SmartObjectNames.NamespaceAtomCSRFilterProperty));

        // Name
        Property filterLineNameProperty = new Property(Helper.SmartObjectNames.PropertyCanonicalNames.Name, filterLinePropertyNamespace.ToString(), new TypeRef(DataType.Text), AssignableModifiers.Assignable, new ValueRef(DataType.Text, filterLine.Name));
        // The line Name is assignable here, but RefactorFilterLine overwrites it on every deploy
        // from the operator and the two field texts.
        filterLineCT.Members.Add(filterLineNameProperty);

        // LogicalOperator
        Property filterLineLogicalOperatorProperty = new Property(Helper.SmartObjectNames.PropertyCanonicalNames.LogicalOperator, filterLinePropertyNamespace.ToString(), new TypeRef(DataType.Text), AssignableModifiers.ReadOnly, new ValueRef(DataType.Text, filterLine.LogicalOperator));
        // The enum value is stored as text; CTtoFilterLine and AlterCSRNameProperty turn it back
        // with Enum.Parse, so the text must stay an enum member name.
        filterLineCT.Members.Add(filterLineLogicalOperatorProperty);

        // Operator
        Property filterLineOperatorProperty = new Property(Helper.SmartObjectNames.PropertyCanonicalNames.Operator, filterLinePropertyNamespace.ToString(), new TypeRef(DataType.Text), AssignableModifiers.ReadOnly, new ValueRef(DataType.Text, filterLine.Operator));
        // Stored as text and parsed back into Operator by CTtoFilterLine; RefactorFilterLine
        // passes the raw text to GenerateTitle.
        filterLineCT.Members.Add(filterLineOperatorProperty);

        // LeftKey
        Property leftKeyProperty = new Property(Helper.SmartObjectNames.PropertyCanonicalNames.LeftKey, filterLinePropertyNamespace.ToString(), new TypeRef(DataType.Text), AssignableModifiers.Assignable, new ValueRef(DataType.Text, ((ConditionElement)filterLine.Left).Key));
        // Left is cast straight to ConditionElement here, without the null check used for the
        // source fields below.
        filterLineCT.Members.Add(leftKeyProperty);

        // LeftValue
        Property leftValueProperty = new Property(Helper.SmartObjectNames.PropertyCanonicalNames.LeftValue, filterLinePropertyNamespace.ToString(), new TypeRef(DataType.Any), AssignableModifiers.Assignable, new ValueRef(DataType.Any, ((ConditionElement)filterLine.Left).Value));
        // Typed Any so that literal comparison values of any data type pass through;
        // RefactorFilterLine uses RightValue as the fallback label.
        filterLineCT.Members.Add(leftValueProperty);

        // This and the following blocks default to false or an empty string when the left source
        // is not a SharePointField, so the members always exist even for literal operands.
        bool leftSourceFieldBeforeProperty = false;
        if (filterLine.Left != null && ((ConditionElement)filterLine.Left).Source != null && ((ConditionElement)filterLine.Left).Source is SharePointField)
        {
          leftSourceFieldBeforeProperty = ((SharePointField)((ConditionElement)filterLine.Left).Source).BeforeProperty;
        }

        // Stored as YesNo and parsed later with bool.Parse; a blank value leaves the flag false.
        Property leftFieldBeforeProperty = new Property(Helper.SmartObjectNames.PropertyCanonicalNames.LeftSourceFieldBeforeProperty, filterLinePropertyNamespace.ToString(), new TypeRef(DataType.YesNo), AssignableModifiers.ReadOnly, new ValueRef(DataType.YesNo, leftSourceFieldBeforeProperty));
        filterLineCT.Members.Add(leftFieldBeforeProperty);

        // FieldTitle is the label RefactorFilterLine starts from when it rebuilds the line name.
        string leftSourceFieldFieldTitle = string.Empty;
        if (filterLine.Left != null && ((ConditionElement)filterLine.Left).Source != null && ((ConditionElement)filterLine.Left).Source is SharePointField)
        {
          leftSourceFieldFieldTitle = ((SharePointField)((ConditionElement)filterLine.Left).Source).FieldTitle;
        }

        Property leftFieldFieldTitleProperty = new Property(Helper.SmartObjectNames.PropertyCanonicalNames.LeftSourceFieldFieldTitle, filterLinePropertyNamespace.ToString(), new TypeRef(DataType.Text), AssignableModifiers.Assignable, new ValueRef(DataType.Text, leftSourceFieldFieldTitle));
        filterLineCT.Members.Add(leftFieldFieldTitleProperty);

        // A blank internal name here means SetConditionElement will not recreate a SharePointField
        // source for this side, and AddFieldToList skips it.
        string leftSourceFieldInternalName = string.Empty;
        if (filterLine.Left != null && ((ConditionElement)filterLine.Left).Source != null && ((ConditionElement)filterLine.Left).Source is SharePointField)
        {
          leftSourceFieldInternalName = ((SharePointField)((ConditionElement)filterLine.Left).Source).FieldInternalName;
        }

        Property leftFieldInternalName = new Property(Helper.SmartObjectNames.PropertyCanonicalNames.LeftSourceFieldInternalName, filterLinePropertyNamespace.ToString(), new TypeRef(DataType.Text), AssignableModifiers.Assignable, new ValueRef(DataType.Text, leftSourceFieldInternalName));
        filterLineCT.Members.Add(leftFieldInternalName);

        // Title holds the text shown for the field, which RefactorFilterLine sets to the field
        // title followed by the before-property text when BeforeProperty is true.
        string leftSourceFieldTitle = string.Empty;
        if (filterLine.Left != null && ((ConditionElement)filterLine.Left).Source != null && ((ConditionElement)filterLine.Left).Source is SharePointField)
        {
          leftSourceFieldTitle = ((SharePointField)((ConditionElement)filterLine.Left).Source).Title;
        }

        Property leftSourceFieldTitle1 = new Property(Helper.SmartObjectNames.PropertyCanonicalNames.LeftSourceFieldTitle, filterLinePropertyNamespace.ToString(), new TypeRef(DataType.Text), AssignableModifiers.Assignable, new ValueRef(DataType.Text, leftSourceFieldTitle));
        filterLineCT.Members.Add(leftSourceFieldTitle1);

        string leftSourceFieldSPProperty = string.Empty;
        if (filterLine.Left != null && ((ConditionElement)filterLine.Left).Source != null && ((ConditionElement)filterLine.Left).Source is SharePointField)
        {
          leftSourceFieldSPProperty = ((SharePointField)((ConditionElement)filterLine.Left).Source).FieldSmartObjectPropertyType;
        }

        Property leftSourceFieldSPProperty1 = new Property(Helper.SmartObjectNames.PropertyCanonicalNames.LeftSourceFieldSmartObjectPropertyType, filterLinePropertyNamespace.ToString(), new TypeRef(DataType.Text), AssignableModifiers.Assignable, new ValueRef(DataType.Text, leftSourceFieldSPProperty));
        filterLineCT.Members.Add(leftSourceFieldSPProperty1);

        string leftSourceFieldTypeAsString = string.Empty;
        if (filterLine.Left != null && ((ConditionElement)filterLine.Left).Source != null && ((ConditionElement)filterLine.Left).Source is SharePointField)
        {
          leftSourceFieldTypeAsString = ((SharePointField)((ConditionElement)filterLine.Left).Source).FieldTypeAsString;
        }

        Property leftSourceFieldTypeAsString1 = new Property(Helper.SmartObjectNames.PropertyCanonicalNames.LeftSourceFieldTypeAsString, filterLinePropertyNamespace.ToString(), new TypeRef(DataType.Text), AssignableModifiers.Assignable, new ValueRef(DataType.Text, leftSourceFieldTypeAsString));
        filterLineCT.Members.Add(leftSourceFieldTypeAsString1);

        // RightKey
        Property rightKeyProperty = new Property(Helper.SmartObjectNames.PropertyCanonicalNames.RightKey, filterLinePropertyNamespace.ToString(), new TypeRef(DataType.Text), AssignableModifiers.Assignable, new ValueRef(DataType.Text, ((ConditionElement)filterLine.Right).Key));
        filterLineCT.Members.Add(rightKeyProperty);

        // RightValue
        Property rightValueProperty = new Property(Helper.SmartObjectNames.PropertyCanonicalNames.RightValue, filterLinePropertyNamespace.ToString(), new TypeRef(DataType.Any), AssignableModifiers.Assignable, new ValueRef(DataType.Any, ((ConditionElement)filterLine.Right).Value));
        filterLineCT.Members.Add(rightValueProperty);

        // Same defaulting as the left side, so each filter line carries both sets of source
        // members.
        bool rightSourceFieldBeforeProperty = false;
        if (filterLine.Right != null && ((ConditionElement)filterLine.Right).Source != null && ((ConditionElement)filterLine.Right).Source is SharePointField)
        {
          rightSourceFieldBeforeProperty = ((SharePointField)((ConditionElement)filterLine.Right).Source).BeforeProperty;
        }

        Property rightFieldBeforeProperty = new Property(Helper.SmartObjectNames.PropertyCanonicalNames.RightSourceFieldBeforeProperty, filterLinePropertyNamespace.ToString(), new TypeRef(DataType.YesNo), AssignableModifiers.ReadOnly, new ValueRef(DataType.YesNo, rightSourceFieldBeforeProperty));
        filterLineCT.Members.Add(rightFieldBeforeProperty);

        string rightSourceFieldFieldTitle = string.Empty;
        if (filterLine.Right != null && ((ConditionElement)filterLine.Right).Source != null && ((ConditionElement)filterLine.Right).Source is SharePointField)
        {
          rightSourceFieldFieldTitle = ((SharePointField)((ConditionElement)filterLine.Right).Source).FieldTitle;
        }

        Property rightFieldFieldTitleProperty = new Property(Helper.SmartObjectNames.PropertyCanonicalNames.RightSourceFieldFieldTitle, filterLinePropertyNamespace.ToString(), new TypeRef(DataType.Text), AssignableModifiers.Assignable, new ValueRef(DataType.Text, rightSourceFieldFieldTitle));
        filterLineCT.Members.Add(rightFieldFieldTitleProperty);

        string rightSourceFieldTitle = string.Empty;
        if (filterLine.Right != null && ((ConditionElement)filterLine.Right).Source != null && ((ConditionElement)filterLine.Right).Source is SharePointField)
        {
          rightSourceFieldTitle = ((SharePointField)((ConditionElement)filterLine.Right).Source).Title;
        }

        Property rightFieldTitle1 = new Property(Helper.SmartObjectNames.PropertyCanonicalNames.RightSourceFieldTitle, filterLinePropertyNamespace.ToString(), new TypeRef(DataType.Text), AssignableModifiers.Assignable, new ValueRef(DataType.Text, rightSourceFieldTitle));
        filterLineCT.Members.Add(rightFieldTitle1);

        string rightSourceFieldInternalName = string.Empty;
        if (filterLine.Right != null && ((ConditionElement)filterLine.Right).Source != null && ((ConditionElement)filterLine.Right).Source is SharePointField)
        {
          rightSourceFieldInternalName = ((SharePointField)((ConditionElement)filterLine.Right).Source).FieldInternalName;
        }

        Property rightFieldInternalName = new Property(Helper.SmartObjectNames.PropertyCanonicalNames.RightSourceFieldInternalName, filterLinePropertyNamespace.ToString(), new TypeRef(DataType.Text), AssignableModifiers.Assignable, new ValueRef(DataType.Text, rightSourceFieldInternalName));
        filterLineCT.Members.Add(rightFieldInternalName);

        string rightSourceFieldTypeAsString = string.Empty;
        if (filterLine.Right != null && ((ConditionElement)filterLine.Right).Source != null && ((ConditionElement)filterLine.Right).Source is SharePointField)
        {
          rightSourceFieldTypeAsString = ((SharePointField)((ConditionElement)filterLine.Right).Source).FieldTypeAsString;
        }

        Property rightSourceFieldTypeAsString1 = new Property(Helper.SmartObjectNames.PropertyCanonicalNames.RightSourceFieldTypeAsString, filterLinePropertyNamespace.ToString(), new TypeRef(DataType.Text), AssignableModifiers.Assignable, new ValueRef(DataType.Text, rightSourceFieldTypeAsString));
        filterLineCT.Members.Add(rightSourceFieldTypeAsString1);

        string rightSourceFieldSPProperty = string.Empty;
        if (filterLine.Right != null && ((ConditionElement)filterLine.Right).Source != null && ((ConditionElement)filterLine.Right).Source is SharePointField)
        {
          rightSourceFieldSPProperty = ((SharePointField)((ConditionElement)filterLine.Right).Source).FieldSmartObjectPropertyType;
        }

        Property rightSourceFieldSPProperty1 = new Property(Helper.SmartObjectNames.PropertyCanonicalNames.RightSourceFieldSmartObjectPropertyType, filterLinePropertyNamespace.ToString(), new TypeRef(DataType.Text), AssignableModifiers.Assignable, new ValueRef(DataType.Text, rightSourceFieldSPProperty));
        filterLineCT.Members.Add(rightSourceFieldSPProperty1);

        // The line type is added to the rule only after all its members are attached.
        conditionalStartRuleCT.Members.Add(filterLineCT);
      }

      // Groups are added after all the lines; CSRComplexTypeToXml picks them out by base type, so
      // their position among the members does not matter.
      foreach (FilterGroup filterGroup in conditionalStartRule.Groups)
      {
        ComplexType filterGroupCT = new ComplexType(filterGroup.Name, propertyNamespace.ToString(), Helper.BaseTypes.ConditionalStartRuleFilterGroupItemTypeBase);

        // Uses the same filter property atom as the lines, so a group and a line with the same
        // name would share a property namespace.
        FormalNamespace filterGroupPropertyNamespace = new FormalNamespace(propertyNamespace.RootNamespace, filterGroup.Name, new FormalNamespaceAtom(Helper.SmartObjectNames.NamespaceAtomCSRFilterProperty));

        // Name
        Property filterGroupNameProperty = new Property(Helper.SmartObjectNames.PropertyCanonicalNames.Name, filterGroupPropertyNamespace.ToString(), new TypeRef(DataType.Text), AssignableModifiers.Assignable, new ValueRef(DataType.Text, filterGroup.Name));
        filterGroupCT.Members.Add(filterGroupNameProperty);

        // StartIndex
        Property filterGroupStartIndexProperty = new Property(Helper.SmartObjectNames.PropertyCanonicalNames.StartIndex, filterGroupPropertyNamespace.ToString(), new TypeRef(DataType.Decimal), AssignableModifiers.ReadOnly, new ValueRef(DataType.Decimal, filterGroup.StartIndex));
        // Stored as Decimal but read back in CTtoFilterGroup with int.Parse, so the stored text
        // has to be a plain integer.
        filterGroupCT.Members.Add(filterGroupStartIndexProperty);

        // StopIndex
        Property filterGroupStopIndexProperty = new Property(Helper.SmartObjectNames.PropertyCanonicalNames.StopIndex, filterGroupPropertyNamespace.ToString(), new TypeRef(DataType.Decimal), AssignableModifiers.ReadOnly, new ValueRef(DataType.Decimal, filterGroup.StopIndex));
        // StopIndex, like StartIndex, is read-only, so the group's range of lines is not changed
        // through these properties.
        filterGroupCT.Members.Add(filterGroupStopIndexProperty);

        // LogicalOperator
        Property filterGroupLogicalOperatorProperty = new Property(Helper.SmartObjectNames.PropertyCanonicalNames.LogicalOperator, filterGroupPropertyNamespace.ToString(), new TypeRef(DataType.Text), AssignableModifiers.ReadOnly, new ValueRef(DataType.Text, filterGroup.LogicalOperator));
        // Parsed back to LogicalOperator by CTtoFilterGroup.
        filterGroupCT.Members.Add(filterGroupLogicalOperatorProperty);

        conditionalStartRuleCT.Members.Add(filterGroupCT);
      }
    }

    /// <summary>
    /// Returns the XML of the rule that belongs to the event setting named in options.Item,
    /// together with the rule's parent namespace. Otherwise it returns an empty string and a null
    /// namespace, which GetComplexType treats as no result.
    /// </summary>
    private string GetCSRXmlString(GetItemOptions options, out FormalNamespace ctNamespace)
    {
      if (options == null)
      {
        throw new ArgumentNullException(nameof(options));
      }

      TypeRef typeRef = (TypeRef)options.Item;
      FormalNamespace typeNamespace = FormalNamespace.Parse(typeRef.Namespace);

      TypeRef csrTypeRef;
      Dictionary<string, string> sharePointObjects = Helper.ExtractObjects(typeRef, out csrTypeRef);

      string rootNamespace = sharePointObjects["RootNamespace"];

      bool inheritedFromCSR = false;

      // inheritedFromCSR can only become true when csrTypeRef is non-null, so the test below
      // passes exactly when a csrTypeRef was extracted and the root namespace equals the Items urn
      // ignoring case.
      if (csrTypeRef != null)
      {
        inheritedFromCSR = csrTypeRef.IsInheritedFrom("ConditionalStartRule", "urn:SourceCode/SharePoint");
      }

      //// remember, it's possible to get a CSR instance (not a type) if used in the "CSR" property of a workflow item
      if (rootNamespace.Equals("urn:SourceCode/SharePoint/Items", StringComparison.OrdinalIgnoreCase) && (csrTypeRef != null || inheritedFromCSR))
      {
        // Unlike FindTypeReferences, the root here must equal the Items urn; it is not treated as
        // a wildcard pattern.
        string workflowEventSettingName = sharePointObjects["WorkflowEventSettingName"];
        string workflowSettingName = sharePointObjects["WorkflowSettingName"];
        string listTitle = sharePointObjects["ListTitle"];
        string siteURL = sharePointObjects["SiteURL"];
        string serverURL = sharePointObjects["ServerURL"];

        // Any empty segment ends the lookup with the empty result at the bottom.
        if (!string.IsNullOrEmpty(workflowEventSettingName) && !string.IsNullOrEmpty(workflowSettingName) && !string.IsNullOrEmpty(listTitle) && !string.IsNullOrEmpty(siteURL) && !string.IsNullOrEmpty(serverURL))
        {
          // Fetches one setting by all five names; a null setting or a null rule also ends in the
          // empty result.
          ISPWorkflowEventSetting eventSetting = this.SPDataService.GetWorkflowEventSetting(serverURL, siteURL, listTitle, workflowSettingName, workflowEventSettingName);

          if (eventSetting != null)
          {
            IConditionalStartRule conditionalStartRule = eventSetting.ConditionalStartRule;
            if (conditionalStartRule != null)
            {
              // The out value is set only on this success path, paired with a non-empty string.
              ctNamespace = GetParentNamespaceInternal(serverURL, siteURL, listTitle, workflowSettingName, workflowEventSettingName);
              // The rule is serialized to XML so that GetComplexType can parse it into the
              // concrete ConditionalStartRule type.
              return conditionalStartRule.ToXElement().ToString();
            }
          }
        }
      }

      // Both outputs are set on every failure path.
      ctNamespace = null;
      return string.Empty;
    }

    /// <summary>
    /// Collects a field's internal name for reference building; blank or whitespace names are
    /// skipped, and the set's default comparer keeps exact duplicates to one entry.
    /// </summary>
    private void AddFieldToList(SharePointField sharePointField, HashSet<string> targetFieldHashset)
    {
      if (sharePointField == null)
      {
        throw new ArgumentNullException(nameof(sharePointField));
      }

      if (targetFieldHashset == null)
      {
        throw new ArgumentNullException(nameof(targetFieldHashset));
      }

      if (!string.IsNullOrWhiteSpace(sharePointField.FieldInternalName))
      {
        // HashSet.Add returns false for a name already present, so a field used on several lines
        // or on both sides is counted once.
        targetFieldHashset.Add(sharePointField.FieldInternalName);
      }
    }

    /// <summary>
    /// Adds one type reference for each distinct list field used as a source on either side of any
    /// filter line. Internal names that match no field of the list add nothing.
    /// </summary>
    private void AddFieldReferencesForConditionalStartRules(ComplexType conditionalStartRuleCT, ConditionalStartRule conditionalStartRule, SharePointNamespaceContext sharePointNamespaceContext)
    {
      if (conditionalStartRuleCT == null)
      {
        throw new ArgumentNullException(nameof(conditionalStartRuleCT));
      }

      if (conditionalStartRule == null)
      {
        throw new ArgumentNullException(nameof(conditionalStartRule));
      }

      if (sharePointNamespaceContext == null)
      {
        throw new ArgumentNullException(nameof(sharePointNamespaceContext));
      }

      // The set makes sure each internal name produces at most one reference lookup.
      HashSet<string> fieldIdHashset = new HashSet<string>();

      foreach (FilterLine filterLine in conditionalStartRule.Filters)
      {
        // Only SharePointField sources count; literal operands and other source types are ignored.
        if (filterLine.Left != null && ((ConditionElement)filterLine.Left).Source != null && ((ConditionElement)filterLine.Left).Source is SharePointField)
        {
          SharePointField sharePointField = ((SharePointField)((ConditionElement)filterLine.Left).Source);
          this.AddFieldToList(sharePointField, fieldIdHashset);
        }

        if (filterLine.Right != null && ((ConditionElement)filterLine.Right).Source != null && ((ConditionElement)filterLine.Right).Source is SharePointField)
        {
          SharePointField sharePointField = ((SharePointField)((ConditionElement)filterLine.Right).Source);
          this.AddFieldToList(sharePointField, fieldIdHashset);
        }
      }

      // Create type for field value reference
      FormalNamespace fieldTypeNamespace = new FormalNamespace(new FormalNamespace(new FormalNamespace(Helper.SmartObjectNames.ItemsNamespace, sharePointNamespaceContext.ServerUrl).ToString(), sharePointNamespaceContext.SiteRelativeUrl).ToString(), sharePointNamespaceContext.ListTitle);

      // Loads the list's fields once, with "*" as the first argument, and each collected internal
      // name is then matched against this result.
      IEnumerable<ISPField> fields = this.SPDataService.GetSharePointFields("*", sharePointNamespaceContext.ListTitle, sharePointNamespaceContext.ServerUrl, sharePointNamespaceContext.SiteRelativeUrl);

      foreach (string fieldInternalName in fieldIdHashset)
      {
        // Matches internal names ignoring case and takes the first hit; the fields sequence is
        // enumerated once per collected name.
        ISPField field = fields.FirstOrDefault(x => x.InternalName.Equals(fieldInternalName, StringComparison.OrdinalIgnoreCase));

        if (field != null)
        {
          // The reference is named by field.Name, not the internal name; AlterConditionalStartRule
          // later reads Name changes on these references and splits them with
          // SplitDisplayInternalName.
          TypeRef fieldTypeReference = new TypeRef(field.Name, fieldTypeNamespace.ToString(), Helper.BaseTypes.FieldItemTypeBase);
          conditionalStartRuleCT.References.Add(fieldTypeReference);
        }
      }
    }

    /// <summary>
    /// Writes an edited rule back to its event setting. It clears the cache, loads the event
    /// setting named by the rule's reference, alters and serializes the rule, then saves the
    /// setting. If the rule has no event setting reference or the lookup returns nothing, it saves
    /// nothing and the result stays Success. Any exception marks the result Failed and is rethrown.
    /// </summary>
    public override void Deploy(IDeploymentContext context)
    {
      if (context == null)
      {
        throw new ArgumentNullException(nameof(context));
      }

      try
      {
        // As we are deploying from the CSR page, we need to clear SharePoint cache for the current SPCommonContext to pull latest data (otherwise we will not see original new CSR with "Add" but an altered one with "Set" as the original CSR wont exist at this point
        this.SPDataService.ClearCache();

        // Set before the work so that the paths which save nothing still report Success; the catch
        // block replaces it on failure.
        context.Result = new DeploymentResult(DeploymentResultStatus.Success);

        // Cast the context item back to a ComplexType
        ComplexType conditionalStartRuleCT = (ComplexType)((IModelContext)context).Item;

        // Pull out the reference for the workflow event setting
        TypeRef workflowEventTypeReference = conditionalStartRuleCT.References.OfType<TypeRef>().FirstOrDefault(x => x.BaseType.IsInheritedFrom(Helper.BaseTypes.WorkflowEventSettingItemTypeBase.Name, Helper.BaseTypes.WorkflowEventSettingItemTypeBase.Namespace));

        // Without an event setting reference nothing is saved.
        if (workflowEventTypeReference != null)
        {
          // retrieve the workflow event
          GetItemResult gir = this.QueryContext.GetItem(GetItemOptions.CreateInclude(workflowEventTypeReference, (GetOptionFlags)(GetOptionFlags.Properties | GetOptionFlags.PropertiesExpanded | GetOptionFlags.References | GetOptionFlags.MetaData | GetOptionFlags.Operations)));
          // A null result leaves Success in place without saving.
          if (gir != null && gir.Result != null)
          {
            // Turns the loaded event setting type back into the service object that
            // AddUpdateWorkflowEventSettings expects.
            ISPWorkflowEventSetting workFlowEventSetting = WorkflowEventSettingsRuntimeService.ToObject((gir.Result as ComplexType), this.QueryContext, context);

            // Impersonating the zero token reverts to the process identity for this block, so the
            // alteration, the serialization and the SharePoint save run under that identity rather
            // than the caller's.
            using (WindowsIdentity.Impersonate(IntPtr.Zero))
            {
              // Must run before serialization, because it rewrites the filter line names and the
              // rule name in the complex type that is serialized next.
              conditionalStartRuleCT = this.AlterConditionalStartRule(conditionalStartRuleCT, context);

              // CSRComplexTypeToXml always returns an element, so this string is normally
              // non-empty and the check below rarely skips the save.
              string csrString = this.CSRComplexTypeToXml(conditionalStartRuleCT).ToString();
              if (!string.IsNullOrWhiteSpace(csrString))
              {
                // Replaces the setting's rule with one parsed from the rebuilt XML, so only data
                // carried by the complex type survives.
                workFlowEventSetting.ConditionalStartRule = ConditionalStartRule.Parse(XElement.Parse(csrString));

                // fail safe reset in case two runtime services are updated in a smartbox round trip and they share the same object
                workFlowEventSetting.ConditionalStartRule.RequiresSync = true;
                // Set after parsing so that whatever the XML held, the saved rule is flagged to
                // sync and not to override syncing.
                workFlowEventSetting.ConditionalStartRule.OverrideRequiresSync = false;

                // Update the object
                this.SPDataService.AddUpdateWorkflowEventSettings(workFlowEventSetting);
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        // The logger is optional, since the parameterless construction path may leave it unset.
        if (this._logger != null)
        {
          this._logger.LogErrorMessage("SourceCode.Runtime.Services.SharePoint.dll", ex.Message);
        }

        // The result is recorded before rethrowing, so the caller sees both the Failed status and
        // the exception.
        context.Result = new DeploymentResult(DeploymentResultStatus.Failed, ex.Message, ex);
        throw;
      }
    }

    /// <summary>
    /// Rebuilds a filter line's Name from its operator and the texts of its left and right sides.
    /// With all three optional arguments non-blank, any side whose internal name equals
    /// oldInternalFieldName ignoring case gets the new internal name, field title and source title,
    /// and its text becomes the new title. Otherwise both texts only get the before-property text
    /// appended where the flag is set. Name ends as FilterLine.GenerateTitle(left, right,
    /// operator).
    /// </summary>
    private void RefactorFilterLine(ComplexType filterLine, string oldInternalFieldName = "", string newInternalFieldName = "", string newFieldTitle = "")
    {
      // determine field strings for line name
      // filedtitle should never be blank unless the field has been entered manually
      string leftFieldText = filterLine.Members.OfType<Property>().FirstOrDefault(x => x.Name.Equals(Helper.SmartObjectNames.PropertyCanonicalNames.LeftSourceFieldFieldTitle)).GetValue();
      // Starts from the field titles written by AddProperties; these are the labels the
      // regenerated name is built from.
      string rightFieldText = filterLine.Members.OfType<Property>().FirstOrDefault(x => x.Name.Equals(Helper.SmartObjectNames.PropertyCanonicalNames.RightSourceFieldFieldTitle)).GetValue();

      // Both flags stay false unless the YesNo properties hold non-blank text, which bool.Parse
      // then reads.
      bool leftFieldBefore = false, rightFieldBefore = false;

      Property leftProp = filterLine.Members.OfType<Property>().FirstOrDefault(x => x.Name.Equals(Helper.SmartObjectNames.PropertyCanonicalNames.LeftSourceFieldBeforeProperty));

      if (leftProp != null)
      {
        if (!string.IsNullOrWhiteSpace(leftProp.GetValue()))
        {
          leftFieldBefore = bool.Parse(leftProp.GetValue());
        }
      }

      Property rightProp = filterLine.Members.OfType<Property>().FirstOrDefault(x => x.Name.Equals(Helper.SmartObjectNames.PropertyCanonicalNames.RightSourceFieldBeforeProperty));

      if (rightProp != null)
      {
        if (!string.IsNullOrWhiteSpace(rightProp.GetValue()))
        {
          rightFieldBefore = bool.Parse(rightProp.GetValue());
        }
      }

      // A right side with no field title uses the literal comparison value; for example, a line
      // comparing a field with the value "Done" gets "Done" as its right text.
      if (string.IsNullOrWhiteSpace(rightFieldText))
      {
        rightFieldText = filterLine.Members.OfType<Property>().FirstOrDefault(x => x.Name.Equals(Helper.SmartObjectNames.PropertyCanonicalNames.RightValue)).GetValue();
      }

      // Raw operator text, passed through RegenFilterLineName to GenerateTitle.
      string fieldOperator = filterLine.Members.OfType<Property>().FirstOrDefault(x => x.Name.Equals(Helper.SmartObjectNames.PropertyCanonicalNames.Operator)).GetValue();

      // field name changed?
      if (!string.IsNullOrWhiteSpace(oldInternalFieldName) && !string.IsNullOrWhiteSpace(newInternalFieldName) && !string.IsNullOrWhiteSpace(newFieldTitle))
      {
        // Get ref for left and right fields
        Property leftFieldInternalName = filterLine.Members.OfType<Property>().FirstOrDefault(x => x.Name.Equals(Helper.SmartObjectNames.PropertyCanonicalNames.LeftSourceFieldInternalName));

        // Only a side that already has an internal name can be renamed; literal operands are left
        // alone.
        if (leftFieldInternalName != null && !string.IsNullOrWhiteSpace(leftFieldInternalName.GetValue()))
        {
          // did we select a different left field?
          if (oldInternalFieldName.ToString().Equals(leftFieldInternalName.GetValue(), StringComparison.OrdinalIgnoreCase))
          {
            // Change the internal name
            leftFieldInternalName.Value = new ValueRef(newInternalFieldName);

            // Also change the UI text values (come back from client as title)
            Property leftFieldFieldTitle = filterLine.Members.OfType<Property>().FirstOrDefault(x => x.Name.Equals(Helper.SmartObjectNames.PropertyCanonicalNames.LeftSourceFieldFieldTitle));
            Property leftSourceFieldTitle = filterLine.Members.OfType<Property>().FirstOrDefault(x => x.Name.Equals(Helper.SmartObjectNames.PropertyCanonicalNames.LeftSourceFieldTitle));

            if (leftFieldFieldTitle != null && leftSourceFieldTitle != null)
            {
              // Change the fieldtitle name
              leftFieldFieldTitle.Value = new ValueRef(newFieldTitle);

              // Add 'Before' to the name if we need to
              newFieldTitle = leftFieldBefore ? string.Format(CultureInfo.InvariantCulture, "{0} {1}", newFieldTitle, Resources.FilterBeforePropertyDisplayText) : newFieldTitle;

              // Change the fieldtitle name
              leftSourceFieldTitle.Value = new ValueRef(newFieldTitle);

              // Keep track of the title for use in section below
              leftFieldText = newFieldTitle;
            }
          }
        }

        // The right side is checked independently, so a line comparing a field with itself has
        // both sides renamed.
        Property rightFieldProp = filterLine.Members.OfType<Property>().FirstOrDefault(x => x.Name.Equals(Helper.SmartObjectNames.PropertyCanonicalNames.RightSourceFieldInternalName));

        if (rightFieldProp != null && !string.IsNullOrWhiteSpace(rightFieldProp.GetValue()))
        {
          // did we select a different right field than default
          if (oldInternalFieldName.ToString().Equals(rightFieldProp.GetValue(), StringComparison.OrdinalIgnoreCase))
          {
            // Change the internal name
            rightFieldProp.Value = new ValueRef(newInternalFieldName);

            // Also change the UI text values (come back from client as title)
            Property leftFieldFieldTitle = filterLine.Members.OfType<Property>().FirstOrDefault(x => x.Name.Equals(Helper.SmartObjectNames.PropertyCanonicalNames.RightSourceFieldFieldTitle));
            Property leftSourceFieldTitle = filterLine.Members.OfType<Property>().FirstOrDefault(x => x.Name.Equals(Helper.SmartObjectNames.PropertyCanonicalNames.RightSourceFieldTitle));

            if (leftFieldFieldTitle != null && leftSourceFieldTitle != null)
            {
              // Change the fieldtitle name
              leftFieldFieldTitle.Value = new ValueRef(newFieldTitle);

              // Add 'Before' to the name if we need to
              newFieldTitle = rightFieldBefore ? string.Format(CultureInfo.InvariantCulture, "{0} {1}", newFieldTitle, Resources.FilterBeforePropertyDisplayText) : newFieldTitle;

              // Change the fieldtitle name
              leftSourceFieldTitle.Value = new ValueRef(newFieldTitle);

              // Keep track of the title for use in section below
              rightFieldText = newFieldTitle;
            }
          }
        }
      }
      else
      {
        // Add 'Before' to the name if we need to
        rightFieldText = rightFieldBefore ? string.Format(CultureInfo.InvariantCulture, "{0} {1}", rightFieldText, Resources.FilterBeforePropertyDisplayText) : rightFieldText;
        // Without a rename, both texts are labelled here, so an unchanged line's name still shows
        // which sides use the before value.
        leftFieldText = leftFieldBefore ? string.Format(CultureInfo.InvariantCulture, "{0} {1}", leftFieldText, Resources.FilterBeforePropertyDisplayText) : leftFieldText;
      }

      // Finally change the LINE name (not changable by user)
      filterLine.Members.OfType<Property>().FirstOrDefault(x => x.Name.Equals("Name")).Value = new ValueRef(RegenFilterLineName(fieldOperator, leftFieldText, rightFieldText));
    }

    /// <summary>
    /// Applies field renames to the filter lines and then rebuilds the rule name, inside a
    /// changeset on the deployment model that is committed at the end. A rename is detected through
    /// a Name property change on a field reference, and the old and new values are split into title
    /// and internal name. When no reference has such a change, every line's name is simply
    /// regenerated. Returns the same instance it was given.
    /// </summary>
    public ComplexType AlterConditionalStartRule(ComplexType conditionalStartRuleCT, IDeploymentContext context)
    {
      if (conditionalStartRuleCT == null)
      {
        throw new ArgumentNullException(nameof(conditionalStartRuleCT));
      }

      if (context == null)
      {
        throw new ArgumentNullException(nameof(context));
      }

      // Lazily evaluated, so it is enumerated again for each rename and for the plain pass.
      IEnumerable<ComplexType> filterCTList = conditionalStartRuleCT.Members.OfType<ComplexType>().Where(x => x.BaseType.IsInheritedFrom(Helper.BaseTypes.ConditionalStartRuleFilterItemTypeBase.Name, Helper.BaseTypes.ConditionalStartRuleFilterItemTypeBase.Namespace));

      // The edits below are committed only when the end of the block is reached; an exception
      // leaves the changeset disposed without Commit.
      using (IModelChangeset changeset = ((IModelContext)context).Model.CreateChangeset($"UpdateCSRDefinition: {conditionalStartRuleCT.Id}"))
      {
        // Only the field references added by AddFieldReferencesForConditionalStartRules are
        // checked for renames; the event setting reference is filtered out by base type.
        IEnumerable<TypeRef> refCTList = conditionalStartRuleCT.References.OfType<TypeRef>().Where(x => x.BaseType.IsInheritedFrom(Helper.BaseTypes.FieldItemTypeBase.Name, Helper.BaseTypes.FieldItemTypeBase.Namespace));

        // update filter lines for changes to their changed Property values
        bool changesPresent = false;
        foreach (TypeRef typeRef in refCTList)
        {
          // A null change collection means nothing was recorded for that reference.
          ICollection<IModelChange> changes = typeRef.GetChanges();

          if (changes != null)
          {
            // Only the first Name change on a reference is used.
            PropertyChangeInstruction nameChange = changes.OfType<PropertyChangeInstruction>().FirstOrDefault(x => x.Property.Name.Equals("Name"));

            if (nameChange != null)
            {
              // Set as soon as a Name change is seen, so the plain regeneration pass below is
              // skipped even if the old or new value turns out to be null.
              changesPresent = true;

              object oldDisplayInternalName = nameChange.OldValue;

              // For example, an old value "Due Date (DueDate)" yields the internal name "DueDate".
              string oldInternalName = oldDisplayInternalName != null ? SplitDisplayInternalName(oldDisplayInternalName.ToString()).FieldInternalName : string.Empty;

              object newDisplayInternalName = nameChange.NewValue;

              if (oldDisplayInternalName != null && newDisplayInternalName != null)
              {
                SharePointField splitName = SplitDisplayInternalName(newDisplayInternalName.ToString());

                string newInternalName = splitName.FieldInternalName;
                string newDisplayName = splitName.Title;

                // Loop through all the filter lines
                foreach (ComplexType filterLine in filterCTList)
                {
                  // Every filter line is visited; lines that do not use the old internal name
                  // still get their Name regenerated, only without a rename.
                  this.RefactorFilterLine(filterLine, oldInternalName, newInternalName, newDisplayName);
                }
              }
            }
          }
        }

        // With no field renames, every line still gets its Name rebuilt, so edited operators or
        // values show up in the name.
        if (!changesPresent)
        {
          foreach (ComplexType filterLine in filterCTList)
          {
            this.RefactorFilterLine(filterLine);
          }
        }

        // Runs after the lines because the rule name is built from the filter line Names set
        // above.
        this.AlterCSRNameProperty(conditionalStartRuleCT);

        changeset.Commit();
      }

      return conditionalStartRuleCT;
    }

    /// <summary>
    /// Sets the rule's Name by joining its filter line names in member order; a line whose logical
    /// operator is anything other than NotApplicable is preceded by a space, the operator text and
    /// another space.
    /// </summary>
    private void AlterCSRNameProperty(ComplexType conditionalStartRuleCT)
    {
      if (conditionalStartRuleCT == null)
      {
        throw new ArgumentNullException(nameof(conditionalStartRuleCT));
      }

      StringBuilder nameBuilder = new StringBuilder();

      IEnumerable<ComplexType> cFilterList = conditionalStartRuleCT.Members.OfType<ComplexType>().Where(x => x.IsInheritedFrom(Helper.BaseTypes.ConditionalStartRuleFilterItemTypeBase.Name, Helper.BaseTypes.ConditionalStartRuleFilterItemTypeBase.Namespace));

      foreach (ComplexType c in cFilterList)
      {
        // The stored operator text is parsed back to LogicalOperator, so it must be an exact
        // member name or Enum.Parse throws.
        if (((LogicalOperator)Enum.Parse(typeof(LogicalOperator), c.Members.OfType<Property>().FirstOrDefault(x => x.Name.Equals(Helper.SmartObjectNames.PropertyCanonicalNames.LogicalOperator)).GetValue())).Equals(LogicalOperator.NotApplicable))
        {
          // For example, a NotApplicable line named "N1" followed by a line with operator text OP
          // named "N2" gives "N1 OP N2".
          nameBuilder.Append(c.Members.OfType<Property>().FirstOrDefault(x => x.Name.Equals(Helper.SmartObjectNames.PropertyCanonicalNames.Name)).GetValue());
        }
        else
        {
          nameBuilder.Append(' ');
          nameBuilder.Append(c.Members.OfType<Property>().FirstOrDefault(x => x.Name.Equals(Helper.SmartObjectNames.PropertyCanonicalNames.LogicalOperator)).GetValue());
          nameBuilder.Append(' ');
          nameBuilder.Append(c.Members.OfType<Property>().FirstOrDefault(x => x.Name.Equals(Helper.SmartObjectNames.PropertyCanonicalNames.Name)).GetValue());
        }
      }

      // Trimming removes the leading space left when the first line carries an operator, and any
      // trailing whitespace.
      string name = nameBuilder.ToString().TrimEnd().TrimStart();

      conditionalStartRuleCT.Members.OfType<Property>().FirstOrDefault(x => x.Name.Equals(Helper.SmartObjectNames.PropertyCanonicalNames.Name)).Value = new ValueRef(name);
    }

    /// <summary>
    /// Builds a new rule from the complex type: Name and EventType from the rule's own properties,
    /// one filter line per filter member in member order, then one group per group member. It
    /// returns the rule's XML for Deploy to parse and save.
    /// </summary>
    internal XElement CSRComplexTypeToXml(ComplexType conditionalStartRuleCT)
    {
      if (conditionalStartRuleCT == null)
      {
        throw new ArgumentNullException(nameof(conditionalStartRuleCT));
      }

      // Groups and lines are told apart by base type, so a member with neither base type is
      // ignored.
      IEnumerable<ComplexType> cFilterGroupList = conditionalStartRuleCT.Members.OfType<ComplexType>().Where(x => x.BaseType.IsInheritedFrom(Helper.BaseTypes.ConditionalStartRuleFilterGroupItemTypeBase.Name, Helper.BaseTypes.ConditionalStartRuleFilterGroupItemTypeBase.Namespace));

      IEnumerable<ComplexType> cFilterList = conditionalStartRuleCT.Members.OfType<ComplexType>().Where(x => x.BaseType.IsInheritedFrom(Helper.BaseTypes.ConditionalStartRuleFilterItemTypeBase.Name, Helper.BaseTypes.ConditionalStartRuleFilterItemTypeBase.Namespace));

      Property csrNameProperty = conditionalStartRuleCT.Members.OfType<Property>().FirstOrDefault(x => x.Name.Equals(Helper.SmartObjectNames.PropertyCanonicalNames.Name));

      Property csrEventType = conditionalStartRuleCT.Members.OfType<Property>().FirstOrDefault(x => x.Name.Equals(Helper.SmartObjectNames.PropertyCanonicalNames.EventType));

      ConditionalStartRule conditionalStartRule = new ConditionalStartRule();

      // This will make sure that we always rerun ValidateAndFixup as we can't be sure that this CSR was valid/not altered since it left the SmartObject service
      conditionalStartRule.RequiresSync = true;

      conditionalStartRule.Name = csrNameProperty.GetValue();
      // EventType is stored as a Number property and parsed back as an int.
      conditionalStartRule.EventType = int.Parse(csrEventType.GetValue());

      foreach (ComplexType c in cFilterList)
      {
        // Lines are added before groups, keeping the member order from which the group start and
        // stop indices were taken.
        FilterLine filterLine = this.CTtoFilterLine(c);
        conditionalStartRule.Filters.Add(filterLine);
      }

      foreach (ComplexType c in cFilterGroupList)
      {
        FilterGroup filterGroup = this.CTtoFilterGroup(c);
        conditionalStartRule.Groups.Add(filterGroup);
      }

      return conditionalStartRule.ToXElement();
    }

    /// <summary>
    /// Creates a filter line from its Name, parses Operator and LogicalOperator from their stored
    /// text, then fills the line's existing Left and Right elements from the prefixed members.
    /// SetConditionElement rejects a null element, so the FilterLine constructor has to provide
    /// both sides.
    /// </summary>
    private FilterLine CTtoFilterLine(ComplexType filterLineCT)
    {
      if (filterLineCT == null)
      {
        throw new ArgumentNullException(nameof(filterLineCT));
      }

      FilterLine filterLine = new FilterLine(filterLineCT.Members.OfType<Property>().FirstOrDefault(x => x.Name.Equals(Helper.SmartObjectNames.PropertyCanonicalNames.Name)).GetValue());

      // Enum.Parse is case-sensitive here, so the text must match an Operator member name exactly.
      filterLine.Operator = (Operator)Enum.Parse(typeof(Operator), filterLineCT.Members.OfType<Property>().FirstOrDefault(x => x.Name.Equals(Helper.SmartObjectNames.PropertyCanonicalNames.Operator)).GetValue());
      filterLine.LogicalOperator = (LogicalOperator)Enum.Parse(typeof(LogicalOperator), filterLineCT.Members.OfType<Property>().FirstOrDefault(x => x.Name.Equals(Helper.SmartObjectNames.PropertyCanonicalNames.LogicalOperator)).GetValue());

      this.SetConditionElement(filterLine.Left, filterLineCT);
      this.SetConditionElement(filterLine.Right, filterLineCT);

      return filterLine;
    }

    /// <summary>
    /// Rebuilds a group from its Name, LogicalOperator, StartIndex and StopIndex members; the
    /// indices go through int.Parse, so a blank or fractional value throws.
    /// </summary>
    private FilterGroup CTtoFilterGroup(ComplexType filterGroupCT)
    {
      if (filterGroupCT == null)
      {
        throw new ArgumentNullException(nameof(filterGroupCT));
      }

      FilterGroup filterGroup = new FilterGroup(filterGroupCT.Members.OfType<Property>().FirstOrDefault(x => x.Name.Equals(Helper.SmartObjectNames.PropertyCanonicalNames.Name)).GetValue())
      {
        LogicalOperator = (LogicalOperator)Enum.Parse(typeof(LogicalOperator), filterGroupCT.Members.OfType<Property>().FirstOrDefault(x => x.Name.Equals(Helper.SmartObjectNames.PropertyCanonicalNames.LogicalOperator)).GetValue()),
        StartIndex = int.Parse(filterGroupCT.Members.OfType<Property>().FirstOrDefault(x => x.Name.Equals(Helper.SmartObjectNames.PropertyCanonicalNames.StartIndex)).GetValue()),
        StopIndex = int.Parse(filterGroupCT.Members.OfType<Property>().FirstOrDefault(x => x.Name.Equals(Helper.SmartObjectNames.PropertyCanonicalNames.StopIndex)).GetValue())
      };

      return filterGroup;
    }

    /// <summary>
    /// Fills one side of a filter line from the members named with a "Left" or "Right" prefix,
    /// chosen by whether the element is a Left. These lookups use composed strings, so they only
    /// work while the canonical names used in AddProperties equal the prefix plus these suffixes. A
    /// source is attached only when the internal name is non-blank.
    /// </summary>
    private void SetConditionElement(IConditionElement conditionElement, ComplexType filterLineCT)
    {
      if (conditionElement == null)
      {
        throw new ArgumentNullException(nameof(conditionElement));
      }

      if (filterLineCT == null)
      {
        throw new ArgumentNullException(nameof(filterLineCT));
      }

      string leftOrRight = string.Empty;

      if (conditionElement is Left)
      {
        leftOrRight = "Left";
      }
      else
      {
        leftOrRight = "Right";
      }

      // For the left side the lookups become "LeftKey" and "LeftValue"; any element that is not a
      // Left is read with the "Right" prefix.
      conditionElement.Key = filterLineCT.Members.OfType<Property>().FirstOrDefault(x => x.Name.Equals(leftOrRight + "Key")).GetValue();
      conditionElement.Value = filterLineCT.Members.OfType<Property>().FirstOrDefault(x => x.Name.Equals(leftOrRight + "Value")).GetValue();

      string sourceFieldName = filterLineCT.Members.OfType<Property>().FirstOrDefault(x => x.Name.Equals(leftOrRight + "SourceFieldInternalName")).GetValue();

      // A blank internal name leaves the element's Source as the constructor set it, which is how
      // literal operands come back.
      if (!string.IsNullOrWhiteSpace(sourceFieldName))
      {
        SharePointField sharePointField = new SharePointField();
        sharePointField.FieldInternalName = sourceFieldName;
        sharePointField.FieldTitle = filterLineCT.Members.OfType<Property>().FirstOrDefault(x => x.Name.Equals(leftOrRight + "SourceFieldFieldTitle")).GetValue();
        sharePointField.Title = filterLineCT.Members.OfType<Property>().FirstOrDefault(x => x.Name.Equals(leftOrRight + "SourceFieldTitle")).GetValue();
        sharePointField.FieldSmartObjectPropertyType = filterLineCT.Members.OfType<Property>().FirstOrDefault(x => x.Name.Equals(leftOrRight + "SourceFieldSmartObjectPropertyType")).GetValue();
        sharePointField.FieldTypeAsString = filterLineCT.Members.OfType<Property>().FirstOrDefault(x => x.Name.Equals(leftOrRight + "SourceFieldTypeAsString")).GetValue();

        // The before flag is optional: a missing or blank property leaves BeforeProperty at its
        // default.
        Property beforeProp = filterLineCT.Members.OfType<Property>().FirstOrDefault(x => x.Name.Equals(leftOrRight + "SourceFieldBeforeProperty"));
        if (beforeProp != null)
        {
          if (!string.IsNullOrWhiteSpace(beforeProp.GetValue()))
          {
            sharePointField.BeforeProperty = bool.Parse(beforeProp.GetValue());
          }
        }

        conditionElement.Source = sharePointField;
      }
    }

    /// <summary>
    /// Rejects nulls and then hands the three texts to FilterLine.GenerateTitle, which takes left,
    /// right and operator in that order, unlike this method's parameter order.
    /// </summary>
    private static string RegenFilterLineName(string coperator, string leftTitle, string rightTitle)
    {
      if (coperator == null)
      {
        throw new ArgumentNullException(nameof(coperator));
      }

      if (leftTitle == null)
      {
        throw new ArgumentNullException(nameof(leftTitle));
      }

      if (rightTitle == null)
      {
        throw new ArgumentNullException(nameof(rightTitle));
      }

      return FilterLine.GenerateTitle(leftTitle, rightTitle, coperator);
    }

    /// <summary>
    /// Splits text of the form "Title (InternalName)" at the last opening bracket. It assumes one
    /// character between the title and the bracket, and a single closing character at the end. Text
    /// without a bracket is used whole for both parts.
    /// </summary>
    private static SharePointField SplitDisplayInternalName(string fieldCombinedName)
    {
      // Now get the title and internal name
      SharePointField splitSharePointField = new SharePointField();

      if (fieldCombinedName == null)
      {
        throw new ArgumentNullException(nameof(fieldCombinedName));
      }

      // truncate now
      int indexOfBracket = fieldCombinedName.LastIndexOf("(");

      if (indexOfBracket == -1)
      {
        splitSharePointField.FieldInternalName = fieldCombinedName;
        splitSharePointField.Title = fieldCombinedName;
      }
      else
      {
        splitSharePointField.FieldInternalName = fieldCombinedName.Substring(indexOfBracket + 1, fieldCombinedName.Length - indexOfBracket - 2);
        splitSharePointField.Title = fieldCombinedName.Substring(0, indexOfBracket - 1);
      }

      return splitSharePointField;
    }

    /// <summary>
    /// Builds the rule's parent namespace by nesting Items, then server, then site, then list with
    /// the workflow setting atom, then workflow with the event setting atom, then event name with
    /// the conditional start rule atom. Only nulls are rejected; empty names are stopped earlier by
    /// the callers' emptiness checks.
    /// </summary>
    private static FormalNamespace GetParentNamespaceInternal(string serverName, string siteURL, string listTitle, string workflowSettingName, string eventName)
    {
      if (serverName == null)
      {
        throw new ArgumentNullException(nameof(serverName));
      }

      if (siteURL == null)
      {
        throw new ArgumentNullException(nameof(siteURL));
      }

      if (listTitle == null)
      {
        throw new ArgumentNullException(nameof(listTitle));
      }

      if (workflowSettingName == null)
      {
        throw new ArgumentNullException(nameof(workflowSettingName));
      }

      if (eventName == null)
      {
        throw new ArgumentNullException(nameof(eventName));
      }

      return new FormalNamespace(new FormalNamespace(new FormalNamespace(new FormalNamespace(new FormalNamespace(Helper.SmartObjectNames.ItemsNamespace, serverName).ToString(), siteURL).ToString(), listTitle, new FormalNamespaceAtom(Helper.SmartObjectNames.NamespaceAtomWFSetting)).ToString(), workflowSettingName, new FormalNamespaceAtom(Helper.SmartObjectNames.NamespaceAtomWFEventSetting)).ToString(), eventName, new FormalNamespaceAtom(Helper.SmartObjectNames.NamespaceAtomConditionalStartRule));
    }
  }
}
