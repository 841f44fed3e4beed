/*
 * Three enums describe a patch path: the array action to take, the patch operation, and the kind
 * of attribute targeted. In the latter two, None is the zero value.
 */
namespace SourceCode.Models.Scim.Enums
{
    public enum ScimPathArrayAction
    {
        SetSingle,
        SetComplex,
        RemoveSingle,
        RemoveComplex,
        MergeComplex
    }

    public enum ScimPathOperation
    {
        None,
        Add,
        Replace,
        Remove
    }

    public enum ScimPathTargetAttributeType
    {
        None,
        SingleValueAttribute,
        ComplexValueAttribute,
        MultiValueAttribute
    }
}
