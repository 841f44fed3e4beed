/*
 * Shows XML in the txbXml block, re-serialized by XDocument so that it appears indented.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Xml.Linq;

namespace SourceCode.Viewflow.Controls
{
    public partial class XmlPreviewForm : UserControl
    {
        #region Constructor

        public XmlPreviewForm()
        {
            InitializeComponent();
        }

        #endregion

        /// <summary>
        /// Returns true only when the input parses. On any failure, null included, the box shows
        /// the InvalidXML resource text instead and the method returns false.
        /// </summary>
        public bool SetXml(string xml)
        {
            bool isValidXml = false;                    
            try
            {
                txbXml.Text = XDocument.Parse(xml).ToString();
                isValidXml = true;
            }
            catch
            {
                txbXml.Text = SourceCode.Viewflow.Controls.Resources.Resource.InvalidXML;
            }

            return isValidXml;
        }
    }
}
