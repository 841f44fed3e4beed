using System;
using System.Collections.ObjectModel;
using SourceCode.Serialization;
using SourceCode.Forms.Runtime.Filters.Properties;


namespace SourceCode.Forms.Runtime.Filters
{
	/// <summary>
	/// Paging, the filter tree, sorting and grouping that decide which records are shown. Save and
	/// Load must keep exactly the same field order, because the archive holds no names or tags.
	/// </summary>
	public class Criteria
	{
		private int _pageSize;
		private int _pageIndex;
		private LogicalExpression _filter;
		private SorterCollection _sorters;
		private GrouperCollection _groupers;
		/// <summary>
		/// -1 means no total is known yet. The constructor sets it, and it is saved and loaded with
		/// the other fields.
		/// </summary>
		private int _totalResults;

		/// <summary>
		/// Default constructor.
		/// Initializes PageSize property to a default value of 15.
		/// </summary>
		public Criteria()
			: this(15, 0, null)
		{
		}

		/// <summary>
		/// Parameterized constructor.
		/// </summary>
		/// <param name="pageSize">Size of the page.</param>
		/// <param name="pageIndex">Index of the page.</param>
		/// <param name="filter">The filter.</param>
		public Criteria(int pageSize, int pageIndex, LogicalExpression filter)
		{
			this._pageSize = pageSize;
			this._pageIndex = pageIndex;
			this._filter = filter;
			// Start with no known total, so callers can tell "not counted yet" apart from a real
			// count of zero.
			this._totalResults = -1;
		}

		/// <summary>
		///  Save object contents to archive.
		/// </summary>
		/// <param name="ax">The archive to save to.</param>
		internal void Save(ArchiveX ax)
		{
			ThrowHelper.CheckNull(nameof(ax), ax);

			// The order is page size, page index, total, then filter, sorters and groupers. Load
			// reads the same order, so any change must be made in both methods.
			ax.AddInt32(this._pageSize);
			ax.AddInt32(this._pageIndex);
			ax.AddInt32(this._totalResults);

			// A bool flag comes before each optional part. On loading, a false flag leaves that
			// part null instead of reading more data.
			if (this._filter != null)
			{
				ax.AddBool(true);
				this._filter.Save(ax);
			}
			else
			{
				ax.AddBool(false);
			}

			// An empty sorter list is written the same way as a null one. After a round trip it
			// comes back as null, and the Sorters getter recreates it empty.
			if (this._sorters != null && this._sorters.Count > 0)
			{
				ax.AddBool(true);
				ax.AddInt32(this._sorters.Count);
				foreach (Sorter sorter in this._sorters)
				{
					// Each enum is stored as its int value. Renumbering SortProperty or
					// SortDirection would change what older archives mean when loaded.
					ax.AddInt32((int)sorter.Property);
					ax.AddInt32((int)sorter.Direction);
				}
			}
			else
			{
				ax.AddBool(false);
			}

			// Each grouper stores only its property, with no direction, unlike sorters.
			if (this._groupers != null && this._groupers.Count > 0)
			{
				ax.AddBool(true);
				ax.AddInt32(this._groupers.Count);
				foreach (Grouper grouper in this._groupers)
				{
					ax.AddInt32((int)grouper.Property);
				}
			}
			else
			{
				ax.AddBool(false);
			}
		}

		/// <summary>
		/// Load object contents from an archive.
		/// </summary>
		/// <param name="ax">The archive to load from.</param>
		internal void Load(ArchiveX ax)
		{
			ThrowHelper.CheckNull(nameof(ax), ax);

			this._pageSize = ax.GetInt32();
			this._pageIndex = ax.GetInt32();
			this._totalResults = ax.GetInt32();

			// The saved filter must have been written as a LogicalExpression, or this cast throws
			// InvalidCastException.
			if (ax.GetBool())
			{
				this._filter = (LogicalExpression)Expression.Create(ax);
			}
			else
			{
				this._filter = null;
			}

			if (ax.GetBool())
			{
				int count = ax.GetInt32();
				this._sorters = new SorterCollection();
				// The count is read from the archive. A zero or negative count produces an empty
				// collection.
				while (count-- > 0)
				{
					Sorter sorter = new Sorter();
					sorter.Property = (SortProperty)ax.GetInt32();
					sorter.Direction = (SortDirection)ax.GetInt32();
					this._sorters.Add(sorter);
				}
			}
			else
			{
				this._sorters = null;
			}

			if (ax.GetBool())
			{
				int count = ax.GetInt32();
				this._groupers = new GrouperCollection();
				while (count-- > 0)
				{
					Grouper grouper = new Grouper();
					grouper.Property = (GroupProperty)ax.GetInt32();
					this._groupers.Add(grouper);
				}
			}
			else
			{
				this._groupers = null;
			}
		}

