/*
 * Resolves the references held by SmartForms eventing objects, namely handler functions and
 * conditions. Each Visit checks its arguments and resets per-instance state. It then passes
 * expressions to another Visit overload with two lambdas: one picks the parent Reference for an
 * expression, and one runs after an expression is found. Recording work happens only when Mode is
 * VisitorMode.GetReferences, which is also the only mode that requires parentReference. For
 * conditions, the subform, view-instance and workflow items get accessors plus Rebind and Unbind
 * actions that write back into the visited instance.
 */
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Filters;
using SourceCode.SmartObjects.Authoring;
using System;
using System.Linq;
using Environment = SourceCode.Forms.Authoring.Environment;

namespace SourceCode.Forms.Utilities.Design
{
	//
	// The helper class should provide methods to resolve the references within a SmartForms.
	//

	public partial class SmartFormsAnalyzerResolver : IAnalyzer, IDisposable, IResolver
	{
		#region Overrides
		/// <summary>
		/// Both lambdas share viewGuid, so a View-sourced property expression seen by the callback
		/// decides how Control references met later are resolved.
		/// </summary>
		private void Visit(SourceCode.Forms.Authoring.Eventing.HandlerFunction instance, Item parentItem, Reference parentReference)
		{
			if(instance == null)
				throw new ArgumentNullException(nameof(instance));

			if(parentItem == null)
				throw new ArgumentNullException(nameof(parentItem));

			if(this.Mode == VisitorMode.GetReferences && parentReference == null)
				throw new ArgumentNullException(nameof(parentReference));

			Reset(instance);

			// Stays empty until a View-sourced property expression is reached, and any Control
			// reference met before that gets a null parent.
			Guid viewGuid = Guid.Empty;

			Visit(instance,
				parentItem,
				parentReference,
				(referenceType, guid, name, subFormGuid, instanceGuid) =>
				{
					// Once a View expression has set viewGuid, a control reference resolves to the
					// View reference for that guid.
					if(referenceType == ReferenceType.Control && viewGuid != Guid.Empty)
						// view.instance.control
						return this.Analyzer.ReferenceContext.Get(ReferenceType.View, viewGuid);

					return null;
				},
				(expression, expressionItem, expressionReference) =>
				{
					// Outside GetReferences mode the callback does nothing, so viewGuid is never
					// set and controls always resolve to null.
					if(this.Mode != VisitorMode.GetReferences)
						return;

					if(expressionItem.ReferenceType == ReferenceType.HandlerFunction)
					{
						// Only a handler tied to a subform or a view instance gets this extra
						// reference.
						if(instance.SubFormGuid != Guid.Empty || instance.InstanceGuid != Guid.Empty)
							EnsureViewInstanceOrSubformReference(new SFReferenceAs(ReferenceType.HandlerFunction), expressionItem, instance.SubFormGuid, instance.InstanceGuid);
					}
					else
					{
						PropertyExpression pe = expression as PropertyExpression;
						if(pe != null)
						{
							if(pe.SourceType == PropertyExpressionSourceType.View)
							{
								// Returning here skips the ViewInstance check, and the parsed guid
								// is used for controls visited afterwards.
								GuidHelper.TryParse(pe.SourceID, out viewGuid);

								return;
							}

							if(pe.SourceType == PropertyExpressionSourceType.ViewInstance)
								EnsureViewInstanceOrSubformReference(new SFReferenceAs(ReferenceType.HandlerFunction), expressionItem, instance.SubFormGuid, instance.InstanceGuid);
						}
					}
				});
		}

