/*
 * Builds design-time references for a tree control's properties so that renaming, rebinding or
 * removing the objects, properties and methods they point at can be tracked and written back.
 * AnalyzePropertyValue dispatches on the property name: icon properties get references chained
 * under the reference for the IconSourceId property, while the JSON Definition property is parsed
 * into tree sources, and each source and display template gets its own item and, in
 * design-reference mode, references whose Rebind and Unbind delegates edit the parsed objects. The
 * parsed definition is then serialized back into the property. Annotate records reference errors
 * on the parsed objects, and FinalizeReferences walks the reference tree to flag unresolved ones
 * on the control's DataSourceType property.
 */
namespace SourceCode.Forms.Controls.Web.ControlPack.Analysis
{
  using SourceCode.Forms.Authoring;
  using SourceCode.Forms.Utilities.Design;
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Linq;

  /// <summary>
  /// Analyzes a Tree control.
  /// </summary>
  public class TreeAnalyzer : ControlAnalyzer, IAnalyzer
  {
    /// <summary>
    /// Property names matched by the switch in AnalyzePropertyValue and by FinalizeReferences;
    /// DEFINITION_PROPERTY is also compared case-insensitively in SetItemContent.
    /// </summary>
    private const string DEFINITION_PROPERTY = "Definition";
    private const string ICON_SOURCE_ID_PROPERTY = "IconSourceId";
    private const string ICON_SOURCE_PROPERTY = "IconSource";
    private const string ICON_ID_PROPERTY = "IconId";
    private const string ICON_IMAGE_PROPERTY = "IconImage";
    private const string ICON_NAME_PROPERTY = "IconName";
    private const string ICON_METHOD_PROPERTY = "IconMethod";
    private const string DATA_SOURCE_TYPE_PROPERTY = "DataSourceType";

    /// <summary>
    /// Gets the source from UID.
    /// </summary>
    /// <param name="definition">The definition.</param>
    /// <param name="uid">The uid.</param>
    /// <returns></returns>
    private TreeSource GetSourceFromUID(List<TreeSource> definition, Guid uid)
    {
      // Linear scan of the parsed sources that returns the first one whose Uid equals uid. It
      // returns null when none matches, including for an empty list.
      foreach (TreeSource tempSource in definition)
      {
        if (tempSource.Uid == uid)
        {
          return tempSource;
        }
      }
      return null;
    }

    #region ControlAnalyzer Members

