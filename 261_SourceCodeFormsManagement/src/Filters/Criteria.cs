/*
 * Holds the paging, filtering, sorting and grouping settings of a query, and writes them to or
 * reads them from an ArchiveX stream. Save and Load must visit the fields in exactly the same
 * order: three integers, then a presence flag before each of the filter, the sorters and the
 * groupers. Sorter and Grouper carry enum values that travel as plain integers. The Sorters and
 * Groupers getters create empty collections on demand, so callers never get null. TotalResults
 * starts at -1 and can be set only inside the assembly or by Load.
 */
using System;
using System.Collections.ObjectModel;
using SourceCode.Serialization;

namespace SourceCode.Forms.Management.Filters
{
    public class Criteria
  {
    private int _pageSize;
    private int _pageIndex;
    private LogicalExpression _filter;
    private SorterCollection _sorters;
    private GrouperCollection _groupers;
    private int _totalResults;

    /// <summary>
    /// Defaults to pages of 15 items, starting at page index 0, with no filter.
    /// </summary>
    public Criteria()
      : this(15, 0, null) { }

    /// <summary>
    /// A filter alone, without paging (a page size of 0 returns every match).
    /// </summary>
    public Criteria(CriteriaConversion conversion, CriteriaComparison comparison, LogicalExpression filter)
      : this(0, 0, filter) { }

    public Criteria(Speed speed, Status status, LogicalExpression filter)
      : this(0, 0, filter) { }

    public Criteria(int pageSize, int pageIndex, LogicalExpression filter)
    {
      _pageSize = pageSize;
      _pageIndex = pageIndex;
      _filter = filter;
      // TotalResults reads -1 until Load or code inside the assembly assigns a value.
      _totalResults = -1;
    }

    internal void Save(ArchiveX ax)
    {
      ThrowHelper.CheckNull<ArchiveX>("ax", ax);

      ax.AddInt32(_pageSize);
      ax.AddInt32(_pageIndex);
      ax.AddInt32(_totalResults);
      
      // A leading bool tells Load whether filter data follows it.
      if (_filter != null)
      {
        ax.AddBool(true);
        _filter.Save(ax);
      }
      else
      {
        ax.AddBool(false);
      }

      // An empty sorter collection is written the same way as a missing one, so after Load it
      // comes back as null; the Sorters getter then creates a fresh empty collection. Example: two
      // sorters write true, 2, then a property and a direction for each, six values in all.
      if (_sorters != null && _sorters.Count > 0)
      {
        ax.AddBool(true);
        ax.AddInt32(_sorters.Count);
        
        foreach (var sorter in _sorters)
        {
          ax.AddInt32((int)sorter.Property);
          ax.AddInt32((int)sorter.Direction);
        }
      }
      else
      {
        ax.AddBool(false);
      }

      if (_groupers != null && _groupers.Count > 0)
      {
        ax.AddBool(true);
        ax.AddInt32(_groupers.Count);

        foreach (var grouper in _groupers)
        {
          ax.AddInt32((int)grouper.Property);
        }
      }
      else
      {
        ax.AddBool(false);
      }
    }

    internal void Load(ArchiveX ax)
    {
      ThrowHelper.CheckNull<ArchiveX>("ax", ax);

      _pageSize = ax.GetInt32();
      _pageIndex = ax.GetInt32();
      _totalResults = ax.GetInt32();

      if (ax.GetBool())
      {
        // Expression.Create reads the leading type tag and builds the matching expression. The
        // cast throws InvalidCastException if the stored expression is not a LogicalExpression.
        _filter = (LogicalExpression)Expression.Create(ax);
      }
      else
      {
        _filter = null;
      }

      if (ax.GetBool())
      {
        var sorterCount = ax.GetInt32();
        _sorters = new SorterCollection();

        while (sorterCount-- > 0)
        {
          var sorter = new Sorter();
          // The integers are cast back without a range check, so a value outside the enum still
          // loads, as an undefined member.
          sorter.Property = (SortProperty)ax.GetInt32();
          sorter.Direction = (SortDirection)ax.GetInt32();

          _sorters.Add(sorter);
        }
      }
      else
      {
        _sorters = null;
      }

      if (ax.GetBool())
      {
        var grouperCount = ax.GetInt32();
        _groupers = new GrouperCollection();

        while (grouperCount-- > 0)
        {
          var grouper = new Grouper();
          grouper.Property = (GroupProperty)ax.GetInt32();

          _groupers.Add(grouper);
        }
      }
      else
      {
        _groupers = null;
      }
    }

    public int PageSize { get { return _pageSize; } set { _pageSize = value; } }
    public int PageIndex { get { return _pageIndex; } set { _pageIndex = value; } }
    public LogicalExpression Filter { get { return _filter; } set { _filter = value; } }

    /// <summary>
    /// Created on first read, so both a loaded null and a new Criteria still yield a collection
    /// that callers can add to.
    /// </summary>
    public SorterCollection Sorters
    {
      get
      {
        if (_sorters == null)
        {
          _sorters = new SorterCollection();
        }

        return _sorters;
      }
    }

    public GrouperCollection Groupers
    {
      get
      {
        if (_groupers == null)
        {
          _groupers = new GrouperCollection();
        }

        return _groupers;
      }
    }

    public int TotalResults { get { return _totalResults; } internal set { _totalResults = value; } }
  }

    public sealed class Sorter
  {
    public Sorter() { }
    /// <summary>
    /// Uses ascending order when no direction is given.
    /// </summary>
    public Sorter(SortProperty property)
      : this(property, SortDirection.Ascending) { }

    public Sorter(SortProperty property, SortDirection direction)
    {
      this.Direction = direction;
      this.Property = property;
    }

    public SortDirection Direction { get; set; }

    public SortProperty Property { get; set; }
  }

  public sealed class SorterCollection : Collection<Sorter>
  {
  }

    public sealed class Grouper
  {
    public Grouper() { }

    public Grouper(GroupProperty property)
    {
      this.Property = property;
    }

    public GroupProperty Property { get; set; }
  }

  public sealed class GrouperCollection : Collection<Grouper>
  {
  }
}
