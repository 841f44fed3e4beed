// Stand-in (see the project file).
namespace Telerik.Web.UI
{
    public class AxisItem
    {
        public AxisItem()
        {
        }

        public AxisItem(string labelText)
        {
            LabelText = labelText;
        }

        public string LabelText { get; set; }
    }
}
