/*
 * Wraps a WPF ObjectBrowserTreeView whose resource dictionary is loaded from a relative URI at
 * construction. BuildObjectBrowser hosts the tree view in an ElementHost on a new page and adds
 * that page to the toolbox container's navigator. Before hosting, the tree view gets the
 * application manager's service provider and the main form's handle. The object browser service,
 * if registered, gets the same handle. DestroyObjectBrowserContext clears that service's context.
 * Every service is looked up again on each call.
 */
using System;
using ComponentFactory.Krypton.Navigator;
using ComponentFactory.Krypton.Toolkit;
using System.Windows;
using SourceCode.MelneLin.Resources;
using System.Windows.Forms.Integration;
using System.Windows.Forms;
using SourceCode.Workflow.Plugins;
using SourceCode.Workflow.Plugins.UI;
using SourceCode.MelneLin.Common;

namespace SourceCode.MelneLin
{
	public class K2ObjectBrowser : IObjectBrowser, IDisposable
	{
		#region Definitions
		private K2ApplicationManager _applicationManager;
		private ObjectBrowserTreeView _objectBrowserTreeView;
		private bool _disposed = false;
		#endregion

		public K2ObjectBrowser(K2ApplicationManager ApplicationManager)
		{
			_applicationManager = ApplicationManager;
			_objectBrowserTreeView = new ObjectBrowserTreeView();
			_objectBrowserTreeView.Resources.Source = new Uri(Resource2.String_Enviroment_ObjBrowserTreeUri, System.UriKind.Relative);
		}
		#region Properties
		/// <summary>
		/// Provides acess to the K2 application manager
		/// </summary>
		public K2ApplicationManager ApplicationManager
		{
			get { return _applicationManager; }
			set { _applicationManager = value; }
		}
		
		/// <summary>
		/// Provides access to the ObjectBrowserTreeView
		/// </summary>
		public ObjectBrowserTreeView ObjectBrowserTreeView
		{
			get { return this._objectBrowserTreeView; }
			set { this._objectBrowserTreeView = value; }
		}
		
		/// <summary>
		/// Provides access to the Navigator
		/// </summary>
		private KryptonNavigator KryptonNavigator
		{
			// Looked up on every access; BuildObjectBrowser touches it only in its last step.
			get { return ((IToolBoxContainer)ApplicationManager.GetService(typeof(IToolBoxContainer))).KryptonNavigator; }
		}
		#endregion

		#region methods
		/// <summary>
		/// Builds the componenet browser 
		/// </summary>
		public void BuildObjectBrowser()
		{
			// Each call creates and adds another page, so calling it twice leaves two pages in the
			// navigator.
			KryptonPage kryptonPage = new KryptonPage();

			#region  kryptonPage
			kryptonPage.Text = Resource2.String_K2_ObjectBrowserTitel;
			kryptonPage.TextTitle = Resource2.String_K2_ObjectBrowserTitel;
			kryptonPage.MinimumSize = new System.Drawing.Size(200, 200);

			ElementHost elementHost = new ElementHost();
			elementHost.Dock = System.Windows.Forms.DockStyle.Fill;
			kryptonPage.Controls.Add(elementHost);


			kryptonPage.ImageLarge = Resource2.Image_Browse_16x16;
			kryptonPage.ImageMedium = Resource2.Image_Browse_16x16;
			kryptonPage.ImageSmall = Resource2.Image_Browse_16x16;

			//Handle how the object browser acquires its refrences 
			this.ObjectBrowserTreeView.Initialize(null, this.ApplicationManager.ServiceProvider);
			// Reading MainForm.Handle forces the form's window handle to be created if it does not
			// exist yet.
			this.ObjectBrowserTreeView.SetParentWindowHandle(this.ApplicationManager.MainForm.Handle);

			IObjectBrowserService service = this.ApplicationManager.GetService(typeof(IObjectBrowserService)) as IObjectBrowserService;
			// With no object browser service registered, this step is skipped and only the tree
			// view gets the handle.
			if (service != null)
			{
				service.WindowHandle = ApplicationManager.MainForm.Handle;
			}

			elementHost.Child = ObjectBrowserTreeView;

			kryptonPage.ToolTipBody = Resource2.String_K2_ObjectBrowserToolBody;
			kryptonPage.ToolTipTitle = Resource2.String_K2_ObjectBrowserTitel;
			#endregion

			// The page is added only after its content, images and tooltips are set.
			this.KryptonNavigator.Pages.Add(kryptonPage);
		}

		/// <summary>
		/// Destroys the current object browser context
		/// </summary>
		public void DestroyObjectBrowserContext()
		{
			IObjectBrowserService service = ApplicationManager.GetService(typeof(IObjectBrowserService)) as IObjectBrowserService;
			if (service != null)
			{
				// If the service is not registered, nothing is cleared and the call does nothing.
				service.Context = null;
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!_disposed)
			{
			}
		}
		#endregion
	}
}
