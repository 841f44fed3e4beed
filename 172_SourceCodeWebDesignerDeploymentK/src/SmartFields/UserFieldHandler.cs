using System;
using System.Globalization;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields;
using SourceCode.Workflow.Design;
using SC = SourceCode.Workflow.Authoring;
using WorkflowContextBrowserItemTypes = SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ItemProvider.WorkflowContextBrowserItemTypes;

namespace SourceCode.WebDesigner.Deployment.K2Process.SmartFields
{
	/// <summary>
	/// A handler for <see cref="UserField"/> objects.
	/// </summary>
	public class UserFieldHandler : HandlerBase
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="UserFieldHandler"/> class.
		/// </summary>
		public UserFieldHandler()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="UserFieldHandler"/> class.
		/// </summary>
		/// <param name="controller">The component controller that is managing the messages.</param>
		public UserFieldHandler(Framework.ObjectModel.Core.ComponentController controller)
			: base(controller)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="UserFieldHandler"/> class.
		/// </summary>
		/// <param name="controller">The component controller that is managing the messages.</param>
		/// <param name="view">The view used to assist in deployment.</param>
		/// <param name="processView">The process view.</param>
		public UserFieldHandler(Framework.ObjectModel.Core.ComponentController controller, ShapesView view, ProcessView processView)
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

