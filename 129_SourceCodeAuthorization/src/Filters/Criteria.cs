namespace SourceCode.Authorization.Filters
{
    /// <summary>
    /// Criteria
    /// </summary>
    public class Criteria
    {
        private int _pageSize;
        private int _pageIndex;
        private LogicalExpression _filter;
        private SorterCollection _sorters;
        private int _totalResults;

        /// <summary>
        /// Initializes a new instance of the <see cref="Criteria" /> class.
        /// </summary>
        /// <remarks>Default values: PageSize = 25, PageIndex = 0, Filter = null.</remarks>
        public Criteria()
        {
            // Page index keeps its default of 0, and -1 marks the total as not yet calculated.
            _pageSize = 25;
            _totalResults = -1;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Criteria" /> class.
        /// </summary>
        /// <param name="pageSize">Size of the page.</param>
        /// <param name="pageIndex">Index of the page.</param>
        /// <param name="filter">The filter.</param>
        public Criteria(int pageSize, int pageIndex, LogicalExpression filter)
        {
            _pageSize = pageSize;
            _pageIndex = pageIndex;
            _filter = filter;
            _totalResults = -1;
        }

        /// <summary>
        /// Writes page size, page index, a total-results slot, a filter flag with the filter, then
        /// a sorter flag with a count and pairs. Load reads the same order, so the two must change
        /// together.
        /// </summary>
        internal void Save(SourceCode.Serialization.ArchiveX ax)
        {
            if (ax == null)
                throw new System.ArgumentNullException("ax");

            ax.AddInt32(_pageSize);
            ax.AddInt32(_pageIndex);
            // The total slot is always written as -1, so a copy read back through Load reports the
            // total as not calculated.
            ax.AddInt32(-1);
            if (_filter != null)
            {
                ax.AddBool(true);
                _filter.Save(ax);
            }
            else
            {
                ax.AddBool(false);
            }
            // A null and an empty sorter list are written the same way, as a false flag, and both
            // come back from Load as null.
            if (_sorters != null && 0 < _sorters.Count)
            {
                ax.AddBool(true);
                // Each sorter adds two Int32 values after the count. For example, two sorters give
                // true, 2, then four integers.
                ax.AddInt32(_sorters.Count);
                foreach (Sorter sorter in _sorters)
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

        internal void Load(SourceCode.Serialization.ArchiveX ax)
        {
            if (ax == null)
                throw new System.ArgumentNullException("ax");

            _pageSize = ax.GetInt32();
            _pageIndex = ax.GetInt32();
            _totalResults = ax.GetInt32();
            if (ax.GetBool())
            {
                // The stored filter must be a logical expression; any other stored expression kind
                // makes this cast throw InvalidCastException.
                _filter = (LogicalExpression)Expression.Create(ax);
            }
            else
            {
                _filter = null;
            }
            if (ax.GetBool())
            {
                int count = ax.GetInt32();
                _sorters = new SorterCollection();
                // A zero or negative count leaves the collection empty.
                while (0 < count--)
                {
                    Sorter sorter = new Sorter();
                    sorter.Property = (SortProperty)ax.GetInt32();
                    sorter.Direction = (SortDirection)ax.GetInt32();
                    _sorters.Add(sorter);
                }
            }
            else
            {
                _sorters = null;
            }
        }

        /// <summary>
        /// Gets or sets the size of the page.
        /// </summary>
        /// <value>The size of the page.</value>
        public int PageSize
        {
            get { return _pageSize; }
            set { _pageSize = value; }
        }
        /// <summary>
        /// Gets or sets the index of the page.
        /// </summary>
        /// <value>The index of the page.</value>
        public int PageIndex
        {
            get { return _pageIndex; }
            set { _pageIndex = value; }
        }
        /// <summary>
        /// Gets or sets the filter.
        /// </summary>
        /// <value>The filter.</value>
        public LogicalExpression Filter
        {
            get { return _filter; }
            set { _filter = value; }
        }
        /// <summary>
        /// Gets the sorters.
        /// </summary>
        /// <value>The sorters.</value>
        public SorterCollection Sorters
        {
            // Created on first read, so callers and SortBy never see null, even after Load has set
            // it to null.
            get
            {
                if (_sorters == null)
                    _sorters = new SorterCollection();
                return _sorters;
            }
        }
        /// <summary>
        /// Gets the total results.
        /// </summary>
        /// <value>All of the possible results (-1 means the total was not calculated).</value>
        public int TotalResults
        {
            get { return _totalResults; }
            internal set { _totalResults = value; }
        }
        /// <summary>
        /// Sorts the by.
        /// </summary>
        /// <param name="property">The property.</param>
        public void SortBy(SortProperty property)
        {
            SortBy(property, SortDirection.Ascending);
        }
        /// <summary>
        /// Sorts the by.
        /// </summary>
        /// <param name="property">The property.</param>
        /// <param name="direction">The direction.</param>
        public void SortBy(SortProperty property, SortDirection direction)
        {
            // Appends. Calling this twice with the same property adds a second entry rather than
            // replacing the first.
            Sorters.Add(new Sorter(property, direction));
        }
    }
    /// <summary>
    /// Sorter
    /// </summary>
    public sealed class Sorter
    {
        private SortDirection _direction;
        private SortProperty _property;

        /// <summary>
        /// Initializes a new instance of the <see cref="Sorter" /> class.
        /// </summary>
        public Sorter()
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="Sorter" /> class.
        /// </summary>
        /// <param name="property">The property.</param>
        /// <remarks>Default values: Direction = Ascending.</remarks>
        public Sorter(SortProperty property) : this(property, SortDirection.Ascending)
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="Sorter" /> class.
        /// </summary>
        /// <param name="property">The property.</param>
        /// <param name="direction">The direction.</param>
        public Sorter(SortProperty property, SortDirection direction)
        {
            _direction = direction;
            _property = property;
        }
        /// <summary>
        /// Gets or sets the direction.
        /// </summary>
        /// <value>The direction.</value>
        public SortDirection Direction
        {
            get { return _direction; }
            set { _direction = value; }
        }
        /// <summary>
        /// Gets or sets the property.
        /// </summary>
        /// <value>The property.</value>
        public SortProperty Property
        {
            get { return _property; }
            set { _property = value; }
        }
    }
    /// <summary>
    /// SorterCollection
    /// </summary>
    public sealed class SorterCollection : System.Collections.ObjectModel.Collection<Sorter>
    {
    }
}