    /// <summary>
    /// The three excluded names return before the base analysis runs, so they get neither base nor
    /// tree-specific references. Every other property is analyzed by the base first, and then a
    /// name from the switch adds tree-specific references.
    /// </summary>
    public override void AnalyzePropertyValue(SourceCode.Forms.Authoring.Property property, Reference propertyReference, Item propertyItem, Reference parentReference, Item parentItem)
    {
      //Exclude the AssociationSO and AssociationMethod and ValueProperty properties
      List<string> excludeProperties = new List<string>{"AssociationSO", "AssociationMethod", "ValueProperty"};
      if (excludeProperties.Contains(property.Name))
      {
        return;
      }

      base.AnalyzePropertyValue(property, propertyReference, propertyItem, parentReference, parentItem);

      switch (property.Name)
      {
        // these properties are nested references in the definition, so any
        //    changes to those properties should be updated in the definition also
        case ICON_SOURCE_PROPERTY:

          // if the iconsource property is empty that means it is the default, not 
          //    'SmartObject' or 'SourceCode Icon', in which case there is no work necessary here
          if (property.Value != string.Empty)
          {
            // The IconSource property may sit below the control, so the containing Control is
            // searched for rather than read from the item's parent.
            Control control = property.FindContainerOfType<Control>();
            Property sourceIdProperty = control?.Properties.Get(ICON_SOURCE_ID_PROPERTY);
            Guid iconSourceId;
            // The TryParse result is ignored. A missing property or a value that is not a GUID
            // leaves iconSourceId as Guid.Empty, and the reference is still created with that id.
            Guid.TryParse(sourceIdProperty?.Value, out iconSourceId);

            Reference tempReference;
            var reference = this.EnsureReference(out tempReference, RefAs.TreeIconSource, propertyItem, ReferenceType.Object, iconSourceId, @property.Value, @property.DisplayValue);

            // The accessors and delegates capture this property, so a rename through the reference
            // updates the property's Value and DisplayValue in place. Unbind nulls both.
            reference.NameReference = new Accessor<string>(
              () => property.Value,
              value => property.Value = value);
            reference.DisplayNameReference = new Accessor<string>(
              () => property.DisplayValue,
              value => property.DisplayValue = value);
            reference.Rebind = to =>
            {
              property.Value = to.Name;
              property.DisplayValue = to.DisplayName;
            };
            reference.Unbind = delegate
            {
              property.Value = null;
              property.DisplayValue = null;
            };
          }
          break;

        case DEFINITION_PROPERTY:
          // The Definition property's item is expected to be a direct child of the control's item.
          // If its target is not a Control, null is passed on.
          Control treeControl = propertyItem.Parent.Target as Control;
          AnalyzeDefinitionProprerty(treeControl, property, propertyItem, propertyReference);
          break;
        case ICON_SOURCE_ID_PROPERTY:
          // we can make assumptions about the hierarcy of Analyze calls to know when this icon property has been analyzed
          Reference idRef;
          // The reference is created with no parent reference. The IconId, IconName, IconImage and
          // IconMethod cases then attach their references beneath the reference for this property.
          this.EnsurePropertyExternalReference(out idRef, property, null, ReferenceType.Object, RefAs.TreeIconSource, propertyItem);
          break;
        case ICON_ID_PROPERTY:
          Control iconControl = propertyItem.Parent.Target as Control;
          SourceCode.Forms.Authoring.Property iconSourceIdProperty = iconControl?.Properties.Get(ICON_SOURCE_ID_PROPERTY);
          // EnsureParentReference supplies the object reference for the control's IconSourceId
          // property, and the IconId reference is created as an ObjectProperty under it. The
          // IconName and IconImage cases below follow the same pattern with their own RefAs
          // values.
          Reference iconSourceReference = EnsureParentReference(iconSourceIdProperty, ReferenceType.Object, parentReference, parentItem, SFReferenceAs.PropertyAssociationObject);
          Reference iconIdRef = null;
          this.EnsurePropertyExternalReference(out iconIdRef, property, iconSourceReference, ReferenceType.ObjectProperty, RefAs.TreeIconId, propertyItem);
          break;
        case ICON_NAME_PROPERTY:
          Control iconNameControl = propertyItem.Parent.Target as Control;
          SourceCode.Forms.Authoring.Property iconNameSourceIdProperty = iconNameControl?.Properties.Get(ICON_SOURCE_ID_PROPERTY);
          Reference iconNameSourceReference = EnsureParentReference(iconNameSourceIdProperty, ReferenceType.Object, parentReference, parentItem, SFReferenceAs.PropertyAssociationObject);
          Reference iconNameRef = null;
          this.EnsurePropertyExternalReference(out iconNameRef, property, iconNameSourceReference, ReferenceType.ObjectProperty, RefAs.TreeIconName, propertyItem);
          break;
        case ICON_IMAGE_PROPERTY:
          Control iconImageControl = propertyItem.Parent.Target as Control;
          SourceCode.Forms.Authoring.Property iconImageSourceIdProperty = iconImageControl?.Properties.Get(ICON_SOURCE_ID_PROPERTY);
          Reference iconImageSourceReference = EnsureParentReference(iconImageSourceIdProperty, ReferenceType.Object, parentReference, parentItem, SFReferenceAs.PropertyAssociationObject);
          Reference iconImageRef = null;
          this.EnsurePropertyExternalReference(out iconImageRef, property, iconImageSourceReference, ReferenceType.ObjectProperty, RefAs.TreeIconImage, propertyItem);
          break;
        case ICON_METHOD_PROPERTY:
          Control iconMethodControl = propertyItem.Parent.Target as Control;
          SourceCode.Forms.Authoring.Property iconMethodSourceIdProperty = iconMethodControl?.Properties.Get(ICON_SOURCE_ID_PROPERTY);
          // An IconSourceId of exactly "" skips the method reference, because there is no object
          // for the method to belong to. This case alone creates an ObjectMethod reference rather
          // than an ObjectProperty one.
          if (iconMethodSourceIdProperty.Value != "")
          {
            Reference iconMethodSourceReference = EnsureParentReference(iconMethodSourceIdProperty, ReferenceType.Object, parentReference, parentItem, SFReferenceAs.PropertyAssociationObject);
            Reference iconMethodRef = null;
            this.EnsurePropertyExternalReference(out iconMethodRef, property, iconMethodSourceReference, ReferenceType.ObjectMethod, RefAs.TreeIconMethod, propertyItem);
          }
          break;

      }

    }

