using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Framework;
using SourceCode.Framework.Data;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.Shapes;
using SourceCode.WebDesigner.Deployment.K2Process;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;

namespace SourceCode.WebDesigner.Deployment.K2Process.Activities.Destinations
{
	/// <summary>
	/// The User Task Destinations and User Task Destination Sets Handler
	/// </summary>
	public class DestinationSetHandler : HandlerBase
	{
		#region local members

		ComponentController _controller;

		#endregion

		#region constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="DestinationSetHandler"/> class.
		/// </summary>
		public DestinationSetHandler() : base() { }

		/// <summary>
		/// Initializes a new instance of the <see cref="DestinationSetHandler"/> class.
		/// </summary>
		/// <param name="controller">The controller.</param>
		public DestinationSetHandler(ComponentController controller) : base(controller) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="DestinationSetHandler"/> class.
		/// </summary>
		/// <param name="controller">The controller.</param>
		/// <param name="shapesView">The shapes view.</param>
		/// <param name="processView">The process view.</param>
		public DestinationSetHandler(ComponentController controller, ShapesView shapesView, ProcessView processView)
			: base(controller, shapesView, processView) { }

		#endregion

		#region HandlerBase Members

		/// <summary>
		/// Deploys the specified model object.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="modelObject">The model object.</param>
		/// <returns></returns>
		public override T Deploy<T>(object modelObject)
		{
			return (T)this.Deploy(this.Controller, modelObject as DestinationSet);
		}

		/// <summary>
		/// Creates an 'User Task Destination' object based on the passed in 'destinationSetItem'. More importantly,
		/// it interpretes the type of Destination(s) being created based on the contents of the 'destinationSetItem' expression.
		/// </summary>
		/// <param name="destinationSetItem">The destination set item.</param>
		/// <returns></returns>
		public UserTaskDestination CreateUserTaskDestination(Expression destinationSetItem)
		{
			if (destinationSetItem == null)
				throw new ArgumentException("destinationSetItem");

			UserTaskDestination destination = new UserTaskDestination();
			destination.Value = this.CreateAuthoringModel<K2Field>(destinationSetItem);
			// Recipients are always marked as a list, whatever the expression produced.
			destination.Value.IsList = true;

			if (destinationSetItem.type != null)
			{
				//Due to improper naming convensions within the control project we need to do this in order to deal with the difference in naming conventions.
				//Due to the nature of the Expression this value should be currently strings such as External or ExternalRole.
               
                if (!Enum.TryParse(destinationSetItem.type, out DestinationTypes val) && destinationSetItem.type.Equals("role",StringComparison.InvariantCultureIgnoreCase))
                    val = DestinationTypes.Role;

                destination.Type = val;
			}

			return destination;
		}

		object Deploy(ComponentController controller, DestinationSet modelDestinationSet)
		{
			// Kept in a field because the controller passed in here may differ from the one given
			// at construction.
			_controller = controller;

			UserTaskDestinationSet userTaskDS = new UserTaskDestinationSet();
			userTaskDS.Name = modelDestinationSet.title;
			// The designer's internalId becomes the set Identifier, which
			// WrapDestinationSetIdentifiers later emits as an int part.
			userTaskDS.Identifier = modelDestinationSet.internalId;

			// Layout data is recorded only when a shapes view was supplied; without it the
			// recipient flag is not kept and Load cannot restore isRecipient or internalId.
			if (this.ShapesView != null)
			{
				// The key prefixes the set name, so the view item is keyed by name while the
				// internalId carries the identity.
				var viewItem = this.ShapesView.AddShapeViewItem("DestinationSet" + userTaskDS.Name, userTaskDS, modelDestinationSet.internalId);

				var userTaskViewItem = new ShapeDestinationSetItem();
				userTaskViewItem.IsRecipient = modelDestinationSet.isRecipient;
				viewItem.ShapeDestinationSetItem = userTaskViewItem;
			}

			foreach (Expression k2Field in modelDestinationSet.destinationItems)
			{
				UserTaskDestination destinationItem = this.CreateUserTaskDestination(k2Field);
				userTaskDS.Destinations.Add(destinationItem);
			}

			return userTaskDS;
		}

		#endregion

		#region Load

