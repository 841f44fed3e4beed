/*
 * Defines browser nodes for a SmartObject list method. ListMethodItem holds the method, its local
 * flag and the SmartObject field, shows the method's display name, and can be neither dragged nor
 * expanded. ListMethodItemQueryProperty makes the node expandable only when the method has return
 * properties. On expansion it adds one property node per return property through its abstract
 * factory, passing on that the property belongs to a list method, along with the method's name and
 * the local flag.
 */
using System;
using SourceCode.Framework;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.Workflow.Plugins.EnvironmentSettings;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.Plugins.SmartObjectBrowser.Framework.Resources;
using SourceCode.SmartObjects.Client;
using SourceCode.Workflow.VisualDesigners.WizardHost;


namespace SourceCode.Plugins.SmartObjectBrowser.Framework
{
	public abstract class ListMethodItem : EnvironmentPluginField
	{
		SmartListMethod _listmethod;
        /// <summary>
        /// Tells whether the owning SmartObject comes from the local project and not from a server;
        /// it is handed down to property nodes.
        /// </summary>
        bool _localSmartObject;

		public ListMethodItem(ObjectBrowserPlugin plugin, SmartObjectField environmentfield, SmartListMethod listmethod, bool localSmartObject) : base(plugin, environmentfield)
		{
			ListMethod = listmethod;

			Text = listmethod.Metadata.DisplayName;
            Image = this.ObjectBrowserPlugin.Images["MethodItem"];
			AllowDrag = false;
			AllowQuery = false;

            this.LocalSmartObject = localSmartObject;
		}

        public bool LocalSmartObject
        {
            get { return _localSmartObject; }
            private set { _localSmartObject = value; }
        }

        public SmartObjectField SOEnvironmentField
        {
            get { return (SmartObjectField)EnvironmentFieldInstance; }
        }

		public SmartListMethod ListMethod
		{
			get { return _listmethod; }
			private set { _listmethod = value; }
		}

		/// <summary>
		/// Builds a new part on every read that wraps the current field, and returns null when no
		/// field is set.
		/// </summary>
		public ArtifactLibraryFieldPart EnvironmentFieldPart
		{
			get
			{
				ArtifactLibraryFieldPart part = null;

				if (EnvironmentFieldInstance != null)
				{
					part = new ArtifactLibraryFieldPart(this.EnvironmentFieldInstance);
				}

				return part;
			}
		}

		/// <summary>
		/// Adds no verbs, so this node contributes nothing to the context menu.
		/// </summary>
		public override void QueryMenu(QueryMenuEventArgs e)
		{
		}

		/// <summary>
		/// The method reference is released only when disposing is true.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				_listmethod = null;
			}

			base.Dispose(disposing);
		}

		public override string Description
		{
			get { return String.Empty; }
		}
	}

	public abstract class ListMethodItemQueryProperty : ListMethodItem
	{
        protected abstract PropertyItem CreatePropertyItemInstance(ObjectBrowserPlugin plugin, SmartObjectField environmentfield, SmartProperty property, bool isListMethod, string methodName, bool localSmartObject);

        public ListMethodItemQueryProperty(ObjectBrowserPlugin plugin, SmartObjectField environmentfield, SmartListMethod listmethod, bool localSmartObject)
			: base(plugin, environmentfield, listmethod, localSmartObject)
		{
			// A method without return properties would expand to nothing, so expansion is not
			// offered for it.
			if (listmethod.ReturnProperties.Count > 0)
			{
				AllowQuery = true;
			}
			else
			{
				AllowQuery = false;
			}
		}

		protected override void OnLoadItems()
		{
            try
            {
	            // Property nodes follow the order of ReturnProperties; a failure stops the loop
	            // and keeps the nodes already added.
	            foreach (SmartProperty property in ListMethod.ReturnProperties)
	            {
		            Items.Add(CreatePropertyItemInstance(ObjectBrowserPlugin, SOEnvironmentField, property, true, ListMethod.Name, this.LocalSmartObject));
	            }
            }
            catch (Exception ex)
            {
                ModalWindow.ShowMessage(ObjectBrowserPlugin.WindowHandle, ModalWindowIconTypes.Error, Resource.MessageBoxTitle_General, ex.Message, ModalWindowButtonTypes.OK);
            }
		}
	}
}