    /// <summary>
    /// Analyzes the definition proprerty.
    /// </summary>
    private void AnalyzeDefinitionProprerty(Control control, SourceCode.Forms.Authoring.Property property, Item propertyItem, Reference propertyReference)
    {
      // Parses the JSON definition and builds one item per tree source under propertyItem, then
      // items for its parent source and display templates. At the end the list is stored as the
      // item content and serialized back into the property.
      TreeSourceCollection definitionCollection = new TreeSourceCollection();
      definitionCollection.FromJson(property.Value);
      List<TreeSource> definition = definitionCollection.TreeSources;
      foreach (TreeSource source in definition)
      {
        //If any source has an empty GUID, just return
        if (source.Id == Guid.Empty)
        {
          // This exits the whole method, not just the loop, so propertyItem.Content and the
          // property value are not rewritten. Items already built for earlier sources stay in
          // place.
          return;
        }

        // clear the warnings
        source.ValidationMessages.Clear();

        Item sourceItem = null;
        Reference sourceReference = null;

        foreach (TreeDataSourceTemplate template in source.DisplayTemplate)
        {
          //Changing a Fixed Data element in the Display template Data property to dynamic causes an invalid cast to a string, hence it needs to be cleared
          if (template.Data != null && template.Data.GetType() != typeof(String))
          {
            ((TreeDataSourceTemplateData)template.Data).ValidationMessages.Clear();
          }
        }



        // sourceItem and sourceReference become the parent for the parent-source item, the
        // template items and the design-mode references below.
        this.EnsureCurrentItemAndReference(source, RefType.TreeSource, source.Id, source.Name, source.Display, propertyItem, propertyReference, out sourceItem, out sourceReference);

        // need to add a property to the item representing the uid. It's not a display property, more of a system property or hidden property. 
        //    This value will be required later on when a parent-child relationship is established
        sourceItem.Properties.Add("UID", source.Uid.ToString());

        Item parentSourceItem = null;
        Reference parentSourceReference = null;

        // "(NONE)" marks a root source. Any other value is parsed as the parent's Uid, and
        // Guid.Parse throws if it is not a GUID. A Uid that matches no source just leaves
        // parentSourceItem null.
        if (source.ParentSmartObject != "(NONE)")
        {
          TreeSource parentSource = GetSourceFromUID(definition, Guid.Parse(source.ParentSmartObject));
          if (parentSource != null)
          {
            this.EnsureCurrentItemAndReference(parentSource, RefType.TreeParentSource, parentSource.Id, parentSource.Name, parentSource.Display, sourceItem, sourceReference, out parentSourceItem, out parentSourceReference);
          }
        }



        // Filled only in design-reference mode with the object reference of the current source.
        // Outside that mode it stays empty, so the template lookup below gets null.
        var properties = new Dictionary<string, Reference>();

        // Design reference mode
        if (this.Mode == VisitorMode.DesignReference)
        {
          Reference sourceSchemaReference = null;
          // The object reference for the source. Its Rebind copies the new target's Guid, Name and
          // DisplayName into the source, and Unbind resets Id to Guid.Empty and the names to null.
          var innerReference = this.EnsureReference(out sourceSchemaReference, RefAs.TreeSource, sourceItem, ReferenceType.Object, source.Id, source.Name, source.Display);

          innerReference.GuidReference = new Accessor<Guid>(
            () => source.Id,
            value => source.Id = value);
          innerReference.NameReference = new Accessor<string>(
            () =>  source.Name,
            value => source.Name = value);
          innerReference.DisplayNameReference = new Accessor<string>(
            () => source.Display,
            value => source.Display = value);
          innerReference.Rebind = to =>
          {
            source.Id = to.Guid;
            source.Name = to.Name;
            source.Display = to.DisplayName;
          };
          innerReference.Unbind = () =>
          {
            source.Id = Guid.Empty;
            source.Name = null;
            source.Display = null;
          };

          properties.Add(
            sourceSchemaReference.Guid.ToString(),
            sourceSchemaReference);

          Reference sourceIdPropertySchemaReference = null;
          // The property and method references below are created with sourceSchemaReference as
          // their parent, and GetDisplayText reads that reference's children. The variables named
          // ignore are used only to attach the accessors and delegates.
          var ignore = this.EnsureReference(out sourceIdPropertySchemaReference, RefAs.TreeSourceIdProperty, sourceSchemaReference, sourceItem, ReferenceType.ObjectProperty, Guid.Empty, source.IdProperty, this.GetDisplayText(source.IdProperty, sourceSchemaReference));

          ignore.NameReference = new Accessor<string>(
            () => source.IdProperty,
            value => source.IdProperty = value);
          ignore.Rebind = to =>
          {
            source.IdProperty = to.Name;
          };
          ignore.Unbind = () =>
          {
            source.IdProperty = null;
          };

          Reference sourceValuePropertySchemaReference = null;
          var ignore2 = this.EnsureReference(out sourceValuePropertySchemaReference, RefAs.TreeSourceValueProperty, sourceSchemaReference, sourceItem, ReferenceType.ObjectProperty, Guid.Empty, source.ValueProperty, this.GetDisplayText(source.ValueProperty, sourceSchemaReference));

          ignore2.NameReference = new Accessor<string>(
            () => source.ValueProperty,
            value => source.ValueProperty = value);
          ignore2.Rebind = to =>
          {
            source.ValueProperty = to.Name;
          };
          ignore2.Unbind = () =>
          {
            source.ValueProperty = null;
          };

          Reference sourceMethodSchemaReference = null;
          // The method reference takes its display text from source.MethodDisplayText rather than
          // from a lookup in the object's children.
          var ignore3 = this.EnsureReference(out sourceMethodSchemaReference, RefAs.TreeSourceMethod, sourceSchemaReference, sourceItem, ReferenceType.ObjectMethod, Guid.Empty, source.Method, source.MethodDisplayText);

          ignore3.NameReference = new Accessor<string>(
            () => source.Method,
            value => source.Method = value);
          ignore3.Rebind = to =>
          {
            source.Method = to.Name;
          };
          ignore3.Unbind = () =>
          {
            source.Method = null;
          };

          // don't create a reference if it's custom inputs set and '(NONE)' Method is selected
          if (!string.Equals(source.ParentProperty, "[CUSTOM]", StringComparison.OrdinalIgnoreCase) && !string.Equals(source.ParentProperty, "NO-METHOD-INPUTS", StringComparison.OrdinalIgnoreCase))
          {
            Reference sourceInputsReference = null;
            var ignore4 = this.EnsureReference(out sourceInputsReference, RefAs.TreeSourceParentProperty, sourceSchemaReference, sourceItem, ReferenceType.ObjectProperty, Guid.Empty, source.ParentProperty, this.GetDisplayText(source.ParentProperty, sourceSchemaReference));

            ignore4.NameReference = new Accessor<string>(
              () => source.ParentProperty,
              value => source.ParentProperty = value);
            ignore4.Rebind = to =>
            {
              source.ParentProperty = to.Name;
            };
            ignore4.Unbind = () =>
            {
              source.ParentProperty = null;
            };
          }

          // An icon property reference exists only when Icon is "dynamic", in any casing. Other
          // icon settings name no object property.
          if (string.Equals(source.Icon, "dynamic", StringComparison.OrdinalIgnoreCase))
          {
            Reference sourceIconPropertyReference = null;
            var ignore5 = this.EnsureReference(out sourceIconPropertyReference, RefAs.TreeSourceIconProperty, sourceSchemaReference, sourceItem, ReferenceType.ObjectProperty, Guid.Empty, source.IconProperty, this.GetDisplayText(source.IconProperty, sourceSchemaReference));

            ignore5.NameReference = new Accessor<string>(
              () => source.IconProperty,
              value => source.IconProperty = value);
            ignore5.Rebind = to =>
            {
              source.IconProperty = to.Name;
            };
            ignore5.Unbind = () =>
            {
              source.IconProperty = null;
            };
          }

          if (parentSourceItem != null)
          {
            Reference parentSourceReEnsureference = null;
            // Uses the parent item's own Guid, Name and DisplayName. Rebind stores the new
            // target's Guid string in ParentSmartObject, and Unbind sets it back to the "(NONE)"
            // root marker.
            var innerReference23 = this.EnsureReference(out parentSourceReEnsureference, RefAs.TreeSourceParent, parentSourceItem, ReferenceType.Object, parentSourceItem.Guid, parentSourceItem.Name, parentSourceItem.DisplayName);

            innerReference23.Rebind = to =>
            {
              source.ParentSmartObject = to.Guid.ToString();
            };
            innerReference23.Unbind = () =>
            {
              source.ParentSmartObject = "(NONE)";
            };

          }

        }

        for (int i = 0; i < source.DisplayTemplate.Count; i++)
        {
          TreeDataSourceTemplate template = source.DisplayTemplate[i];

          // The key is source.Id as a string. The schema dictionary only holds entries added in
          // design-reference mode.
          Reference schemaReference = null;
          properties.TryGetValue(source.Id.ToString(), out schemaReference);

          Item templateItem = null;
          Reference templateReference = null;
          // A template item is built for every template in every mode. Only templates whose data
          // is TreeDataSourceTemplateData with SourceType "ObjectProperty" get a further data
          // item.
          this.EnsureCurrentItemAndReference(template, RefType.TreeSourceDisplayTemplate, Guid.Empty, template.Text, null, sourceItem, sourceReference, out templateItem, out templateReference);

          //Check for the dynamic bound properties and add respective references of properties that doesn't exist in integration
          if (string.Equals((template.Data as TreeDataSourceTemplateData)?.SourceType, "ObjectProperty", StringComparison.OrdinalIgnoreCase))
          {
            dynamic data = template.Data;
            Item templateDataItem = null;
            Reference templateDataReference = null;

            // Normalizes a missing SourceID to the empty-GUID string before it is used as the
            // item's name. This change is written back by the serialization at the end of the
            // method.
            if (data.SourceID == "" || data.SourceID == null)
            {
              data.SourceID = Guid.Empty.ToString();
            }

            this.EnsureCurrentItemAndReference(template.Data, RefType.TreeSourceDisplayTemplate, data.DataType, Guid.Empty, data.SourceID, null, templateItem, templateReference, out templateDataItem, out templateDataReference);

            if (this.Mode == VisitorMode.DesignReference)
            {
              if (!string.IsNullOrEmpty(data.SourceID))
              {
                Reference templateDataSchemaReference = null;
                // Created under schemaReference, which is null when the dictionary lookup found no
                // key. Rebind stores the new target's Name as SourceID and its SubType, as a
                // string, as DataType.
                var innerReferenceT = this.EnsureReference(out templateDataSchemaReference, RefAs.TreeSourceDisplayTemplateItem, schemaReference, templateDataItem, ReferenceType.ObjectProperty, Guid.Empty, (string)data.SourceID, null);

                innerReferenceT.NameReference = new Accessor<string>(
                  () => data.SourceID,
                  value => data.SourceID = value);
                innerReferenceT.SubTypeReference = new Accessor<object>(
                  () => data.DataType,
                  value => data.DataType = value == null ? null : value.ToString());
                innerReferenceT.Rebind = to =>
                {
                  data.SourceID = to.Name;
                  data.DataType = to.SubType.ToString();
                };
                innerReferenceT.Unbind = () =>
                {
                  data.SourceID = null;
                  data.DataType = null;
                };
              }
            }
          }
        }
      }

      // The content holds the same list objects that the Rebind and Unbind closures captured. The
      // value is serialized here, so cleared messages and normalized SourceIDs are written back
      // into the property.
      propertyItem.Content = new ItemContent(RefType.TreeDefinition, definition);
      ((SourceCode.Forms.Authoring.Property)propertyItem.Target).Value = TreeSource.ToJson(definition);
    }

