/*
 * Enumerations for right-click menu choices, kinds of objects saved for later use, and server
 * wizard icon sizes.
 */
namespace Sourcecode.WebDesigner.Designer
{
    public enum RightClickMenuResults
    {
        None = 0,
        Copy,
        Cut,
        Delete,
        Paste,
        Move,
        SaveTemplate,
        Edit
    };

    public enum SaveObjectsForLaterUseTypes
    {
        Expression = 0,
        InlineFunction
    }

    public enum ServerWizardIconSizes
    {
        s16 = 0,
        s32,
        s40,
        s48,
    }
}
