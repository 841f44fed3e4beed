/*
 * Turns a notification message persistable object into a complex type whose subject, body, sender,
 * copy, blind-copy and attachment properties become K2Field members. Shred reads the properties up
 * front and registers a completion callback. When the callback runs, it builds the type, passes
 * each present property with its member to the children list, and then adds the remaining children
 * to the type.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.ComponentModel;
using SourceCode.PersistableObjects.Dom;
using SourceCode.Runtime.Services.PersistableObjects;
using SourceCode.Runtime.Services.PersistableObjects.ShredExtenders;
using SourceCode.Runtime.Services.Workflow.Extenders;

#endregion

namespace SourceCode.Runtime.Services.Workflow.Extenders.PropertyWizards
{
	[WorkflowExtenderExport]
	[HandlesPoType("SourceCode.Workflow.Authoring.NotificationMessage", "SourceCode.Workflow.Authoring, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d")]
	[Runtime.Services.Extensibility.HandlesType("NotificationMessage", "urn:SourceCode/Workflow", "PropertyWizard", "urn:SourceCode/Workflow")]
	class NotificationPropertyExtender : WorkflowExtenderBase
	{
		/// <summary>
		/// Each call appends a fresh GUID atom to the parent namespace, so two calls for the same
		/// object give different namespaces.
		/// </summary>
		protected override FormalNamespace OnCreateNamespace(FormalNamespace formalNamespace, PoObject obj, GetItemOptions getOptions)
		{
			return new FormalNamespace(formalNamespace, Guid.NewGuid().ToString());
		}

		protected override void Shred(PoShredInformation information, TypeRef typeRef)
		{
			var context = information.PoShredContext;
			var poObject = information.PoObject;
			// Objects without a Guid are left unshredded, and no completion callback is
			// registered.
			if (!poObject.Guid.HasValue)
				return;

			var subjectProp = poObject.Property("Subject");
			var bodyProp = poObject.Property("Body");
			var fromProp = poObject.Property("From");
			var ccProp = poObject.Property("Cc");
			var bccProp = poObject.Property("Bcc");
			var attachmentsProp = poObject.Property("Attachments");

			// Materialized once so that the callback, which runs later, works on a single list for
			// both the paired properties and the remaining children.
			var children = information.GetChildren().ToList();
			information.CompletesWith(si =>
			{
				var baseCt = new ComplexType(typeRef.Name, typeRef.Namespace, typeRef.BaseType);
				var fns = baseCt.CreateNamespace();
				// The capacity matches the six optional properties; only those found on the object
				// are added, each paired with the member built for it.
				var pairs = new List<Tuple<PoObject, ComplexType>>(6);
				if (null != subjectProp)
				{
					var ct = new ComplexType("Subject", fns, new TypeRef("K2Field", "urn:SourceCode/Workflow", new TypeRef("K2Field", "urn:SourceCode/Workflow")));
					baseCt.Members.Add(ct);
					pairs.Add(Tuple.Create(subjectProp, ct));
				}
				if (null != bodyProp)
				{
					var ct = new ComplexType("Body", fns, new TypeRef("K2Field", "urn:SourceCode/Workflow", new TypeRef("K2Field", "urn:SourceCode/Workflow")));
					baseCt.Members.Add(ct);
					pairs.Add(Tuple.Create(bodyProp, ct));
				}
				if (null != fromProp)
				{
					var ct = new ComplexType("From", fns, new TypeRef("K2Field", "urn:SourceCode/Workflow", new TypeRef("K2Field", "urn:SourceCode/Workflow")));
					baseCt.Members.Add(ct);
					pairs.Add(Tuple.Create(fromProp, ct));
				}
				if (null != ccProp)
				{
					// The member is named CC while the source property is Cc; BCC below likewise
					// differs in case from Bcc.
					var ct = new ComplexType("CC", fns, new TypeRef("K2Field", "urn:SourceCode/Workflow", new TypeRef("K2Field", "urn:SourceCode/Workflow")));
					baseCt.Members.Add(ct);
					pairs.Add(Tuple.Create(ccProp, ct));
				}
				if (null != bccProp)
				{
					var ct = new ComplexType("BCC", fns, new TypeRef("K2Field", "urn:SourceCode/Workflow", new TypeRef("K2Field", "urn:SourceCode/Workflow")));
					baseCt.Members.Add(ct);
					pairs.Add(Tuple.Create(bccProp, ct));
				}
				if (null != attachmentsProp)
				{
					var ct = new ComplexType("Attachments", fns, new TypeRef("K2Field", "urn:SourceCode/Workflow", new TypeRef("K2Field", "urn:SourceCode/Workflow")));
					baseCt.Members.Add(ct);
					pairs.Add(Tuple.Create(attachmentsProp, ct));
				}
				// These items are not shredded as per our convention, but rather are part of complex members with references
				children.AddToAndRemoveFromSource(pairs);
				// add everything else that was not managed.
				children.AddTo(baseCt);
				return baseCt;
			});
		}
	}
}