    /// <summary>
    /// Writes edited content back into the property. This happens only for the Definition property,
    /// in any casing, and only when the content is a List&lt;TreeSource&gt;; anything else leaves
    /// the property untouched.
    /// </summary>
    public override void SetItemContent(SourceCode.Forms.Authoring.Property property, ItemContent itemContent)
    {
      if (string.Equals(property.Name, DEFINITION_PROPERTY, StringComparison.OrdinalIgnoreCase))
      {
        List<TreeSource> definition = itemContent.Content as List<TreeSource>;
        if (definition != null)
        {
          property.Value = TreeSource.ToJson(definition);
        }
      }
    }

    /// <summary>
    /// Gets the display text.
    /// </summary>
    /// <param name="systemName">Name of the system.</param>
    /// <param name="smartObjectRef">The smart object ref.</param>
    /// <returns></returns>
    private string GetDisplayText(string systemName, Reference smartObjectRef)
    {
      // Returns the DisplayName of the first child whose Name equals systemName, or "" if none
      // matches. For example, with children named "ID" and "Title", asking for "Title" returns
      // that child's display name.
      string displayText = "";
      ReferenceCollection children = smartObjectRef.Children;
      for (int i = 0; i < children.Count; i++)
      {
        if (children[i].Name == systemName)
        {
          displayText = children[i].DisplayName;
          break;
        }
      }
      return displayText;
    }