			// A modelObject that is not a UserField becomes null here, so the inner Deploy throws
			// ArgumentNullException for modelItem rather than an invalid cast.
			return (T)this.Deploy(this.Controller, modelObject as UserField);
		}

		/// <summary>
		/// Deploys the specified model item.
		/// </summary>
		/// <param name="controller">The component controller.</param>
		/// <param name="modelItem">The model item.</param>
		/// <returns>The CALRELIO <see cref="UserFieldPart"/> object.</returns>
		public object Deploy(Framework.ObjectModel.Core.ComponentController controller, UserField modelItem)
		{
			if (controller == null)
			{
				throw new ArgumentNullException(nameof(controller));
			}

			if (modelItem == null)
			{
				throw new ArgumentNullException(nameof(modelItem));
			}

			var user = new UserFieldPart();
			user.DisplayName = modelItem.displayName;
			user.ValueTypePart.ValueType = typeof(string);
			// The return type chosen below is remembered on the view item so that Load can tell
			// whether the stored value is an email or a system name.
			var smartFieldReturnTypes = default(UserSmartFieldReturnTypes);
			switch (modelItem.returnType)
			{
				case Framework.ObjectModel.Core.ConfiguredSmartFields.ConfiguredSmartFieldTypes.userEmail:
					user.ValueTypePart.Value = modelItem.email;
					smartFieldReturnTypes = UserSmartFieldReturnTypes.Email;
					break;
				case Framework.ObjectModel.Core.ConfiguredSmartFields.ConfiguredSmartFieldTypes.userSystemName:
				// Any return type other than Email, including unrecognised values, is deployed as
				// a system name.
				default:
					user.ValueTypePart.Value = modelItem.systemName;
					smartFieldReturnTypes = UserSmartFieldReturnTypes.UserName;
					break;
			}

			// If identityType is missing or does not parse as a WorkflowContextBrowserItemTypes
			// name or number, the part stays a plain User.
			user.UserPartType = UserFieldPart.UserPartTypes.User; // Default to User
			if (Enum.TryParse(modelItem.identityType, out WorkflowContextBrowserItemTypes identityTypeEnum))
			{
				user.UserPartType = this.GetUserType(identityTypeEnum);
			}

			// The value is always deployed as a string, whichever return type was chosen.
			user.IsValueType = true;

			if (this.ShapesView != null)
			{
				// The view item links the part back to the designer's internalId; without it Load
				// cannot rebuild this field and throws.
				var item = this.ShapesView.AddShapeViewItem<ShapeSmartField>("UserFieldPart", user, modelItem.internalId);
				if (item != null)
				{
					item.SmartFieldType = SmartFieldTypes.Text;
					item.UserSmartFieldReturnType = smartFieldReturnTypes;
				}
			}

			return user;
		}

		/// <summary>
		/// Inverse of the mapping below, used by Load; both switches must list the same pairs or a
		/// round trip changes the identity type.
		/// </summary>
		private WorkflowContextBrowserItemTypes GetUserType(UserFieldPart.UserPartTypes userPartTypes)
		{
			switch (userPartTypes)
			{
				case UserFieldPart.UserPartTypes.ResponsiblePosition:
					return WorkflowContextBrowserItemTypes.ResponsiblePosition;
				case UserFieldPart.UserPartTypes.ResponsibleRole:
					return WorkflowContextBrowserItemTypes.ResponsibleRole;
				case UserFieldPart.UserPartTypes.User:
				default:
					return WorkflowContextBrowserItemTypes.ResponsibleUser;
			}
		}

		private UserFieldPart.UserPartTypes GetUserType(WorkflowContextBrowserItemTypes workflowContextBrowserItemTypes)
		{
			switch (workflowContextBrowserItemTypes)
			{
				case WorkflowContextBrowserItemTypes.ResponsiblePosition:
					return UserFieldPart.UserPartTypes.ResponsiblePosition;
				case WorkflowContextBrowserItemTypes.ResponsibleRole:
					return UserFieldPart.UserPartTypes.ResponsibleRole;
				case WorkflowContextBrowserItemTypes.ResponsibleUser:
				default:
					return UserFieldPart.UserPartTypes.User;
			}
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

			var model = new UserField();

			var smartFieldPart = persistableObject as UserFieldPart;
			if (smartFieldPart != null)
			{
				// ShapesView is used without a null check, so Load needs a handler constructed
				// with a view.
				var shapeSmartField = this.ShapesView.ItemData.GetViewItem<ShapeSmartField>(smartFieldPart);
				if (shapeSmartField != null)
				{
					model.internalId = shapeSmartField.InternalId;
					switch (shapeSmartField.UserSmartFieldReturnType)
					{
						// The value is read back according to the return type stored on the view
						// item, not by inspecting the value itself.
						case UserSmartFieldReturnTypes.Email:
							model.returnType = Framework.ObjectModel.Core.ConfiguredSmartFields.ConfiguredSmartFieldTypes.userEmail;
							if (smartFieldPart.ValueTypePart != null &&
								smartFieldPart.ValueTypePart.Value != null)
							{
								model.email = smartFieldPart.ValueTypePart.Value.ToString();
							}

							break;
						case UserSmartFieldReturnTypes.UserName:
						default:
							model.returnType = Framework.ObjectModel.Core.ConfiguredSmartFields.ConfiguredSmartFieldTypes.userSystemName;
							if (smartFieldPart.ValueTypePart != null &&
								smartFieldPart.ValueTypePart.Value != null)
							{
								model.systemName = smartFieldPart.ValueTypePart.Value.ToString();
							}

							break;
					}

					// Title, custom title and display name all take the part's DisplayName,
					// because deploying keeps only displayName.
					model.title = model.customTitle = smartFieldPart.DisplayName;
					model.displayName = model.customTitle;
					// Stored as the enum's number as text; Deploy accepts this because
					// Enum.TryParse parses numeric strings.
					model.identityType = ((int)this.GetUserType(smartFieldPart.UserPartType)).ToString();
				}
				else
				{
					// A UserFieldPart with no matching view item cannot be mapped back to a
					// designer field.
					throw new InvalidOperationException(String.Format(CultureInfo.InvariantCulture, global::SourceCode.WebDesigner.Deployment.K2Process.Resources.ViewDataNotSet, "ModelUserField"));
				}
			}

			// A persistable object that is not a UserFieldPart yields an empty UserField rather
			// than null.
			return model;
		}

		#endregion
	}
}
