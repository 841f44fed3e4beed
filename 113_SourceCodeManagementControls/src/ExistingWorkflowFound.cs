/*
 * Windows Forms wizard page that hosts two WPF controls through ElementHosts and implements IPage
 * with fixed answers: every validation, Cancel and Finish returns true, IsDirty is false and
 * Description is a constant that ignores assignment. The constructor builds the layout, hands this
 * page to the embedded learn-more control as its parent and sets HelpID to 10, so a click on that
 * link asks this page for help. Activate sets the page title.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;

namespace SourceCode.Management.Controls
{
    [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "CompID", Justification = "Reviewed.")]
    [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1126:PrefixCallsCorrectly", Justification = "This does not apply anymore in C#4.")]
    public partial class ExistingWorkflowFound : UserControl, IPage
    {
        private IServiceProvider _provider;

        public ExistingWorkflowFound()
        {
            InitializeComponent();
            this.learnMoreControl1.SetParent(this);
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
			this.Text = Resources.ExistingWorkflowFoundPageTitle;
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

        /// <summary>
        /// Forwards to the provider stored by SetProvider, so SetProvider must run before any
        /// lookup, including the learn-more link's help request; until then _provider is null and
        /// the call throws.
        /// </summary>
        object IServiceProvider.GetService(Type serviceType)
        {
            return _provider.GetService(serviceType);
        }
    }
}