    #region IAnalyzer Members

    /// <summary>
    /// Lists the four parsed definition types whose items this analyzer handles.
    /// </summary>
    IEnumerable<Type> IAnalyzer.GetSupportedTypes()
    {
      return new Type[] 
      {
        typeof(TreeSource[]),
        typeof(TreeSource),
        typeof(TreeDataSourceTemplate),
        typeof(TreeDataSourceTemplateData)
        };
    }

    /// <summary>
    /// Only the three tree types are checked, each as a ValidationBase. When the item's target is
    /// none of them, nothing is recorded.
    /// </summary>
    void IAnalyzer.Annotate(Reference reference, ReferenceItem item)
    {
      object obj = item.Item.Target;
      ValidationBase validation = null;

      TreeSource typedObj1 = obj as TreeSource;
      if (typedObj1 != null)
      {
        validation = typedObj1;
      }
      else
      {
        TreeDataSourceTemplate typedObj2 = obj as TreeDataSourceTemplate;
        if (typedObj2 != null)
        {
          validation = typedObj2;
        }
        else
        {
          TreeDataSourceTemplateData typedObj3 = obj as TreeDataSourceTemplateData;
          if (typedObj3 != null)
          {
            validation = typedObj3;
          }
        }
      }

      if (validation != null)
      {
        // The message is added to the object's own ValidationMessages. AnalyzeDefinitionProprerty
        // clears these at the start of each pass.
        string msg = base.BuildReferenceErrorMessage(item.ReferenceAs, reference);
        validation.ValidationMessages.Add(msg);
      }
    }

