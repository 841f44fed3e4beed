/*
 * Writes a model's dependency graph as a DGML XML file. WriteDgml walks the model's graph id
 * groups twice, first to write one Node per known item and then one Link per dependency, and then
 * writes the property, category and style declarations. The static Styles list is filled once by
 * the static constructor and drives both the Categories and the Styles sections. A node takes a
 * style's colours when its Category attribute equals that style's namespace string. Each helper
 * writes one complete element, so the writer stays at the same nesting depth.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Dependencies;

namespace SourceCode.Management.Controls.ComponentModel
{
	internal static class DgmlWriter
	{
		/// <summary>
		/// XML namespace passed to every WriteStartElement, so all elements belong to the DGML
		/// schema.
		/// </summary>
		private const string Dgml = "http://schemas.microsoft.com/vs/2009/dgml";

		/// <summary>
		/// Each entry is (namespace, (display name, background, border)), and the order of the
		/// AddStyle calls is the order of the written categories and styles.
		/// </summary>
		private static readonly List<Tuple<string, Tuple<string, string, string>>> Styles = new List<Tuple<string, Tuple<string, string, string>>>();

		/// <summary>
		/// Runs before the first use of the class, so Styles is complete before any WriteDgml call.
		/// </summary>
		static DgmlWriter()
		{
			AddStyle("urn:SourceCode/Categories", "Category", "#FFFFE100", "Black");
			AddStyle("urn:SourceCode/EnvironmentSettings/Fields", "Environment Field", "#FFFF6E6E", "Black");

			AddStyle("urn:SourceCode/SmartObjects/SmartObject", "SmartObject", "#FFFFA200", "Black");
			AddStyle("urn:SourceCode/SmartObjects/Association", "SmartObject Association", "#FFFFCD75", "Black");
			AddStyle("urn:SourceCode/SmartObjects/ServiceInstance", "SmartObject Service Instance", "#FFC99653", "Black");

			AddStyle("urn:SourceCode/SmartForms/Form", "Form", "#FF008CFF", "Black");
			AddStyle("urn:SourceCode/SmartForms/View", "Form View", "#FF52C5FF", "Black");

			AddStyle("urn:SourceCode/WebWorkflows", "Web Designer Process", "#FF52FFBA", "Black");
			AddStyle("urn:SourceCode/Workflows", "Thick Client Process", "#FFD1FF6E", "Black");
		}

		private static void AddStyle(string ns, string name, string background, string border)
		{
			Styles.Add(Tuple.Create(ns, Tuple.Create(name, background, border)));
		}

		public static void WriteDgml(Model model, string filename)
		{
			// write a dgml file of all analyzed items.
			HashSet<string> categories = new HashSet<string>();
			// The output always gets a .dgml extension beside the given path, for example
			// "deps.xml" becomes "deps.dgml", and any existing file is deleted first.
			var dgml = Path.ChangeExtension(filename, ".dgml");
			if (File.Exists(dgml))
				File.Delete(dgml);

			using (var writer = XmlWriter.Create(dgml))
			{
				writer.WriteStartElement("DirectedGraph", Dgml);
				// layouts: "ForceDirected" "Sugiyama" "DependencyMatrix"
				writer.WriteAttributeString("Layout", "DependencyMatrix");

				writer.WriteStartElement("Nodes", Dgml);
				// Flattens the groups; each element is a grouping whose uint Key is an item id and
				// whose members are the ids it links to.
				foreach (var node in model.GetGraphIdGroups().SelectMany(x => x))
				{
					var item = model.GetModelItem<ModelItemBase>(node.Key);
					// Ids with no model item get no Node element, but the Links pass below still
					// writes their links.
					if (item == null)
						continue;

					var typed = item as ITypedItem;

					writer.WriteStartElement("Node", Dgml);
					writer.WriteAttributeString("Id", node.Key.ToString());
					writer.WriteAttributeString("Name", item.Name);
					writer.WriteAttributeString("Label", item.Name);

					// Only typed items get Namespace and Category; the root namespace written as
					// Category is what the HasCategory conditions in the Styles section test.
					if (typed != null)
					{
						var ns = FormalNamespace.Parse(typed.Namespace).RootNamespace;
						writer.WriteAttributeString("Namespace", typed.Namespace);
						writer.WriteAttributeString("Category", ns);
						categories.Add(ns);
					}

					writer.WriteAttributeString("ItemType", item.ItemType.ToString());
					writer.WriteEndElement();
				}
				writer.WriteEndElement();

				writer.WriteStartElement("Links", Dgml);
				// Second pass over the same groups, writing one Link from each key to each of its
				// members.
				foreach (var node in model.GetGraphIdGroups().SelectMany(x => x))
				{
					foreach (var dependent in node)
						WriteLink(writer, node.Key, dependent);
				}
				writer.WriteEndElement();

				// Declares the custom node attributes used above; only Label gets a display label,
				// because WriteProperty skips a null label.
				writer.WriteStartElement("Properties", Dgml);
				WriteProperty(writer, "Label", "Label", "String");
				WriteProperty(writer, "Namespace", null, "String");
				WriteProperty(writer, "ItemType", null, "String");
				writer.WriteEndElement();

				writer.WriteStartElement("Categories", Dgml);
				// Category Id is the style's namespace, with its background and border colours.
				foreach (var style in Styles)
					WriteCategory(writer, style.Item1, style.Item2.Item2, style.Item2.Item3);
				writer.WriteEndElement();

				writer.WriteStartElement("Styles", Dgml);
				foreach (var style in Styles)
					WriteStyle(writer, style.Item1, style.Item2.Item1, style.Item2.Item2, style.Item2.Item3);
				writer.WriteEndElement();

				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Writes a node Style that applies only when HasCategory matches ns and then sets
		/// Background and Stroke; GroupLabel carries the display name.
		/// </summary>
		private static void WriteStyle(XmlWriter writer, string ns, string name, string background, string stroke)
		{
			writer.WriteStartElement("Style", Dgml);
			writer.WriteAttributeString("TargetType", "Node");
			writer.WriteAttributeString("GroupLabel", name);
			writer.WriteAttributeString("ValueLabel", "True");

			writer.WriteStartElement("Condition", Dgml);
			writer.WriteAttributeString("Expression", string.Format("HasCategory('{0}')", ns));
			writer.WriteEndElement();

			writer.WriteStartElement("Setter", Dgml);
			writer.WriteAttributeString("Property", "Background");
			writer.WriteAttributeString("Value", background);
			writer.WriteEndElement();

			writer.WriteStartElement("Setter", Dgml);
			writer.WriteAttributeString("Property", "Stroke");
			writer.WriteAttributeString("Value", stroke);
			writer.WriteEndElement();

			writer.WriteEndElement();
		}

		private static void WriteCategory(XmlWriter writer, string id, string background, string stroke)
		{
			writer.WriteStartElement("Category", Dgml);
			writer.WriteAttributeString("Id", id);
			writer.WriteAttributeString("Background", background);
			writer.WriteAttributeString("Stroke", stroke);
			writer.WriteEndElement();
		}

		/// <summary>
		/// Writes the Label attribute only when label is not null.
		/// </summary>
		private static void WriteProperty(XmlWriter writer, string id, string label, string dataType)
		{
			writer.WriteStartElement("Property", Dgml);
			writer.WriteAttributeString("Id", id);
			if (label != null)
				writer.WriteAttributeString("Label", label);
			writer.WriteAttributeString("DataType", dataType);
			writer.WriteEndElement();
		}

		private static void WriteLink(XmlWriter writer, uint source, uint target)
		{
			writer.WriteStartElement("Link", Dgml);
			writer.WriteAttributeString("Source", source.ToString());
			writer.WriteAttributeString("Target", target.ToString());
			writer.WriteEndElement();
		}
	}
}
