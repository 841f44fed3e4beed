/*
 * Shows a busy message beside an animated loader image in a wizard page. The constructor loads the
 * XAML, puts a GifImage built from the loader bitmap into grdMain, and hooks Loaded. Message is
 * copied into txbMessage at construction and again when the page loads, so a Message set after
 * construction appears once the page loads. ErrorMessage has no setter, and this class never
 * changes it from empty.
 */
using System.Collections.Generic;
using SourceCode.Workflow.WizardFramework;
using System.Windows.Controls;
using System.Windows;
using System.Drawing;
using System.Drawing.Imaging;
using SourceCode.Workflow.WizardFramework.Controls;

namespace SourceCode.Workflow.Wizards.Controls
{
    /// <summary>
    /// Interaction logic for WizardIsBusyDialogPage.xaml
    /// </summary>
    public partial class WizardIsBusyDialogPage : WizardPage
    {
        #region Variables

        private string _errorMessage = "";
        private string _message = "";

        #endregion

        public WizardIsBusyDialogPage()
        {
            InitializeComponent();
            InitializePage();
            pageWizardIsBusy.Loaded += WizardIsBusyDialogPage_Loaded;
        }

        #region Properties

        public string ErrorMessage
        {
            get { return _errorMessage; }
        }

        public string Message
        {
            get { return _message; }
            set { _message = value; }
        }
       
        #endregion

        #region Overrides

        protected override bool OnActivate()
        {
            return base.OnActivate();
        }

        protected override bool OnValidate()
        {
            // Validation always passes because the page takes no input.
            return true;
        }

        protected override bool OnDeactivate()
        {
            return base.OnDeactivate();
        }
        #endregion

        #region Event Handlers

        void WizardIsBusyDialogPage_Loaded(object sender, RoutedEventArgs e)
        {
            txbMessage.Text = Message;
        }
        #endregion

        #region Util Methods

        private void InitializePage()
        {

            // Message is still empty at this point, since callers cannot set it before the
            // constructor runs.
            txbMessage.Text = Message;
            CreateImage(SourceCode.Workflow.Wizards.Resources.LoaderImage);
        }

        private void CreateImage(Bitmap image)
        {
            GifImage gifImage = new GifImage();
            gifImage.Bitmap = image;
            gifImage.Width = 76;
            gifImage.Height = 76;
            gifImage.SnapsToDevicePixels = true;
            // Scans grdMain and removes MediaElement children before the GifImage is added in
            // their place.
            for (int i = 0; i < grdMain.Children.Count; i++)
            {
                if(grdMain.Children[i] is MediaElement)
                {
                    grdMain.Children.Remove(grdMain.Children[i]);
                }
            }
            Grid.SetRow(gifImage, 0);
            Grid.SetColumn(gifImage, 0);
            // The image sits in column 0 across rows 0 to 3, centred horizontally.
            Grid.SetRowSpan(gifImage, 4);
            gifImage.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            grdMain.Children.Add(gifImage);
        }        
        #endregion
        
    }
}
