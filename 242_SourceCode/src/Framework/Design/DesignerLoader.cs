using System;
using System.IO;
using System.Xml.Serialization;
using System.Collections;
using System.Configuration;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Windows.Forms;
using SourceCode.ProjectSystem;
using SourceCode.Framework.Interfaces;

namespace SourceCode.Framework.Design
{
	/// <summary>Provides methods for serializing and deserializing source XML content.</summary>
	public abstract class DesignerLoader : BasicDesignerLoader
	{
		/// <summary>Initializes a new instance of the <see cref="DesignerLoader"/> class.</summary>
		public DesignerLoader()
			:
			base() 
		{
			_saveOption = SaveOptions.SaveAll;
		}

		/// <summary>Gets a writer for the specified file.</summary>
		/// <param name="fileName">The name of the file.</param>
		/// <returns>The writer.</returns>
		protected abstract TextWriter GetWriter(string fileName);

		/// <summary>Gets a reader for the specified file.</summary>
		/// <param name="fileName">The name of the file.</param>
		/// <returns>The reader.</returns>
		protected abstract TextReader GetReader(string fileName);

		/// <summary>Gets the name of the file which this <see cref="DesignerLoader"/> handles.</summary>
		protected abstract string FileName { get; }

		/// <summary>Creates the default root component.</summary>
		/// <returns>A new root component.</returns>
		protected abstract PersistableContainerObject CreateRootComponentInstance();

		#region Overrides of DesignerLoader
		
		/// <summary>Releases all resources used by this <see cref="DesignerLoader" />.</summary>
		public override void Dispose()
		{
			// This is set before undo is torn down and the base loader is disposed, so any flush
			// started while disposing does nothing in PerformFlush.
			DocDataClosing = true;
			DisableUndo();
			base.Dispose();
			ProjectFile = null;
		}

		/// <summary>Specifies the save option.</summary>
		public SaveOptions SaveOptions 
		{
			get { return _saveOption; }
			protected set { _saveOption = value; }
		}

		/// <summary>Disables the UndoEngine.</summary>
		protected void DisableUndo()
		{
			System.ComponentModel.Design.UndoEngine engine = LoaderHost.GetService(typeof(System.ComponentModel.Design.UndoEngine)) as System.ComponentModel.Design.UndoEngine;
			if (engine!= null) 
			{
				LoaderHost.RemoveService(typeof(System.ComponentModel.Design.UndoEngine));
				engine.Dispose();
			}
		}

		/// <summary>Creates the <see cref="UndoEngine" />.</summary>
		/// <returns>Returns new instance of the <see cref="UndoEngine"/> class.</returns>
		protected virtual UndoEngine CreateUndoEngine()
		{
			return new UndoEngine(LoaderHost);
		}

		/// <summary>Enables the <see cref="UndoEngine" />.</summary>
		protected void EnableUndo()
		{
			// Design time only service
			if (GetService(typeof(System.ComponentModel.Design.Serialization.ComponentSerializationService)) != null) 
			{
				System.ComponentModel.Design.UndoEngine engine = GetService(typeof(System.ComponentModel.Design.UndoEngine)) as System.ComponentModel.Design.UndoEngine;
				if (engine == null)
				{
					engine = CreateUndoEngine();
					LoaderHost.AddService(typeof(System.ComponentModel.Design.UndoEngine), engine);
				}
				if (engine != null)
					engine.Enabled = true;
			}
		}

		/// <summary>Initializes the <see cref="DesignerLoader" />.</summary>
		protected override void Initialize()
		{
			base.Initialize();

			this.LoaderHost.AddService(typeof(System.ComponentModel.Design.Serialization.ComponentSerializationService), new ComponentSerializationService(this.LoaderHost));
			// The loader registers itself as a service, so components and designers can reach it
			// through the host.
			LoaderHost.AddService(typeof(DesignerLoader), this);

			// Replace the default ReferenceService with a custom ReferenceService instance.
			IReferenceService prevService = this.LoaderHost.GetService(typeof(IReferenceService)) as IReferenceService;
			if (prevService != null)
				LoaderHost.RemoveService(typeof(IReferenceService));

			// The previous reference service, which may be null, is handed to the replacement
			// after it has been removed from the host.
			this.LoaderHost.AddService(typeof(IReferenceService), new ReferenceService(LoaderHost, prevService));
		}

