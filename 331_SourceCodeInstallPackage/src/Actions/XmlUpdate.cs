using SourceCode.Install.IO;
using SourceCode.Install.Logging;
using SourceCode.Install.VariableStore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace SourceCode.Install.Package.Actions
{
	/// <summary>
	/// Updates a xml file with the specified parameters.
	/// This action doesn't use the targets list, it defines its own set of targets to update the Xml file.
	/// </summary>
	public sealed class XmlUpdate : RetryableAction
	{
		#region IActionProperties Members

		/// <summary>
		/// Positions of selected node
		/// </summary>
		public enum Position
		{
			/// <summary>
			/// The applied ordering
			/// </summary>
			Default,

			/// <summary>
			/// Last child
			/// </summary>
			Last,

			/// <summary>
			/// Before node
			/// </summary>
			Before,

			/// <summary>
			/// After node
			/// </summary>
			After,
			/// <summary>
			/// First element
			/// </summary>
			First,
		}

		/// <summary>
		/// The type in which action to apply to the Xml file
		/// </summary>
		public enum XmlAction
		{
			/// <summary>
			/// Creates a new XML element or attribute
			/// </summary>
			Create,

			/// <summary>
			/// Deletes an existing XML element or attribute
			/// </summary>
			Delete,

			/// <summary>
			/// Updates an existing linked element
			/// </summary>
			Update,

			/// <summary>
			/// Converts an existing linked element into an XML comment
			/// </summary>
			Comment,

			/// <summary>
			/// Adds a Value parameter as a comment
			/// </summary>
			PureComment,
		};

		/// <summary>
		/// Action's filename location parameter
		/// </summary>
		[ActionProperty(true)]
		public string FileName { get; set; }

		#endregion IActionProperties Members

		#region Constructor

		/// <summary>
		/// XmlUpdate constructor defines the target parameters.
		/// </summary>
		public XmlUpdate()
		{
			// Position and Location are optional; Action defaults to Update.
			TargetParameterCollection parameters = new TargetParameterCollection
			{
				new TargetParameter("Action", true) { DefaultValue = XmlAction.Update },
				new TargetParameter("Xpath", true),
				new TargetParameter("Value", true),
				new TargetParameter("Position", true) { Required = false, DefaultValue = Position.Default },
				new TargetParameter("Location", true) { Required = false }
			};
			TargetParameters.AddRange(parameters);
		}

		#endregion Constructor

		#region Helper Methods

		private bool UpdateXml(Targets.ITarget target)
		{
			Targets.Target xmlTarget = target as Targets.Target;
			if (xmlTarget == null)
			{
				throw new TypeLoadException("Invalid target type, XmlUpate action can only execute a XmlTarget target.");
			}

			if (!System.IO.File.Exists(FileName))
			{
				throw new System.IO.FileNotFoundException("Could not find file to update XML: " + FileName);
			}
			XmlDocument doc = new XmlDocument();
			doc.Load(FileName);

			Log.Write("Start Update XML");
			Log.Write("Filename: {0}", FileName);
			// Enum.Parse is case sensitive here, so the Action value must match a member name
			// exactly.
			XmlAction action = (XmlAction)Enum.Parse(typeof(XmlAction), xmlTarget.GetValue(TargetParameters["Action"]));
			string xpath = xmlTarget.GetValue(TargetParameters["Xpath"]);
			string value = xmlTarget.GetValue(TargetParameters["Value"]);
			var configFunction = new SourceCode.Install.IO.ConfigFunctions.ConfigFunctions(new Dictionary<string, string>());

			var attributeAction = false;
			// Split once here, and read again only by the create, update and comment branch to
			// spot an attribute step.
			var split = xpath.Split('/');

			switch (action)
			{
				case XmlAction.PureComment:
					Log.Write("XML Pure Comment action");
					var elementNode = doc.DocumentElement?.SelectSingleNode(xpath);
					var commentNode = doc.CreateComment(value);

					if (elementNode != null)
					{
						elementNode.AppendChild(commentNode);
					}

					// Runs even when the xpath matched nothing; the comment then has no parent
					// yet.
					MoveNode(commentNode, xmlTarget, doc);

					doc.Save(FileName);
					break;

				case XmlAction.Create:
				case XmlAction.Update:
				case XmlAction.Comment:
					var node = xpath;
					var attribute = string.Empty;
					Log.Write("XML Update action");
					var elementOrAttribute = string.Empty;

					// Create switches this mode value, and an attribute target overrides it again
					// below.
					var dbConfigMode = "64";

					if (action == XmlAction.Create)
					{
						Log.Write("XML Create action");
						dbConfigMode = "128";
					}

					// A trailing "@name" step means the target is an attribute: the element path
					// loses "/@name", Value becomes the attribute value and the element text is
					// left empty. For "a/b/@c" the node becomes "a/b" and the attribute "c".
					if (split.Last().StartsWith("@", StringComparison.OrdinalIgnoreCase))
					{
						attribute = split.Last();
						node = node.Substring(0, node.Length - attribute.Length - 1).Trim('@');
						elementOrAttribute = value;
						value = string.Empty;
						dbConfigMode = "512";
						attributeAction = true;
					}

					configFunction.UpdateConfig(FileName, node, attribute.Trim('@'), elementOrAttribute, string.Empty, value, new[] { dbConfigMode }, true);

					// UpdateConfig writes the file itself, so the document is reloaded before
					// moving or commenting, otherwise those changes would be saved over it.
					doc.Load(FileName);

					// Attribute targets are never repositioned; attributes have no sibling order
					// to move within.
					if (!attributeAction)
					{
						MoveNode(doc.DocumentElement?.SelectSingleNode(xpath), xmlTarget, doc);
					}

					if (action == XmlAction.Comment)
					{
						Log.Write("XML Comment action");
						// Uses the element path, not the original xpath, so when the xpath ends in
						// "@name" the whole owning element is commented out.
						ConvertNodeToComment(doc, node);
					}

					doc.Save(FileName);
					break;

				case XmlAction.Delete:
					Log.Write("XML Delete action");
					// A missing node is skipped instead of failing, so the delete can run more
					// than once.
					if (doc.DocumentElement?.SelectSingleNode(xpath) != null)
					{
						Log.Write("Node exists, delete");
						configFunction.UpdateConfig(FileName, xpath, string.Empty, string.Empty, string.Empty, string.Empty, new[] { "8" }, false);
					}
					else
					{
						Log.Write("Node does not exist, skip.");
					}
					break;
			}

			Log.Write("End XML Update");
			return true;
		}

		/// <summary>
		/// Executes the action against the specified target.
		/// </summary>
		/// <param name="target">The target to execute the action against</param>
		/// <returns>True on successful execution and false otherwise</returns>
		public override bool Execute(Targets.ITarget target)
		{
			try
			{
				InitializeParameters(target);
				// UpdateXml always returns true; failures are reported through exceptions, which
				// the retry logic sees.
				return ExecuteRetryable(target, UpdateXml, 0);
			}
			catch (Exception ex)
			{
				// Only the exception message is logged and false is returned, so the caller gets
				// no exception.
				Log.WriteError(string.Format("Could not update {0}. Exception: {1}", FileName, ex.Message));
			}
			return false;
		}

		private static void ConvertNodeToComment(XmlDocument doc, string xpath)
		{
			var nodeToConvert = doc.DocumentElement?.SelectSingleNode(xpath);

			if (nodeToConvert == null)
			{
				// Throws rather than skipping, so the failure reaches the retry logic.
				throw new XmlException("Cannot create XML comment.");
			}

			XmlComment commentNode = doc.CreateComment(nodeToConvert.OuterXml);

			// When an identical comment already sits under the same parent, the node is only
			// removed, so running the action again adds no duplicate comment.
			if (nodeToConvert.ParentNode.ChildNodes.Cast<XmlNode>().Any(childNode => childNode.NodeType == XmlNodeType.Comment && childNode.Value == commentNode.Value))
			{
				nodeToConvert.ParentNode.RemoveChild(nodeToConvert);
			}
			else
			{
				nodeToConvert.ParentNode.ReplaceChild(commentNode, nodeToConvert);
			}
		}

		private void MoveNode(XmlNode nodeToMove, Targets.Target xmlTarget, XmlDocument doc)
		{
			var position = xmlTarget.GetValue(TargetParameters["Position"]);
			// A missing Position acts as Last, but only when no Location is given; with a Location
			// it becomes Before further down.
			var xPosition = Position.Last;

			if (!string.IsNullOrEmpty(position))
			{
				xPosition = (Position)Enum.Parse(typeof(Position), position);
			}

			var location = xmlTarget.GetValue(TargetParameters["Location"]);

			// Default leaves the node wherever the create or update step placed it.
			if (xPosition == Position.Default)
			{
				Log.Write("Using default position");
				return;
			}

			if (!string.IsNullOrEmpty(location))
			{
				var positionElement = doc.DocumentElement?.SelectSingleNode(location);

				// An unmatched Location is logged and ignored, leaving the node in its current
				// place.
				if (positionElement == null)
				{
					Log.Write("Position node is null cannot insert");
					return;
				}

				if (string.IsNullOrEmpty(position))
				{
					xPosition = Position.Before;
				}

				Log.Write("Position node found, insert node {0} position node", xPosition);
				// The node is detached before insertion so it ends up in one place only.
				nodeToMove.ParentNode?.RemoveChild(nodeToMove);

				switch (xPosition)
				{
					case Position.Before:
						positionElement.ParentNode?.InsertBefore(nodeToMove, positionElement);
						break;

					case Position.After:
						positionElement.ParentNode?.InsertAfter(nodeToMove, positionElement);
						break;

					// First and Last are not applied relative to a Location node; only Before and
					// After are.
					default:
						Log.Write("Invalid position: {0}", xPosition);
						break;
				}
			}
			else if (!string.IsNullOrEmpty(position))
			{
				var parentNode = nodeToMove.ParentNode;

				parentNode.RemoveChild(nodeToMove);
				Log.Write("Insert node into the {0} position of its parent node", xPosition);

				// After removal the parent may have no children left, and then First and Last both
				// mean a plain append.
				if (parentNode.HasChildNodes)
				{
					switch (xPosition)
					{
						case Position.Last:
							parentNode.InsertAfter(nodeToMove, parentNode.LastChild);
							break;

						case Position.First:
							parentNode.InsertBefore(nodeToMove, parentNode.FirstChild);
							break;
					}
				}
				else
				{
					parentNode.AppendChild(nodeToMove);
				}
			}
		}

		#endregion Helper Methods

		#region Variable Methods

		/// <summary>
		/// Returns a list of variables that the specified Action will need to execute.
		/// </summary>
		/// <returns>A list of variable names</returns>
		public override List<string> GetVariables()
		{
			List<string> variables = new List<string>();

			variables.AddRange(VariableCollection.ParseRequiredVariables(FileName));
			foreach (Targets.Target target in Targets)
			{
				variables.AddRange(target.GetVariables());
			}

			return variables;
		}

		/// <summary>
		/// Updates an action's variables with the specified variable values.
		/// </summary>
		/// <param name="variables">A collection of variables</param>
		public override void UpdateVariables(VariableCollection variables)
		{
			FileName = variables.ReplaceVariables(FileName, false);
			foreach (Targets.ITarget target in Targets)
			{
				target.UpdateVariables(variables);
			}
		}

		#endregion Variable Methods
	}
}