		private void Visit(SourceCode.Forms.Authoring.Eventing.Condition instance, Item parentItem, Reference parentReference)
		{
			if (instance == null)
				throw new ArgumentNullException(nameof(instance));

			if (parentItem == null)
				throw new ArgumentNullException(nameof(parentItem));

			if (this.Mode == VisitorMode.GetReferences && parentReference == null)
				throw new ArgumentNullException(nameof(parentReference));

			Reset(instance);

			EnsureCurrentItemAndReference(instance, ReferenceType.Condition, instance.Guid, null, null,
					parentItem, parentReference, out Item item, out Reference reference);

			// Stays null outside GetReferences mode, so the resolver's final fallback then returns
			// null.
			Reference subItemReference = null;
			if (this.Mode == VisitorMode.GetReferences)
			{
				subItemReference = EnsureViewInstanceOrSubformReference(new SFReferenceAs(ReferenceType.Condition), item,
						instance.SubFormGuid, instance.InstanceGuid, out ReferenceItem subFormItem, out ReferenceItem viewInstanceItem);

				if (subFormItem != null && instance.SubFormGuid != Guid.Empty)
				{
					// The accessor and actions act on the condition itself: rebinding replaces
					// SubFormGuid with the target's guid, and unbinding sets it to Guid.Empty.
					subFormItem.GuidReference = new Accessor<Guid>(() => { return instance.SubFormGuid; }, (value) => { instance.SubFormGuid = value; });
					subFormItem.Rebind = (to) => { instance.SubFormGuid = to.Guid; };
					subFormItem.Unbind = () => { instance.SubFormGuid = Guid.Empty; };
				}

				if (viewInstanceItem != null && instance.InstanceGuid != Guid.Empty)
				{
					// Same binding as for the subform, applied to InstanceGuid.
					viewInstanceItem.GuidReference = new Accessor<Guid>(() => { return instance.InstanceGuid; }, (value) => { instance.InstanceGuid = value; });
					viewInstanceItem.Rebind = (to) => { instance.InstanceGuid = to.Guid; };
					viewInstanceItem.Unbind = () => { instance.InstanceGuid = Guid.Empty; };
				}
			}
			string conditionName = instance.Properties[NAME];
			// Compares the condition's name to the workflow condition names, ignoring case. When
			// it matches, activity references are parented under their process.
			bool isWfIntegrated = WorkflowConditionNamePropertyValues.Contains(conditionName, StringComparer.OrdinalIgnoreCase);

			foreach (Property p in instance.Properties)
				Visit(false, p, ReferenceType.ConditionProperty, item, reference);

			foreach (Expression e in instance.Expressions)
			{
				Visit(e, item, reference,
					(type, guid, name, subFormGuid, instanceGuid) =>
					{
						if (isWfIntegrated && type == ReferenceType.WorkflowProcessActivity)
						{
							// The activity's full name is split, and the workflow process found by
							// that name with no parent becomes the activity's parent.
							SplitActivityFullName(name, out string processName, out string activityName);
							return Analyzer.ReferenceContext.Get(null, ReferenceType.WorkflowProcess, processName);
						}

						// For a referenced condition carrying both guids, the pair is accepted
						// only if each is the other's parent or the other's context definition.
						if (instance.IsReference && subFormGuid != Guid.Empty && instanceGuid != Guid.Empty)
						{
							Reference subForm = Analyzer.ReferenceContext.Get(ReferenceType.SubForm, subFormGuid, instanceGuid);
							Reference viewInstance = Analyzer.ReferenceContext.Get(ReferenceType.ViewInstance, instanceGuid, subFormGuid);

							if (subForm != null && viewInstance != null)
							{
								bool subFormParentIsViewInstance = subForm.Parent != null && (subForm.Parent == viewInstance || subForm.Parent == viewInstance.ContextDefinition);
								bool viewInstanceParentIsSubForm = viewInstance.Parent != null && (viewInstance.Parent == subForm || viewInstance.Parent == subForm.ContextDefinition);

								if (subFormParentIsViewInstance && viewInstanceParentIsSubForm)
								{
									if (guid != Guid.Empty)
									{
										// The lookup is tried with the guids in both orders, and
										// the parent of the first hit is returned.
										Reference reference2 = Analyzer.ReferenceContext.Get(type, guid, subFormGuid, instanceGuid);
										if (reference2 != null)
											return reference2.Parent;

										reference2 = Analyzer.ReferenceContext.Get(type, guid, instanceGuid, subFormGuid);
										if (reference2 != null)
											return reference2.Parent;
									}

									if (!string.IsNullOrEmpty(name))
									{
										// Without a guid match, a named child is searched for
										// under the subform first, then under the view instance.
										if (Analyzer.ReferenceContext.Get(subForm, type, name) != null)
											return subForm;

										if (Analyzer.ReferenceContext.Get(viewInstance, type, name) != null)
											return viewInstance;
									}
								}
							}
						}

						// A scoped reference that was not matched above gets no parent instead of
						// the condition's sub-item reference.
						if (subFormGuid != Guid.Empty || instanceGuid != Guid.Empty)
							return null;

						return subItemReference;
					},
					(foundExpression, activityExpItem, activityExpRef) =>
					{
						if (this.Mode != VisitorMode.GetReferences)
							return;

						if (isWfIntegrated)
						{
							ValueExpression valueExpression = foundExpression as ValueExpression;
							PropertyExpression propertyExpression = foundExpression as PropertyExpression;
							// Only value expressions, or property expressions sourced from a
							// workflow activity, carry an activity name to track.
							if (valueExpression != null || (propertyExpression != null && propertyExpression.SourceType == PropertyExpressionSourceType.WorkflowActivity))
							{
								GetActivityFullName(foundExpression, out string processName, out string activityName, out string processId, out string activityId);
								// A reference is made when either a process name or a process id
								// is present.
								if (!string.IsNullOrEmpty(processName) || !string.IsNullOrEmpty(processId))
								{
									Reference processRef;
									// Uses Analyzer.NotApplicableGuid with the given fallback
									// text, and hands back processRef so the activity reference
									// can be placed beneath it.
									ReferenceItem processItem = EnsureReference(out processRef, SFReferenceAs.PropertyExpressionSource, null, activityExpItem,
											ReferenceType.WorkflowProcess, Analyzer.NotApplicableGuid, processName, "___(N\\A)___");

									// The accessors re-read the expression on each use, so they
									// see edits made by earlier Rebind or Unbind calls. The setter
									// passes the ids read from the expression back unchanged.
									processItem.NameReference = new Accessor<string>(() => { string value; GetActivityFullName(foundExpression, out value, out string ignore, out string ig1, out string ig2); return value; }, (value) => { GetActivityFullName(foundExpression, out string _, out string _, out string id, out string activityId1); SetActivityFullName(foundExpression, value, id, activityId1); });
									processItem.Rebind = (to) => { GetActivityFullName(foundExpression, out string ignore, out string _, out string id, out string activityId1); SetActivityFullName(foundExpression, to.Name, id, activityId1); };
									// Unbinding writes an empty process name but keeps the ids
									// read from the expression.
									processItem.Unbind = () => { GetActivityFullName(foundExpression, out string ignore, out var _, out var id, out var activityId1); SetActivityFullName(foundExpression, string.Empty, id, activityId1); };

									ReferenceItem activityItem = EnsureReference(SFReferenceAs.PropertyExpressionSource, processRef, activityExpItem,
											ReferenceType.WorkflowProcessActivity, Analyzer.NotApplicableGuid, activityName, "___(N\\A)___");

									activityItem.NameReference = new Accessor<string>(() => { string value; GetActivityFullName(foundExpression, out string ignore, out value, out string _, out string _); return value; }, (value) => { GetActivityFullName(foundExpression, out string processName1, out string _, out string _, out string activityId1); SetActivityFullName(foundExpression, processName1, value, activityId1); });
									// Rebinding splits the target's name in two and passes its
									// DisplayName as the last value, while Unbind writes null for
									// all three values.
									activityItem.Rebind = (to) => { SplitActivityFullName(to.Name, out string ignore, out string more); SetActivityFullName(foundExpression, ignore, more, to.DisplayName); };
									activityItem.Unbind = () => { SetActivityFullName(foundExpression, null, null, null); };
								}
							}
						}
					});
			}
		}
		#endregion
	}
}
