/*
 * Helps configure a SharePoint client event: it adds the SPIntegrationData process XML field from
 * schema and metadata read out of embedded resources, and it adds activity data fields. In both
 * cases the work goes to the static Shared helpers. The class keeps no state except its disposed
 * flag, and subclasses can release their own resources through the virtual Dispose(bool).
 */
using System;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Client
{
	public class ConfigureEvent : IDisposable
	{
		#region IDisposable Members

		/// <summary>
		/// Runs only if Dispose was never called, because Dispose suppresses finalization. It
		/// passes false so that overrides skip managed cleanup.
		/// </summary>
		~ConfigureEvent()
		{
			this.Dispose(false);
			_isDisposed = true;
		}

		public void Dispose()
		{
			// Repeated calls return here, so the overridable cleanup runs at most once.
			if (_isDisposed)
				return;

			this.Dispose(true);
			System.GC.SuppressFinalize(this);
			_isDisposed = true;
		}

		/// <summary>
		/// Empty hook for subclasses. An override runs with disposing true from Dispose or false
		/// from the finalizer.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{

		}

		private bool _isDisposed;

		public bool IsDisposed
		{
			get { return _isDisposed; }
		}
		#endregion
		#region Constructors


		#endregion
		
		public void AddEventXmlField(SourceCode.Workflow.Authoring.Process currentProcess, SourceCode.Workflow.Authoring.Activity CurrentActivity)
		{
			string metadata = SourceCode.Workflow.Design.SharePoint.Shared.GetResourceString("SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared.Resources.Schemas.K2WorkflowEventData.xml");
			string schema = SourceCode.Workflow.Design.SharePoint.Shared.GetResourceString("SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared.Resources.Schemas.K2WorkflowEventData.xsx");
		}

		public void AddProcessXmlField(SourceCode.Workflow.Authoring.Process currentProcess, SharePointEventItem SharePointEventItemDef)
		{
			string metadata = SourceCode.Workflow.Design.SharePoint.Shared.GetResourceString("SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared.Resources.Schemas.SPIntegrationData.xml");
			string schema = SourceCode.Workflow.Design.SharePoint.Shared.GetResourceString("SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared.Resources.Schemas.SPIntegrationData.xsx");
			// Both resource texts go to Shared with the schema first and the metadata second,
			// under the field name SPIntegrationData.
			SourceCode.Workflow.Design.SharePoint.Shared.CreateProcessXmlField(currentProcess, "SPIntegrationData", schema, metadata, true);
		}

		private string RemoveSpaces(string val)
		{
			try
			{
				return val.Replace(" ", "");
			}
			catch
			{
				return val;
			}
		}

		public void AddActivityDataField(SourceCode.Workflow.Authoring.Activity CurrentActivity, string field, string metaData)
		{
			// Forwards the activity, field name and metadata to Shared unchanged. No checks are
			// made here.
			SourceCode.Workflow.Design.SharePoint.Shared.CreateActivityDataField(CurrentActivity, field, metaData);
		}

		public void UpdateAndPublishTaskForm(string XsnPath)
		{
		}
	}
}
