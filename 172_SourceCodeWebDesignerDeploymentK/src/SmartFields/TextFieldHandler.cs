using System;
using System.Text;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields;
using SourceCode.Workflow.Design;
using SC = SourceCode.Workflow.Authoring;

namespace SourceCode.WebDesigner.Deployment.K2Process.SmartFields
{
	/// <summary>
	/// A handler for <see cref="TextField"/> objects.
	/// </summary>
	public class TextFieldHandler : HandlerBase
	{
		private const string ParentNameStep = "Step";
		private const string ParentNameTask = "Task";

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="TextFieldHandler"/> class.
		/// </summary>
		public TextFieldHandler()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TextFieldHandler"/> class.
		/// </summary>
		/// <param name="controller">The component controller that is managing the messages.</param>
		public TextFieldHandler(Framework.ObjectModel.Core.ComponentController controller)
			: base(controller)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TextFieldHandler"/> class.
		/// </summary>
		/// <param name="controller">The component controller that is managing the messages.</param>
		/// <param name="view">The view used to assist in deployment.</param>
		/// <param name="processView">The process view.</param>
		public TextFieldHandler(Framework.ObjectModel.Core.ComponentController controller, ShapesView view, ProcessView processView)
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

			// A modelObject that is not a TextField becomes null here, so the inner Deploy throws
			// ArgumentNullException for modelItem.
			return (T)this.Deploy(this.Controller, modelObject as TextField);
		}

		/// <summary>
		/// Deploys the specified model item.
		/// </summary>
		/// <param name="controller">The component controller.</param>
		/// <param name="modelItem">The model item.</param>
		/// <returns>The CALRELIO <see cref="ValueTypePart"/> object.</returns>
		internal object Deploy(Framework.ObjectModel.Core.ComponentController controller, TextField modelItem)
		{
			if (controller == null)
			{
				throw new ArgumentNullException(nameof(controller));
			}

			if (modelItem == null)
			{
				throw new ArgumentNullException(nameof(modelItem));
			}

			var text = new ValueTypePart(modelItem.text);
			// The stored text is typed by the field's configured return type, so the same text can
			// deploy as different .NET types.
			text.ValueType = Framework.ObjectModel.Workflow.ConfiguredSmartFields.ConfiguredSmartFieldTypesConverter.ToDotNetType(modelItem.returnType);

			if (this.ShapesView != null)
			{
				this.ShapesView.AddShapeViewItem("ValueTypePart", text, modelItem.internalId);
			}

			return text;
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

			var valueTypePart = persistableObject as ValueTypePart;
			if (valueTypePart != null)
			{
				var model = new TextField();

				if (this.MappedViewItem != null)
				{
					// A ValueTypePart tagged as a workflow context field loads as that field
					// instead of as plain text.
					var workflowContextFields = this.LoadFromSmartFieldType(persistableObject);

					if (workflowContextFields != null)
					{
						return workflowContextFields;
					}
					else
					{
						model.internalId = this.MappedViewItem.InternalId;
					}
				}

				// Text is loaded with line breaks normalised to CRLF; without a mapped view item
				// the model has no internalId.
				model.text = RepairBrokenNewlines(valueTypePart.Text);

				return model;
			}

			return null;
		}

		internal Framework.ObjectModel.Workflow.ConfiguredSmartFields.WorkflowContextField LoadFromSmartFieldType(SourceCode.Framework.PersistableObject persistableObject)
		{
			if (persistableObject == null)
			{
				throw new ArgumentNullException(nameof(persistableObject));
			}

			var viewItem = this.MappedViewItem as ShapeViewItem;
			// Null when there is no mapped item or it is not a ShapeViewItem, which makes this
			// method return null.
			var smartFieldTypes = viewItem?.ShapeSmartFieldData.SmartFieldType;

			if (smartFieldTypes != null)
			{
				switch (smartFieldTypes)
				{
					case SmartFieldTypes.WFContextParent: // Step and Task parents
					case SmartFieldTypes.WFContextTask: // Task properties (such as Task ID, etc.)
						var workflowContextStepTaskFieldHandler = new WorkflowContextMiscellaneousFieldHandler(this.Controller, this.ShapesView, this.ProcessView);
						var item = workflowContextStepTaskFieldHandler.Load<Framework.ObjectModel.Workflow.ConfiguredSmartFields.WorkflowContextField>(persistableObject);
						item.internalId = this.MappedViewItem.InternalId;
						// The parent name tells the designer whether the field came from a task or
						// from a step.
						item.parentName = smartFieldTypes == SmartFieldTypes.WFContextTask
							? ParentNameTask
							: ParentNameStep;
						return item;
					case SmartFieldTypes.WFContextActivity: // Activity Name
					case SmartFieldTypes.WFContextDestination: // Destination
					case SmartFieldTypes.WFContextEvent: // Event
					case SmartFieldTypes.WFContextProcess: // Process
					case SmartFieldTypes.WFContextServiceInstance: // Service Instance
						var workflowContextProcessFieldHandler = new WorkflowContextFieldHandler(this.Controller, this.ShapesView, this.ProcessView);
						return workflowContextProcessFieldHandler.Load<Framework.ObjectModel.Workflow.ConfiguredSmartFields.WorkflowContextField>(persistableObject);
					default:
						break;
				}
			}

			return null;
		}

		/// <summary>
		/// Turns every lone LF into CRLF and leaves existing CRLF and lone CR unchanged; for
		/// example "a\nb\r\nc" becomes "a\r\nb\r\nc".
		/// </summary>
		private static string RepairBrokenNewlines(string text)
		{
			if (text == null)
			{
				return text;
			}

			var result = new StringBuilder(text.Length);
			var lastCharWasCarriageReturn = false;
			for (var i = 0; i < text.Length; i++)
			{
				var c = text[i];
				if (c == '\n')
				{
					if (!lastCharWasCarriageReturn)
					{
						result.Append('\r');
					}

					lastCharWasCarriageReturn = false;
				}
				else if (c == '\r')
				{
					lastCharWasCarriageReturn = true;
				}

				result.Append(c);
			}

			// Only LFs are ever added, so equal lengths mean nothing changed and the original
			// string is returned without a copy.
			return result.Length == text.Length ? text : result.ToString();
		}

		#endregion
	}
}
