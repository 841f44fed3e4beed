/*
 * Builds a Visual Studio DGML graph from a SourceCode model and saves it to disk. The static
 * constructor fills Common's node-style and link-style tables once. WriteDgml adds deployable
 * complex types that pass Common.ShouldAddToDiagram as nodes, categorised by the root of their
 * formal namespace. It then runs an exact-match model query on each added item's reference to
 * create links and group memberships. Finally it turns both style tables into conditional styles
 * through WriteStyle and WriteLinkStyle and saves the file. Category ids are the shared key: nodes
 * carry them, and the styles test for them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.VisualStudio.GraphModel;
using Microsoft.VisualStudio.GraphModel.Schemas;
using Microsoft.VisualStudio.GraphModel.Styles;
using SourceCode.ComponentModel;

namespace SourceCode.Management.Controls.ComponentModel
{
	internal static class DgmlWriter2
	{
		#region Fields

		private const string Dgml = "http://schemas.microsoft.com/vs/2009/dgml";

		private static readonly List<Tuple<string, Tuple<string, string, string>>> Styles = new List<Tuple<string, Tuple<string, string, string>>>();

		#endregion Fields

		#region Constructors

		/// <summary>
		/// Runs once before the class is first used, so the static tables are filled once and
		/// repeated WriteDgml calls do not add duplicate styles. The namespace ids here must equal
		/// the category ids registered in WriteDgml, or the HasCategory conditions match nothing.
		/// </summary>
		static DgmlWriter2()
		{
			Common.AddStyle("urn:SourceCode/Categories", "Category", "#FFFFE100", "Black");
			Common.AddStyle("urn:SourceCode/EnvironmentSettings/Fields", "Environment Field", "#FFFF6E6E", "Black");
			Common.AddStyle("urn:SourceCode/SmartObjects/SmartObject", "SmartObject", "#FFFFA200", "Black");
			Common.AddStyle("urn:SourceCode/SmartObjects/Association", "SmartObject Association", "#FFFFCD75", "Black");
			Common.AddStyle("urn:SourceCode/SmartObjects/ServiceInstance", "Service Instance", "#FFC99653", "Black");
			Common.AddStyle("urn:SourceCode/SmartObjects/ServiceObject", "Service Object", "#FF11CF40", "Black");
			Common.AddStyle("urn:SourceCode/SmartForms/Form", "SmartForms Form", "#FF008CFF", "Black");
			Common.AddStyle("urn:SourceCode/SmartForms/View", "SmartForms View", "#FF52C5FF", "Black");
			Common.AddStyle("urn:SourceCode/SmartForms/Image", "SmartForms Image", "#FFDC6CE7", "Black");
			Common.AddStyle("urn:SourceCode/WebWorkflows", "Web Designer Process", "#FF52FFBA", "Black");
			// The eight-argument overload stores only ns, name, background and border. Here that
			// is background "#FFD1FF6E" and border "#FFD1FF6E"; the remaining arguments are not
			// recorded.
			Common.AddStyle("urn:SourceCode/Workflows", "Thick Client Process", "#FFD1FF6E", "#FFD1FF6E", "urn:SourceCode/EnvironmentSettings/Fields", "#FFFFA200", "1 8", true);
			Common.AddStyle("urn:SourceCode/SharePoint", "SharePoint Items", "#0072C6", "Black", null, "#0072C6", "2 0", true);
			Common.AddStyle("-1", "General Items", "#FFFFFFFF", "Black");
			Common.AddStyle("SP", "SharePoint", "#0072C6", "Black");
			Common.AddStyle("WF", "Workflows", "#FFD1FF6E", "Black");
			// Each entry becomes a link style keyed on the link target's category. A null dash
			// pattern means no StrokeDashArray setter is written.
			Common.AddLinkedStyle("urn:SourceCode/SmartObjects/SmartObject", "#FFFFA200", null, true);
			Common.AddLinkedStyle("urn:SourceCode/EnvironmentSettings/Fields", "#FFFF6E6E", "2 2", true);
			Common.AddLinkedStyle("urn:SourceCode/SmartForms/Form", "#FF008CFF", null, true);
			Common.AddLinkedStyle("urn:SourceCode/SmartForms/View", "#FF52C5FF", null, true);
			Common.AddLinkedStyle("urn:SourceCode/Workflows", "#FFD1FF6E", null, true);
			Common.AddLinkedStyle("urn:SourceCode/WebWorkflows", "#FF52FFBA", null, true);
			Common.AddLinkedStyle("urn:SourceCode/SharePoint", "#0072C6", null, true);
			Common.AddLinkedStyle("urn:SourceCode/Categories", "#FFFFE100", null, true);
		}

		#endregion Constructors

		#region Methods

		public static void WriteDgml(Model model, string filename)
		{
			// Default option set: deployable complex types with category items included.
			WriteDgml(model, filename, Options.ComplexTypes | Options.DeployableItems | Options.IncludeCategories);
		}

		public static void WriteDgml(Model model, string filename, Options options)
		{
			var nodes = new HashSet<string>();
			var addedModelItems = new HashSet<uint>();
			// The extension is forced, e.g. "deps.xml" becomes "deps.dgml", and any existing file
			// at that path is removed before the graph is saved.
			filename = Path.ChangeExtension(filename, ".dgml");
			if (File.Exists(filename))
			{
				File.Delete(filename);
			}

			// Create a graph
			var graph = new Graph();

			// register own properties
			GraphProperty dataVirtual = graph.DocumentSchema.Properties.AddNewProperty("DataVirtualized", typeof(bool));
			graph[dataVirtual] = true;

			// register own properties
			GraphProperty baseType = graph.DocumentSchema.Properties.AddNewProperty("BaseType", typeof(string));

			// Add categories
			var categories = new GraphCategoryCollection(new GraphSchema(model.Name));
			// Only the Categories category gets explicit metadata with the label "Category"; the
			// others are created with default metadata.
			graph.AddCategory(categories.AddNewCategory("urn:SourceCode/Categories", () => new GraphMetadata("Category", "Category", "Category", (GraphMetadataOptions)46)));
			graph.AddCategory(categories.AddNewCategory("urn:SourceCode/EnvironmentSettings/Fields"));
			graph.AddCategory(categories.AddNewCategory("urn:SourceCode/SmartObjects/SmartObject"));
			graph.AddCategory(categories.AddNewCategory("urn:SourceCode/SmartObjects/Association"));
			graph.AddCategory(categories.AddNewCategory("urn:SourceCode/SmartObjects/ServiceInstance"));
			graph.AddCategory(categories.AddNewCategory("urn:SourceCode/SmartObjects/ServiceObject"));
			graph.AddCategory(categories.AddNewCategory("urn:SourceCode/SmartForms/Form"));
			graph.AddCategory(categories.AddNewCategory("urn:SourceCode/SmartForms/View"));
			graph.AddCategory(categories.AddNewCategory("urn:SourceCode/SmartForms/Image"));
			graph.AddCategory(categories.AddNewCategory("urn:SourceCode/SmartForms/ValidationPattern"));
			graph.AddCategory(categories.AddNewCategory("urn:SourceCode/SmartForms/Font"));
			graph.AddCategory(categories.AddNewCategory("urn:SourceCode/WebWorkflows"));
			graph.AddCategory(categories.AddNewCategory("urn:SourceCode/Workflows"));
			graph.AddCategory(categories.AddNewCategory("urn:SourceCode/SharePoint"));
			graph.AddCategory(categories.AddNewCategory("Contains")); // Needed for group creation
			graph.AddCategory(categories.AddNewCategory("Collapsed"));

			// Fixed group nodes: "-1" for general items, "SP" for SharePoint and "WF" for
			// workflows. Their ids are reused later as the sources of Contains links.
			GraphNode generalGroup = graph.Nodes.GetOrCreate("-1");
			generalGroup.Label = "General Items";
			generalGroup.IsGroup = true;

			GraphNode sharePointGroup = graph.Nodes.GetOrCreate("SP");
			sharePointGroup.Label = "SharePoint Items";
			sharePointGroup.IsGroup = true;

			GraphNode workflowGroup = graph.Nodes.GetOrCreate("WF");
			workflowGroup.Label = "Workflows";
			workflowGroup.IsGroup = true;

			// A link carrying this category makes its source node a group that contains its
			// target.
			GraphCategory containsCategory = graph.Categories.First(x => x.Id == "Contains");

			// Only items flagged DeployableItem are considered; ShouldAddToDiagram filters them
			// further by options and type.
			foreach (ComplexType item in model.OfType<ComplexType>().Where((ComplexType x) => x.Flags.HasFlag(ComplexTypeFlags.DeployableItem)))
			{
				if (!Common.ShouldAddToDiagram(item, options))
				{
					continue;
				}

				// Ids recorded here drive the second pass that creates links.
				addedModelItems.Add(item.Id);
				Console.WriteLine("Adding item '{0}' to graph", item.Name);

				TypeRef baseTypeRef = Common.GetBaseType(item.BaseType);
				string baseTypeName = baseTypeRef?.Name;

				// Category items are collected so they can be turned into group nodes once all
				// nodes exist.
				if (item.IsInheritedFrom("Category", "urn:SourceCode/Category"))
				{
					if (!nodes.Contains(item.Id.ToString()))
					{
						nodes.Add(item.Id.ToString());
					}
				}

				string rootNs = FormalNamespace.Parse(item.Namespace).RootNamespace;
				// Any root namespace containing "SharePoint" is folded into the single SharePoint
				// category, so all such items share one style.
				if (rootNs.Contains("SharePoint"))
				{
					rootNs = "urn:SourceCode/SharePoint";
				}

				// First throws InvalidOperationException if rootNs is not a registered category
				// id. The label falls back to Name when DisplayName is null or empty.
				var node = graph.Nodes.GetOrCreate(item.Id.ToString(), item.Name, graph.Categories.First(x => x.Id.Equals(rootNs)));
				node.Label = string.IsNullOrEmpty(item.DisplayName) ? item.Name : item.DisplayName;
				// The BaseType property receives the category id rootNs, not a base type name.
				node[baseType] = rootNs;
			}

			// Runs after node creation so every collected category id already has a node to mark
			// as a group.
			foreach (string node in nodes)
			{
				graph.Nodes.Get(node.ToString()).IsGroup = true;
			}

			// Collapses every group, both the three fixed groups and the category groups marked
			// just above.
			foreach (GraphGroup group in graph.Groups)
			{
				group.IsExpanded = false;
			}

			foreach (var t in addedModelItems)
			{
				ComplexType ct = model.GetModelItem<ComplexType>(t);
				if (ct == null)
				{
					continue;
				}

				// The query is awaited synchronously through Result. Each returned item is linked
				// to the node for t.
				foreach (var ct1 in model.FindItems(QueryItemOptions.Create(ct.GetReference(), QueryItemSelectionMode.ExactMatch)).Result)
				{
					var gitem2 = model.GetItem(GetItemOptions.Create(ct1)).Result as ComplexType;
					var refns = string.Empty;
					if (gitem2 != null)
					{
						refns = FormalNamespace.Parse(gitem2.Namespace).RootNamespace;
						if (refns.Contains("SharePoint"))
						{
							refns = "urn:SourceCode/SharePoint";
						}

						// FirstOrDefault yields null when refns is not a registered category. The
						// node is still created, just without a category.
						var gcategory = graph.Categories.FirstOrDefault(x => x.Id.Equals(refns));
						var gitem = graph.Nodes.GetOrCreate(gitem2.Id.ToString(), gitem2.Name, gcategory);
						if (gitem2.IsInheritedFrom("Category", "urn:SourceCode/Category"))
						{
							// A category item gets an unlabeled Contains link, which places t
							// inside that category's group.
							graph.Links.GetOrCreate(gitem2.Id.ToString(), t.ToString(), string.Empty, containsCategory);
						}
						else
						{
							// Any other item gets a link to t labelled with its DisplayName, or
							// its Name when DisplayName is blank. The link carries the item's
							// category, so link styles keyed on t's category apply.
							graph.Links.GetOrCreate(gitem2.Id.ToString(), t.ToString(), !string.IsNullOrWhiteSpace(gitem2.DisplayName) ? gitem2.DisplayName : gitem2.Name, gcategory);
							if (refns.Equals("urn:SourceCode/SharePoint"))
							{
								// The first match wins: SharePoint, then workflow process, then
								// association, service object or environment field. Items matching
								// none of these stay outside the fixed groups.
								graph.Links.GetOrCreate("SP", gitem2.Id.ToString(), string.Empty, containsCategory);
							}
							else if (gitem2.IsInheritedFrom("Process", "urn:SourceCode/Workflow"))
							{
								graph.Links.GetOrCreate("WF", gitem2.Id.ToString(), string.Empty, containsCategory);
							}
							else if (gitem2.IsInheritedFrom("SmartObject Association", "urn:SourceCode/SmartObjects") || gitem2.IsInheritedFrom("ServiceObject", "urn:SourceCode/SmartObjects") || gitem2.IsInheritedFrom("Field", "urn:SourceCode/EnvironmentSettings"))
							{
								graph.Links.GetOrCreate("-1", gitem2.Id.ToString(), string.Empty, containsCategory);
							}
						}
					}
				}
			}

			// Node styles are added in table order, with each tuple unpacked to namespace, name,
			// background and stroke.
			foreach (Tuple<string, Tuple<string, string, string>> style in Common.Styles)
			{
				graph.Styles.Add(WriteStyle(graph, style.Item1, style.Item2.Item1, style.Item2.Item2, style.Item2.Item3));
			}

			foreach (var style in Common.LinkStyles)
			{
				graph.Styles.Add(WriteLinkStyle(graph, style.Item1, style.Item2, style.Item3, style.Item4));
			}

			// And simply save it to an .dgml file.

			graph.Save(filename);
		}

		private static GraphConditionalStyle WriteStyle(Graph g, string ns, string name, string background, string stroke)
		{
			var style = new GraphConditionalStyle(g) { TargetType = typeof(GraphNode), GroupLabel = name, ValueLabel = "True" };
			var condition = new GraphCondition(style);
			// For example, ns "urn:SourceCode/Workflows" yields
			// HasCategory('urn:SourceCode/Workflows').
			condition.Expression = string.Format("HasCategory('{0}')", ns);
			style.Conditions.Add(condition);
			var setter = new GraphSetter(style, "Background");
			setter.Value = background;
			style.Setters.Add(setter);
			var setter1 = new GraphSetter(style, "Stroke");
			setter1.Value = stroke;
			style.Setters.Add(setter1);
			return style;
		}

		private static GraphConditionalStyle WriteLinkStyle(Graph g, string targetCategory, string stroke, string strokeDash, bool drawArrow)
		{
			var style = new GraphConditionalStyle(g) { TargetType = typeof(GraphLink), GroupLabel = targetCategory, ValueLabel = "True" };
			var condition = new GraphCondition(style);
			// Unlike node styles, the condition tests the link's target node, so a link is
			// coloured by what it points to.
			condition.Expression = string.Format("Target.HasCategory('{0}')", targetCategory);
			style.Conditions.Add(condition);
			var stroke1 = new GraphSetter(style, "Stroke");
			stroke1.Value = stroke;
			style.Setters.Add(stroke1);
			// The setter is written only for a non-blank pattern such as "2 2".
			if (!string.IsNullOrWhiteSpace(strokeDash))
			{
				var strokeDash1 = new GraphSetter(style, "StrokeDashArray");
				strokeDash1.Value = strokeDash;
				style.Setters.Add(strokeDash1);
			}

			var drawArrow1 = new GraphSetter(style, "DrawArrow");
			// bool.ToString gives "True" or "False"; lowercasing writes "true" or "false".
			drawArrow1.Value = drawArrow.ToString().ToLowerInvariant();
			style.Setters.Add(drawArrow1);
			return style;
		}

		#endregion Methods

		#region Common Class

		private static class Common
		{
			[CLSCompliant(false)]
			internal static readonly List<Tuple<string, Tuple<string, string, string>>> Styles = new List<Tuple<string, Tuple<string, string, string>>>();

			[CLSCompliant(false)]
			internal static readonly List<Tuple<string, string, string, bool>> LinkStyles = new List<Tuple<string, string, string, bool>>();

			[CLSCompliant(false)]
			internal static void AddStyle(string ns, string name, string background, string border)
			{
				Styles.Add(Tuple.Create(ns, Tuple.Create(name, background, border)));
			}

			[CLSCompliant(false)]
			internal static void AddStyle(string ns, string name, string background, string border, string targetCategory, string stroke, string strokeDash, bool drawArrow)
			{
				Styles.Add(Tuple.Create(ns, Tuple.Create(name, background, border)));
			}

			[CLSCompliant(false)]
			internal static void AddLinkedStyle(string targetCategory, string stroke, string strokeDash, bool drawArrow)
			{
				LinkStyles.Add(new Tuple<string, string, string, bool>(targetCategory, stroke, strokeDash, drawArrow));
			}

			internal static bool ShouldAddToDiagram(IModelItem modelItem, Options options)
			{
				// The item passes this gate if ComplexTypes is set, or if DeployableItems is set
				// and the item is a ComplexType or TypeRef. Even after the gate, the item can
				// still be rejected below.
				if ((options & Options.ComplexTypes) == Options.ComplexTypes || ((options & Options.DeployableItems) == Options.DeployableItems && (modelItem is ComplexType || modelItem is TypeRef)))
				{
					var ct = modelItem as ComplexType;
					var item = modelItem as ITypedItem;
					var typeRef = modelItem as TypeRef;

					// Category items are rejected only when IncludeCategories is absent from the
					// options.
					if ((options & Options.IncludeCategories) != Options.IncludeCategories && item.IsInheritedFrom("Category", "urn:SourceCode/Category"))
					{
						return false;
					}

					if (typeRef != null)
					{
						// A TypeRef is resolved to the first ComplexType with the same name and
						// namespace. If there is none, ct stays null and the method returns false.
						ct = modelItem.Model.GetModelItemsByName<ComplexType>(typeRef.Name, typeRef.Namespace).FirstOrDefault();
					}

					// The item is accepted only with DeployableItems set. For example, options of
					// ComplexTypes | IncludeCategories reach this test but return false for every
					// item. Deployable SmartForms images, validation patterns and fonts are also
					// excluded.
					if (ct != null && (options & Options.DeployableItems) == Options.DeployableItems && ct.Flags.HasFlag(ComplexTypeFlags.DeployableItem) && !ct.IsInheritedFrom("Image", "urn:SourceCode/SmartForms") && !ct.IsInheritedFrom("ValidationPattern", "urn:SourceCode/SmartForms") && !ct.IsInheritedFrom("Font", "urn:SourceCode/SmartForms"))
					{
						return true;
					}
				}

				return false;
			}

			internal static TypeRef GetBaseType(TypeRef typeRef)
			{
				// Walks the chain to the last ancestor below Object. For A : B : Object it
				// recurses from A to B, stops because B's base is named "Object", and returns B. A
				// null input returns null, and a type with no base returns itself.
				if (typeRef != null && typeRef.BaseType != null && typeRef.BaseType.Name != "Object")
				{
					return GetBaseType(typeRef.BaseType);
				}

				return typeRef;
			}
		}
	}

	#endregion Common Class
}
