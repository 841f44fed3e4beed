// Stand-in (see the project file): how the grid's pager pages.
namespace Telerik.Web.UI
{
    public enum GridPagerMode
    {
        NextPrev,
        NumericPages,
        NextPrevAndNumeric,
        Advanced,
        NextPrevNumericAndAdvanced,
        Slider
    }
}
