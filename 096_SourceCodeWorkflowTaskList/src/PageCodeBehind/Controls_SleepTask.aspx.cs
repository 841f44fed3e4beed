/*
 * Code-behind for a modal dialog that puts a workflow task to sleep, either for a relative
 * duration and unit or until an absolute date. On submit it packs the dialog's inputs and the
 * modal helper's properties into a tilde-and-pipe string. It passes that string as a callback to a
 * TaskListControlPage that is built on first use. It reports the outcome back through the helper's
 * OutputData and CloseForm. That page object and its configuration are created on first access and
 * cached in fields for the rest of the request.
 */
using System;
using System.Data;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Drawing;

using Resources = SourceCode.Workflow.TaskList.Resources;
using Configuration = SourceCode.Workflow.TaskList.Configuration;
using EventLogEntryType = System.Diagnostics.EventLogEntryType;

using APIExceptions = SourceCode.Workflow.Client;

using SourceCode.Workflow.TaskList.Modal;

using SourceCode.Workflow.TaskList.General;
using SourceCode.SharePoint.Utilities;

namespace SourceCode.Workflow.TaskList.PageCodeBehind
{
	public class Controls_SleepTask : ModalPage
	{
		/// <summary>
		/// Stays empty until Page_Load stores the client ID of the radio button's parent container.
		/// </summary>
		private string _ClientID = string.Empty;
		/// <summary>
		/// Cache for the Configuration property; null means it has not been loaded yet.
		/// </summary>
		private Configuration.TaskListConfigurationProperties mConfiguration = null;
		/// <summary>
		/// Cache for TaskListActions; built on first access and reused for the rest of the request.
		/// </summary>
		private TaskListControlPage page = null;

		#region CONTROLS
		protected System.Web.UI.HtmlControls.HtmlGenericControl MainDiv;
		protected System.Web.UI.HtmlControls.HtmlGenericControl innerSecondData;
		protected Modal.WebModalWindowHelper helper;
		protected System.Web.UI.WebControls.MultiView MultiView1;
		protected System.Web.UI.WebControls.Label ErrorMessage;
		protected System.Web.UI.WebControls.Label GoPageTile;
		protected System.Web.UI.WebControls.Label FoPageDescription;
		protected System.Web.UI.WebControls.Button btnStart;

		protected System.Web.UI.HtmlControls.HtmlInputRadioButton RelativeTime;
		protected System.Web.UI.HtmlControls.HtmlInputText SleepDuration;
		protected System.Web.UI.HtmlControls.HtmlSelect cmbSleepUnit;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hid_SleepDate;
		protected System.Web.UI.HtmlControls.HtmlImage child_SleepDate;
		
		#endregion

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

            btnStart.Text = Resources.GetAvailableResources().GetString("JSOK");
		}

		#region HARNELS

		/// <summary>
		/// Submit handler: the relative-time radio decides which payload is sent, and the callback
		/// result decides whether the modal closes.
		/// </summary>
		protected void Close_Me(object sender, System.EventArgs e)
		{
			string returnValues = string.Empty;

			//Build Form data
			if (this.RelativeTime.Checked) {
				// Each field is key~value and fields are joined by |; with a duration of 2 the
				// payload carries |Duration~2|Unit~ followed by the selected unit's value.
				returnValues = "GenericAction~PerformActionSleep|SerialNumber~" + this.helper.Properties["SerialNumber"].Value +
							   "|Action~" + this.helper.Properties["Action"].Value +
							   "|Duration~" + this.SleepDuration.Value +
							   "|Unit~" + this.cmbSleepUnit.Value +
							   "|OriginalDestinations~" + this.helper.Properties["OriginalDestination"].Value +
							   "|K2Server~" + this.helper.Properties["K2Server"].Value;
			} else {
				// Absolute mode sends the date held in the hidden field instead of Duration and
				// Unit.
				returnValues = "GenericAction~PerformActionSleep|SerialNumber~" + this.helper.Properties["SerialNumber"].Value +
							   "|Action~" + this.helper.Properties["Action"].Value +
							   "|SleepDate~" + this.hid_SleepDate.Value +
							   "|OriginalDestinations~" + this.helper.Properties["OriginalDestination"].Value +
							   "|K2Server~" + this.helper.Properties["K2Server"].Value;
			}

			if (!string.IsNullOrEmpty (returnValues)) {
				try {
					this.TaskListActions.RaiseCallbackEvent(returnValues);
				
					string result = this.TaskListActions.GetCallbackResult();

					// Keeps only the data part of the callback result before it is checked for an
					// error marker.
					result = SharepointManager.PullOut (result, SharepointManager.ReturnTypes.Data);

					if (result.Contains ("pageexceptionthrown")) {
						// An error result is split on ~|~ and its second item is shown as the
						// message, so the dialog stays open for another try.
						string[] items = SourceCode.SharePoint.Utilities.Utility.SplitToList (result, "~|~", StringSplitOptions.RemoveEmptyEntries);
						FoPageDescription.Text = items[1];
						FoPageDescription.ForeColor = Color.Red;
						helper.CloseForm = false;
					} else {
						// A true~ prefix tells the opener of the modal that the sleep succeeded;
						// the failure path below uses false~ followed by the exception message.
						helper.OutputData = "true~" + result;
						helper.CloseForm = true;
					}
				} catch (Exception ex) {
					EventLogFactory.WriteError ("[SourceCode.Workflow.TaskList.PageCodeBehind.Controls_SleepTask] [Close_Form] failed to execute.", ex);
					ShowErrorMsg("Could not save user data. Please check the error logs for more information.");
					this.helper.OutputData = "false~" + ex.Message;
					helper.CloseForm = false;
				}
			}
		}

