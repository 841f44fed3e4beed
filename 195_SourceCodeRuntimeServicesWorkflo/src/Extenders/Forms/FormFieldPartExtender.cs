/*
 * Maps a SmartForms form field part between its persistable object and a modl complex type that
 * references the form, the chosen form state and the GUIDs the part holds. Before children are
 * shredded, it makes sure a form GUID lookup exists: it reuses one provided by an enclosing forms
 * item, or else discovers one from this part's own form. Shred reads that context information.
 * Alter writes changed form, state or ID references back into the Value, StateName or ID
 * properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Design;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.PersistableObjects;
using SourceCode.PersistableObjects.Dom;
using SourceCode.Runtime.Services.Extensibility;
using SourceCode.Runtime.Services.PersistableObjects;

namespace SourceCode.Runtime.Services.Workflow.Extenders.Forms
{
  /// <summary>Extender for the SmartForms SDK FormFieldPart class.</summary>
  [WorkflowExtenderExport]
  [HandlesPoType("SourceCode.Workflow.Design.Forms.FieldParts.FormPart", "SourceCode.Workflow.Design.Forms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d")]
  [HandlesType("FormFieldPart", "urn:SourceCode/Workflow", "FieldPart", "urn:SourceCode/Workflow")]
  internal class FormFieldPartExtender : FieldPartExtenderBase
  {
    /// <inheritdoc />
    protected override void OnBeforeShredChildren(PoShredContext context, PoObject obj,
      GetItemOptions getOptions)
    {
      // A FormIds map that an enclosing item already provided is reused. Otherwise
      // BeforeShredFormsItem looks up the form and accepts obj itself as the FormPart.
      if (context.GetInformation<IReadOnlyDictionary<Guid, ValueRef>>("FormIds") == null)
      {
        FormsTools.BeforeShredFormsItem(context, obj);
      }

      base.OnBeforeShredChildren(context, obj, getOptions);
    }

    /// <summary>Transforms SourceCode.Workflow.Design.Forms.FieldParts.FormPart from persistable object representation to modl</summary>
    /// <param name="information">The context</param>
    /// <param name="typeRef">The type of complex type</param>
    protected override void Shred(PoShredInformation information, TypeRef typeRef)
    {
      var ids = information.PoShredContext.GetInformation<IReadOnlyDictionary<Guid, ValueRef>>("FormIds");
      // If no Form reference was provided, the part still references a placeholder form named
      // Unknown.
      var formRef = information.PoShredContext.GetInformation<TypeRef>("Form") ?? ReferenceBuilder.CreateFormReference("Unknown");
      var children = information.GetChildren();
      information.CompletesWith(_ =>
      {
        var ct = new ComplexType(typeRef.Name, typeRef.Namespace, typeRef.BaseType);
        children.AddTo(ct);
        ct.References.Add(formRef);

        var formName = (string)information.PoObject.PropertyValue("Value");
        var stateName = (string)information.PoObject.PropertyValue("StateName");
        // The state reference needs both names, so a part with a form but no state gets only the
        // form reference.
        if (!string.IsNullOrEmpty(formName) && !string.IsNullOrEmpty(stateName))
        {
          ct.References.Add(ReferenceBuilder.CreateFormStateReference(formName, stateName));
        }

        // Unlike the eventing item, a missing lookup still yields the type, just without GUID
        // members.
        if (!FormsTools.SkipFormUpdate(information.PoObject) && ids != null)
        {
          FormsTools.ShredGuidProperties(information, ids, ct, "ID");
        }

        return ct;
      });
    }

    /// <summary>Transforms the changing SmartForms FormFieldPart to its persistable object representation</summary>
    /// <param name="alterInfo">The context</param>
    public override void Alter(PoAlterInformation alterInfo)
    {
      var inRef = alterInfo.ChangedItem as TypeRef;
      // A changed TypeRef whose base type is Form or State is written into Value or StateName. For
      // example, a form reference named Leave Request sets Value to Leave Request. If the
      // replacement lacks that property, nothing is altered. Any other change is handled as an ID
      // GUID.
      if (inRef != null && (inRef.BaseType.Name == "Form"))
      {
        var valueProp = alterInfo.Replacement.Property("Value");
        if (valueProp != null)
        {
          valueProp.Clear();
          valueProp.Append(new PoValue(inRef.Name));
          return;
        }
      }
      else if (inRef != null && (inRef.BaseType.Name == "State"))
      {
        var stateNameProp = alterInfo.Replacement.Property("StateName");
        if (stateNameProp != null)
        {
          stateNameProp.Clear();
          stateNameProp.Append(new PoValue(inRef.Name));
          return;
        }
      }
      else
      {
        FormsTools.AlterGuidProperty(alterInfo, "ID");
      }
    }

    /// <inheritdoc />
    protected override TypeRef CreateBaseType()
    {
      return new TypeRef("FormFieldPart", "urn:SourceCode/Workflow", base.CreateBaseType());
    }
  }
}