		/// <summary>
		/// Loads the persistable object.
		/// </summary>
		/// <param name="persistableObject">The persistable object.</param>
		/// <returns></returns>
		protected override object Load(PersistableObject persistableObject)
		{
			if (persistableObject == null)
				throw new ArgumentNullException("persistableObject");

			DestinationSet item = new DestinationSet();

			#region Simple Design Rule Destinations

			// Sets from simple design rules and from user tasks take separate branches because
			// their destination types differ, though both are converted the same way; any other
			// object yields an empty DestinationSet.
			var destinationSet = persistableObject as SourceCode.Workflow.Design.SimpleRules.DestinationSet;
			if (destinationSet != null)
			{
				item.title = destinationSet.Name;

				// isRecipient and internalId come only from the mapped view item; without one they
				// keep their defaults.
				var viewItem = this.GetMappedViewItem<ShapeViewItem>();
				if (viewItem != null && viewItem.ShapeDestinationSetItem != null)
				{
					item.isRecipient = viewItem.ShapeDestinationSetItem.IsRecipient;
					item.internalId = viewItem.InternalId;
				}

				foreach (SourceCode.Workflow.Design.SimpleRules.Destination destination in destinationSet.Destinations)
				{
					Expression itemExpression = new Expression();
					itemExpression = this.CreateModelObject<Expression>(destination.Value, ShapesView, ProcessView);
					// The kind is written back as the enum name so CreateUserTaskDestination can
					// parse it again on deploy.
					itemExpression.type = this.GetDestinationType(destination).ToString();

					item.destinationItems.Add(itemExpression);
				}
			}

			#endregion

			#region Complex Rule Destinations

			else
			{
				var complexDestinationSet = persistableObject as UserTaskDestinationSet;

				if (complexDestinationSet != null)
				{
					item.title = complexDestinationSet.Name;

					var viewItem = this.GetMappedViewItem<ShapeViewItem>();
					if (viewItem != null && viewItem.ShapeDestinationSetItem != null)
					{
						item.isRecipient = viewItem.ShapeDestinationSetItem.IsRecipient;
						item.internalId = viewItem.InternalId;
					}

					foreach (UserTaskDestination destination in complexDestinationSet.Destinations)
					{
						Expression itemExpression = new Expression();
						itemExpression = this.CreateModelObject<Expression>(destination.Value, ShapesView, ProcessView);
						itemExpression.type = this.GetDestinationType(destination).ToString();

						item.destinationItems.Add(itemExpression);
					}
				}
			}

			#endregion

			return item;
		}

		#endregion

		#region GetDestinationType

		internal DestinationTypes GetDestinationType<T>(T destination)
		{
			// Stays None for a null destination or for a T other than the two destination types
			// handled below.
			DestinationTypes destinationType = DestinationTypes.None;
			string userPartType = string.Empty;

			if (destination == null) return destinationType;
			if (typeof(T) == typeof(UserTaskDestination))
			{
				var dest = destination as UserTaskDestination;

				// Only Parts[0] is inspected; a user field part supplies the type from its
				// UserPartType, otherwise the destination's own Type is used. An empty Parts list
				// makes the indexer throw rather than fall through.
				if (dest?.Value?.Parts[0] != null && dest.Value.Parts[0] is UserFieldPart)
					userPartType = (dest.Value.Parts[0] as UserFieldPart).UserPartType.ToString();
				else
					destinationType = dest.Type;
			}

			if (typeof(T) == typeof(SourceCode.Workflow.Design.SimpleRules.Destination))
			{
				var dest = destination as SourceCode.Workflow.Design.SimpleRules.Destination;

				if (dest?.Value?.Parts[0] != null && dest.Value.Parts[0] is UserFieldPart)
					userPartType = (dest.Value.Parts[0] as UserFieldPart).UserPartType.ToString();
				else
					destinationType = dest.Type;
			}

			// function pro-nouns (something in the form of #FUNCTIONNAME#) will not be a K2FieldPart, so refer to that here for
			// a destination type, otherwise leave it to the resolver to guess
			if (!string.IsNullOrEmpty(userPartType))
				if (!Enum.TryParse(userPartType, out destinationType))
					if (userPartType.ToString().Equals("Role", StringComparison.InvariantCultureIgnoreCase))
						destinationType = DestinationTypes.Role;

			return destinationType;
		}

		#endregion

		#region WrapDestinationSetIdentifiers

		internal static K2Field WrapDestinationSetIdentifiers(IEnumerable<UserTaskDestinationSet> destinationFields, ShapesView view, List<string> quickPathReferences, int internalId)
		{
			if (view == null)
				throw new ArgumentNullException("view");

			// Each recipient set contributes its Identifier as one int part, so sets with
			// identifiers 3 and 7 give a list field with two parts, 3 and 7; a null sequence gives
			// an empty list field that is still registered with the view.
			K2Field wrappedField = new K2Field() { IsList = true, ListType = ListType.Append, ValueType = typeof(int) };

			if (destinationFields != null)
				foreach (var destinationField in destinationFields)
					wrappedField.Parts.Add(new ValueTypePart(destinationField.Identifier) { ValueType = typeof(int) });

			// The wrapped field is mapped to the view item under internalId so its linked quick
			// path references travel with the diagram.
			var viewItem = view.AddShapeViewItem("DestinationSetStatement", wrappedField, internalId);
			var itemData = new ShapeClientEventItem();

			// A null reference list leaves the linked collection empty rather than failing.
			if (quickPathReferences != null)
			{
				quickPathReferences.ForEach(a => {
					itemData.LinkedDestinationSetReferenceCollection.Add(new ShapeItemString(a));
				});
			}

			viewItem.ShapeEventItemData = itemData;

			return wrappedField;
		}

		#endregion
	}
}
