/*
 * Windows Forms page that hosts a learn-more link above a list comparison panel, both of them WPF
 * controls inside ElementHosts. It implements IPage with fixed results: validations, Cancel and
 * Finish return true and IsDirty is false. The owner passes the chosen list in through
 * SelectedTarget, and Activate later builds the title from the panel's source list. Service
 * lookups, including the link's help request, go to the provider from SetProvider.
 */
using System;
using System.ComponentModel;
using System.Windows;
using SourceCode.Management.Controls.Framework;

namespace SourceCode.Management.Controls
{
    [UIResizeOverride(setInitialSize: false, setMinimumSize: true)]
    public partial class ListCompareMoreInfo : System.Windows.Forms.UserControl, IPage
    {
        private IServiceProvider _provider;

        public ListCompareMoreInfo()
        {
            this.InitializeComponent();
			// set the parent and we need the page,so this is needed
            this.learnMoreControl.SetParent(this);

            this.HelpID = 10;
        }

        public string Description
        {
            get
            {
                return "DDD";
            }
            set
            {
            }
        }

        /// <summary>
        /// Write-only. The value passes through the inner control to its view model, so that
        /// control's DataContext must already hold the view model.
        /// </summary>
        public SelectSharePointListTreeItem SelectedTarget
        {
            set
            {
                this.listCompareMoreInfoControl.SelectedTarget = value;
            }
        }

        public int HelpID { get; set; }

        public bool IsDirty
        {
            get
            {
                return false;
            }
        }

        public bool SetMinimumSizeToInitialSize { get; set; }

        public void Activate()
        {
            // Reads Source from the panel's view model, and its DisplayName fills the format item
            // in the title resource; the link is then given its text and an 18-point heading.
            this.Text = string.Format(Resources.ListCompareMoreInfoTitle, listCompareMoreInfoControl.Source.DisplayName);
            learnMoreControl.Description = Resources.ListCompareMoreInfoLearnMoreDescription;
            learnMoreControl.HeadingSize = 18;
        }

        public bool Cancel()
        {
            return true;
        }

        public void Deactivate()
        {
        }

        public bool Finish()
        {
            return true;
        }

        public void SetProvider(IServiceProvider parentProvider)
        {
            this._provider = parentProvider;
        }

        public bool ValidateAccept()
        {
            return true;
        }

        public bool ValidateCancel()
        {
            return true;
        }

        public bool ValidateClose()
        {
            return true;
        }

        object IServiceProvider.GetService(Type serviceType)
        {
            return this._provider.GetService(serviceType);
        }
    }
}
