/*
 * Adds access to a control container on top of the layout kind.
 */
#region Using Directives


#endregion

namespace SourceCode.Forms.Runtime
{
    internal interface ILayoutInternal : ILayout
    {
        IControlContainer Container { get; }
    }
}
