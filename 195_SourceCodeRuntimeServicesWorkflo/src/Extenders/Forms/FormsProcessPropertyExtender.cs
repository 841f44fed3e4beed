/*
 * Maps the SmartForms process property wizard definition between its persistable object and a modl
 * property wizard type displayed as SmartForms Integration. During shredding it resolves its form
 * first, so the GUID lookup is in the context before its children and its own completion callback
 * use it. Alter stamps skip and date metadata through FormsTools and then copies changed _stateID
 * and StateID references back.
 */
using System;
using System.Collections.Generic;
using SourceCode.ComponentModel;
using SourceCode.PersistableObjects;
using SourceCode.PersistableObjects.Dom;
using SourceCode.Runtime.Services.Extensibility;
using SourceCode.Runtime.Services.PersistableObjects;

namespace SourceCode.Runtime.Services.Workflow.Extenders.Forms
{
  /// <summary>Extender for the SmartForms SDK FormProcessProperty class.</summary>
  [WorkflowExtenderExport]
  [HandlesPoType("SourceCode.Workflow.Design.Forms.ProcessPropertyWizardDefinition", "SourceCode.Workflow.Design.Forms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d")]
  [HandlesType("FormsIntegration2", "urn:SourceCode/Workflow", "PropertyWizard", "urn:SourceCode/Workflow")]
  internal class FormsProcessPropertyExtender : PropertyExtenderBase
  {
    /// <inheritdoc />
    protected override void OnBeforeShredChildren(PoShredContext context, PoObject obj,
      GetItemOptions getOptions)
    {
      // Reads Form, Parts and the first FormPart, then fetches the latest form. FormIds is
      // provided only when that form is retrieved and its ids are discovered.
      FormsTools.BeforeShredFormsItem(context, obj);
      base.OnBeforeShredChildren(context, obj, getOptions);
    }

    /// <summary>Transforms SourceCode.Workflow.Design.Forms.ProcessPropertyWizardDefinition from persistable object representation to modl</summary>
    /// <param name="information">The context</param>
    /// <param name="typeRef">The type of complex type</param>
    protected override void Shred(PoShredInformation information, TypeRef typeRef)
    {
      var children = information.GetChildren();
      var ids = information.PoShredContext.GetInformation<IReadOnlyDictionary<Guid, ValueRef>>("FormIds");
      information.CompletesWith(_ =>
      {
        var ct = new ComplexType(typeRef.Name, typeRef.Namespace, typeRef.BaseType);
        ct.DisplayName = "SmartForms Integration";
        children.AddTo(ct);

        // A wizard whose _skipFormUpdate flag is true, as SetSkipFormUpdate writes for
        // by-reference forms, gets no StateID members.
        if (!FormsTools.SkipFormUpdate(information.PoObject) && ids != null)
        {
          FormsTools.ShredGuidProperties(information, ids, ct, "_stateID", "StateID");
        }

        return ct;
      });
    }

    /// <summary>Transforms the changing SmartForms ProcessProperty to its persistable object representation</summary>
    /// <param name="alterInfo">The context</param>
    public override void Alter(PoAlterInformation alterInfo)
    {
      // ModifiedDate, or _modifiedDate when ModifiedDate is absent, is set to 32 days before the
      // current UTC time.
      FormsTools.AlterFormsItem(alterInfo);
      FormsTools.AlterGuidProperty(alterInfo, "_stateID");
      FormsTools.AlterGuidProperty(alterInfo, "StateID");
    }

    /// <inheritdoc />
    protected override TypeRef CreateBaseType()
    {
      // Stacks FormsIntegration2 on top of the base property wizard type chain.
      return new TypeRef("FormsIntegration2", "urn:SourceCode/Workflow", base.CreateBaseType());
    }
  }
}
