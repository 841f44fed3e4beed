namespace SourceCode.Workflow.Design.SharePoint.ListItems
{
	/// <summary>
	/// Plain holder of four strings; every value is null until it is set.
	/// </summary>
	public class ListItemsInitilzationArgs
	{
		private string _action;
		private string _siteUrl;
		private string _list;
		private string _data;

		/// <summary>
		/// Initializes a new instance of the <see cref="ListItemsInitilzationArgs"/> class.
		/// </summary>
		public ListItemsInitilzationArgs()
		{
		}

		/// <summary>
		/// Gets or sets the action.
		/// </summary>
		/// <value>The action.</value>
		public string Action
		{
			get { return _action; }
			set { _action = value; }
		}

		/// <summary>
		/// Gets or sets the site URL.
		/// </summary>
		/// <value>The site URL.</value>
		public string SiteUrl
		{
			get { return _siteUrl; }
			set { _siteUrl = value; }
		}

		/// <summary>
		/// Gets or sets the list.
		/// </summary>
		/// <value>The list.</value>
		public string List
		{
			get { return _list; }
			set { _list = value; }
		}

		/// <summary>
		/// Gets or sets the data.
		/// </summary>
		/// <value>The data.</value>
		public string Data
		{
			get { return _data; }
			set { _data = value; }
		}
	}
}
