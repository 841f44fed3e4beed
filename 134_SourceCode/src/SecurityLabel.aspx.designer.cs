// The controls of the page's markup (site/) that the code-behind uses.
public partial class SecurityLabel_SecurityLabel
{
    protected global::Management_Controls_TopButtonBar TopButtonBar1;
}
