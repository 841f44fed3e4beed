namespace SourceCode.Workflow.Client
{
	/// <summary>
	/// Defines a container than can be used to save active viewname/property items
	/// </summary>
	public class ViewData
	{
		/// <summary>
		/// Initializes the class
		/// </summary>
		public ViewData()
		{
			m_Properties = new PropertyList();
		}

		/// <summary>
		/// Contains a list of custom properties
		/// </summary>
		public PropertyList Properties
		{
			get {return m_Properties;}
			set {m_Properties=value;}
		}


		/// <summary>
		/// The name of the view
		/// </summary>
		public string ViewName
		{
			get {return m_ViewName;}
			set {m_ViewName=value;}
		}

		internal void Save(Runtime.ArchiveX o)
		{
			// Load must read the name and then the properties, in the same order Save writes them.
			o.AddString(this.m_ViewName);
			this.m_Properties.Save(o);
		}

		internal void Load(Runtime.ArchiveX o)
		{
			this.m_ViewName=o.GetString();
			this.m_Properties.Load(o);
		}

		/// <summary>
		/// Setting Properties to null makes Save and Load throw.
		/// </summary>
		private PropertyList m_Properties=null;

		private string m_ViewName=null;
	}
}