		/// <summary>Gets the root component.</summary>
		/// <value>The root component.</value>
		protected PersistableContainerObject RootComponent
		{
			get 
			{
				IDesignerHost host = GetService(typeof(IDesignerHost)) as IDesignerHost;
				if (host != null)
					return (PersistableContainerObject)host.RootComponent;
				return null;
			}
		}

		/// <summary>Occurs when the document gets begin to be loaded.</summary>
		protected override void OnBeginLoad()
		{
			DocDataClosing = false;
			base.OnBeginLoad();
		}

		/// <summary>Occurs when the document gets begin to be unloaded.</summary>
		protected override void OnBeginUnload()
		{
			DocDataClosing = true;
			if (RootComponent != null)
			{
				RootComponent.ItemAdded -= new EventHandler<ItemChangeEventArgs>(OnItemAdded);
				RootComponent.ItemAdding -= new EventHandler<ItemChangeEventArgs>(OnItemAdding);
				RootComponent.ItemRemoving -= new EventHandler<ItemChangeEventArgs>(OnItemRemoving);
				RootComponent.ItemRemoved -= new EventHandler<ItemChangeEventArgs>(OnItemRemoved);
				RootComponent.PropertyChanging -= new EventHandler<PropertyChangedEventArgs>(OnItemPropertyChanging);
				RootComponent.PropertyChanged -= new EventHandler<PropertyChangedEventArgs>(OnItemPropertyChanged);
				RootComponent.AnyItemAdded -= new EventHandler<ItemChangeEventArgs>(OnAnyItemAdded);
				RootComponent.AnyItemAdding -= new EventHandler<ItemChangeEventArgs>(OnAnyItemAdding);
				RootComponent.AnyItemRemoving -= new EventHandler<ItemChangeEventArgs>(OnAnyItemRemoving);
				RootComponent.AnyItemRemoved -= new EventHandler<ItemChangeEventArgs>(OnAnyItemRemoved);
				RootComponent.AnyItemPropertyChanging -= new EventHandler<PropertyChangedEventArgs>(OnAnyItemPropertyChanging);
				RootComponent.AnyItemPropertyChanged -= new EventHandler<PropertyChangedEventArgs>(OnAnyItemPropertyChanged);
			}
			// The root events are unhooked first, so the teardown that follows cannot mark the
			// document modified.
			DisableUndo();
			base.OnBeginUnload();
			// Delete the cached file content.
			if (ProjectFile != null)
				ProjectFile.Content = null;
		}

		/// <summary>Handles the load end of a document.</summary>
		/// <param name="successful">Specifies whatever or not the document has been successfully loaded.</param>
		/// <param name="errors">The collection of load errors, if any.</param>
		protected override void OnEndLoad(bool successful, ICollection errors)
		{
			try 
			{
				// Records whether the host was still loading when the load ended. The finally
				// block always resets it to false.
				loadingDesigner = LoaderHost != null && LoaderHost.Loading;
				if (successful && RootComponent != null)
				{
					// Handlers are attached only after a successful load, so items created while
					// loading never set Modified.
					RootComponent.ItemAdded += new EventHandler<ItemChangeEventArgs>(OnItemAdded);
					RootComponent.ItemAdding += new EventHandler<ItemChangeEventArgs>(OnItemAdding);
					RootComponent.ItemRemoving += new EventHandler<ItemChangeEventArgs>(OnItemRemoving);
					RootComponent.ItemRemoved += new EventHandler<ItemChangeEventArgs>(OnItemRemoved);
					RootComponent.PropertyChanging += new EventHandler<PropertyChangedEventArgs>(OnItemPropertyChanging);
					RootComponent.PropertyChanged += new EventHandler<PropertyChangedEventArgs>(OnItemPropertyChanged);
					RootComponent.AnyItemAdded += new EventHandler<ItemChangeEventArgs>(OnAnyItemAdded);
					RootComponent.AnyItemAdding += new EventHandler<ItemChangeEventArgs>(OnAnyItemAdding);
					RootComponent.AnyItemRemoving += new EventHandler<ItemChangeEventArgs>(OnAnyItemRemoving);
					RootComponent.AnyItemRemoved += new EventHandler<ItemChangeEventArgs>(OnAnyItemRemoved);
					RootComponent.AnyItemPropertyChanging += new EventHandler<PropertyChangedEventArgs>(OnAnyItemPropertyChanging);
					RootComponent.AnyItemPropertyChanged += new EventHandler<PropertyChangedEventArgs>(OnAnyItemPropertyChanged);
				}
				// Undo is enabled after the handlers are attached, whether or not the load
				// succeeded.
				EnableUndo();
				base.OnEndLoad(successful, errors);
			}
			catch 
			{
				throw;
			}
			finally
			{
				loadingDesigner = false;
			}
		}

