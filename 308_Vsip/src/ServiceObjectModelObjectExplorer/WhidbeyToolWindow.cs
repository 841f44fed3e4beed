using System;
using Microsoft.VisualStudio.Shell;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ServiceObjectModelObjectExplorer;


namespace ServiceObjectModelObjectExplorer
{
	[Guid("9fb7b349-48a9-4f35-81c6-a61e6544e7bf")]
	public class WhidbeyToolWindow : ToolWindowPane
	{
		private ServiceObjectModelExplorer control;

		/// <summary>
		/// The base receives no service provider, so the pane relies on the shell to site it before
		/// Initialize runs.
		/// </summary>
		public WhidbeyToolWindow() : base(null)
		{

			this.Caption = "CALRELIO Service Object Designer";
			
			this.BitmapResourceID = 301;
			this.BitmapIndex = 2;
		}

		protected override void Initialize()
		{
			base.Initialize ();
			// The hosted control is created here rather than in the constructor, so Window returns
			// null until Initialize has run.
			this.control = new ServiceObjectModelExplorer();
		}
		/// <summary>
		/// This function is called when the tool window is instantiated in VS.
		/// </summary>
		override protected void OnCreate()
		{
			base.OnCreate();
			
		}

		override protected void OnClose()
		{
			// OnClose and Dispose both release the control and clear the field, so whichever runs
			// second finds null and skips the second Dispose.
			if(control != null)
				control.Dispose();
			control = null;
			base.OnClose();
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				if (this.control != null)
					this.control.Dispose();
				this.control = null;
			}
			base.Dispose (disposing);
		}

		/// <summary>
		/// This is the user control hosted by the tool window; it is exposed to the base class 
		/// using the Window property.
		/// </summary>
		public override IWin32Window Window
		{
			get
			{
				return this.control;
			}
		}

		public void SetDTEApplication(EnvDTE.DTE _app)
		{
			if(control != null)
				control.application = _app;
		}

		public void AddSolutionProjectToCR(EnvDTE.Project p)
		{
			// Unlike SetDTEApplication, this and LoadFrameworkComponents do not check for null, so
			// they must only be called while the window is open.
			control.AddSolutionProjectToCR(p);
		}

		public void LoadFrameworkComponents(bool refresh)
		{
			this.control.loadFrameworkComponents(refresh);
		}
	}
}
