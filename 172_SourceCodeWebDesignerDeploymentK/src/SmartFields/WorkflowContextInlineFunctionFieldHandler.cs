using System;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Functions.Design;
using SC = SourceCode.Workflow.Authoring;

namespace SourceCode.WebDesigner.Deployment.K2Process.SmartFields
{
	/// <summary>
	/// A handler for <see cref="Framework.ObjectModel.Workflow.ConfiguredSmartFields.WorkflowContextField"/> objects.
	/// </summary>
	public class WorkflowContextInlineFunctionFieldHandler : HandlerBase
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="WorkflowContextInlineFunctionFieldHandler"/> class.
		/// </summary>
		public WorkflowContextInlineFunctionFieldHandler()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="WorkflowContextInlineFunctionFieldHandler"/> class.
		/// </summary>
		/// <param name="controller">The component controller that is managing the messages.</param>
		public WorkflowContextInlineFunctionFieldHandler(Framework.ObjectModel.Core.ComponentController controller)
			: base(controller)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="WorkflowContextInlineFunctionFieldHandler"/> class.
		/// </summary>
		/// <param name="controller">The component controller that is managing the messages.</param>
		/// <param name="view">The view used to assist in deployment.</param>
		/// <param name="processView">The process view.</param>
		public WorkflowContextInlineFunctionFieldHandler(Framework.ObjectModel.Core.ComponentController controller, ShapesView view, ProcessView processView)
			: base(controller, view, processView)
		{
		}

		#endregion

		#region Overrides

		/// <summary>
		/// Deploys the specified <see cref="modelObject"/>.
		/// </summary>
		/// <param name="modelObject">The model object.</param>
		/// <returns>The deployed workflow object.</returns>
		public override T Deploy<T>(object modelObject)
		{
			if (modelObject == null)
			{
				throw new ArgumentNullException(nameof(modelObject));
			}

			// A modelObject that is not a WorkflowContextField makes context null, and the next
			// line then throws NullReferenceException.
			var context = modelObject as Framework.ObjectModel.Workflow.ConfiguredSmartFields.WorkflowContextField;
			var fieldName = context.fieldName.ToUpperInvariant();

			// Field names match case-insensitively; any name other than ProcessAttachments deploys
			// as default(T).
			switch (fieldName)
			{
				case "PROCESSATTACHMENTS":
					return (T)(object)this.BuildWorkflowAttachments(context);
				default:
					return default(T);
			}
		}

		private FunctionFieldPart BuildWorkflowAttachments(Framework.ObjectModel.Workflow.ConfiguredSmartFields.WorkflowContextField modelItem)
		{
			var variation = new FunctionFieldPart();
			// Load recognises this part by this Name, compared case-insensitively, so the two must
			// stay the same.
			variation.Name = "GetProcessAttachments";
			variation.IsList = false;
			var type = Type.GetType("System.String");
			variation.MethodDescription = "";
			variation.ValueType = type;
			variation.ReturnType = type;

			// The method path is the assembly-qualified type name and the method name joined by
			// '|'.
			var funcPath = string.Format("{0}|{1}",
				"SourceCode.Workflow.Functions.Files, SourceCode.Workflow.Functions, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d",
				"GetProcessAttachments");
			variation.MethodPath = funcPath;

			var inputs = variation.Inputs;

			var get = new FunctionInput();
			get.Name = "Workflow Context's Attachments";
			get.Value = new SC.K2Field(new WorkflowContextFieldPart(WorkflowContextProperty.ProcessAttachments));
			get.Type = Type.GetType("System.Object");
			get.Description = "The Workflow Context Browser's Attachments";
			inputs.Add(get);

			if (this.ShapesView != null)
			{
				var item = this.ShapesView.AddShapeViewItem("GetProcessAttachments", variation, modelItem.internalId);
				if (item != null)
				{
					// Tags the view item so the part is treated as an inline function.
					item.ShapeSmartFieldData.SmartFieldType = SmartFieldTypes.FunctionIL;
				}
			}

			return variation;
		}

		/// <summary>
		/// Loads the specified persistable object.
		/// </summary>
		/// <param name="persistableObject">The instance of the diagram object to load.</param>
		/// <returns>The loaded model object.</returns>
		protected override object Load(SourceCode.Framework.PersistableObject persistableObject)
		{
			if (persistableObject == null)
			{
				throw new ArgumentNullException(nameof(persistableObject));
			}

			var workflowFunctionFieldPart = persistableObject as FunctionFieldPart;
			if (workflowFunctionFieldPart != null)
			{
				// Name is upper-cased without a null check, so a FunctionFieldPart with no name
				// throws here.
				var name = workflowFunctionFieldPart.Name.ToUpperInvariant();
				switch (name)
				{
					case "GETPROCESSATTACHMENTS":
						return this.LoadWorkflowAttachments();
					default:
						break;
				}
			}

			return null;
		}

		internal Framework.ObjectModel.Workflow.ConfiguredSmartFields.WorkflowContextField LoadWorkflowAttachments()
		{
			// Builds the designer field from constants only; nothing is read from the deployed
			// part.
			var model = new Framework.ObjectModel.Workflow.ConfiguredSmartFields.WorkflowContextField()
			{
				fieldName = "ProcessAttachments"
			};

			model.title = Resources.ProcessAttachments;
			model.parentName = "Workflow";

			return model;
		}

		#endregion
	}
}
