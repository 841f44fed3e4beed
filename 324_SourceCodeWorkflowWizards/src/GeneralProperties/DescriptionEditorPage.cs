/*
 * Wizard page holding a rich-text box for a description, exposed as plain text through the
 * Description property; localized resources are applied on construction and the box takes focus
 * once the page loads.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Documents;
using SourceCode.Framework;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Localization;

namespace SourceCode.Workflow.Wizards.GeneralProperties
{
	/// <summary>
	/// Interaction logic for DescriptionEditorPage.xaml
	/// </summary>
	public partial class DescriptionEditorPage : WizardPage
	{

		#region Constructors

		public DescriptionEditorPage()
		{
			InitializeComponent();
			InitializeResources();
		}

		#endregion Constructors

		#region Properties

		/// <summary>
		/// Reading converts the whole document to plain text, dropping any formatting; writing
		/// replaces the whole document content with the given string.
		/// </summary>
		public string Description
		{
			get
			{
				var textRange = new TextRange(txtDescription.Document.ContentStart, txtDescription.Document.ContentEnd);
				var memoryStream = new MemoryStream();
				textRange.Save(memoryStream, DataFormats.Text);
				// The bytes are decoded as UTF-8, matching the encoding used by the plain-text save.
				return Encoding.UTF8.GetString(memoryStream.ToArray());
			}
			set
			{
				var textRange = new TextRange(txtDescription.Document.ContentStart, txtDescription.Document.ContentEnd) { Text = value };
			}
		}

		#endregion Properties

		#region Helper Method Members

		private void InitializeResources()
		{
            // A resource loading failure is reported in an error dialog over the host window
            // rather than thrown from the constructor.
            try
            {
                using(var resMan = new ResManager("SourceCode.Workflow.Wizards.GeneralProperties.Resources.Resource"))
                {
                    resMan.InitializeResources(this);
                }
            }
            catch(Exception ex)
            {
                ModalWindow.ShowMessage(Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, Wizards.Resources.MessageBoxTitle_General, ex.Message.ToString(), ModalWindowButtonTypes.OK);
            }
		}

		#endregion Helper Method Members

		private void Page_Loaded(object sender, RoutedEventArgs e)
		{
			// Focus is set on load so typing goes straight into the description box.
			txtDescription.Focus();
		}


	}
}
