/*
 * Builds the "Parts" XML for each kind of rule action from the values held in a Context. Almost
 * every builder starts with BuildCommonActionParts to get the parts container. It then appends
 * typed part nodes (Form, View, FormControl, ViewControl, AreaItem, Panel, Control, ControlMethod
 * and others) made by BuildPartNode from context GUIDs and names. Where a subform or instance
 * applies, it attaches extra data to a part through BuildPartDataNode or BuildPartSubFormDataNode.
 * Each builder ends with ValidatePartValues once all parts are in place. BuildMessageAction
 * instead creates its Name attribute and Parts element itself.
 */
using System;
using System.Xml;
using System.Web;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Management;
using SourceCode.Forms.Utilities.Resources;
using ClientResRuleAction = SourceCode.Forms.Client.RuleAction;
using SourceCode.SmartObjects.Authoring;

namespace SourceCode.Forms.Utilities
{
	/// <summary>
	/// Rule Helper Class
	/// </summary>
	public partial class RuleHelper : IDisposable
	{
		/// <summary>
		/// Build the parts for the actions: SetFormControlEnable, SetFormControlDisable, SetFormControlVisible, SetFormControlHidden, SetFormControlFocus, SetFormControlReadOnly, SetFormControlShowMessage, SetFormControlClearMessage, SetFormControlRequired, SetFormControlNotRequired
		/// </summary>
		private void BuildSetFormControlProperties(XmlNode actionNode, Context context)
		{
			// BuildCommonActionParts returns the container that receives every later part, and
			// every builder here except BuildMessageAction starts with it and passes false. In
			// this builder the FormControl part is appended before the Form part, so the control
			// comes first in document order.
			var partsNode = this.BuildCommonActionParts(actionNode, context, false);

			// The part value is the control's GUID string and the display text is the plain
			// control name; only the Form part gets the formatted display name.
			var controlNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.controlGuid), context.controlName, "FormControl");
			partsNode.AppendChild(controlNode);

