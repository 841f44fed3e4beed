namespace SourceCode.Client
{
  using System;
  using System.Collections.Generic;
  using System.Linq;

  /// <summary>
  /// A repository is a collection of repository sets.
  /// </summary>
  public interface IRepository :
    IServiceProvider,
    IDisposable
  {
    /// <summary>
    /// Return the repository set of the specified type.
    /// </summary>
    /// <typeparam name="TItem">The type to return a set for.</typeparam>
    /// <returns>A repository set of type <typeparamref name="TItem"/>.</returns>
    IRepositorySet<TItem> GetSet<TItem>();

    /// <summary>
    /// Propagates all changes from the managed sets to this repository.
    /// </summary>
    void SaveChanges();
  }

  /// <summary>
  /// A repository set is a collection of object of a specific type.
  /// </summary>
  /// <typeparam name="TItem">This type of objects that are contained in the repository set.</typeparam>
  public interface IRepositorySet<TItem> :
    IOrderedQueryable<TItem>
  {
    /// <summary>
    /// Gets the changes made to this repository set.
    /// </summary>
    /// <value>An enumerable list of changes.</value>
    IEnumerable<IRepositoryChange<TItem>> Changes { get; }

    /// <summary>
    /// Gets the local items of the repository set.
    /// </summary>
    /// <value>An enumerable list of items.</value>
    IEnumerable<TItem> LocalItems { get; }

    /// <summary>
    /// Propagates any changes made to the specified item to the underlying collection.
    /// </summary>
    /// <param name="item">A item that has previously been retrieved from this set.</param>
    void Refresh(TItem item);
  }
}
