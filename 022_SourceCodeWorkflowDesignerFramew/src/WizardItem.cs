using SourceCode.Framework;

namespace SourceCode.Workflow.DesignerFramework
{
    /// <summary>
    /// Pairs a property wizard with the args it was initialized with. Disposing only drops both
    /// references; it does not dispose the wizard.
    /// </summary>
    internal class WizardItem : System.IDisposable
    {
        private IPropertyWizard _wizard;
        private WizardInitializeArgs _args;
        private bool _isDisposed = false;

        #region Construction
        public WizardItem()
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="WizardItem"/> class.
        /// </summary>
        /// <param name="wizard">The wizard.</param>
        /// <param name="args">The args.</param>
        public WizardItem(IPropertyWizard wizard, WizardInitializeArgs args)
        {
            Wizard = wizard;
            Args = args;
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="WizardItem"/> class.
        /// </summary>
        ~WizardItem()
        {
            // Runs only if Dispose was never called, because Dispose suppresses finalization.
            Dispose(false);
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the wizard.
        /// </summary>
        /// <value>The wizard.</value>
        public IPropertyWizard Wizard
        {
            get { return _wizard; }
            set { _wizard = value; }
        }

        /// <summary>
        /// Gets or sets the args.
        /// </summary>
        /// <value>The args.</value>
        public WizardInitializeArgs Args
        {
            get { return _args; }
            set { _args = value; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is disposed.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is disposed; otherwise, <c>false</c>.
        /// </value>
        public bool IsDisposed { get { return _isDisposed; } }

        #endregion

        #region Public Methods
        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Guards against repeat calls; the flag is set only here, so after finalization
            // IsDisposed stays false.
            if (_isDisposed == true)
                return;

            // Take yourself off the Finalization queue 
            // to prevent finalization code for this object
            // from executing a second time.
            Dispose(true);
            System.GC.SuppressFinalize(this);
            _isDisposed = true;
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Both paths only clear references, so the disposing flag makes no difference.
        /// </summary>
        private void Dispose(bool disposing)
        {
            _wizard = null;
            _args = null;
        }

        #endregion

    }
}