		/// <summary>Handles the item changed event.</summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="ItemChangeEventArgs"/> instance containing the event data.</param>
		protected virtual void OnAnyItemRemoved(object sender, ItemChangeEventArgs e)
		{
			// A change marks the document modified only outside loading and inside a designer
			// transaction. Removing a named item also takes it, with its named sited children, out
			// of the designer container.
			if (!Loading && LoaderHost.InTransaction)
				this.Modified = true;
			if (e.Item is INamedObject)
				RemoveComponentFromContainer(e.Item);
		}

		/// <summary>Handles the item changed event.</summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="ItemChangeEventArgs"/> instance containing the event data.</param>
		protected virtual void OnAnyItemRemoving(object sender, ItemChangeEventArgs e)
		{
			if (!Loading && LoaderHost.InTransaction)
                OnModifying();
		}

		/// <summary>Handles the item changed event.</summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="ItemChangeEventArgs"/> instance containing the event data.</param>
		protected virtual void OnAnyItemAdding(object sender, ItemChangeEventArgs e)
		{
			if (!Loading && LoaderHost.InTransaction)
                OnModifying();
		}

		/// <summary>Handles the item changed event.</summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="ItemChangeEventArgs"/> instance containing the event data.</param>
		protected virtual void OnAnyItemAdded(object sender, ItemChangeEventArgs e)
		{
			if (!Loading && LoaderHost.InTransaction)
				this.Modified = true;
			// Named items added anywhere in the tree are sited in the designer container together
			// with their unsited named children.
			if (e.Item is INamedObject)
				AddComponentToContainer(e.Item);
		}

		/// <summary>Handles the item changed event.</summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
		protected virtual void OnAnyItemPropertyChanging(object sender, PropertyChangedEventArgs e)
		{
			if (!Loading && LoaderHost.InTransaction)
                OnModifying();
		}

		/// <summary>Handles the item changed event.</summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
		protected virtual void OnAnyItemPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (!Loading && LoaderHost.InTransaction)
				this.Modified = true;
		}

		private void SubscribeProjectFileEvents()
		{
			// The isSubscribed flag stops the handler being attached twice when ProjectFile is set
			// again.
			if (!isSubscribed && ProjectFile != null && ProjectFile is PersistableContainerObject)
			{
				((PersistableContainerObject)ProjectFile).PropertyChanged += new EventHandler<PropertyChangedEventArgs>(OnProjectFilePropertyChanged);
				isSubscribed = true;
			}
		}

		private void UnSubscribeProjectFileEvents()
		{
			if (isSubscribed && ProjectFile != null && ProjectFile is PersistableContainerObject)
			{
				((PersistableContainerObject)ProjectFile).PropertyChanged -= new EventHandler<PropertyChangedEventArgs>(OnProjectFilePropertyChanged);
				isSubscribed = false;
			}
		}

		/// <summary>Handles the changes in the <see cref="ProjectFile" />.</summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
		protected virtual void OnProjectFilePropertyChanged(object sender, PropertyChangedEventArgs e) { }

		/// <summary>Handles the item changed event.</summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="ItemChangeEventArgs"/> instance containing the event data.</param>
		protected virtual void OnItemRemoving(object sender, ItemChangeEventArgs e)
		{
			if (!Loading && LoaderHost.InTransaction)
                OnModifying();
		}

