// The controls of the user control's markup (site/) that the code-behind uses.
public partial class PageDesigner_menuTree
{
    protected global::PageDesigner_CategoryTree CategoryTree1;
}
