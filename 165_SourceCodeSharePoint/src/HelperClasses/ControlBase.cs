/*
 * A base class for user controls. It keeps the selected file, the attached files and the folder
 * path in ViewState so they survive postbacks. Just before rendering it relabels child controls:
 * it walks the control tree recursively and looks up each control's ID in a resource set for the
 * current thread culture. Any non-empty string it finds goes into the control's text, inner HTML
 * or error message, depending on the control's exact type. The resource manager and culture are
 * created on first use and cached for the life of the instance.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Globalization;
using System.Resources;
using System.Threading;
using System.Reflection;

namespace SourceCode.SharePoint.HelperClasses
{
	/// <summary>
	/// Base class for any user control which overrides the OnLoad method
	/// Performs automatic translation of labels
	/// </summary>
	public class ControlBase : UserControl
	{
		#region Variable declaration
		private File _selectedFile = null;
		private FileCollection _attachedFiles = null;
		private ResourceManager _resourceMngr;
		private CultureInfo _cultInfo;
		#endregion

		#region Properties

		public File SelectedFile
		{
			get 
			{
				// After a postback the field starts out null and is refilled from ViewState. If
				// nothing was ever stored, the cast of a missing entry yields null, so callers
				// must allow for null.
				if (this._selectedFile == null)
					this._selectedFile = (File)ViewState["SelectedFile"];
				return this._selectedFile; 
			}
			set 
			{
				this._selectedFile = value;
				ViewState["SelectedFile"] = value;
			}
		}

		public FileCollection AttachedFiles
		{
			get 
			{
				if (this._attachedFiles == null)
					this._attachedFiles = (FileCollection)ViewState["AttachedFiles"];
				return this._attachedFiles; 
			}
			set 
			{
				this._attachedFiles = value;
				ViewState["AttachedFiles"] = value;
			}
		}
		/// <summary>
		/// Gets/sets the folder path
		/// </summary>
		public string SelectedFolder
		{
			get
			{
				// A missing entry is returned as an empty string, never null.
				if (ViewState["SelectedFolder"] == null)
					return "";
				return ViewState["SelectedFolder"].ToString();
			}
			set
			{
				ViewState["SelectedFolder"] = value;
			}
		}

		/// <summary>
		/// returns the resource manager
		/// resource manager is needed for label translations
		/// </summary>
		public ResourceManager ResourceMngr
		{
			get
			{
				if (_resourceMngr == null)
					_resourceMngr = new ResourceManager("SourceCode.SharePoint.Resources.ControlLabels" , Assembly.GetExecutingAssembly());
				return _resourceMngr;
			}
		}

		/// <summary>
		/// returns the current used cultinfo
		/// </summary>
		public CultureInfo CultInfo
		{
			get
			{
				if (_cultInfo == null)
					_cultInfo = Thread.CurrentThread.CurrentCulture;
				return _cultInfo;
			}
		}
		#endregion

		#region Constructors
		public ControlBase()
		{
		}
		#endregion

		#region Event Handlers
		/// <summary>
		/// OnLoad
		/// </summary>
		/// <param name="e"></param>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);
		}

		/// <summary>
		/// OnPreRender
		/// Translates all labels
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender (e);
			// This runs after the base PreRender handlers, so text they set is overwritten
			// wherever a resource entry exists.
			SetLabelValues(this , ResourceMngr , CultInfo);
		}
		#endregion

		#region Custom Methods
		/// <summary>
		/// SetLabelValues
		/// assigns all the values from the control resources in the wellknown
		/// controls
		/// </summary>
		/// <param name="ctr"></param>
		public static void SetLabelValues(Control ctr , ResourceManager rm , CultureInfo ci)
		{
			foreach (Control c in ctr.Controls)
			{
				// A control with children is only descended into and never gets a label itself, so
				// only leaf controls with an ID are translated.
				if (c.HasControls())
					SetLabelValues(c , rm , ci);
				else if (c.ID != null)
				{
					string labelValue;
					labelValue = rm.GetString(c.ID , ci);
					// A missing key (null) or an empty entry leaves the control's existing text
					// unchanged.
					if (labelValue == "" || labelValue == null)
						continue;

					// Controls are matched by exact full type name, so subclasses of these
					// controls are skipped. A table cell or anchor receives the string as raw
					// HTML.
					switch (c.GetType().FullName)
					{
						case "System.Web.UI.WebControls.CheckBox":
						{
							CheckBox ctrl = (CheckBox)c;
							ctrl.Text = labelValue;
							break;
						}
						case "System.Web.UI.WebControls.Button":
						{
							Button ctrl = (Button)c;
							ctrl.Text = labelValue;
							break;
						}
						case "System.Web.UI.WebControls.Label":
						{
							Label ctrl = (Label)c;
							ctrl.Text = labelValue;
							break;
						}
						case "System.Web.UI.HtmlControls.HtmlTableCell":
						{
							HtmlTableCell ctrl = (HtmlTableCell)c;
							ctrl.InnerHtml = labelValue;
							break;
						}
						case "System.Web.UI.HtmlControls.HtmlAnchor":
						{
							HtmlAnchor ctrl = (HtmlAnchor)c;
							ctrl.InnerHtml = labelValue;
							break;
						}
						case "System.Web.UI.WebControls.LinkButton":
						{
							LinkButton ctrl = (LinkButton)c;
							ctrl.Text = labelValue;
							break;
						}
						case "System.Web.UI.WebControls.RangeValidator":
						{
							RangeValidator ctrl = (RangeValidator)c;
							// Range validators get the string as their error message rather than
							// as Text.
							ctrl.ErrorMessage = labelValue;
							break;
						}
						case "System.Web.UI.WebControls.RadioButton":
						{
							RadioButton ctrl = (RadioButton)c;
							ctrl.Text = labelValue;
							break;
						}
					}
				}
			}
		}
		#endregion
	}
}
