/*
 * Three-way choice for item reference use, with NotSet as the default value.
 */
namespace SourceCode.Workflow.Design.Forms.Enums
{
    /// <summary>
    /// 
    /// </summary>
    public enum ItemReferenceUsage
    {
        NotSet,
        Use,
        DontUse
    }

}
