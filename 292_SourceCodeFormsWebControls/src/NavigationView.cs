using System.Collections.Generic;
using System.Web.Script.Serialization;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace SourceCode.Forms.Web.Controls
{
	/// <summary>
	/// A pane within a <see cref="NavigationPanel"/>. Panes are hidden unless they're <c>Active</c>.
	/// </summary>
	[ParseChildren(true), ToolboxData("<{0}:NavigationView runat=server></{0}:NavigationView>")]
	public class NavigationView : WebControl, INamingContainer
	{
		private string _name = "";
		private string _displayName = "";
		private string _description = "";
		private string _icon = "";
		private bool _hidden;
		private bool _active;
		private bool _disabled;
		private ITemplate _content = null;
		private Control _contentControl = null;

		/// <summary>
		/// Gets or sets the name of the pane. Used to programmatically identify the pane.
		/// </summary>
		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		/// <summary>
		/// Gets or sets anonther name to show instead of <c>Name</c> in buttons.
		/// </summary>
		public string DisplayName
		{
			get { return _displayName; }
			set { _displayName = value; }
		}

		/// <summary>
		/// Gets or sets a descrition for this pane. Used as title in buttons belonging to mini panes.
		/// </summary>
		public string Description
		{
			get { return _description; }
			set { _description = value; }
		}

		/// <summary>
		/// Gets or sets the name of a css class to use for changing the visual appearance of buttons.
		/// </summary>
		public string Icon
		{
			get { return _icon; }
			set { _icon = value; }
		}

		/// <summary>
		/// Gets or sets an indication whether the pane should be shown.
		/// </summary>
		public bool Active
		{
			get { return _active; }
			set { _active = value; }
		}

		/// <summary>
		/// Gets or sets an indication whether the button associated with the pane is clickable.
		/// </summary>
		public bool Disabled
		{
			get { return _disabled; }
			set { _disabled = value; }
		}

		/// <summary>
		/// Gets or sets an indication whether the navigation button belonging to this pane is shown as a mini button in the footer.
		/// </summary>
		public bool Hidden
		{
			get { return _hidden; }
			set { _hidden = value; }
		}

		/// <summary>
		/// Gets or sets the content of this navigation pane.
		/// </summary>
		[PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(TemplateControl)), TemplateInstance(TemplateInstance.Single)]
		public ITemplate Content
		{
			get { return _content; }
			set { _content = value; }
		}

		protected override HtmlTextWriterTag TagKey
		{
			get { return HtmlTextWriterTag.Div; }
		}
		protected override void CreateChildControls()
		{
			this.Controls.Clear();

			if (this.ID == null) {
				this.ID = "navigation-panel-view-" + System.Guid.NewGuid().ToString();
			}

			CssClass = "navigation-panel-view";

			// With an empty Name no data-options attribute is written, so the browser script
			// cannot select this view by name.
			if (Name != "") {
				Dictionary<string, object> dataOptions = new Dictionary<string, object>();
				dataOptions["name"] = Name;
				JavaScriptSerializer js = new JavaScriptSerializer();
				Attributes.Add("data-options", js.Serialize(dataOptions));
			}

			// Inactive views are rendered but hidden inline, so the browser script can show them
			// without a round trip.
			if (!Active) {
				Style.Add("display", "none");
			}

			// A fresh container each build keeps template instances from piling up when children
			// are rebuilt.
			_contentControl = new Control();
			if (Content != null) {
				Content.InstantiateIn(_contentControl);
			}
			this.Controls.Add(_contentControl);
		}
		public override void RenderControl(HtmlTextWriter writer)
		{
			if (this.Controls.Count == 0) {
				this.CreateChildControls();
			}
			base.RenderControl(writer);
		}
	}

	/// <summary>
	/// Holds views in order; the panel renders panes and buttons in this order.
	/// </summary>
	public class NavigationViewsCollection : System.Collections.CollectionBase
	{
		public NavigationViewsCollection()
			: base()
		{
		}

		public NavigationView this[int index]
		{
			get
			{
				return ((NavigationView)List[index]);
			}
			set
			{
				List[index] = value;
			}
		}

		/// <summary>
		/// Returns the first view with Active set, or null when none is; later active views are
		/// ignored here.
		/// </summary>
		public NavigationView Active
		{
			get
			{
				NavigationView active = null;
				for (int i = 0; i < List.Count; i++) {
					NavigationView nv = (NavigationView)List[i];
					if (nv.Active) {
						active = nv;
						break;
					}
				}
				return active;
			}
		}

		public int IndexOf(NavigationView item)
		{
			return List.IndexOf(item);
		}

		public int Add(NavigationView item)
		{
			return List.Add(item);
		}

		/// <summary>
		/// Goes to InnerList, so the CollectionBase OnRemove hooks do not run, unlike Add and
		/// Insert which use List.
		/// </summary>
		public void Remove(NavigationView item)
		{
			InnerList.Remove(item);
		}

		public void CopyTo(System.Array array, int index)
		{
			List.CopyTo(array, index);
		}

		public void AddRange(NavigationViewsCollection collection)
		{
			for (int i = 0; i < collection.Count; i++) {
				List.Add(collection[i]);
			}
		}

		public void AddRange(NavigationView[] collection)
		{
			for (int i = 0; i < collection.Length; i++) {
				List.Add(collection[i]);
			}
		}

		public bool Contains(NavigationView item)
		{
			return List.Contains(item);
		}

		public void Insert(int index, NavigationView item)
		{
			List.Insert(index, item);
		}
	}
}
