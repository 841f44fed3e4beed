/*
 * Builds a multi-step wizard as nested div panels: an optional templated header, an optional
 * numbered step tree, a container holding every step, and a bottom button bar.
 * Wizard.CreateChildControls reads its own settings and the Steps collection, composes a CSS class
 * string from them, and stores client options as JSON in a data-options attribute. Each WizardStep
 * does the same for its own content panel. Both RenderControl overrides build the child controls
 * on demand when none exist yet, so rendering works even if the normal child-creation phase has
 * not run. WizardStepsCollection is the typed list that markup fills through the Steps inner
 * property.
 */
using System;
using System.Web;
using System.Collections;
using System.ComponentModel;
using System.Collections.Generic;
using System.Security.Permissions;
using System.Web.Script.Serialization;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace SourceCode.Forms.Web.Controls
{
    [ParseChildren(true), ToolboxData("<{0}:Wizard runat=server></{0}:Wizard>")]
    public class Wizard : WebControl, INamingContainer
    {
        #region Enums

        /// <summary>
        /// FullSize adds a full class to the wizard; Fluid adds nothing.
        /// </summary>
        public enum Behaviors
        {
            Fluid,
            FullSize
        }

        /// <summary>
        /// Tabs gives the step tree bar a steptree-tabs class; any other value, including the
        /// default MetroMap, gives steptree-metro.
        /// </summary>
        public enum WizardStyles
        {
            MetroMap,
            Tabs
        }

        #endregion

        #region Variables

        private Behaviors _behavior = Behaviors.FullSize;
        private bool _stepTreeEnabled = true;
        private bool _hideWizardButtons = false;
        private bool _topWizardButtons = false;
        private bool _showSaveButton = false;
        /// <summary>
        /// Defaults to true, so UniqueID returns the bare ID unless this is turned off.
        /// </summary>
        private bool _overrideUniqueID = true;
        private WizardStepsCollection _steps = new WizardStepsCollection();
        private ITemplate _header = null;
        private Control _headerControl = null;
        private Control _headerContainerControl = null;
        private WizardStyles _wizardStyle;

        #endregion

        #region Properties

        public string HeaderFormat {
            get;
            set;
        }

        public WizardStyles WizardStyle {
            get {
                return _wizardStyle;
            }
            set {
                _wizardStyle = value;
            }
        }

        /// <summary>
        /// The behavior of the wizard... each has its own feel.
        /// </summary>
        [
        Bindable(true),
        Category("Appearance"),
        Localizable(true)
        ]
        public Behaviors Behavior {
            get {
                return _behavior;
            }
            set {
                _behavior = value;
            }
        }

        /// <summary>
        /// Enable/Disable the steps tree option
        /// </summary>
        public bool EnableStepTree {
            get {
                return _stepTreeEnabled;
            }
            set {
                _stepTreeEnabled = value;
            }
        }

        /// <summary>
        /// Hide/Show the wizard navigation buttons
        /// </summary>
        public bool HideWizardButtons {
            get {
                return _hideWizardButtons;
            }
            set {
                _hideWizardButtons = value;
            }
        }

        /// <summary>
        /// Hide/Show the wizard navigation buttons on the top
        /// </summary>
        public bool TopWizardButtons {
            get {
                return _topWizardButtons;
            }
            set {
                _topWizardButtons = value;
            }
        }

        /// <summary>
        /// Show/Hide the wizard Save button
        /// </summary>
        public bool ShowSaveButton {
            get {
                return _showSaveButton;
            }
            set {
                _showSaveButton = value;
            }
        }

        /// <summary>
        /// Override automatic unique identifiers
        /// </summary>
        public bool OverrideUniqueID {
            get {
                return _overrideUniqueID;
            }
            set {
                _overrideUniqueID = value;
            }
        }

        /// <summary>
        /// Gets the control's UniqueID.
        /// </summary>
        public override string UniqueID {
            get {
                if (_overrideUniqueID) {
                    return this.ID;
                }
                else {
                    return base.UniqueID;
                }
            }
        }

        /// <summary>
        /// Gets the control's ClientID.
        /// </summary>
        public override string ClientID {
            get {
                return this.ID;
            }
        }

        /// <summary>
        /// The wizard steps.
        /// </summary>
        [
        MergableProperty(false),
        PersistenceMode(PersistenceMode.InnerProperty)
        ]
        public WizardStepsCollection Steps {
            get {
                return _steps;
            }
            set {
                _steps = value;
            }
        }

        [
        PersistenceMode(PersistenceMode.InnerProperty),
        TemplateContainer(typeof(TemplateControl)),
        TemplateInstance(TemplateInstance.Single)
        ]
        public ITemplate Header {
            get {
                return _header;
            }
            set {
                _header = value;
            }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Rebuilds the whole child tree from scratch. Clearing first and resetting CssClass to
        /// "wizard" means a repeated call replaces earlier output instead of duplicating it. Class
        /// suffixes are then appended in a fixed order. For example, FullSize with a header, step
        /// tree, top buttons and bottom buttons yields "wizard full with-header with-steptree
        /// with-top-buttons with-buttons".
        /// </summary>
        protected override void CreateChildControls()
        {
            this.Controls.Clear();

            if (this.ID == null) {
                // A GUID-based ID is needed because every generated button ID is built by
                // appending a suffix such as -next-button to this ID.
                this.ID = "wizard-" + Guid.NewGuid().ToString();
            }

            CssClass = "wizard";
            CssClass += Behavior == Behaviors.FullSize ? " full" : "";
            
            // set options
            Dictionary<string, object> _argsDict = new Dictionary<string, object>();

            if (this.HeaderFormat != null) {
                _argsDict["headerformat"] = this.HeaderFormat;
            } else {
                _argsDict["headerformat"] = "";
            }

            // With the defaults, the serialized options look like
            // {"headerformat":"","topbuttons":false,"hidebuttons":false,"steptree":true}. A null
            // HeaderFormat is serialized as an empty string.
            _argsDict["topbuttons"] = this.TopWizardButtons;
            _argsDict["hidebuttons"] = this.HideWizardButtons;
            _argsDict["steptree"] = this.EnableStepTree;

            JavaScriptSerializer serializer = new JavaScriptSerializer();
            this.Attributes.Add("data-options", serializer.Serialize(_argsDict));

            if (this.Visible == false) {
                // Adds an inline display:none style when Visible is false.
                this.Style.Add("display", "none");
            }

            // header
            if (Header == null) {
                this.CssClass += " without-header";
            } else {
                this.CssClass += " with-header";
                // The header is three side-by-side panels (l, c, r). The template content sits
                // inside the centre panel, under wizard-header-wrapper and then wrapper, which the
                // indexed Controls[1].Controls[0] chain reaches.
                _headerControl = new Panel() { CssClass = "wizard-header" };
                _headerControl.Controls.Add(new Panel() { CssClass = "wizard-header-l" });
                _headerControl.Controls.Add(new Panel() { CssClass = "wizard-header-c" });
                _headerControl.Controls.Add(new Panel() { CssClass = "wizard-header-r" });

                _headerControl.Controls[1].Controls.Add(new Panel() { CssClass = "wizard-header-wrapper" });
                _headerControl.Controls[1].Controls[0].Controls.Add(new Panel() { CssClass = "wrapper" });

                _headerContainerControl = new Control();
                if (Header != null) {
                    Header.InstantiateIn(_headerContainerControl);
                }

                _headerControl.Controls[1].Controls[0].Controls[0].Controls.Add(_headerContainerControl);
                this.Controls.Add(_headerControl);
            }

            // Top buttons are built only inside this branch. With EnableStepTree off,
            // TopWizardButtons still appears in data-options but produces no top button markup.
            if (EnableStepTree) {
                this.CssClass += " with-steptree";

                string _steptreeBarCssClass = "wizard-steptree-bar";
                _steptreeBarCssClass += WizardStyle == WizardStyles.Tabs ? " steptree-tabs" : " steptree-metro";

                Panel _wizardstepTree = new Panel() { CssClass = _steptreeBarCssClass };
                Panel _clearfix = new Panel() { CssClass = "wizard-steptree" };

                _clearfix.Controls.Add(new Panel() { CssClass = "wizard-steptree-l" });
                _clearfix.Controls.Add(new Panel() { CssClass = "wizard-steptree-c" });
                _clearfix.Controls.Add(new Panel() { CssClass = "wizard-steptree-r" });

                _clearfix.Controls[1].Controls.Add(new Panel() { CssClass = "wizard-steptree-wrapper" });
                _clearfix.Controls[1].Controls[0].Controls.Add(new Panel() { CssClass = "wrapper" });

                HtmlGenericControl _mainSteptreeConnector = new HtmlGenericControl("ul");
                _mainSteptreeConnector.Attributes.Add("class", "steptree");

                // Numbers shown in the step tree count only steps that are not Hidden. For
                // example, steps A, B (Hidden) and C get numbers 1, 2 and 2, and B's item is
                // hidden with display:none.
                int _stepNumber = 1;

                for (int s = 0, l = this.Steps.Count; s < l; s++) {
                    // Steps with Visible false get no tree item at all and do not consume a
                    // number.
                    if (this.Steps[s].Visible) {
                        HtmlGenericControl _stepBullet = new HtmlGenericControl("li");
                        List<string> _stepBulletClasses = new List<string>();
                        if (this.Steps[s].Disabled) _stepBulletClasses.Add("disabled");
                        if (this.Steps[s].Active) _stepBulletClasses.Add("active");
                        // A step with any state other than Normal gets either error or warning. A
                        // disabled, active step in the Error state ends up with class "disabled
                        // active error".
                        if (this.Steps[s].StepState != WizardStep.StepStates.Normal) _stepBulletClasses.Add(this.Steps[s].StepState == WizardStep.StepStates.Error ? "error" : "warning");
                        _stepBullet.Attributes.Add("class", String.Join(" ", _stepBulletClasses.ToArray()));

                        HtmlAnchor _stepBulletLink = new HtmlAnchor();
                        _stepBulletLink.HRef = "javascript:;";
                        // The step name is concatenated into the link's inner markup as given,
                        // next to the number span.
                        _stepBulletLink.InnerHtml =
                            "<span class=\"number\">" + _stepNumber.ToString() + "</span>" +
                            "<span class=\"text\">" + this.Steps[s].StepName + "</span>";
                        _stepBullet.Controls.Add(_stepBulletLink);

                        if (this.Steps[s].Hidden == true) {
                            _stepBullet.Style.Add("display", "none");
                        } else {
                            _stepNumber++;
                        }

                        _mainSteptreeConnector.Controls.Add(_stepBullet);
                    }
                }

                // The list is placed at the same nested wrapper depth as the header content:
                // wizard-steptree-c, then wizard-steptree-wrapper, then wrapper.
                _clearfix.Controls[1].Controls[0].Controls[0].Controls.Add(_mainSteptreeConnector);
                _wizardstepTree.Controls.Add(_clearfix);

                if (this.TopWizardButtons) {
                    this.CssClass += " with-top-buttons";

                    Panel _buttonTray = new Panel() { CssClass = "wizard-steptree-buttons" };

                    // The top save button is always created alongside the top finish button;
                    // ShowSaveButton affects only the bottom bar.
                    Button _saveButtonTop = new Button(this.ID + "-save-button-top", SourceCode.Forms.Web.Controls.Properties.Resources.SaveButtonText, false, Button.ButtonTypes.save);
                    _saveButtonTop.ButtonStyle = Button.ButtonStyles.icon;
                    _saveButtonTop.CssClass = "mono dark";

                    Button _finishButtonTop = new Button(this.ID + "-finish-button-top", SourceCode.Forms.Web.Controls.Properties.Resources.FinishButtonText, false, Button.ButtonTypes.finish);
                    _finishButtonTop.ButtonStyle = Button.ButtonStyles.primary;
                    
                    _buttonTray.Controls.Add(_saveButtonTop);
                    _buttonTray.Controls.Add(_finishButtonTop);

                    _wizardstepTree.Controls.Add(_buttonTray);
                }

                this.Controls.Add(_wizardstepTree);

            } else {
                this.CssClass += " without-steptree";
            }

            // Step Container
            Panel _stepContainer = new Panel() { CssClass = "wizard-steps-container" };
            // Every step is added regardless of Visible or Hidden. Each step's own
            // CreateChildControls decides whether it is shown, based on its Active flag.
            for (int _step = 0, _stepsLen = this.Steps.Count; _step < _stepsLen; _step++) {
                _stepContainer.Controls.Add(this.Steps[_step]);
            }
            this.Controls.Add(_stepContainer);

            // Buttons container
            if (this.HideWizardButtons) {
                this.CssClass += " without-buttons";
            } else {
                this.CssClass += " with-buttons";

                Panel _buttonsContainer = new Panel() { CssClass = "wizard-buttons" };
                Panel _wrapper = new Panel() { CssClass = "wizard-buttons-wrapper" };
                // All six buttons are constructed, but the save button is added only when
                // ShowSaveButton is true. The rest are added in the order help, save, previous,
                // next, finish, cancel.
                Button _helpButton = new Button(this.ID + "-help-button", SourceCode.Forms.Web.Controls.Properties.Resources.HelpButtonText, false, Button.ButtonTypes.help);
                Button _saveButton = new Button(this.ID + "-save-button", SourceCode.Forms.Web.Controls.Properties.Resources.SaveButtonText, false, Button.ButtonTypes.save);
                Button _prevButton = new Button(this.ID + "-prev-button", SourceCode.Forms.Web.Controls.Properties.Resources.PreviousButtonText, false, Button.ButtonTypes.backward);
                Button _nextButton = new Button(this.ID + "-next-button", SourceCode.Forms.Web.Controls.Properties.Resources.ForwardButtonText, false, Button.ButtonTypes.forward);
                Button _finishButton = new Button(this.ID + "-finish-button", SourceCode.Forms.Web.Controls.Properties.Resources.FinishButtonText, false, Button.ButtonTypes.finish);
                Button _cancelButton = new Button(this.ID + "-cancel-button", SourceCode.Forms.Web.Controls.Properties.Resources.CancelButtonText, false, Button.ButtonTypes.cancel);

                _buttonsContainer.Controls.Add(_wrapper);
                _wrapper.Controls.Add(_helpButton);

                if (this.ShowSaveButton) {
                    _wrapper.Controls.Add(_saveButton);
                }
                
                _wrapper.Controls.Add(_prevButton);
                _wrapper.Controls.Add(_nextButton);
                _wrapper.Controls.Add(_finishButton);
                _wrapper.Controls.Add(_cancelButton);

                this.Controls.Add(_buttonsContainer);
            }
        }

        /// <summary>
        /// Builds the children on demand when the collection is empty. Once built, the step
        /// container is always present, so the count is at least one and no rebuild happens on
        /// later renders.
        /// </summary>
        public override void RenderControl(HtmlTextWriter writer)
        {
            if (this.Controls.Count == 0) {
                this.CreateChildControls();
            }

            base.RenderControl(writer);
        }

        /// <summary>
        /// Makes the wizard itself render as a div carrying the composed CssClass, inline style and
        /// data-options attribute.
        /// </summary>
        protected override HtmlTextWriterTag TagKey {
            get {
                return HtmlTextWriterTag.Div;
            }
        }

        #endregion
    }

    [ParseChildren(true), ToolboxData("<{0}:WizardStep runat=server></{0}:WizardStep>")]
    public class WizardStep : WebControl, INamingContainer
    {
        #region Enums

        public enum StepStates
        {
            Normal,
            Error,
            Warning
        }

        public enum StepTypes
        {
            Normal,
            Done
        }

        #endregion

        #region Variables

        /// <summary>
        /// Steps start as normal, inactive, enabled, visible and undocked, so a bare step renders
        /// hidden through the non-active display:none rule.
        /// </summary>
        private string _stepName = "";
        private string _stepDescription = "";
        private bool _hidden = false;
        private bool _active = false;
        private bool _disabled = false;
        private bool _docked = false;
        private StepTypes _type = StepTypes.Normal;
        private StepStates _state = StepStates.Normal;
        private ITemplate _stepContent = null;
        private Control _stepContentControl = null;

        #endregion

        #region Properties
        [
        MergableProperty(false),
        PersistenceMode(PersistenceMode.InnerProperty)
        ]
        public string StepName {
            get {
                return _stepName;
            }
            set {
                _stepName = value;
            }
        }

        [
        MergableProperty(false),
        PersistenceMode(PersistenceMode.InnerProperty)
        ]
        public string StepDescription {
            get {
                return _stepDescription;
            }
            set {
                _stepDescription = value;
            }
        }

        /// <summary>
        /// Only an active step is displayed. Any step with Active false gets display:none when its
        /// children are built.
        /// </summary>
        public bool Active {
            get {
                return _active;
            }
            set {
                _active = value;
            }
        }

        public bool Disabled {
            get {
                return _disabled;
            }
            set {
                _disabled = value;
            }
        }

        /// <summary>
        /// Hidden adds a hidden class here, and in the wizard's step tree it hides the step's item
        /// and skips its number.
        /// </summary>
        public bool Hidden {
            get {
                return _hidden;
            }
            set {
                _hidden = value;
            }
        }

        [
        PersistenceMode(PersistenceMode.InnerProperty),
        TemplateContainer(typeof(TemplateControl)),
        TemplateInstance(TemplateInstance.Single)
        ]
        public ITemplate StepContent {
            get {
                return _stepContent;
            }
            set {
                _stepContent = value;
            }
        }

        public StepTypes StepType {
            get {
                return _type;
            }
            set {
                _type = value;
            }
        }

        public StepStates StepState {
            get {
                return _state;
            }
            set {
                _state = value;
            }
        }

        public bool Docked {
            get {
                return _docked;
            }
            set {
                _docked = value;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Rebuilds the step panel: it resets CssClass, appends state classes, and then
        /// instantiates StepContent into a plain Control. For example, an active, docked Done step
        /// gets class "wizard-step-content docked active done".
        /// </summary>
        protected override void CreateChildControls()
        {
            this.Controls.Clear();

            if (this.ID == null) {
                this.ID = "wizard-step-content-" + Guid.NewGuid().ToString();
            }

            this.CssClass = "wizard-step-content";

            if (Docked) {
                this.CssClass += " docked";
            }

            if (Active == false) {
                // An inactive step gets an inline display:none instead of the active class.
                this.Style.Add("display", "none");
            } else {
                this.CssClass += " active";
            }

            if (Disabled) {
                this.CssClass += " disabled";
            }

            if (Hidden) {
                this.CssClass += " hidden";
            }

            if (this.StepType == StepTypes.Done) {
                this.CssClass += " done";
            }

            Dictionary<string, object> _argsDict = new Dictionary<string, object>();

            // The enum name is lowercased, so the attribute reads {"steptype":"normal"} or
            // {"steptype":"done"}.
            _argsDict["steptype"] = this.StepType.ToString().ToLower();

            JavaScriptSerializer serializer = new JavaScriptSerializer();
            this.Attributes.Add("data-options", serializer.Serialize(_argsDict));

            _stepContentControl = new Control();
            // A step without StepContent still gets an empty container control, which keeps
            // Controls non-empty after the build.
            if (this.StepContent != null) {
                this.StepContent.InstantiateIn(_stepContentControl);
            }

            this.Controls.Add(_stepContentControl);
        }

        /// <summary>
        /// Same on-demand build as the wizard. The wizard's step container does not call
        /// CreateChildControls itself, so a step builds its own children through here or through
        /// the normal control lifecycle.
        /// </summary>
        public override void RenderControl(HtmlTextWriter writer)
        {
            if (this.Controls.Count == 0) {
                this.CreateChildControls();
            }

            base.RenderControl(writer);
        }

        protected override HtmlTextWriterTag TagKey {
            get {
                return HtmlTextWriterTag.Div;
            }
        }

        #endregion
    }

    // the collection of wizard steps; this sits inside the wizard control itself
    public class WizardStepsCollection : CollectionBase
    {

        // the collection of wizard steps
        public WizardStepsCollection()
        {
        }

        // the wizard step
        public WizardStep this[int index] {
            get {
                // The cast throws InvalidCastException if a non-WizardStep object was placed in
                // the underlying list.
                return (WizardStep)List[index];
            }
            set {
                List[index] = value;
            }
        }

        public int IndexOf(WizardStep item)
        {
            return List.IndexOf(item);
        }

        /// <summary>
        /// Returns the index the step was stored at, as reported by the underlying list.
        /// </summary>
        public int Add(WizardStep item)
        {
            return List.Add(item);
        }

        public void Remove(WizardStep item)
        {
            // Goes through InnerList rather than List, so CollectionBase's OnRemove and
            // OnRemoveComplete hooks are not invoked for removals.
            InnerList.Remove(item);
        }

        public void CopyTo(Array array, int index)
        {
            List.CopyTo(array, index);
        }

        /// <summary>
        /// Copies the steps one at a time through List, so each added step passes through
        /// CollectionBase's normal insert path.
        /// </summary>
        public void AddRange(WizardStepsCollection collection)
        {
            for (int i = 0; i < collection.Count; i++) {
                List.Add(collection[i]);
            }
        }

        public void AddRange(WizardStep[] collection)
        {
            // A null array adds nothing and raises no error.
            if (collection == null) return;
            for (int i = 0; i < collection.Length; i++) {
                List.Add(collection[i]);
            }
        }

        public bool Contains(WizardStep item)
        {
            return List.Contains(item);
        }

        public void Insert(int index, WizardStep item)
        {
            List.Insert(index, item);
        }

    }
}
