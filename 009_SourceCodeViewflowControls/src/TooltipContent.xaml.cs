/*
 * Tooltip body that shows the given text in txbXml, indented by XDocument when it parses as XML,
 * and shows it unchanged when parsing fails.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Xml.Linq;

namespace SourceCode.Viewflow.Controls 
{
    public partial class TooltipContent : UserControl
    {
        public TooltipContent()
        {
            InitializeComponent();
        }

        public void SetText(string text)
        {
            try
            {
                txbXml.Text = XDocument.Parse(text).ToString();
            }
            catch
            {
                txbXml.Text = text;
            }

        }
    }
}