		#endregion

		#region Misc

		private void ShowErrorMsg(string errorMessage)
		{
			this.FoPageDescription.Text = errorMessage;
			this.FoPageDescription.ForeColor = Color.Red;
		}

		#endregion

		#region Overrides

		protected override void OnPreRender(EventArgs e)
		{
			// Asks the helper to emit its variables with the rendered page.
			helper.AddVariables = true;
		}

		#endregion

		//Get Properties
		#region Properties

		public string ControlClientID
		{
			get
			{
				return this._ClientID;
			}
		}

		protected void Page_Load(object sender, EventArgs e)
		{
            // Store the Controls ClientID
			this._ClientID = this.RelativeTime.Parent.ClientID;
            // Reading ImagePath builds TaskListActions, and with it the configuration, on every
            // request.
            child_SleepDate.Src = this.ImagePath + "WL_Calendar.gif";
            

			// Title and description come from the helper only on the first request; on postbacks
			// the labels keep what they last showed.
			if (!this.IsPostBack)
			{
				//Modal Title
				if (this.helper.Properties["Title"] != null)
				{
					this.GoPageTile.Text = this.helper.Properties["Title"].Value;
				}

				if (this.helper.Properties["Description"] != null)
				{
					this.FoPageDescription.Text = this.helper.Properties["Description"].Value;
				}
			}
		}

		public string ProductVersion
		{
			get
			{
				return this.TaskListActions.ProductVersion;
			}
		}

		public string ImagePath
		{
			get
			{
				return this.TaskListActions.GetImagePath();
			}
		}

		public string GetResource(string Item)
		{
			return Resources.GetAvailableResources().GetString(Item);
		}

		protected TaskListControlPage TaskListActions
		{
			get
			{
				if (this.page == null)
				{
					// Configuration is read and attached only once, when this object is first
					// built.
					this.page = new TaskListControlPage();
					this.page.Configuration = this.Configuration;
				}

				return this.page;
			}
		}

		private Configuration.TaskListConfigurationProperties Configuration
		{
			get
			{
				try
				{
					if (this.mConfiguration == null)
					{
						// Settings serialized into the helper take priority; otherwise defaults
						// are filled into a fresh instance.
						if (helper.SerializedSettings != null)
						{
							this.mConfiguration = SourceCode.Workflow.TaskList.Configuration.TaskListConfigurationProperties.Deserialize (helper.SerializedSettings);
						} else {
							this.mConfiguration = new Configuration.TaskListConfigurationProperties();
							SharepointManager.GetDefaultSettings(ref this.mConfiguration);
						}
					}

					return this.mConfiguration;
				}
				catch (Exception ex)
				{
					// On failure the modal is flagged to close with a false~ result and null is
					// returned, so TaskListActions receives a null configuration.
					EventLogFactory.WriteError("[SourceCode.Workflow.TaskList.PageCodeBehind.Controls_SleepTask] [Configuration] failed to Deserialize.", ex);

					helper.OutputData = "false~" + ex.Message;
					helper.CloseForm = true;
					return null;
				}
			}
		}

		protected string JSCancel
		{
            get { return Resources.GetAvailableResources().GetString("JSCancel"); }
		}

		#endregion

		protected void ThisMenuItem_Click(object sender, MenuEventArgs e)
		{
			// Only the value First selects view 0; any other menu value, including an empty one,
			// selects view 1.
			if (e.Item.Value == "First")
			{
				this.MultiView1.ActiveViewIndex = 0;
			}
			else
			{
				this.MultiView1.ActiveViewIndex = 1;
			}
		}

	}
}
