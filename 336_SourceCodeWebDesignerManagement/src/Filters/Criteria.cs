namespace SourceCode.WebDesigner.Management.Filters
{
	using System;
	using SourceCode.Serialization;

	/// <summary>
	/// Provides filtering and sorting criteria for processes.
	/// </summary>
	public class Criteria
	{
		private int _pageSize;
		private int _pageIndex;
		private LogicalExpression _filter;
		private SorterCollection _sorters;
		private int _totalResults;

		/// <summary>
		/// Default ctor.
		/// </summary>
		public Criteria()
			: this(15, 0, null)
		{
		}

		/// <summary>
		/// Creates a new instance of the criteria.
		/// </summary>
		/// <param name="pageSize">Indicates how many items are there on the page.</param>
		/// <param name="pageIndex">Indicates page index.</param>
		/// <param name="filter">Logical expression to be used for filtering.</param>
		public Criteria(int pageSize, int pageIndex, LogicalExpression filter)
		{
			this._pageSize = pageSize;
			this._pageIndex = pageIndex;
			this._filter = filter;
			// -1 means no query has yet reported a total.
			this._totalResults = -1;
		}

		internal void Save(ArchiveX ax)
		{
			if (ax == null)
				throw new ArgumentNullException("ax");

            // The field order here is the wire format and must match Load exactly: page size,
            // index, total, a filter flag with the filter, then a sorter flag with count and
            // property/direction pairs.
            ax.AddInt32(this._pageSize);
            ax.AddInt32(this._pageIndex);
            ax.AddInt32(this._totalResults);
            if (this._filter != null)
			{
				// Save filter
				ax.AddBool(true);
				this._filter.Save(ax);
			}
			else
			{
				// No filter
                ax.AddBool(false);
			}

			// Save sorters
			if (this._sorters != null && this._sorters.Count > 0)
			{
				ax.AddBool(true);
                ax.AddInt32(this._sorters.Count);
				foreach (Sorter sorter in this._sorters)
				{
                    ax.AddInt32((int)sorter.Property);
                    ax.AddInt32((int)sorter.Direction);
				}
			}
			else
			{
                ax.AddBool(false);
			}
		}

		internal void Load(ArchiveX ax)
		{
			if (ax == null)
				throw new ArgumentNullException("ax");

			this._pageSize = ax.GetInt32();
			this._pageIndex = ax.GetInt32();
			this._totalResults = ax.GetInt32();
			// Loading a filter throws InvalidCastException if the root expression is not a
			// LogicalExpression.
			if (ax.GetBool())
			{
				// Load filter
				this._filter = (LogicalExpression)Expression.Create(ax);
			}
			else
			{
				// No filter
				this._filter = null;
			}
			if (ax.GetBool())
			{
				// Load sorters
				int c = ax.GetInt32();
				this._sorters = new SorterCollection();
				// The count is read from the archive, so a negative value gives an empty
				// collection.
				while (c-- > 0)
				{
					Sorter sorter = new Sorter();
					sorter.Property = (SortProperty)ax.GetInt32();
					sorter.Direction = (SortDirection)ax.GetInt32();
					this._sorters.Add(sorter);
				}
			}
			else
			{
				// No sorters
				this._sorters = null;
			}
		}

		/// <summary>
		/// Indicates how many items are there on the page.
		/// </summary>
		public int PageSize
		{
			get { return this._pageSize; }
			set { this._pageSize = value; }
		}

		/// <summary>
		/// Indicates page index.
		/// </summary>
		public int PageIndex
		{
			get { return this._pageIndex; }
			set { this._pageIndex = value; }
		}

		/// <summary>
		/// Logical expression to be used for filtering.
		/// </summary>
		public LogicalExpression Filter
		{
			get { return this._filter; }
			set { this._filter = value; }
		}

		/// <summary>
		/// Collection of sorters.
		/// </summary>
		public SorterCollection Sorters
		{
			get
			{
				// Created lazily so that callers can add sorters without a null check.
				if (this._sorters == null)
					this._sorters = new SorterCollection();
				return this._sorters;
			}
		}

		/// <summary>
		/// Gets total results after executing a query.
		/// </summary>
		public int TotalResults
		{
			get { return this._totalResults; }
			internal set { this._totalResults = value; }
		}
	}
}
