/*
 * Treats item references as equal when their names match; all references with a null name hash
 * alike, using the comparer's own hash code.
 */
namespace SourceCode.Web.Api.Workflow.Models.Profiles
{
  using System.Collections.Generic;

  public class ItemReferenceComparer : IEqualityComparer<ItemReference>
  {
    #region Implementation of IEqualityComparer<in ItemReference>

    /// <inheritdoc />
    public bool Equals(ItemReference a, ItemReference b) => a.Name == b.Name;

    /// <inheritdoc />
    public int GetHashCode(ItemReference i) => i.Name?.GetHashCode() ?? base.GetHashCode();

    #endregion
  }
}
