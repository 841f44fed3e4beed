/*
 * Supplies the concrete node classes for the browser plugin used when there is no context object.
 * The plugin creates a RootItem that hides the local node and builds only a ServerItem. The
 * factories of ServerItem and CategoryItem produce this namespace's CategoryItem and
 * SmartObjectItem, so the whole server tree uses these types. SmartObjectItem adds nothing to its
 * base class.
 */
using System;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.Workflow.Plugins;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.SmartObjects.Authoring;

namespace SourceCode.Plugins.SmartObjectBrowser
{
	public class CategoryItem : Framework.CategoryItem
	{
		public CategoryItem(ObjectBrowserPlugin plugin, SmartObjectField environmentfield, Categories.Client.Category category) : base(plugin, environmentfield, category) {}

        /// <summary>
        /// Child categories get this same concrete type, so deeper levels use these factories too.
        /// </summary>
        protected override SourceCode.Plugins.SmartObjectBrowser.Framework.CategoryItem CreateCategoryItemInstance(ObjectBrowserPlugin plugin, SmartObjectField environmentfield, Categories.Client.Category category)
		{
			return new CategoryItem(plugin, environmentfield, category);
		}

        protected override SourceCode.Plugins.SmartObjectBrowser.Framework.SmartObjectItem CreateSmartObjectItemInstance(ObjectBrowserPlugin plugin, SmartObjectField environmentfield, SmartObjectDefinition smartobjectdefinition, bool localSmartObject)
		{
			return new SmartObjectItem(plugin, environmentfield, smartobjectdefinition, localSmartObject);
		}
	}

	/// <summary>
	/// Plugin for the null context; it declares no contained types and is visible only when the
	/// context is null.
	/// </summary>
	[PluginDescription("SmartObjectBrowser (Null Context)")]
	public class Plugin : Framework.Plugin
	{
		public Plugin(){}

		public override SourceCode.Plugins.SmartObjectBrowser.Framework.RootItem CreateRootItemInstance(ObjectBrowserPlugin plugin, string fieldType)
		{
			return new RootItem(plugin, fieldType);
		}

		/// <summary>
		/// Returns null, so no contained part types are declared.
		/// </summary>
		protected override Type[] GetContainedTypes()
		{
			return null;
		}

		/// <summary>
		/// Any non-null context hides this plugin.
		/// </summary>
		public override bool VisibilityForContext(object context)
		{
			if (context == null)
			{
				return true;
			}

			return false;
		}
	}

	public class RootItem : Framework.RootItem
	{
		public RootItem(ObjectBrowserPlugin plugin, string fieldType) : base(plugin, fieldType) {}

        /// <summary>
        /// No local node is built here; ShowLocalItemNode returning false goes with this null.
        /// </summary>
        protected override SourceCode.Plugins.SmartObjectBrowser.Framework.LocalItem CreateLocalItemInstance(ObjectBrowserPlugin plugin)
		{
			return null;
		}

        protected override SourceCode.Plugins.SmartObjectBrowser.Framework.ServerItem CreateServerItemInstance(ObjectBrowserPlugin plugin, SmartObjectField environmentfield)
		{
			return new ServerItem(plugin, environmentfield);
		}

		protected override bool ShowLocalItemNode
		{
			get
			{
				return false;
			}
		}
	}

	public class ServerItem : Framework.ServerItem
	{
		public ServerItem(ObjectBrowserPlugin plugin, SmartObjectField environmentfield) : base(plugin, environmentfield) {}

        protected override SourceCode.Plugins.SmartObjectBrowser.Framework.CategoryItem CreateCategoryItemInstance(ObjectBrowserPlugin plugin, SmartObjectField environmentfield, Categories.Client.Category category)
		{
			return new CategoryItem(plugin, environmentfield, category);
		}

        protected override SourceCode.Plugins.SmartObjectBrowser.Framework.SmartObjectItem CreateSmartObjectItemInstance(ObjectBrowserPlugin plugin, SmartObjectField environmentfield, SmartObjectDefinition smartobjectdefinition, bool localSmartObject)
		{
			return new SmartObjectItem(plugin, environmentfield, smartobjectdefinition, localSmartObject);
		}
	}

	public class SmartObjectItem : Framework.SmartObjectItem
	{
		public SmartObjectItem(ObjectBrowserPlugin plugin, SmartObjectField environmentfield, SmartObjectDefinition smartobjectdefinition, bool localSmartObject) : base(plugin, environmentfield, smartobjectdefinition, localSmartObject) {}
	}
}
