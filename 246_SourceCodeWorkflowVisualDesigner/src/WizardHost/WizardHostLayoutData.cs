namespace SourceCode.Workflow.VisualDesigners.WizardHost
{
    using System.Windows.Media;

    /// <summary>
    /// Root of the wizard host's style settings. It owns one layout object per area plus the shared
    /// colours, all fixed at construction and read-only.
    /// </summary>
    class WizardHostLayoutData
    {
        private WizardHostMainAreaLayoutData _mainAreaLayoutData;
        private WizardHostWizardAreaLayoutData _wizardAreaLayoutData;
        private WizardHostPageAreaLayoutData _pageAreaLayoutData;
        private Color _defaultColorStart;
        private Color _defaultColorMiddel;
        private Color _defaultColorEnd;
        private Color _defaultColorForScrollAreas;
        private Color _buttonColor;
        private Color _borderColor;
        private double _roundedCornerRadius;

        public WizardHostLayoutData()
        {
            _roundedCornerRadius = 3;
            // The area objects are created here and never replaced, so their getters never return
            // null.
            _mainAreaLayoutData = new WizardHostMainAreaLayoutData();
            _wizardAreaLayoutData = new WizardHostWizardAreaLayoutData();
            _pageAreaLayoutData = new WizardHostPageAreaLayoutData();
            // The start, middle, end and scroll-area colours are all white, so a gradient through
            // these three stops renders as flat white.
            _defaultColorStart = Color.FromRgb(255, 255, 255);
            _defaultColorMiddel = Color.FromRgb(255, 255, 255);
            _defaultColorEnd = Color.FromRgb(255, 255, 255);
            _defaultColorForScrollAreas = Color.FromRgb(255, 255, 255);
            // The only colour here that is not grey or white: (3, 96, 155), a dark blue.
            _buttonColor = Color.FromRgb(3, 96, 155);
            // This is the same grey as the main area's border stops. The values are separate, so
            // keep them matched by hand.
            _borderColor = Color.FromRgb(179, 179, 179);
        }

        #region Properties

        /// <summary>
        /// Gets the main area layout data.
        /// </summary>
        /// <value>The main area layout data.</value>
        public WizardHostMainAreaLayoutData MainAreaLayoutData
        {
            get { return _mainAreaLayoutData; }
        }

        /// <summary>
        /// Gets the wizard area layout data.
        /// </summary>
        /// <value>The wizard area layout data.</value>
        public WizardHostWizardAreaLayoutData WizardAreaLayoutData
        {
            get { return _wizardAreaLayoutData; }
        }

        /// <summary>
        /// Gets the page area layout data.
        /// </summary>
        /// <value>The page area layout data.</value>
        public WizardHostPageAreaLayoutData PageAreaLayoutData
        {
            get { return _pageAreaLayoutData; }
        }

        /// <summary>
        /// Gets the color of the default color start.
        /// </summary>
        /// <value>The color of the default color start.</value>
        public Color DefaultColorStart
        {
            get { return _defaultColorStart; }
        }

        /// <summary>
        /// Gets the color of the default color middel.
        /// </summary>
        /// <value>The color of the default color middel.</value>
        public Color DefaultColorMiddel
        {
            get { return _defaultColorMiddel; }
        }

        /// <summary>
        /// Gets the color of the default color end.
        /// </summary>
        /// <value>The color of the default color end.</value>
        public Color DefaultColorEnd
        {
            get { return _defaultColorEnd; }
        }

        /// <summary>
        /// Gets the color of the default color for scroll areas.
        /// </summary>
        /// <value>The color of the default color for scroll areas.</value>
        public Color DefaultColorForScrollAreas
        {
            get { return _defaultColorForScrollAreas; }
        }

        /// <summary>
        /// Gets the color of the button.
        /// </summary>
        /// <value>The color of the button.</value>
        public Color ButtonColor
        {
            get { return _buttonColor; }
        }

        /// <summary>
        /// Gets the color of the border.
        /// </summary>
        /// <value>The color of the border.</value>
        public Color BorderColor
        {
            get { return _borderColor; }
        }

        /// <summary>
        /// Gets the rounded corner radius.
        /// </summary>
        /// <value>The rounded corner radius.</value>
        public double RoundedCornerRadius
        {
            get { return _roundedCornerRadius; }
        }

        #endregion Properties

    }
}