		/// <summary>
		/// Gets or sets the page size.
		/// </summary>
		/// <value>The page size.</value>
		public int PageSize
		{
			get { return this._pageSize; }
			set { this._pageSize = value; }
		}

		/// <summary>
		/// Gets or sets the index of the page.
		/// </summary>
		/// <value>The index of the page.</value>
		public int PageIndex
		{
			get { return this._pageIndex; }
			set { this._pageIndex = value; }
		}

		/// <summary>
		/// Gets or sets the filter.
		/// </summary>
		/// <value>The filter.</value>
		public LogicalExpression Filter
		{
			get { return this._filter; }
			set { this._filter = value; }
		}

		/// <summary>
		/// Gets the sorters.
		/// </summary>
		/// <value>The sorters.</value>
		public SorterCollection Sorters
		{
			// Created on first use, so callers never get null. Load may still set the field to
			// null when the archive holds no sorters.
			get
			{
				if (this._sorters == null)
				{
					this._sorters = new SorterCollection();
				}

				return this._sorters;
			}
		}

		/// <summary>
		/// Gets the groupers.
		/// </summary>
		/// <value>The groupers.</value>
		public GrouperCollection Groupers
		{
			get
			{
				if (this._groupers == null)
				{
					this._groupers = new GrouperCollection();
				}

				return this._groupers;
			}
		}

		/// <summary>
		/// Gets or sets the number of total criteria results.
		/// </summary>
		/// <value>The total search results.</value>
		public int TotalResults
		{
			get { return this._totalResults; }
			// Only code inside this assembly sets the total, for example when results are counted
			// or loaded.
			internal set { this._totalResults = value; }
		}
	}

	/// <summary>
	/// One sort key. The direction defaults to Ascending only when the single-argument constructor
	/// is used.
	/// </summary>
	public sealed class Sorter
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Sorter"/> class.
		/// </summary>
		public Sorter()
		{
		}

		public Sorter(SortProperty property)
			: this(property, SortDirection.Ascending)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Sorter"/> class.
		/// </summary>
		/// <param name="property">The property.</param>
		/// <param name="direction">The direction.</param>
		public Sorter(SortProperty property, SortDirection direction)
		{
			this.Direction = direction;
			this.Property = property;
		}

		/// <summary>
		/// Gets or sets the direction.
		/// </summary>
		/// <value>The direction.</value>
		public SortDirection Direction { get; set; }

		/// <summary>
		/// Gets or sets the property.
		/// </summary>
		/// <value>The property.</value>
		public SortProperty Property { get; set; }
	}

	public sealed class SorterCollection : Collection<Sorter>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="SorterCollection"/> class.
		/// </summary>
		public SorterCollection()
		{
		}
	}

	/// <summary>
	/// One grouping key. The archive stores only its GroupProperty.
	/// </summary>
	public sealed class Grouper
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Grouper"/> class.
		/// </summary>
		public Grouper()
		{
		}

		public Grouper(GroupProperty property)
		{
			this.Property = property;
		}

		/// <summary>
		/// Gets or sets the property.
		/// </summary>
		/// <value>The property.</value>
		public GroupProperty Property { get; set; }
	}

	public sealed class GrouperCollection : Collection<Grouper>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="GrouperCollection"/> class.
		/// </summary>
		public GrouperCollection()
		{
		}
	}
}
