using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Design;
using SourceCode.PersistableObjects.Dom;
using SourceCode.Runtime.Services.PersistableObjects;
using SourceCode.Runtime.Services.Workflow.Properties;

namespace SourceCode.Runtime.Services.Workflow.Extenders.Forms
{
  /// <summary>Functions for the SmartForms extenders.</summary>
  internal class FormsTools
  {
    /// <summary>Determines whether the object or one of its parents is one which should not have its form or id updated.</summary>
    /// <remarks>When simply comparing assemblies and package-related properties, the form, state, and ID should not change on either the source or the destination.</remarks>
    /// <param name="obj">The SmartForms object to check.</param>
    internal static bool SkipFormUpdate(PoObject obj)
    {
      var setting = GetProcessOrClientWizardObject(obj);
      if (setting != null)
      {
        // A missing flag counts as false; the flag is read only from the nearest wizard or client
        // event ancestor.
        var skip = setting.PropertyValue("_skipFormUpdate");
        if (skip != null && (bool)skip)
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Gets the nearest ancestor of the smartobject which is likely a form state event wizard.
    /// </summary>
    /// <param name="obj">The smartform event item.</param>
    /// <returns>The associated property wizard if any.</returns>
    internal static PoObject GetProcessOrClientWizardObject(PoObject obj)
    {
      const string FormsProcessWizardType = "SourceCode.Workflow.Design.Forms.ProcessPropertyWizardDefinition, SourceCode.Workflow.Design.Forms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d";
      const string FormsClientEventType = "SourceCode.Workflow.Design.Forms.ClientEventItem, SourceCode.Workflow.Design.Forms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d";
      // The walk starts at the object itself and stops at the first non-PoObject parent.
      for (var test = obj;
        test != null;
        test = test.Parent as PoObject)
      {
        if (test.ObjectType?.Type?.Equals(FormsProcessWizardType, StringComparison.InvariantCultureIgnoreCase) == true)
        {
          return test;
        }

        if (test.ObjectType?.Type?.Equals(FormsClientEventType, StringComparison.InvariantCultureIgnoreCase) == true)
        {
          return test;
        }
      }

      return null;
    }

    /// <summary>Prepares information prior to shredding child modl objects when shredding a FormPart PoObject.</summary>
    /// <param name="context">The persistable object context where objects will be shredded.</param>
    /// <param name="obj">The persistable object associated with the shredding.</param>
    public static void BeforeShredFormsItem(PoShredContext context, PoObject obj)
    {
      // The Form property is where we actually want to get the type ref.
      PoObject formPart = obj.Properties("Form").Properties<PoObject>("Parts").Properties<PoObject>("FormPart").FirstOrDefault();

      // Or, obj may already be a FormPart.
      if (formPart == null && obj.ObjectType == FormPart)
      {
        formPart = obj;
      }

      if (formPart != null)
      {
        // An empty form name provides nothing, so later shredding falls back to the Unknown form.
        var formName = (string)formPart.PropertyValue("Value");
        if (!string.IsNullOrEmpty(formName))
        {
          var skeletonFormRef = ReferenceBuilder.CreateFormReference(formName);
          // forceLatest loads the current form; null means it could not be loaded.
          var form = context.GetItem<ComplexType>(skeletonFormRef, forceLatest: true);
          if (form != null)
          {
            // The form may not be retrievable,
            // due to permissions or failure to publish.
            // Discover the ids only on success.
            var idSource = context.GetSubContext(() => new IdDiscoverySubContext()).DiscoverIds(form);

            context.ProvideInformation("Form", form);
            skeletonFormRef = form.GetReference();
            if (idSource != null)
            {
              context.ProvideInformation("FormIds", idSource);
            }
          }

          // This runs on both paths, overwriting the full form provided above with its reference,
          // or providing the skeleton reference when loading failed.
          context.ProvideInformation("Form", skeletonFormRef);
        }
      }
    }

    /// <summary>Alters certain common properties on FormsIntegration process events.</summary>
    /// <param name="alterInfo">The context</param>
    public static void AlterFormsItem(PoAlterInformation alterInfo)
    {
      SetSkipFormUpdate(alterInfo);
      SetModifiedDate(alterInfo);
    }

    /// <summary>Shreds a series of GUID properties.</summary>
    public static void ShredGuidProperties(PoShredInformation information, IReadOnlyDictionary<Guid, ValueRef> formIds, ComplexType targetCt, params string[] propertyNames)
    {
      foreach (var name in propertyNames)
      {
        // Properties that are absent or null produce no member at all.
        var currentId = (Guid?)information.PoObject.PropertyValue(name);
        if (currentId != null)
        {
          var idCt = new ComplexType(name, targetCt.CreateNamespace(), new TypeRef("K2Field", "urn:SourceCode/Workflow"));
          targetCt.Members.Add(idCt);

          // A Property parent is preferred; a PropertyRef parent is the fallback and is cloned so
          // the lookup's own reference is not reused.
          if (formIds != null && formIds.TryGetValue(currentId.Value, out var subRef))
          {
            {
              var foundProp = subRef.GetParentOfType<Property>();
              if (foundProp != null)
              {
                idCt.References.Add(foundProp.GetReference());
                continue;
              }
            }

            {
              var foundPropRef = subRef.GetParentOfType<PropertyRef>();
              if (foundPropRef != null)
              {
                // I don't bother getting the parent complextype because I do not care about temporary or evaluated items.
                idCt.References.Add(foundPropRef.CreateClone());
                continue;
              }
            }
          }

          // Upgrades omit the missing marker; otherwise an unmatched ID gets a TypeRef named by
          // property and GUID, e.g. "Missing ID: <guid>".
          if (information.GetOptions is UpgradeItemOptions == false)
          {
            var errorName = $"{information.PoObject.Name}_{name}";
            var fallbackError = string.Format("Missing {0}", name);
            // The message is looked up first as ObjectName_Property, then by property name, then
            // falls back to "Missing Property".
            var error = MissingFieldNames.ResourceManager.GetString(errorName) ?? MissingFieldNames.ResourceManager.GetString(name) ?? fallbackError;
            var mis = new TypeRef(string.Format("Missing {0}: {1}", name, currentId.Value), idCt.CreateNamespace());
            mis.DisplayName = error;
            idCt.References.Add(mis);
          }
        } // currentId
      }
    }

    /// <summary>Alters a GUID property.</summary>
    /// <param name="alterInfo">The context</param>
    public static void AlterGuidProperty(PoAlterInformation alterInfo, string propertyName, Action<Guid> sideEffects = null)
    {
      PropertyRef inRef = alterInfo.ChangedItem as PropertyRef;
      var inCt = alterInfo.ChangedItem as ComplexType;
      // A changed member that wraps exactly one reference is treated as that reference.
      if (inRef == null && inCt != null && inCt.Name == propertyName && inCt.References.Count == 1)
      {
        inRef = inCt.References[0] as PropertyRef;
      }

      if (inRef != null)
      {
        var parent = inRef.Target;
        var idVal = inRef.Value.GetValueTypeFromReference<Guid>();
        if (inCt == null)
        {
          inCt = alterInfo.ChangedItem.GetParentOfType<ComplexType>();
        }

        // The property is rewritten only when the enclosing type is named for the property and the
        // reference yields a GUID.
        if (inCt?.Name == propertyName && idVal.HasValue)
        {
          var idProp = alterInfo.Replacement.Property(propertyName);
          if (idProp != null)
          {
            idProp.Clear();
            idProp.Append(new PoValue(idVal.Value));

            sideEffects?.Invoke(idVal.Value);
          }
        }
      }
    }

    /// <summary>Alters the ModifiedDate property.</summary>
    /// <remarks>This property should not change on mere metadata copying.</remarks>
    /// <param name="alterInfo">The context</param>
    public static void SetModifiedDate(PoAlterInformation alterInfo)
    {
      var modifiedDate = alterInfo.Replacement.Property("ModifiedDate");
      if (modifiedDate == null)
      {
        // Either property name is accepted; when neither exists nothing is written.
        modifiedDate = alterInfo.Replacement.Property("_modifiedDate");
      }

      // Setting to a sufficiently old date ensures a two-week or one-month deployment history for monthly
      // In truth, this should only be a problem when switching time zones between source and destintion
      // If two machines have the same time zone, SmartForms should consider them equal.
      if (modifiedDate != null)
      {
        // Yes this could be a problem during a leap second; it's sufficiently far in the past that users will not likely care
        var newTime = DateTime.UtcNow.Subtract(TimeSpan.FromDays(32));
        modifiedDate.Clear();
        modifiedDate.Append(new PoValue(newTime));
      }
    }

    /// <summary>Disables form updates forcibly if the form is referenced by-reference.</summary>
    /// <remarks>User intervention is required in this scenario to change the form even if easing the erasure of no-longer-needed references is desirable during a package clean.</remarks>
    /// <param name="alterInfo">The context</param>
    public static void SetSkipFormUpdate(PoAlterInformation alterInfo)
    {
      if (HasFormReferenceAsByReference(alterInfo))
      {
        var skipForm = alterInfo.Replacement.Property("_skipFormUpdate");
        if (skipForm != null)
        {
          skipForm.Clear();
          skipForm.Append(new PoValue(true));
        }
        else
        {
          // The flag is appended when the definition lacks it, so skipping survives later
          // shredding.
          alterInfo.Replacement.Append(new PoObject("_skipFormUpdate", null, null, new PoValue(true)));
        }
      }
    }

    /// <summary>Determines whether the modl object uses its Form reference by-reference.</summary>
    private static bool HasFormReferenceAsByReference(PoAlterInformation alterInfo)
    {
      var parent = alterInfo.ChangedItem.GetParentOfType<ComplexType>();
      if (parent != null)
      {
        // Only the first reference inheriting from the SmartForms Form type is checked; with none,
        // the result is false.
        var formRef = parent.References.OfType<MemberRefBase>().FirstOrDefault(x => x.IsInheritedFrom("Form", "urn:SourceCode/SmartForms"));
        if (formRef != null)
        {
          var item = alterInfo.ChangedItem.Model.GetItem(GetItemOptions.Create(formRef)).Result as ComplexType;
          if (item == null)
          {
            // In case the name is also changing with the type, get the old model item.
            // Single name change instructions are rare.
            // However, the type itself will know from the package comparison that the name has changed, while the instruction will not.
            var formName = formRef.Name;
            foreach (var change in formRef.GetChanges().OfType<PropertyChangeInstruction>().Where(x => x.Property.Name == "Name"))
            {
              // Only a rename whose new value equals the current name is undone; lookup stops at
              // the first old name that resolves.
              if (string.Equals((string)change.NewValue, formName))
              {
                formName = change.OldValue.ToString();
                var oldRef = new TypeRef(formName, formRef.Namespace);
                item = alterInfo.ChangedItem.Model.GetItem(GetItemOptions.Create(oldRef)).Result as ComplexType;
                if (item != null)
                {
                  break;
                }
              }
            }
          }

          if (item != null)
          {
            return item.Flags.Contains(ComplexTypeFlags.IsByRef);
          }
          else
          {
            // An unresolvable form reference stops the alter with an error rather than assuming
            // not by-reference.
            throw new Exception(string.Format(Resources.ComplexTypeForReferenceNotFoundError, formRef.UniqueName));
          }
        }
      }

      return false;
    }

    /// <summary>The type of the FormPart PoObject.</summary>
    private static readonly PoType FormPart = "SourceCode.Workflow.Design.Forms.FieldParts.FormPart, SourceCode.Workflow.Design.Forms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d";
  }
}
