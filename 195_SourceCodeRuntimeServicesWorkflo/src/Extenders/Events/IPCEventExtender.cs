/*
 * Turns an IPC event item from a persisted object tree into a ComplexType model, and writes model
 * changes back into that tree. Shred checks that the item has a Guid, a Server and a
 * ProcessRunTime. It then registers a callback that builds the type with Server, Process and Folio
 * members. Where no child fills Server or Process, the callback falls back to the persisted
 * values: it resolves the server connection string against an environment field and links the
 * process name to a process type. Alter works the other way, copying a chosen environment field
 * value or process type name back into the replacement object.
 */
namespace SourceCode.Runtime.Services.Workflow.Extenders.Events
{
  using System;
  using System.Linq;
  using SourceCode.ComponentModel;
  using SourceCode.ComponentModel.Services;
  using SourceCode.PersistableObjects.Dom;
  using SourceCode.Runtime.Services.Extensibility;
  using SourceCode.Runtime.Services.Handlers.PersistableObjects;
  using SourceCode.Runtime.Services.PersistableObjects;
  using PoContextBase = SourceCode.Runtime.Services.PersistableObjects.PoContextBase;
  using PoValue = SourceCode.PersistableObjects.Dom.PoValue;

  /// <summary>
  /// These registrations bind the extender to one persisted object type and map the IPCEventItem
  /// type onto EventItem.
  /// </summary>
  [WorkflowExtenderExport]
  [HandlesPoType("SourceCode.Workflow.Design.IPC.IPCEventItem", "SourceCode.Workflow.Design, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d")]
  [HandlesType("IPCEventItem", "urn:SourceCode/Workflow", "EventItem", "urn:SourceCode/Workflow")]
  class IPCEventExtender : EventExtenderBase
  {
    #region Static Fields

    private static readonly PoType ArtifactFieldPart = PoType.GetType("SourceCode.Workflow.Design, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d", "SourceCode.Workflow.Design.ArtifactLibraryFieldPart");

    #endregion

    #region Methods

    protected override void Shred(PoShredInformation information, TypeRef typeRef)
    {
      PoShredContext ctx = information.PoShredContext;
      PoObject obj = information.PoObject;
      // Returning here also skips base.Shred, so an item without a Guid, Server or ProcessRunTime
      // gets no model at all; Folio alone may be missing.
      if (!obj.Guid.HasValue)
      {
        return;
      }

      PoObject server = ((PoContainer)obj).Property("Server");
      PoObject process = ((PoContainer)obj).Property("ProcessRunTime");
      PoObject folio = ((PoContainer)obj).Property("Folio");
      if (server == null || process == null)
      {
        return;
      }

      // The children are read into a list now so that the deferred callback below works on a fixed
      // set.
      var children = information.GetChildren().ToList();
      // The type is built inside this callback rather than right away; Shred itself only registers
      // it and then calls base.Shred.
      information.CompletesWith(si =>
      {
        var e = new ComplexType(typeRef.Name, typeRef.Namespace, typeRef.BaseType);
        e.DisplayName = "IPC Wizard";
        var ns = e.CreateNamespace();

        var serverCt = new ComplexType("Server", ns, new TypeRef("K2Field", "urn:SourceCode/Workflow"));
        e.Members.Add(serverCt);
        var processCt = new ComplexType("Process", ns, new TypeRef("K2Field", "urn:SourceCode/Workflow"));
        e.Members.Add(processCt);
        var folioCt = new ComplexType("Folio", ns, new TypeRef("K2Field", "urn:SourceCode/Workflow"));
        e.Members.Add(folioCt);

        // Each source object is paired with the member built for it, and the call at 66 then
        // attaches the children to the event type itself.
        children.AddToAndRemoveFromSource(new[]
        {
          Tuple.Create(process, processCt),
          Tuple.Create(server, serverCt),
          Tuple.Create(folio, folioCt),
        });

        children.AddTo(e);

        // Only when nothing was attached to the Server member does it fall back to the first
        // persisted ValueTypePart value as a connection string.
        if (serverCt.Members.Count == 0 && serverCt.References.Count == 0)
        {
          var connString = (string)((PoContainer)server)
            .Properties("Parts")
            .Properties("ValueTypePart")
            .Properties("Value")
            .Values()
            .FirstOrDefault();

          if (!string.IsNullOrEmpty(connString))
          {
            // The forced-update mark is what Alter checks when the changed item is not a TypeRef,
            // so it can find the server reference added here.
            serverCt.ForceUpdate();
            serverCt.References.Add(this.SearchForEnvironmentField(ctx.QueryContext, connString, serverCt));
          }
        }

        if (processCt.Members.Count == 0 && processCt.References.Count == 0)
        {
          var proName = string.Empty;
          var procProps = ((PoContainer)process).Properties("Parts");
          var valueTypeParts = procProps.Properties("ValueTypePart");
          // For example, ValueTypePart values "A" and "B" give a count of 2 and the name "AB"; a
          // single part gives its value as it is.
          var totalItems = valueTypeParts.Count();
          var en = procProps.GetEnumerator();
          en.MoveNext();
          // This is the node count of the first entry under Parts, and it is compared with the
          // ValueTypePart count below.
          var nodeCount = ((PoContainer)en.Current).NodeCount;
          if (totalItems > 1)
          {
            foreach (string val in valueTypeParts.Properties("Value").Values())
            {
              proName += val;
            }
          }
          else
          {
            proName = (string)valueTypeParts.Properties("Value").Values().FirstOrDefault();
          }

          // The process reference is added only for a non-empty name, when the ModelItems option
          // is set, and when the node count equals the part count: 2 parts with 2 nodes qualify,
          // but 2 parts with 3 nodes do not.
          if (!string.IsNullOrEmpty(proName) &&
              (information.GetOptions.IncludeFlags & PoShredOptionFlags.ModelItems) == PoShredOptionFlags.ModelItems &&
              nodeCount == totalItems)
          {
            var pRef =
              new TypeRef(proName, "urn:SourceCode/Workflows",
                new TypeRef("Process", "urn:SourceCode/Workflow",
                  new TypeRef("Object", "urn:SourceCode/Workflow",
                    new TypeRef("PersistableObject", "urn:SourceCode/ComponentModel")
                    )
                  )
                );
            processCt.References.Add(pRef);
          }
        }

        return e;
      });

      base.Shred(information, typeRef);
    }