			// The display name comes from the SubFormPartDisplayName resource format, with the
			// form name as argument 0 and the event's friendly name as argument 1.
			var formNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.formGuid), string.Format(Resources.RuleHelper.SubFormPartDisplayName, context.formName, context.EventFriendlyName), "Form");
			partsNode.AppendChild(formNode);

			// Validation runs only after every part is appended, so it sees the complete set;
			// calling it earlier would check a partial list.
			this.ValidatePartValues(partsNode, context);
		}

		/// <summary>
		/// Build the parts for the actions: ServerSetViewControlEnable, ServerSetViewControlDisable, ServerSetViewControlVisible, ServerSetViewControlHidden, ServerSetViewControlFocus, ServerSetViewControlReadOnly, ServerSetViewControlShowMessage, ServerSetViewControlClearMessage, ServerSetViewControlRequired, ServerSetViewControlNotRequired
		/// </summary>
		private void BuildServerSetViewControlProperties(XmlNode actionNode, Context context)
		{
			// Unlike the form-control builders, the View part is appended before the ViewControl
			// part. The view's display text is the formatted name built from viewMviName and the
			// event friendly name.
			var partsNode = this.BuildCommonActionParts(actionNode, context, false);

			var viewNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.viewGuid), string.Format(Resources.RuleHelper.SubFormPartDisplayName, context.viewMviName, context.EventFriendlyName), "View");
			partsNode.AppendChild(viewNode);

			var controlNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.controlGuid), context.controlName, "ViewControl");
			partsNode.AppendChild(controlNode);

			this.ValidatePartValues(partsNode, context);
		}

		/// <summary>
		///  Build the parts for the actions: ServerSetFormControlShowMessage, ServerSetFormControlClearMessage, ServerSetFormControlRequired, ServerSetFormControlNotRequired
		/// </summary>
		private void BuildServerSetFormControlProperties(XmlNode actionNode, Context context)
		{
			// The body matches BuildSetFormControlProperties line for line: FormControl then Form,
			// with no subform data attached.
			var partsNode = this.BuildCommonActionParts(actionNode, context, false);

			var controlNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.controlGuid), context.controlName, "FormControl");
			partsNode.AppendChild(controlNode);

			var formNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.formGuid), string.Format(Resources.RuleHelper.SubFormPartDisplayName, context.formName, context.EventFriendlyName), "Form");
			partsNode.AppendChild(formNode);

			this.ValidatePartValues(partsNode, context);
		}

		/// <summary>
		/// Build the parts for the action: SetFormAreaItemVisible
		/// </summary>
		public void BuildSetFormAreaItemProperties(XmlNode actionNode, Context context)
		{
			var partsNode = this.BuildCommonActionParts(actionNode, context, false);

			// The AreaItem part is created first but appended only after BuildPartDataNode has
			// been given it as its target node, so any data added is in place when the part joins
			// the container.
			var controlNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.controlGuid), context.controlName, "AreaItem");

			// The argument order here is instance GUID then subform GUID, the reverse of the first
			// two arguments of BuildPartSubFormDataNode. controlGuid is passed as a Guid value,
			// not as the string from GetGuidString.
			this.BuildPartDataNode(actionNode.OwnerDocument, this.GetGuidString(context.Action.InstanceGuid), this.GetGuidString(context.Action.SubFormGuid), context.viewName, context.controlGuid, "AreaItem", controlNode);

			partsNode.AppendChild(controlNode);

			this.ValidatePartValues(partsNode, context);
		}

		/// <summary>
		/// Build the parts for the action: SetFormAreaItemVisible
		/// </summary>
		public void BuildSubFormSetFormAreaItemProperties(XmlNode actionNode, Context context)
		{
			// Adds a Form part carrying subform data, then the same AreaItem part and data as
			// BuildSetFormAreaItemProperties, so the form comes before the area item in the parts
			// list.
			var partsNode = this.BuildCommonActionParts(actionNode, context, false);


			var formNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.formGuid), string.Format(Resources.RuleHelper.SubFormPartDisplayName, context.formName, context.EventFriendlyName), "Form");
			// BuildPartSubFormDataNode takes the subform GUID first and the instance GUID second,
			// then the form name, the "Form" type, the form's own GUID string and the node to
			// attach to.
			this.BuildPartSubFormDataNode(actionNode.OwnerDocument, this.GetGuidString(context.Action.SubFormGuid), this.GetGuidString(context.Action.InstanceGuid), context.formName, "Form", this.GetGuidString(context.formGuid), formNode);

			partsNode.AppendChild(formNode);

			var controlNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.controlGuid), context.controlName, "AreaItem");

			this.BuildPartDataNode(actionNode.OwnerDocument, this.GetGuidString(context.Action.InstanceGuid), this.GetGuidString(context.Action.SubFormGuid), context.viewName, context.controlGuid, "AreaItem", controlNode);

			partsNode.AppendChild(controlNode);

			this.ValidatePartValues(partsNode, context);
		}

		/// <summary>
		/// Build the parts for the action: SetSubFormVisible
		/// </summary>
		private void BuildSetSubFormProperties(XmlNode actionNode, Context context)
		{
			var partsNode = this.BuildCommonActionParts(actionNode, context, false);

			// Only one part is built: the Form part with the formatted display name and subform
			// data taken from the action's SubFormGuid and InstanceGuid.
			var formNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.formGuid), string.Format(Resources.RuleHelper.SubFormPartDisplayName, context.formName, context.EventFriendlyName), "Form");
			this.BuildPartSubFormDataNode(actionNode.OwnerDocument, this.GetGuidString(context.Action.SubFormGuid), this.GetGuidString(context.Action.InstanceGuid), context.formName, "Form", this.GetGuidString(context.formGuid), formNode);

			partsNode.AppendChild(formNode);

			this.ValidatePartValues(partsNode, context);
		}

		/// <summary>
		/// Build the parts for the actions: SetFormViewControlEnable, SetFormViewControlDisable, SetFormViewControlVisible, SetFormViewControlHidden, SetFormViewControlFocus, SetFormViewControlReadOnly, SetFormViewControlShowMessage, SetFormViewControlClearMessage, SetFormViewControlRequired, SetFormViewControlNotRequired
		/// </summary>
		private void BuildSetFormViewControlProperties(XmlNode actionNode, Context context)
		{
			var partsNode = this.BuildCommonActionParts(actionNode, context, false);

			// Here the View part's display text is the plain viewMviName, not the event-formatted
			// name that the sub view builders use.
			var viewNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.viewGuid), context.viewMviName, "View");
			partsNode.AppendChild(viewNode);

			// Picks the instance that the view data points at. When SubFormGuid equals Guid.Empty
			// the action's InstanceGuid is used; for any other SubFormGuid, SubFormInstanceGuid is
			// used. For example, SubFormGuid = Empty and InstanceGuid = A gives A.
			var instanceMceGuid = context.Action.SubFormGuid == Guid.Empty ? context.Action.InstanceGuid : context.Action.SubFormInstanceGuid;
			// The null goes in the argument slot that carries context.controlGuid in the area-item
			// calls, because this data is attached to the view part rather than to a control.
			this.BuildPartDataNode(actionNode.OwnerDocument, this.GetGuidString(instanceMceGuid), this.GetGuidString(context.Action.SubFormGuid), context.viewName, null, "View", viewNode);

			var controlNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.controlGuid), context.controlName, "ViewControl");
			partsNode.AppendChild(controlNode);

			this.ValidatePartValues(partsNode, context);
		}

		/// <summary>
		/// Build the parts for the actions: ServerSetFormViewControlEnable, ServerSetFormViewControlDisable, ServerSetFormViewControlVisible, ServerSetFormViewControlHidden, ServerSetFormViewControlFocus, ServerSetFormViewControlReadOnly, ServerSetFormViewControlShowMessage, ServerSetFormViewControlClearMessage, ServerSetFormViewControlRequired, ServerSetFormViewControlNotRequired
		/// </summary>
		private void BuildServerSetFormViewControlProperties(XmlNode actionNode, Context context)
		{
			// Same steps as BuildSetFormViewControlProperties: the View part with instance data,
			// then ViewControl, then validation.
			var partsNode = this.BuildCommonActionParts(actionNode, context, false);

			var viewNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.viewGuid), context.viewMviName, "View");
			partsNode.AppendChild(viewNode);

			var instanceMceGuid = context.Action.SubFormGuid == Guid.Empty ? context.Action.InstanceGuid : context.Action.SubFormInstanceGuid;
			this.BuildPartDataNode(actionNode.OwnerDocument, this.GetGuidString(instanceMceGuid), this.GetGuidString(context.Action.SubFormGuid), context.viewName, null, "View", viewNode);

			var controlNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.controlGuid), context.controlName, "ViewControl");
			partsNode.AppendChild(controlNode);

			this.ValidatePartValues(partsNode, context);
		}

		/// <summary>
		/// Build the parts for the actions: SetSubFormViewControlEnable, SetSubFormViewControlDisable, SetSubFormViewControlVisible, SetSubFormViewControlHidden, SetSubFormViewControlFocus, SetSubFormViewControlReadOnly, SetSubFormViewControlShowMessage, SetSubFormViewControlClearMessage, SetSubFormViewControlRequired, SetSubFormViewControlNotRequired
		/// </summary>
		private void BuildSetSubFormViewControlProperties(XmlNode actionNode, Context context)
		{
			// Builds View with instance data, then ViewControl, then a Form part for the subform,
			// giving three parts in that order.
			var partsNode = this.BuildCommonActionParts(actionNode, context, false);

			var viewNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.viewGuid), context.viewMviName, "View");
			partsNode.AppendChild(viewNode);

			var instanceMceGuid = context.Action.SubFormGuid == Guid.Empty ? context.Action.InstanceGuid : context.Action.SubFormInstanceGuid;
			this.BuildPartDataNode(actionNode.OwnerDocument, this.GetGuidString(instanceMceGuid), this.GetGuidString(context.Action.SubFormGuid), context.viewName, null, "View", viewNode);

			var controlNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.controlGuid), context.controlName, "ViewControl");
			partsNode.AppendChild(controlNode);

			var formNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.formGuid), string.Format(Resources.RuleHelper.SubFormPartDisplayName, context.formName, context.EventFriendlyName), "Form");
			partsNode.AppendChild(formNode);

			// The form node is already in the parts tree at this point. XmlNode.AppendChild
			// inserts the node itself rather than a copy, so whatever is added under formNode here
			// still appears in the parts.
			this.BuildPartSubFormDataNode(actionNode.OwnerDocument, this.GetGuidString(context.Action.SubFormGuid), this.GetGuidString(context.Action.InstanceGuid), context.formName, "Form", this.GetGuidString(context.formGuid), formNode);

			this.ValidatePartValues(partsNode, context);
		}

		/// <summary>
		/// Build the parts for the actions:  ServerSetSubFormViewControlEnable,  ServerSetSubFormViewControlDisable,  ServerSetSubFormViewControlVisible,  ServerSetSubFormViewControlHidden,  ServerSetSubFormViewControlFocus,  ServerSetSubFormViewControlReadOnly,  ServerSetSubFormViewControlShowMessage,  ServerSetSubFormViewControlClearMessage,  ServerSetSubFormViewControlRequired,  ServerSetSubFormViewControlNotRequired
		/// </summary>
		private void BuildServerSetSubFormViewControlProperties(XmlNode actionNode, Context context)
		{
			// Same three parts in the same order as BuildSetSubFormViewControlProperties: View
			// with instance data, ViewControl, then Form with subform data added after the Form
			// part is appended.
			var partsNode = this.BuildCommonActionParts(actionNode, context, false);

			var viewNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.viewGuid), context.viewMviName, "View");
			partsNode.AppendChild(viewNode);

			var instanceMceGuid = context.Action.SubFormGuid == Guid.Empty ? context.Action.InstanceGuid : context.Action.SubFormInstanceGuid;
			this.BuildPartDataNode(actionNode.OwnerDocument, this.GetGuidString(instanceMceGuid), this.GetGuidString(context.Action.SubFormGuid), context.viewName, null, "View", viewNode);

			var controlNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.controlGuid), context.controlName, "ViewControl");
			partsNode.AppendChild(controlNode);

			var formNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.formGuid), string.Format(Resources.RuleHelper.SubFormPartDisplayName, context.formName, context.EventFriendlyName), "Form");
			partsNode.AppendChild(formNode);

			this.BuildPartSubFormDataNode(actionNode.OwnerDocument, this.GetGuidString(context.Action.SubFormGuid), this.GetGuidString(context.Action.InstanceGuid), context.formName, "Form", this.GetGuidString(context.formGuid), formNode);

			this.ValidatePartValues(partsNode, context);
		}

		/// <summary>
		/// Build the parts for the sub view control property actions
		/// </summary>
		private void BuildSetSubViewControlProperties(XmlNode actionNode, Context context)
		{
			var partsNode = this.BuildCommonActionParts(actionNode, context, false);

			// For sub views, the View part uses the event-formatted display name. Its extra data
			// comes from BuildPartSubFormDataNode, keyed by the view's GUID, rather than from
			// BuildPartDataNode.
			var viewNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.viewGuid), string.Format(Resources.RuleHelper.SubFormPartDisplayName, context.viewMviName, context.EventFriendlyName), "View");
			partsNode.AppendChild(viewNode);

			// Passes viewName, the "View" type and the view GUID string, mirroring the form calls
			// that pass formName, "Form" and the form GUID.
			this.BuildPartSubFormDataNode(actionNode.OwnerDocument, this.GetGuidString(context.Action.SubFormGuid), this.GetGuidString(context.Action.InstanceGuid), context.viewName, "View", this.GetGuidString(context.viewGuid), viewNode);

			var controlNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.controlGuid), context.controlName, "ViewControl");
			partsNode.AppendChild(controlNode);

			this.ValidatePartValues(partsNode, context);
		}

		/// <summary>
		/// Build the parts for the server sub view control property actions
		/// </summary>
		private void BuildServerSetSubViewControlProperties(XmlNode actionNode, Context context)
		{
			// Same body as BuildSetSubViewControlProperties: an event-named View with subform
			// data, then ViewControl.
			var partsNode = this.BuildCommonActionParts(actionNode, context, false);

			var viewNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.viewGuid), string.Format(Resources.RuleHelper.SubFormPartDisplayName, context.viewMviName, context.EventFriendlyName), "View");
			partsNode.AppendChild(viewNode);

			this.BuildPartSubFormDataNode(actionNode.OwnerDocument, this.GetGuidString(context.Action.SubFormGuid), this.GetGuidString(context.Action.InstanceGuid), context.viewName, "View", this.GetGuidString(context.viewGuid), viewNode);

			var controlNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.controlGuid), context.controlName, "ViewControl");
			partsNode.AppendChild(controlNode);

			this.ValidatePartValues(partsNode, context);
		}

		/// <summary>
		/// Build the parts for the actions: SetSubFormControlEnable, SetSubFormControlDisable, SetSubFormControlVisible, SetSubFormControlHidden, SetSubFormControlFocus, SetSubFormControlReadOnly, SetSubFormControlShowMessage, SetSubFormControlClearMessage, SetSubFormControlRequired, SetSubFormControlNotRequired
		/// </summary>
		private void BuildSetSubFormControlProperties(XmlNode actionNode, Context context)
		{
			var partsNode = this.BuildCommonActionParts(actionNode, context, false);

			// FormControl comes before the Form part, as in the non-subform builder. The
			// difference is the subform data attached to the Form part afterwards.
			var controlNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.controlGuid), context.controlName, "FormControl");
			partsNode.AppendChild(controlNode);

			var formNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.formGuid), string.Format(Resources.RuleHelper.SubFormPartDisplayName, context.formName, context.EventFriendlyName), "Form");
			partsNode.AppendChild(formNode);

			this.BuildPartSubFormDataNode(actionNode.OwnerDocument, this.GetGuidString(context.Action.SubFormGuid), this.GetGuidString(context.Action.InstanceGuid), context.formName, "Form", this.GetGuidString(context.formGuid), formNode);

			this.ValidatePartValues(partsNode, context);
		}

		/// <summary>
		/// Build the parts for the actions:  ServerSetSubFormControlEnable,  ServerSetSubFormControlDisable,  ServerSetSubFormControlVisible,  ServerSetSubFormControlHidden,  ServerSetSubFormControlFocus,  ServerSetSubFormControlClear,  ServerSetSubFormControlShowMessage,  ServerSetSubFormControlClearMessage,  ServerSetSubFormControlRequired,  ServerSetSubFormControlNotRequired
		/// </summary>
		private void BuildServerSetSubFormControlProperties(XmlNode actionNode, Context context)
		{
			// Matches BuildSetSubFormControlProperties step for step.
			var partsNode = this.BuildCommonActionParts(actionNode, context, false);

			var controlNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.controlGuid), context.controlName, "FormControl");
			partsNode.AppendChild(controlNode);

			var formNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.formGuid), string.Format(Resources.RuleHelper.SubFormPartDisplayName, context.formName, context.EventFriendlyName), "Form");
			partsNode.AppendChild(formNode);

			this.BuildPartSubFormDataNode(actionNode.OwnerDocument, this.GetGuidString(context.Action.SubFormGuid), this.GetGuidString(context.Action.InstanceGuid), context.formName, "Form", this.GetGuidString(context.formGuid), formNode);

			this.ValidatePartValues(partsNode, context);
		}

		/// <summary>
		/// Build the parts for the action: SubViewControlReadOnly
		/// </summary>
		private void BuildSubViewControlReadOnly(XmlNode actionNode, Context context)
		{
			// Produces only the View part, with the event-formatted name and subform data; no
			// ViewControl part is added.
			var partsNode = this.BuildCommonActionParts(actionNode, context, false);

			var viewNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.viewGuid), string.Format(Resources.RuleHelper.SubFormPartDisplayName, context.viewMviName, context.EventFriendlyName), "View");
			partsNode.AppendChild(viewNode);

			this.BuildPartSubFormDataNode(actionNode.OwnerDocument, this.GetGuidString(context.Action.SubFormGuid), this.GetGuidString(context.Action.InstanceGuid), context.viewName, "View", this.GetGuidString(context.viewGuid), viewNode);

			this.ValidatePartValues(partsNode, context);
		}

		/// <summary>
		/// Build the parts for the action: SubFormControlReadOnly
		/// </summary>
		private void BuildSubFormControlReadOnly(XmlNode actionNode, Context context)
		{
			// The form counterpart of BuildSubViewControlReadOnly: a single Form part with subform
			// data.
			var partsNode = this.BuildCommonActionParts(actionNode, context, false);

			var formNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.formGuid), string.Format(Resources.RuleHelper.SubFormPartDisplayName, context.formName, context.EventFriendlyName), "Form");
			partsNode.AppendChild(formNode);

			this.BuildPartSubFormDataNode(actionNode.OwnerDocument, this.GetGuidString(context.Action.SubFormGuid), this.GetGuidString(context.Action.InstanceGuid), context.formName, "Form", this.GetGuidString(context.formGuid), formNode);

			this.ValidatePartValues(partsNode, context);
		}

		/// <summary>
		/// Shared tail of the control-method builders. The caller first appends any container parts
		/// (form, view) to partsNode; this method then adds Control and ControlMethod and runs
		/// validation, so the calling builders leave validation to it.
		/// </summary>
		private void BuildControlMethodExecuteShared(XmlNode actionNode, XmlNode partsNode, Context context)
		{
			var controlNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.controlGuid), context.controlName, "Control");
			partsNode.AppendChild(controlNode);

			// Unlike the other parts, the value here is not a GUID but the raw method name from
			// the action, shown with methodDisplayName.
			var controlMethodNode = this.BuildPartNode(actionNode.OwnerDocument, context.Action.Method, context.methodDisplayName, "ControlMethod");
			partsNode.AppendChild(controlMethodNode);

			this.ValidatePartValues(partsNode, context);
		}

		/// <summary>
		/// Build the parts for the action: ViewControlMethodExecute
		/// </summary>
		private void BuildControlMethodExecute(XmlNode actionNode, Context context)
		{
			var partsNode = this.BuildCommonActionParts(actionNode, context, false);

			// The View part is optional. When viewGuid equals Guid.Empty, only the Control and
			// ControlMethod parts follow the common parts.
			if (context.viewGuid != Guid.Empty)
			{
				var viewNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.viewGuid), context.viewMviName, "View");
				partsNode.AppendChild(viewNode);
			}

			this.BuildControlMethodExecuteShared(actionNode, partsNode, context);
		}

		/// <summary>
		/// Build the parts for the action: SubViewControlMethodExecute
		/// </summary>
		private void BuildSubViewControlMethodExecute(XmlNode actionNode, Context context)
		{
			var partsNode = this.BuildCommonActionParts(actionNode, context, false);

			// With a view present, the View part gets the event-formatted name and subform data
			// keyed by the view GUID. Without one, only the control parts are added.
			if (context.viewGuid != Guid.Empty)
			{
				var viewNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.viewGuid), string.Format(Resources.RuleHelper.SubFormPartDisplayName, context.viewMviName, context.EventFriendlyName), "View");
				partsNode.AppendChild(viewNode);

				if (context.viewGuid != Guid.Empty)
				{
					this.BuildPartSubFormDataNode(actionNode.OwnerDocument, this.GetGuidString(context.Action.SubFormGuid), this.GetGuidString(context.Action.InstanceGuid), context.viewName, "View", this.GetGuidString(context.viewGuid), viewNode);
				}
			}

			this.BuildControlMethodExecuteShared(actionNode, partsNode, context);
		}

		/// <summary>
		/// Build the parts for the action: FormControlMethodExecute
		/// </summary>
		private void BuildFormControlMethodExecute(XmlNode actionNode, Context context)
		{
			var partsNode = this.BuildCommonActionParts(actionNode, context, false);

			// The Form part is added only when formGuid is set, and it uses the plain form name
			// with no subform data.
			if (context.formGuid != Guid.Empty)
			{
				var formNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.formGuid), context.formName, "Form");
				partsNode.AppendChild(formNode);
			}

			this.BuildControlMethodExecuteShared(actionNode, partsNode, context);
		}

		/// <summary>
		/// Build the parts for the action: FormViewControlMethodExecute
		/// </summary>
		private void BuildFormViewControlMethodExecute(XmlNode actionNode, Context context)
		{
			var partsNode = this.BuildCommonActionParts(actionNode, context, false);

			// Form and View are each optional and independent of each other. When both GUIDs are
			// set, the order is Form, View, Control, ControlMethod.
			if (context.formGuid != Guid.Empty)
			{
				var formNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.formGuid), context.formName, "Form");
				partsNode.AppendChild(formNode);
			}

			if (context.viewGuid != Guid.Empty)
			{
				var viewNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.viewGuid), context.viewMviName, "View");

				// Same instance selection as the view-control builders: InstanceGuid when
				// SubFormGuid is Guid.Empty, otherwise SubFormInstanceGuid.
				var instanceMceGuid = context.Action.SubFormGuid == Guid.Empty ? context.Action.InstanceGuid : context.Action.SubFormInstanceGuid;
				this.BuildPartDataNode(actionNode.OwnerDocument, this.GetGuidString(instanceMceGuid), this.GetGuidString(context.Action.SubFormGuid), context.viewName, null, "View", viewNode);

				partsNode.AppendChild(viewNode);
			}

			this.BuildControlMethodExecuteShared(actionNode, partsNode, context);
		}

		/// <summary>
		/// Build the parts for the action: SubFormViewControlMethodExecute
		/// </summary>
		private void BuildSubFormViewControlMethodExecute(XmlNode actionNode, Context context)
		{
			var partsNode = this.BuildCommonActionParts(actionNode, context, false);

			// When formGuid is set, the Form part takes the event-formatted name and subform data.
			// The View part that may follow uses the plain viewMviName with instance data.
			if (context.formGuid != Guid.Empty)
			{
				var formNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.formGuid), string.Format(Resources.RuleHelper.SubFormPartDisplayName, context.formName, context.EventFriendlyName), "Form");
				partsNode.AppendChild(formNode);

				this.BuildPartSubFormDataNode(actionNode.OwnerDocument, this.GetGuidString(context.Action.SubFormGuid), this.GetGuidString(context.Action.InstanceGuid), context.formName, "Form", this.GetGuidString(context.formGuid), formNode);
			}

			if (context.viewGuid != Guid.Empty)
			{
				var viewNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.viewGuid), context.viewMviName, "View");

				var instanceMceGuid = context.Action.SubFormGuid == Guid.Empty ? context.Action.InstanceGuid : context.Action.SubFormInstanceGuid;
				this.BuildPartDataNode(actionNode.OwnerDocument, this.GetGuidString(instanceMceGuid), this.GetGuidString(context.Action.SubFormGuid), context.viewName, null, "View", viewNode);

				partsNode.AppendChild(viewNode);
			}

			this.BuildControlMethodExecuteShared(actionNode, partsNode, context);
		}

		/// <summary>
		/// Build the parts for the action: SubFormControlMethodExecute
		/// </summary>
		private void BuildSubFormControlMethodExecute(XmlNode actionNode, Context context)
		{
			var partsNode = this.BuildCommonActionParts(actionNode, context, false);

			// Only the form container is considered here. With formGuid empty, the parts are just
			// the common parts plus Control and ControlMethod.
			if (context.formGuid != Guid.Empty)
			{
				var formNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.formGuid), string.Format(Resources.RuleHelper.SubFormPartDisplayName, context.formName, context.EventFriendlyName), "Form");
				partsNode.AppendChild(formNode);

				if (context.formGuid != Guid.Empty)
				{
					this.BuildPartSubFormDataNode(actionNode.OwnerDocument, this.GetGuidString(context.Action.SubFormGuid), this.GetGuidString(context.Action.InstanceGuid), context.formName, "Form", this.GetGuidString(context.formGuid), formNode);
				}
			}

			this.BuildControlMethodExecuteShared(actionNode, partsNode, context);
		}


		/// <summary>
		/// Build the parts for the actions: SubFormPanelShow, SubFormPanelHide
		/// </summary>
		private void BuildSubFormPanelShowHide(XmlNode actionNode, Context context)
		{
			var partsNode = this.BuildCommonActionParts(actionNode, context, false);

			// Appends the Panel part first, from the panel GUID and name, then the Form part with
			// subform data; both are always added.
			partsNode.AppendChild(BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.panelGuid), context.panelName, "Panel"));

			var formNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.formGuid), string.Format(Resources.RuleHelper.SubFormPartDisplayName, context.formName, context.EventFriendlyName), "Form");
			partsNode.AppendChild(formNode);

			this.BuildPartSubFormDataNode(actionNode.OwnerDocument, this.GetGuidString(context.Action.SubFormGuid), this.GetGuidString(context.Action.InstanceGuid), context.formName, "Form", this.GetGuidString(context.formGuid), formNode);

			this.ValidatePartValues(partsNode, context);
		}

		/// <summary>
		/// Build the parts for the action:  PanelFocus
		/// </summary>
		private void BuildPanelFocus(XmlNode actionNode, Context context)
		{
			var partsNode = this.BuildCommonActionParts(actionNode, context, false);

			partsNode.AppendChild(BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.panelGuid), context.panelName, "Panel"));

			// This is an exact, case-sensitive string comparison. For "FormNavigationPanelFocus"
			// or "SubFormPanelFocus", a Form part with subform data follows the Panel part; any
			// other name, such as "PanelFocus", leaves only the Panel part.
			if (context.RuleActionName == "FormNavigationPanelFocus" || context.RuleActionName == "SubFormPanelFocus")
			{
				var formNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.formGuid), string.Format(Resources.RuleHelper.SubFormPartDisplayName, context.formName, context.EventFriendlyName), "Form");
				partsNode.AppendChild(formNode);

				this.BuildPartSubFormDataNode(actionNode.OwnerDocument, this.GetGuidString(context.Action.SubFormGuid), this.GetGuidString(context.Action.InstanceGuid), context.formName, "Form", this.GetGuidString(context.formGuid), formNode);
			}

			this.ValidatePartValues(partsNode, context);
		}

		/// <summary>
		/// Build the parts for the action:  ServerPanelFocus
		/// </summary>
		private void BuildServerPanelFocus(XmlNode actionNode, Context context)
		{
			var partsNode = this.BuildCommonActionParts(actionNode, context, false);

			partsNode.AppendChild(BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.panelGuid), context.panelName, "Panel"));

			// Only "ServerSubFormPanelFocus" adds the Form part. Any other action name handled
			// here gets just the common parts and the Panel part.
			if (context.RuleActionName == "ServerSubFormPanelFocus")
			{
				var formNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.formGuid), string.Format(Resources.RuleHelper.SubFormPartDisplayName, context.formName, context.EventFriendlyName), "Form");
				partsNode.AppendChild(formNode);

				this.BuildPartSubFormDataNode(actionNode.OwnerDocument, this.GetGuidString(context.Action.SubFormGuid), this.GetGuidString(context.Action.InstanceGuid), context.formName, "Form", this.GetGuidString(context.formGuid), formNode);
			}

			this.ValidatePartValues(partsNode, context);
		}

		/// <summary>
		/// Build the parts for the action:  ViewFocus
		/// </summary>
		private void BuildViewFocus(XmlNode actionNode, Context context)
		{
			var partsNode = this.BuildCommonActionParts(actionNode, context, false);

			var viewNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.viewGuid), context.viewMviName, "View");
			partsNode.AppendChild(viewNode);

			// The test is the other way round from the view-control builders. SubFormInstanceGuid
			// is used whenever it is non-empty, otherwise InstanceGuid, whatever SubFormGuid
			// holds. For example, SubFormInstanceGuid = B gives B; if it is Empty and InstanceGuid
			// = A, the result is A.
			var instanceMceGuid = context.Action.SubFormInstanceGuid != Guid.Empty ? context.Action.SubFormInstanceGuid : context.Action.InstanceGuid;
			this.BuildPartDataNode(actionNode.OwnerDocument, this.GetGuidString(instanceMceGuid), this.GetGuidString(context.Action.SubFormGuid), context.viewName, null, "View", viewNode);

			// For "FormNavigationViewFocus", a plain Form part is appended after the View part,
			// with the unformatted form name and no subform data.
			if (context.RuleActionName == "FormNavigationViewFocus")
			{
				partsNode.AppendChild(BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.formGuid), context.formName, "Form"));
			}

			this.ValidatePartValues(partsNode, context);
		}

		/// <summary>
		/// Build the parts for the action:  ServerViewFocus
		/// </summary>
		private void BuildServerViewFocus(XmlNode actionNode, Context context)
		{
			var partsNode = this.BuildCommonActionParts(actionNode, context, false);

			var viewNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.viewGuid), context.viewMviName, "View");
			partsNode.AppendChild(viewNode);

			var instanceMceGuid = context.Action.SubFormInstanceGuid != Guid.Empty ? context.Action.SubFormInstanceGuid : context.Action.InstanceGuid;
			this.BuildPartDataNode(actionNode.OwnerDocument, this.GetGuidString(instanceMceGuid), this.GetGuidString(context.Action.SubFormGuid), context.viewName, null, "View", viewNode);

			// Only "ServerSubFormViewFocus" adds a Form part. Unlike in BuildViewFocus, that part
			// carries the event-formatted name and subform data.
			if (context.RuleActionName == "ServerSubFormViewFocus")
			{
				var formNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.formGuid), string.Format(Resources.RuleHelper.SubFormPartDisplayName, context.formName, context.EventFriendlyName), "Form");
				partsNode.AppendChild(formNode);

				this.BuildPartSubFormDataNode(actionNode.OwnerDocument, this.GetGuidString(context.Action.SubFormGuid), this.GetGuidString(context.Action.InstanceGuid), context.formName, "Form", this.GetGuidString(context.formGuid), formNode);
			}

			this.ValidatePartValues(partsNode, context);
		}

		/// <summary>
		/// Build the parts for the PromptAction
		/// </summary>
		private void BuildPromptAction(XmlNode actionNode, Context context)
		{
			// When the MessageIsLiteral property indexer returns null, the ?? supplies "true", so
			// the Checked element always has a value.
			var isLiteral = context.Action.Properties["MessageIsLiteral"] ?? "true";
			// Both values are HTML-encoded because they are spliced into markup that is stored as
			// a part value; for example a message "a<b" is stored as "a&lt;b" and cannot close or
			// open an element.
			var message = $"<Message><Value>{HttpUtility.HtmlEncode(context.Action.Properties["Message"])}</Value><Checked>{HttpUtility.HtmlEncode(isLiteral)}</Checked></Message>";

			// The common parts are built after the message markup is prepared; building the markup
			// does not touch the document.
			var partsNode = this.BuildCommonActionParts(actionNode, context, false);

			// The heading text serves as both the part value and its display name.
			partsNode.AppendChild(this.BuildPartNode(actionNode.OwnerDocument, context.Action.Properties["Heading"], context.Action.Properties["Heading"], "HeadingValueInput"));
			// The value is the encoded Message markup, while the display name is the raw message
			// text. The two differ whenever the message holds characters that encoding changes.
			partsNode.AppendChild(BuildPartNode(actionNode.OwnerDocument, message, context.Action.Properties["Message"], "MessageValueInput"));

			this.ValidatePartValues(partsNode, context);
		}

		/// <summary>
		/// Build the parts for the MessageAction
		/// </summary>
		private void BuildMessageAction(XmlNode actionNode, Context context)
		{
			// Does not use BuildCommonActionParts; it sets the Name attribute and creates the
			// Parts element itself. XmlAttributeCollection.Append replaces an existing attribute
			// of the same name, so only one Name attribute remains, and its value is then set to
			// the rule action name.
			actionNode.Attributes.Append(actionNode.OwnerDocument.CreateAttribute("Name"));
			actionNode.Attributes["Name"].Value = context.RuleActionName;

			var partsNode = actionNode.OwnerDocument.CreateElement("Parts");
			actionNode.AppendChild(partsNode);

			// The value is the ExecutionType enum's name as a string. The display text is that
			// name passed through TransformListenerToDisplayName.
			var executionTypeNode = this.BuildPartNode(actionNode.OwnerDocument, context.Action.ExecutionType.ToString(), this.TransformListenerToDisplayName(context.Action.ExecutionType.ToString()), "ExecutionType");
			partsNode.AppendChild(executionTypeNode);

			// Subform data is attached to the ExecutionType part, through the four-argument
			// overload, only when the action belongs to a subform.
			if (context.Action.SubFormGuid != Guid.Empty)
			{
				this.BuildPartSubFormDataNode(actionNode.OwnerDocument, this.GetGuidString(context.Action.SubFormGuid), this.GetGuidString(context.Action.InstanceGuid), executionTypeNode);
			}

			this.ValidatePartValues(partsNode, context);
		}

		/// <summary>
		/// Build the parts for the FormOpen Action
		/// </summary>
		private void BuildFormOpenAction(XmlNode actionNode, Context context)
		{
			var partsNode = this.BuildCommonActionParts(actionNode, context, false);

			// The Form part uses the plain form name, and subform data is attached to it whatever
			// SubFormGuid holds.
			var formNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.formGuid), context.formName, "Form");
			partsNode.AppendChild(formNode);

			this.BuildPartSubFormDataNode(actionNode.OwnerDocument, this.GetGuidString(context.Action.SubFormGuid), this.GetGuidString(context.Action.InstanceGuid), context.formName, "Form", this.GetGuidString(context.formGuid), formNode);

			this.ValidatePartValues(partsNode, context);
		}

		/// <summary>
		/// Build the parts for the FormDisable Action
		/// </summary>
		private void BuildFormDisable(XmlNode actionNode, Context context)
		{
			var partsNode = this.BuildCommonActionParts(actionNode, context, false);
			// Without a subform, only the common parts remain. With one, a Form part with the
			// event-formatted name and subform data is added. BuildFormEnable follows the same
			// steps.
			if (context.Action.SubFormGuid != Guid.Empty)
			{
				var formNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.formGuid), string.Format(Resources.RuleHelper.SubFormPartDisplayName, context.formName, context.EventFriendlyName), "Form");
				partsNode.AppendChild(formNode);

				this.BuildPartSubFormDataNode(actionNode.OwnerDocument, this.GetGuidString(context.Action.SubFormGuid), this.GetGuidString(context.Action.InstanceGuid), context.formName, "Form", this.GetGuidString(context.formGuid), formNode);
			}

			this.ValidatePartValues(partsNode, context);
		}

		/// <summary>
		/// Build the parts for the FormEnable Action
		/// </summary>
		private void BuildFormEnable(XmlNode actionNode, Context context)
		{
			var partsNode = this.BuildCommonActionParts(actionNode, context, false);

			// Same subform-only Form part as in BuildFormDisable.
			if (context.Action.SubFormGuid != Guid.Empty)
			{
				var formNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.formGuid), string.Format(Resources.RuleHelper.SubFormPartDisplayName, context.formName, context.EventFriendlyName), "Form");
				partsNode.AppendChild(formNode);

				this.BuildPartSubFormDataNode(actionNode.OwnerDocument, this.GetGuidString(context.Action.SubFormGuid), this.GetGuidString(context.Action.InstanceGuid), context.formName, "Form", this.GetGuidString(context.formGuid), formNode);
			}

			this.ValidatePartValues(partsNode, context);
		}

		/// <summary>
		/// Build the parts for the ActionProcessAction Action
		/// </summary>
		private void BuildActionProcessAction(XmlNode actionNode, Context context)
		{
			var partsNode = this.BuildCommonActionParts(actionNode, context, false);

			if (string.IsNullOrEmpty(context.Action.Properties.GetDisplayValue("ActivityFullName")) && context.Action.Properties["ActivityFullName"] != null)
			{
				var displayName = context.Action.Properties["ActivityFullName"].Substring(context.Action.Properties["ActivityFullName"].LastIndexOf('\\') + 1);
			}

			// The Activity part takes its value and display name from the context's
			// activityFullName and activityDisplayName fields.
			partsNode.AppendChild(BuildPartNode(actionNode.OwnerDocument, context.activityFullName, context.activityDisplayName, "Activity"));

			this.ValidatePartValues(partsNode, context);
		}
	}
}