		/// <summary>Handles the item changed event.</summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="ItemChangeEventArgs"/> instance containing the event data.</param>
		protected virtual void OnItemRemoved(object sender, ItemChangeEventArgs e)
		{
			if (!Loading && LoaderHost.InTransaction)
				this.Modified = true;
		}

		/// <summary>Handles the item changed event.</summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="ItemChangeEventArgs"/> instance containing the event data.</param>
		protected virtual void OnItemAdding(object sender, ItemChangeEventArgs e)
		{
			if (!Loading && LoaderHost.InTransaction)
                OnModifying();
		}

		/// <summary>Handles the item changed event.</summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="ItemChangeEventArgs"/> instance containing the event data.</param>
		protected virtual void OnItemAdded(object sender, ItemChangeEventArgs e)
		{
			if (!Loading && LoaderHost.InTransaction)
				this.Modified = true;
		}

		/// <summary>Handles the item changed event.</summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
		protected virtual void OnItemPropertyChanging(object sender, PropertyChangedEventArgs e)
		{
			if (!Loading && LoaderHost.InTransaction)
				OnModifying();
		}

		/// <summary>Handles the item changed event.</summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
		protected virtual void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (!Loading && LoaderHost.InTransaction)
				this.Modified = true;
		}

		/// <summary>Gets the type of the designer for this specified component.</summary>
		/// <param name="component">The component to get the designer type for.</param>
		/// <returns>Returns the type of the <see cref="IDesigner " />Instance.</returns>
		protected virtual Type GetDesignerType(object component) 
		{ 
			return typeof(ComponentDesigner); 
		}

		/// <summary>Performs the actual process of saving the object which this ProjectFile holds.</summary>
		/// <param name="serializationManager">Serialization and creation services that can be used to create and populate
		/// the object. Implementors can add their own manager objects to provide support for custom serializers.</param>
		protected override void PerformFlush(IDesignerSerializationManager serializationManager)
		{
			// The designer document is closing.
			if (DocDataClosing)
				return;

			// Try to serialize the file.
			using (TextWriter writer = GetWriter(this.FileName))
			{
				ProjectFile.Save(writer);
			} 

			// Files that depend on this one are searched for in the parent folder, or in the
			// project if there is no folder. Each dependent file is saved through its own writer.
			IProjectFilesContainer pfContainer = null;
			if (ProjectFile.ParentFolder != null)
				pfContainer = ProjectFile.ParentFolder;
			else if (ProjectFile.Project != null)
				pfContainer = ProjectFile.Project;

			if (pfContainer != null)
			{
                foreach (IProjectFile item in pfContainer.Files) 
                {
					if (item != ProjectFile && item.DependsOn == ProjectFile)
					{
						using (TextWriter writer = GetWriter(item.FullFileName))
						{
							item.Save(writer);
						}
					}
				}
			}
		}

		/// <summary>Flushes outstanding work to the DesignerLoader's host. Flushing the loader persists any outstanding changes to disk.</summary>
		public override void Flush()
		{
			try
			{
				// The wait cursor is always put back, even if the base flush throws.
				Cursor.Current = Cursors.WaitCursor;
				base.Flush();
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}

		/// <summary>Specifies the <see cref="IProjectFile"/> instance which this <see cref="DesignerLoader"/> will handle.</summary>
		protected IProjectFile ProjectFile 
		{
			get { return _projectFile; } 
			set 
			{
				// The handler has to come off the old file before the field changes, because
				// unsubscribing reads the current ProjectFile.
				if (_projectFile != null)
					UnSubscribeProjectFileEvents();
				_projectFile = value;
				if (_projectFile != null)
					SubscribeProjectFileEvents();
			} 
		}

		/// <summary>Performs the actual process of loading the document contained by this ProjectFile into the document container.</summary>
		/// <param name="serializationManager">Serialization and creation services that can be used to create and populate
		/// the document content. Implementors can add their own manager objects to provide support for custom serializers.</param>
		protected override void PerformLoad(IDesignerSerializationManager serializationManager)
		{
			if (ProjectFile == null)
				ProjectFile = new SourceCode.ProjectSystem.ProjectFile(FileName);

			PersistableContainerObject content = ProjectFile.Content as PersistableContainerObject;
			// Cached content is reused unless it is missing or has been disposed. In either of
			// those cases the file is read again.
			if (content == null || content != null && content.IsDisposed)
			{
				// Do the actual loading
				ProjectFile.Content = null;
				using (TextReader reader = GetReader(FileName))
				{
					// A missing or empty file is not opened, so the root instance created below
					// takes its place.
					if (reader != null && reader.Peek() != -1)
						ProjectFile.Open(reader);
				}

				content = ProjectFile.Content as PersistableContainerObject;
			}

			// Provides a default content for the ProjectFile
			if (content == null)
			{
				content = CreateRootComponentInstance();
				ProjectFile.Content = content;
			}

			if (content != null)
			{
				// Coalesce ProjectFile instance with the content
				if (typeof(IProjectFileContent).IsAssignableFrom(content.GetType()) && ((IProjectFileContent)content).ContainedByProjectFile && content.Container == null)
					content.Container = ProjectFile as PersistableContainerObject;

				// The modified flag is captured before the content is added to the container, then
				// restored, so that adding to the container does not leave the freshly loaded
				// document marked as changed.
				bool modified = content.Modified;
				AddComponentToContainer(content);
				RootComponent.SetModified(modified);
			}
		}

		/// <summary>Gets the registered environment.</summary>
		/// <value>The registered environment.</value>
		SourceCode.Configuration.EnvironmentElement RegisteredEnvironment
		{
			get
			{
				SourceCode.Configuration.EnvironmentElement environment = null;
				try 
				{
					// Any failure to find the environment, including a missing IEnvironment
					// service, is reported as a configuration error that it is not registered.
					if (Environment == null)
						throw new MissingServiceException(typeof(IEnvironment));
					
					environment = SourceCode.Configuration.ConfigurationManager.Environments[Environment.Name];
				}
				catch 
				{
					throw new ConfigurationErrorsException(string.Format(Resources.ErrorEnvironmentNotRegistered, Environment));
				}
				// An environment with no views is treated as an error, as if it were not
				// registered.
				if (environment == null || environment.Views.Count == 0)
					throw new ConfigurationErrorsException(string.Format(Resources.ErrorEnvironmentViewsNotRegistered, Environment));

				return environment;
			}
		}

		/// <summary>Ensures that the ClassDefinition has the specified view.</summary>
		/// <typeparam name="TRoot">The type of the root.</typeparam>
		/// <typeparam name="TView">The type of the view.</typeparam>
		/// <param name="item">The item.</param>
		protected void EnsureComponentHasViews<TRoot, TView>(TRoot item)
			where TRoot : ISupportViews<TView>
			where TView : View
		{
			// Check all registred environment views and if the current component does not has one,
			// then create new one. 
			SourceCode.Configuration.EnvironmentElement environment = RegisteredEnvironment;
			foreach (SourceCode.Configuration.ViewElement viewElement in environment.Views)
			{
				bool viewExists = false;
				for (int i = 0; i < item.Views.Count; i++)
				{
					// Views are matched by the configuration name attribute, compared with the
					// current culture, and not by their type.
					if (IsSameViewConfigurationName(viewElement, (View)item.Views[i]))
					{
						viewExists = true;
						break;
					}
				}

				if (!viewExists)
				{
					try
					{
						Type type = viewElement.GetReflectedType();
						// Configured views that cannot be assigned to TView are skipped without an
						// error.
						if (type != null && typeof(TView).IsAssignableFrom(type))
						{
							TView view = viewElement.CreateInstance() as TView;
							if (view != null)
								item.Views.Add(view);
						}
					}
					catch { throw; }
				}
			}

			// Ensure that the classDefinition has an visible and active view.
			if (item.CurrentView == null && item.Views.Count > 0)
				item.CurrentView = item.Views[0];

		}

		private bool IsSameViewConfigurationName(SourceCode.Configuration.ViewElement viewElement, View view)
		{
			SourceCode.Configuration.ConfigurationNameAttribute att1 = null;
			SourceCode.Configuration.ConfigurationNameAttribute att2 = null;

			Type type = viewElement.GetReflectedType();
			if (type != null)
				att1 = GetConfigurationAttribute(type);
			
			att2 = GetConfigurationAttribute(view.GetType());

			// If either type has no configuration name attribute, the two never count as the same
			// view.
			return (att1 != null && att2 != null && string.Compare(att1.Name, att2.Name, StringComparison.CurrentCulture) == 0);
		}

		private SourceCode.Configuration.ConfigurationNameAttribute GetConfigurationAttribute(Type type)
		{
			SourceCode.Configuration.ConfigurationNameAttribute att = null;
			object[] attributes = type.GetCustomAttributes(typeof(SourceCode.Configuration.ConfigurationNameAttribute), false);
			if (attributes.Length > 0)
				att = attributes[0] as SourceCode.Configuration.ConfigurationNameAttribute;
			return att;
		}

		/// <summary>Removes the component from the container.</summary>
		/// <param name="component">The component.</param>
		protected virtual void RemoveComponentFromContainer(IComponent component)
		{
			if (component is PersistableContainerObject)
			{
				var cmp = (component as PersistableContainerObject);
				if (cmp.SitedChildren != null)
				{
					for (int i = 0; i < cmp.SitedChildren.Count; i++)
                    {
						// Only named children that are already sited are removed, recursively,
						// before the parent itself is removed.
						if (cmp.SitedChildren[i].Site != null && cmp.SitedChildren[i] is INamedObject)
							RemoveComponentFromContainer(cmp.SitedChildren[i]);
                    }
				}
			}

			LoaderHost.Container.Remove(component);
			// Refreshes the type descriptor after removal, so cached descriptor data for the
			// component is dropped.
			TypeDescriptor.Refresh(component);
		}

		/// <summary>Adds the component to container.</summary>
		/// <param name="component">The component.</param>
		protected virtual void AddComponentToContainer(IComponent component)
		{
			// A component that is already sited is skipped, and so are its children, which also
			// stops endless recursion through the sited children.
			if (component.Site != null)
				return;

			Type designerType = GetDesignerType(component);
			// Designer attributes are registered for both IRootDesigner and IDesigner, so the host
			// can find a designer for both the root and the child components.
			if (designerType != null) // Must add designers to the component reflection. Because it is added to serviceContainer and not to the serialization context.
			{
				DesignerAttribute attr;

				// Add designer for the root component. It must ne accessible via IRootDesigner.
				attr = new DesignerAttribute(designerType, typeof(IRootDesigner));
				TypeDescriptor.AddAttributes(component, attr);

				// Add designer for the root component. It must ne accessible via IDesigner.
				attr = new DesignerAttribute(designerType, typeof(IDesigner));
				TypeDescriptor.AddAttributes(component, attr);
			}

			// The component is added before its children, so parents are always sited before the
			// children they contain.
			LoaderHost.Container.Add(component);
			
			if (component is PersistableContainerObject)
			{
				ComponentCollection siteChildrens = (component as PersistableContainerObject).SitedChildren;
				if (siteChildrens != null)
				{
					for (int i = 0; i < siteChildrens.Count; i++)
					{
						if (siteChildrens[i].Site == null && siteChildrens[i] is INamedObject)
							AddComponentToContainer(siteChildrens[i]);
					}
				}
			}
		}

		/// <summary>Gets the environment service.</summary>
		protected IEnvironment Environment
		{
			get { return GetService(typeof(IEnvironment)) as IEnvironment; }
		}

		#endregion

		#region Private fileds

		/// <summary>Specifies the <see cref="IProjectFile "/> instance which this <see cref="DesignerLoader"/> will handle.</summary>
		private IProjectFile _projectFile = null;
		private bool loadingDesigner;
		
		/// <summary>Flag if the document is closing so we should not serialize it.</summary>
		protected bool DocDataClosing = false;

		private SaveOptions _saveOption;
		private bool isSubscribed = false;
		#endregion
	}
}