    /// <summary>
    /// Queries the FieldValue of every field under the Workflow Server environment settings and
    /// checks only the first result. That result is returned only when its string value equals the
    /// connection string exactly; otherwise the plain string is returned as a ValueRef.
    /// </summary>
    private RefBase SearchForEnvironmentField(IQueryContext ctx, string connectionString, ComplexType serverCt)
    {
      var envFieldRef = new PropertyRef(
        new TypeRef("*", "urn:SourceCode/EnvironmentSettings/Fields",
          new TypeRef("Workflow Server", "urn:SourceCode/EnvironmentSettings",
            new TypeRef("Field", "urn:SourceCode/EnvironmentSettings")
            )
          ),
        "FieldValue",
        "urn:SourceCode/EnvironmentSettings/Fields",
        new TypeRef(DataType.String));
      var envProp = ctx.FindItems(QueryItemOptions.Create(envFieldRef))
        .Result
        .FirstOrDefault();
      if (envProp != null &&
          envProp.GetValueRefFromReference()
            .GetRefTypeFromReference<string>() == connectionString)
      {
        return envProp;
      }

      return new ValueRef(connectionString);
    }

    #endregion

    #region Overrides

    /// <inheritdoc />
    public override void Alter(PoAlterInformation alterInfo)
    {
      var changed = alterInfo.ChangedItem;
      var typeRef = changed as TypeRef;
      // The changed item is routed by the name of its enclosing ComplexType, which is either the
      // Server or the Process member built in Shred.
      var parentCt = alterInfo.ChangedItem.GetParentOfType<ComplexType>();
      if (parentCt.Name == "Server")
      {
        if (typeRef == null && changed.IsForcedUpdate())
        {
          typeRef = parentCt.References.OfType<TypeRef>().FirstOrDefault();
        }

        // Only references to Workflow Server environment fields are copied back; any other Server
        // change goes straight to base.Alter.
        if (typeRef != null && typeRef.IsInheritedFrom("Workflow Server", "urn:SourceCode/EnvironmentSettings"))
        {
          var connProp = ((PoContainer)alterInfo.Replacement)
              .Properties("Server")
              .Properties("Parts")
              .Properties("ValueTypePart")
              .Properties("Value")
              .Values()
              .FirstOrDefault();

          if (connProp != null)
          {
            var envFieldCt = alterInfo.AlterContext.GetItem<ComplexType>(typeRef);
            if (envFieldCt != null)
            {
              var fieldValProp = envFieldCt.GetMember<Property>("FieldValue");
              if (fieldValProp != null && fieldValProp.Value != null)
              {
                var val = fieldValProp.Value.GetRefTypeFromReference<string>();
                if (val != null)
                {
                  // The persisted server value is overwritten with the field's FieldValue, so the
                  // stored connection string follows the selected environment field.
                  connProp.Value = val;
                }
              }
            }
          }
        }
      }
      else if (parentCt.Name == "Process" && typeRef != null && typeRef.IsInheritedFrom("Process", "urn:SourceCode/Workflow"))
      {
        // The persisted process value is cleared and replaced by the type name as a single value,
        // even where Shred built that name from several parts.
        var procProp = ((PoContainer)alterInfo.Replacement)
          .Properties("ProcessRunTime")
          .Properties("Parts")
          .Properties("ValueTypePart")
          .Properties("Value")
          .FirstOrDefault();

        ((PoContainer)procProp).Clear();
        ((PoContainer)procProp).Append(new PoValue(typeRef.Name));
      }

      // Both branches fall through to base.Alter once their own write-back is done.
      base.Alter(alterInfo);
    }

    protected override TypeRef CreateBaseType()
    {
      // IPCEventItem is chained on top of the base class's type, so it inherits from the event
      // item type.
      return new TypeRef("IPCEventItem", "urn:SourceCode/Workflow", base.CreateBaseType());
    }

    #endregion
  }
}
