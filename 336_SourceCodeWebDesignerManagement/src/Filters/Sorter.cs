namespace SourceCode.WebDesigner.Management.Filters
{
	/// <summary>
	/// Represents a sorter.
	/// </summary>
	public sealed class Sorter
	{
		private SortDirection _direction;
		private SortProperty _property;

		/// <summary>
		/// Creates a new instance of a sorter.
		/// </summary>
		public Sorter()
		{
		}

		/// <summary>
		/// Creates a new instance of a sorter and sets the sorting property.
		/// </summary>
		/// <param name="property">Sorting property.</param>
		public Sorter(SortProperty property)
			: this(property, SortDirection.Ascending)
		{
		}

		/// <summary>
		/// Creates a new instance of a sorter, and sets the sorting direction and property.
		/// </summary>
		/// <param name="property">Sorting property.</param>
		/// <param name="direction">Sort direction.</param>
		public Sorter(SortProperty property, SortDirection direction)
		{
			this._direction = direction;
			this._property = property;
		}

		/// <summary>
		/// Gets or sets direction for sorting.
		/// </summary>
		public SortDirection Direction
		{
			get { return this._direction; }
			set { this._direction = value; }
		}

		/// <summary>
		/// Gets or sets property for sorting.
		/// </summary>
		public SortProperty Property
		{
			get { return this._property; }
			set { this._property = value; }
		}
	}

	/// <summary>
	/// Collection of sorters.
	/// </summary>
	public sealed class SorterCollection : System.Collections.ObjectModel.Collection<Sorter>
	{
	}
}
