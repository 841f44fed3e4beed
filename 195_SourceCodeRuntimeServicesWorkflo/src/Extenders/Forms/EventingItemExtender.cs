/*
 * Maps a SmartForms eventing item between its persistable object and a modl complex type, using
 * the form GUID lookup that an enclosing forms item has already placed in the shred context. Shred
 * builds the complex type and links its ID GUID to the matching form property. Alter writes a
 * changed GUID reference back into the ID property.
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
  /// <summary>Extender for the SmartForms SDK EventingItem class.</summary>
  [WorkflowExtenderExport]
  [HandlesPoType("SourceCode.Workflow.Design.Forms.EventingItem", "SourceCode.Workflow.Design.Forms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d")]
  [HandlesType("FormEventingItem", "urn:SourceCode/Workflow", "FieldPart", "urn:SourceCode/Workflow")]
  internal class EventingItemExtender : FieldPartExtenderBase
  {
    /// <summary>Transforms SourceCode.Workflow.Design.Forms.EventingItem from persistable object representation to modl</summary>
    /// <param name="information">The context</param>
    /// <param name="typeRef">The type of complex type</param>
    protected override void Shred(PoShredInformation information, TypeRef typeRef)
    {
      var formIdLookup = information.PoShredContext.GetInformation<IReadOnlyDictionary<Guid, ValueRef>>("FormIds");
      // Without a FormIds map in the context, no completion callback is registered here, so the ID
      // is never linked.
      if (formIdLookup != null)
      {
        var children = information.GetChildren();
        information.CompletesWith(_ =>
        {
          var ct = new ComplexType(typeRef.Name, typeRef.Namespace, typeRef.BaseType);
          children.AddTo(ct);

          // SkipFormUpdate walks up the parents to the nearest process wizard or client event and
          // honours its _skipFormUpdate flag, which leaves the ID unlinked.
          if (!FormsTools.SkipFormUpdate(information.PoObject))
          {
            FormsTools.ShredGuidProperties(information, formIdLookup, ct, "ID");
          }

          return ct;
        });
      }
    }

    /// <summary>Transforms the changing SmartForms EventingItem to its persistable object representation</summary>
    /// <param name="alterInfo">The context</param>
    public override void Alter(PoAlterInformation alterInfo)
    {
      FormsTools.AlterGuidProperty(alterInfo, "ID");
    }

    /// <inheritdoc />
    protected override TypeRef CreateBaseType()
    {
      // Stacks FormEventingItem on top of the base type chain.
      return new TypeRef("FormEventingItem", "urn:SourceCode/Workflow", base.CreateBaseType());
    }
  }
}
