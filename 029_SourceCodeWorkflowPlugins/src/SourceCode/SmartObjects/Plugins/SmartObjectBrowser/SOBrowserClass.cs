/*
 * Supplies the concrete node classes for the browser plugin used when the context is a SmartObject
 * definition or a collection that holds one. Its RootItem builds both a local project node and a
 * server node. Local nodes expand into FolderItem and SmartObjectItem children, and server nodes
 * expand into CategoryItem and SmartObjectItem children. Each factory returns this namespace's
 * types, so the whole tree uses them. SmartObjectItem here can be dragged unless its definition is
 * inconsistent, and its drag data is the definition wrapped in a SmartDefinitionFieldPart and
 * saved to a memory stream, the same part type the plugin declares as contained.
 */
using System;
using System.Collections;
using SourceCode.Framework;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.Workflow.Plugins;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.SmartObjects.Authoring;

namespace SourceCode.SmartObjects.Plugins.SmartObjectBrowser
{
	public class CategoryItem : SourceCode.Plugins.SmartObjectBrowser.Framework.CategoryItem
	{
		public CategoryItem(ObjectBrowserPlugin plugin, SmartObjectField environmentfield, Categories.Client.Category category) : base(plugin, environmentfield, category) {}

		/// <summary>
		/// Child categories keep this same type, so the server tree stays in this namespace.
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

	public class FolderItem : SourceCode.Plugins.SmartObjectBrowser.Framework.FolderItem
	{
		public FolderItem(ObjectBrowserPlugin plugin, IProjectFolder folder) : base(plugin, folder) {}

		/// <summary>
		/// Subfolders become this namespace's FolderItem, so expansion recurses with the same
		/// factories.
		/// </summary>
		protected override SourceCode.Plugins.SmartObjectBrowser.Framework.FolderItem CreateFolderItemInstance(ObjectBrowserPlugin plugin, IProjectFolder folder)
		{
			return new FolderItem(plugin, folder);
		}

		protected override SourceCode.Plugins.SmartObjectBrowser.Framework.SmartObjectItem CreateSmartObjectItemInstance(ObjectBrowserPlugin plugin, SmartObjectField environmentfield, SmartObjectDefinition smartobjectdefinition, bool localSmartObject)
		{
			return new SmartObjectItem(plugin, environmentfield, smartobjectdefinition, localSmartObject);
		}
	}

	/// <summary>
	/// Top node of the local project view; its children come from the two factories below.
	/// </summary>
	public class LocalItem : SourceCode.Plugins.SmartObjectBrowser.Framework.LocalItem
	{
		public LocalItem(ObjectBrowserPlugin plugin) : base(plugin) {}

		protected override SourceCode.Plugins.SmartObjectBrowser.Framework.FolderItem CreateFolderItemInstance(ObjectBrowserPlugin plugin, IProjectFolder folder)
		{
			return new FolderItem(plugin, folder);
		}

		protected override SourceCode.Plugins.SmartObjectBrowser.Framework.SmartObjectItem CreateSmartObjectItemInstance(ObjectBrowserPlugin plugin, SmartObjectField environmentfield, SmartObjectDefinition smartobjectdefinition, bool localSmartObject)
		{
			return new SmartObjectItem(plugin, environmentfield, smartobjectdefinition, localSmartObject);
		}
	}

	/// <summary>
	/// Plugin for SmartObject contexts; it declares SmartDefinitionFieldPart as its one contained
	/// type.
	/// </summary>
	[PluginDescription("SmartObjectBrowser (SmartObject Context)")]
	public class Plugin : SourceCode.Plugins.SmartObjectBrowser.Framework.Plugin
	{
		public Plugin(){}

		public override SourceCode.Plugins.SmartObjectBrowser.Framework.RootItem CreateRootItemInstance(ObjectBrowserPlugin plugin, string fieldType)
		{
			return new RootItem(plugin, fieldType);
		}

		protected override Type[] GetContainedTypes()
		{
			Type[] types = new Type[1];
			// This is the part type that SmartObjectItem.DragData serializes.
			types[0] = typeof(SourceCode.Workflow.Design.SmartDefinitionFieldPart);

			return types;
		}

		/// <summary>
		/// Returns true for a single SmartObjectDefinition, or for any ICollection that holds at
		/// least one, even mixed with other objects. For example, a list holding a string and then
		/// a definition returns true on reaching the definition. An empty collection, null or any
		/// other object returns false.
		/// </summary>
		public override bool VisibilityForContext(object context)
		{
			if (context is SourceCode.SmartObjects.Authoring.SmartObjectDefinition)
			{
				return true;
			}

			if (context is ICollection)
			{
				foreach (object obj in (ICollection)context)
				{
					if (obj is SourceCode.SmartObjects.Authoring.SmartObjectDefinition)
					{
						return true;
					}
				}
			}

			return false;
		}
	}

	public class RootItem : SourceCode.Plugins.SmartObjectBrowser.Framework.RootItem
	{
		public RootItem(ObjectBrowserPlugin plugin, string fieldType) : base(plugin, fieldType) {}

		/// <summary>
		/// Unlike the null-context root, this root builds a local node.
		/// </summary>
		protected override SourceCode.Plugins.SmartObjectBrowser.Framework.LocalItem CreateLocalItemInstance(ObjectBrowserPlugin plugin)
		{
			return new LocalItem(plugin);
		}

		protected override SourceCode.Plugins.SmartObjectBrowser.Framework.ServerItem CreateServerItemInstance(ObjectBrowserPlugin plugin, SmartObjectField environmentfield)
		{
			return new ServerItem(plugin, environmentfield);
		}
	}

	public class ServerItem : SourceCode.Plugins.SmartObjectBrowser.Framework.ServerItem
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

	public class SmartObjectItem : SourceCode.Plugins.SmartObjectBrowser.Framework.SmartObjectItem
	{
		/// <summary>
		/// soDefinition is the base class's definition member. An inconsistent definition cannot be
		/// dragged, and DragData then returns null.
		/// </summary>
		public SmartObjectItem(ObjectBrowserPlugin plugin, SmartObjectField environmentfield, SmartObjectDefinition smartobjectdefinition, bool localSmartObject) : base(plugin, environmentfield, smartobjectdefinition, localSmartObject)
		{
            if (soDefinition.Inconsistent)
            {
                AllowDrag = false;
            }
            else
            {
                AllowDrag = true;
            }
		}

        /// <summary>
        /// Returns null when dragging is not allowed. Otherwise it wraps the definition, with its
        /// display name as the text, in a new part and saves that into a new stream on every read.
        /// </summary>
        public override object DragData
        {
            get
            {
                System.IO.MemoryStream ms = null;

                if (AllowDrag)
                {
                    SmartDefinitionFieldPart sdfp = new SmartDefinitionFieldPart();
                    sdfp.InternalText = soDefinition.Metadata.DisplayName;
                    sdfp.Data = soDefinition;

                    SerializationInfoProvider sip = new SerializationInfoProvider();

                    if (ms == null)
                    {
                        ms = new System.IO.MemoryStream();
                    }

                    // The serialized part is written into ms, which the caller receives as the
                    // drag payload.
                    sip.Save(sdfp, ms);
                }

                return ms;
            }
        }
	}
}
