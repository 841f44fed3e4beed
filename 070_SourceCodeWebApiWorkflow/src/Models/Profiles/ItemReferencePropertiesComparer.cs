/*
 * Compares item reference properties by property name; a null item, property or name counts as a
 * null name, so such values are equal and share the comparer's own hash code.
 */
namespace SourceCode.Web.Api.Workflow.Models.Profiles
{
  using System.Collections.Generic;

  public class ItemReferencePropertiesComparer : IEqualityComparer<ItemReferenceItemProperties>
  {
    #region Implementation of IEqualityComparer<in ItemReferenceItemProperties>

    /// <inheritdoc />
    public bool Equals(ItemReferenceItemProperties a, ItemReferenceItemProperties b) => a?.Property?.Name == b?.Property?.Name;

    /// <inheritdoc />
    public int GetHashCode(ItemReferenceItemProperties i) => i?.Property?.Name?.GetHashCode() ?? base.GetHashCode();

    #endregion
  }
}