    void IAnalyzer.FinalizeReferences(ReferenceCollection references)
    {
      // The base finalization runs first. The tree pass then starts with an empty visited set, so
      // each call walks the whole collection again.
      base.FinalizeReferences(references);
      this.FinalizeReferences(references, new HashSet<Reference>());
    }

    private Property GetParentProperty(Item item)
    {
      // Walks from the item itself up through its parents and returns the first target that is a
      // Property. It returns null if the chain ends without one.
      Property containingProperty = null;
      Item tempItem = item;
      while (tempItem != null)
      {
        containingProperty = tempItem.Target as Property;
        if (containingProperty != null)
        {
          break;
        }
        tempItem = tempItem.Parent;
      }
      return containingProperty;
    }

    /// <summary>
    /// Depth-first walk over references and their children. The shared set ensures each reference
    /// is processed at most once, even when it appears under more than one parent.
    /// </summary>
    private void FinalizeReferences(ReferenceCollection references, HashSet<Reference> finalizedReferences)
    {
      foreach (Reference reference in references)
      {
        if (!finalizedReferences.Contains(reference))
        {
          finalizedReferences.Add(reference);

          // Only Object, ObjectProperty and ObjectMethod references are checked, and only their
          // children are visited. Children of other reference types are never reached by this
          // walk.
          if (reference.ReferenceType == ReferenceType.Object || reference.ReferenceType == ReferenceType.ObjectProperty || reference.ReferenceType == ReferenceType.ObjectMethod)
          {
            if (reference.ReferenceStatus == ReferenceStatus.Unresolved)
            {
              // get the relative property associations
              // Select: Project anonymous types
              // Where: filter
              // ToList: force enumeration before modifying contents below
              var associations = reference.Items
                .Where(x => x.Item != null)
                .Select(x => new { Reference = x, Property = this.GetParentProperty(x.Item) })
                .Where(x => x.Property != null)
                .ToList();

              foreach (var association in associations)
              {
                ReferenceItem unresolvedRefItem = association.Reference;
                SourceCode.Forms.Authoring.Property property = association.Property;

                // set schema status error
                if (string.Equals(property.Name, TreeAnalyzer.DEFINITION_PROPERTY, StringComparison.OrdinalIgnoreCase))
                {
                  // get the tree control
                  var parent = property.FindContainerOfType<Control>();
                  // Unresolved references inside the Definition JSON have no property of their own
                  // to show an error on. The error is therefore placed on the containing control's
                  // DataSourceType property, and its status is set to Error. If the control or
                  // that property is missing, nothing is recorded.
                  var dataSourceTypeProperty = parent?.Properties.Get(TreeAnalyzer.DATA_SOURCE_TYPE_PROPERTY);
                  if (dataSourceTypeProperty != null)
                  {
                    string message = this.BuildReferenceErrorMessage(unresolvedRefItem.ReferenceAs, reference);
                    dataSourceTypeProperty.Validation.Messages.Add(new SourceCode.Framework.ValidationError(message));
                    dataSourceTypeProperty.Validation.Status = SourceCode.Framework.ValidationStatus.Error;
                  }
                }
              }
            }
            // Recurses whether or not this reference was unresolved, so unresolved children of
            // resolved references are still flagged.
            this.FinalizeReferences(reference.Children, finalizedReferences);
          }
        }
      }
    }

    #endregion

    #endregion
  }
}
