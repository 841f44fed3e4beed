/*
 * Builds an ASP.NET server control that renders a grid as nested divs and tables: an optional
 * header with a collapse link, toolbars, column headers, a content table with a colgroup, summary
 * and aggregation panels, a footer, and hidden rows of per-column edit and display templates.
 * CreateChildControls does all of the building each time it runs. It clears the grid's children
 * and rebuilds them from the column, summary and aggregation collections and the header, toolbar
 * and footer templates, appending state classes to CssClass as it goes. Column settings reach the
 * client as JSON in data-options attributes, and column widths are worked out up front in one of
 * two modes chosen by UseBucketWidth. RenderControl zeroes TabIndex and builds the children only
 * if none exist yet, then renders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.ComponentModel;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI;
using System.Security.Permissions;
using System.Web.UI.HtmlControls;
using System.Security;
using System.Web.Script.Serialization;
using System.Globalization;

namespace SourceCode.Forms.Web.Controls
{
    [ParseChildren(true)]
    [ToolboxData("<{0}:Grid runat=server></{0}:Grid>")]
    public class Grid : WebControl, INamingContainer
    {
        #region Enums

        /// <summary>
        /// FullSize is the only value this control checks: it adds the full class and stops
        /// MinHeight from being written as an inline style.
        /// </summary>
        public enum Behaviors
        {
            Fluid,
            FullSize,
            // A grid edited only through its toolbar (the pattern configuration, 325); laid out as Fluid.
            ReadOnly
        }

        /// <summary>
        /// Selects the collapse link's class pair, collapse-vertical/expand-vertical or
        /// collapse-horizontal/expand-horizontal; Collapsed then picks one of the pair.
        /// </summary>
        public enum CollapsibleDirections
        {
            Horizontal,
            Vertical
        }

        #endregion

        // The grid's sections and cells are plain div panels (ASP.NET's Panel, which renders the children added to it),
        // not this namespace's forms Panel, which builds its body from its templates and drops added children.
        private class Panel : System.Web.UI.WebControls.Panel { }

        #region Properties

        /// <summary>
        /// Written as an inline min-height style on the grid div, except when Behavior is FullSize
        /// or the value is Unit.Empty.
        /// </summary>
        [Category("Layout"), DefaultValue(typeof(Unit), "")]
        public virtual Unit MinHeight
        {
            get { return minHeight; }
            set { minHeight = value; }
        }

        private Unit minHeight = Unit.Empty;

        /// <summary>
        /// Appended as extra CSS class names on the header icon div. The empty default leaves that
        /// div out, and nothing is rendered at all when there is no Header template.
        /// </summary>
        [
        Bindable(true),
        Category("Appearance"),
        DefaultValue(""),
        Localizable(true)
        ]
        public string Icon
        {
            get { return icon; }

            set { icon = value; }
        }
        private string icon = "";

        /// <summary>
        /// Adds the collapsed class to the grid. It also makes the header link show ExpandText with
        /// an expand-* class instead of CollapseText with a collapse-* class.
        /// </summary>
        [
        Bindable(true),
        Category("Appearance"),
        DefaultValue(""),
        Localizable(true)
        ]
        public bool Collapsed
        {
            get { return collapsed; }

            set { collapsed = value; }
        }
        private bool collapsed = false;

        /// <summary>
        /// When false, the collapse link is still built, but its container gets an inline
        /// display:none.
        /// </summary>
        [
        Bindable(true),
        Category("Appearance"),
        DefaultValue(""),
        Localizable(true)
        ]
        public bool Collapsible
        {
            get { return collapsible; }

            set { collapsible = value; }
        }
        private bool collapsible = false;

        /// <summary>
        /// Used as the header link's title and, wrapped in a span, as its inner HTML while the grid
        /// is not Collapsed.
        /// </summary>
        [
        Bindable(true),
        Category("Appearance"),
        DefaultValue(""),
        Localizable(true)
        ]
        public string CollapseText
        {
            get { return collapseText; }

            set { collapseText = value; }
        }
        private string collapseText = "";

        /// <summary>
        /// Takes CollapseText's place in the link's title and span while Collapsed is true.
        /// </summary>
        [
        Bindable(true),
        Category("Appearance"),
        DefaultValue(""),
        Localizable(true)
        ]
        public string ExpandText
        {
            get { return expandText; }

            set { expandText = value; }
        }
        private string expandText = "";

        [
        Bindable(true),
        Category("Appearance"),
        DefaultValue(""),
        Localizable(true)
        ]
        public CollapsibleDirections CollapsibleDirection
        {
            get { return collapseDirection; }

            set { collapseDirection = value; }
        }
        private CollapsibleDirections collapseDirection = CollapsibleDirections.Vertical;


        /// <summary>
        /// Applied only when the list holds exactly one entry per column, counted after the
        /// row-numbering column is inserted. Entries are matched to columns by index.
        /// </summary>
        public List<GridStyle> GridStyles { get; set; }

        /// <summary>
        /// This property is set to true by default in the constructor to retain the pre 4.0.1 behaviour of the control. In order to output the full Unique ID (example container1_container2_gridname)
        /// set this property to Fasle. 
        /// </summary>
        public bool OverrideUniqueID
        {
            get { return _overrideUniqueID; }
            set { _overrideUniqueID = value; }
        }

        /// <summary>
        /// This property determines what tab Index the collaps/expand button will have. Usefull for ensuring tabbing through all the 
        /// tabIndexed elements inside a 'full' or 'fluid' sized grid.
        /// </summary>
        public short CollapseButtonTabIndexModifier { get; set; }

        /// <summary>
        /// Initialised to true, so UniqueID returns the bare ID until OverrideUniqueID is set to
        /// false.
        /// </summary>
        bool _overrideUniqueID = true;

        #region Internal
        /// <summary>
        /// To ensure all server control arrived at ID's are synced.
        /// </summary>
        public override string UniqueID
        {
            get
            {
                // Returns ID without any naming-container prefix, the same value ClientID returns.
                // base.UniqueID gives the full container path instead.
                if (_overrideUniqueID)
                {
                    return this.ID;
                }
                else
                {
                    return base.UniqueID;
                }
            }
        }

        /// <summary>
        /// To ensure all server control arrived at ID's are synced.
        /// </summary>
        public override string ClientID
        {
            get
            {
                // Ignores OverrideUniqueID. The rendered id attribute is therefore exactly ID,
                // including the grid- id generated in CreateChildControls.
                return this.ID;
            }
        }
        #endregion Internal

        /// <summary>
        /// Changed in place by CreateChildControls: the row-numbering column is inserted at index 0
        /// when needed, and in bucket mode every Width is rewritten as a percent string.
        /// </summary>
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [MergableProperty(false)]
        public GridColumnsCollection Columns
        {
            get { return _columns; }
            set { _columns = value; }
        }
        private GridColumnsCollection _columns = new GridColumnsCollection();

        /// <summary>
        /// Any entry here forces the row-numbering column, whose cell in each aggregation row
        /// carries the row's label, and adds the aggregation panel.
        /// </summary>
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [MergableProperty(false)]
        public AggregationRowCollection Aggregation
        {
            get { return _aggregation; }
            set { _aggregation = value; }
        }
        private AggregationRowCollection _aggregation = new AggregationRowCollection();

        /// <summary>
        /// Each item becomes its own one-row table in the grid-summary panel. Item columns are
        /// matched to grid columns by position.
        /// </summary>
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [MergableProperty(false)]
        public SummaryItemsCollection Summary
        {
            get { return _summary; }
            set { _summary = value; }
        }
        private SummaryItemsCollection _summary = new SummaryItemsCollection();

        /// <summary>
        /// Rendered as a literal in the single empty-grid row, and only when ActionLinkMessage is
        /// empty.
        /// </summary>
        [
        Bindable(true),
        Category("Appearance"),
        DefaultValue(""),
        Localizable(true)
        ]
        public string EmptyGridMessage
        {
            get { return _emptyGridMessage; }
            set { _emptyGridMessage = value; }
        }
        string _emptyGridMessage = "";

        /// <summary>
        /// A non-empty value replaces the empty-grid row with an action row that holds a
        /// javascript:; link showing this text.
        /// </summary>
        [
        Bindable(true),
        Category("Appearance"),
        DefaultValue(""),
        Localizable(true)
        ]
        public string ActionLinkMessage
        {
            get { return _actionLinkMessage; }
            set { _actionLinkMessage = value; }
        }
        string _actionLinkMessage = "";

        /// <summary>
        /// Adds the bw class and switches the width pass so the percentage the columns leave
        /// unclaimed is shared out over the counted columns.
        /// </summary>
        public bool UseBucketWidth { get; set; }

        /// <summary>
        /// Affects the output only by adding the enter-commits-behaviour class to the grid.
        /// </summary>
        public bool EnterCommitsEditRow { get; set; }

        private bool _hasRowNumbering = false;

        /// <summary>
        /// When true, or when Aggregation has any entry, a 66px # column is inserted at index 0 and
        /// the regular header loop starts at index 1.
        /// </summary>
        public bool RowNumbering
        {
            get { return _hasRowNumbering; }
            set { _hasRowNumbering = value; }
        }

        [
        Bindable(true),
        Category("Appearance"),
        DefaultValue(""),
        Localizable(true)
        ]
        public Grid.Behaviors Behavior
        {
            get { return _behavior; }
            set { _behavior = value; }
        }
        Grid.Behaviors _behavior = Grid.Behaviors.Fluid;

        /// <summary>
        /// Instantiated into a plain Control inside the header text div. When null, no header
        /// section or collapse link is built and the grid gets without-header.
        /// </summary>
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [TemplateInstance(TemplateInstance.Single)]
        [TemplateContainer(typeof(TemplateControl))]
        public ITemplate Header
        {
            get { return _header; }
            set { _header = value; }
        }
        private ITemplate _header = null;
        /// <summary>
        /// The header's outer panel and the template container, both from the latest
        /// CreateChildControls run.
        /// </summary>
        private Control _headerControl;
        private Control _headerContainerControl;

        /// <summary>
        /// The controls instantiated from this template are searched for a ToolbarGroup, and that
        /// group's visible Toolbar children decide between the single, double and triple toolbar
        /// classes.
        /// </summary>
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [TemplateInstance(TemplateInstance.Single)]
        [TemplateContainer(typeof(TemplateControl))]
        public ITemplate Toolbars
        {
            get { return _toolbars; }
            set { _toolbars = value; }
        }
        private ITemplate _toolbars = null;
        private Control _toolbarsControl;
        private Control _toolbarsContainerControl;

        /// <summary>
        /// Points at the same object as BodyContent once CreateChildControls has run.
        /// </summary>
        private Control _contentControl;
        private Control _bodyContent;

        /// <summary>
        /// Created lazily and kept across rebuilds. CreateChildControls reaches its children by
        /// position: the headers at index 0 and the body content at index 1. Those paths assume it
        /// has no children when the build starts.
        /// </summary>
        public Control BodyContent
        {
            get
            {
                if (_bodyContent == null)
                {
                    _bodyContent = new Panel() { CssClass = "grid-body" };
                }
                return _bodyContent;
            }
        }

        /// <summary>
        /// Searched like Toolbars, but only the last Toolbar in the last ToolbarGroup decides
        /// between with-footer and without-footer.
        /// </summary>
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [TemplateInstance(TemplateInstance.Single)]
        [TemplateContainer(typeof(TemplateControl))]
        public ITemplate Footer
        {
            get { return _footer; }
            set { _footer = value; }
        }
        private ITemplate _footer = null;
        private Control _footerControl;
        private Control _footerContainerControl;

        /// <summary>
        /// Hidden rows holding one instance of each column's edit or display template. They are
        /// built after the visible parts and appended last.
        /// </summary>
        private Control _editTemplateSection;
        private Control _displayTemplateSection;

        /// <summary>
        /// Assigned only in a run where Aggregation has entries.
        /// </summary>
        private Control _aggregationControl;

        private Control _summaryControl;

        #endregion

        #region Child Controls

        /// <summary>
        /// Builds the tree in a fixed order: header, toolbars, body (column headers, content table,
        /// summary), aggregation, footer, then the edit and display template rows. CssClass and
        /// Columns are extended rather than reset. Many containers are reached through chains of
        /// child indexes, so moving any Controls.Add changes what later index paths point at.
        /// </summary>
        protected override void CreateChildControls()
        {
            //Clear out existing controls and recreate the entire grid control each time.
            this.Controls.Clear();

            // FullSize grids never get the inline min-height; Fluid and ReadOnly grids get it
            // whenever MinHeight is set.
            if (Behavior != Behaviors.FullSize && MinHeight != Unit.Empty)
            {
                this.Style.Add("min-height", MinHeight.ToString());
            }

            // If we don't have an ID then assign one.
            if (this.ID == null)
            {
                // Needed because ClientID and UniqueID return ID directly. Without it the grid div
                // would render with no id.
                this.ID = "grid-" + Guid.NewGuid();
            }
            this.CssClass += " grid";
            this.CssClass += (Behavior == Behaviors.FullSize ? " full" : String.Empty);
            if (Collapsed)
            {
                this.CssClass += " collapsed";
            }

            if (UseBucketWidth)
            {
                this.CssClass += " bw";
            }

            if (EnterCommitsEditRow)
            {
                this.CssClass += " enter-commits-behaviour";
            }

            // Execute Header template if given and put into the bodyContent div
            // -----------------------------------------------------------------

            #region Header Control
            if (Header == null)
            {
                this.CssClass += " without-header";
            }
            else
            {
                this.CssClass += " with-header";

                _headerControl = new Panel() { CssClass = "grid-header" };
                Panel headercontrols_wrapper = new Panel() { CssClass = "grid-header-wrapper" };
                _headerControl.Controls.Add(headercontrols_wrapper);

                // Icon holds extra class names for the icon div; the empty default skips the div.
                if (Icon != "")
                {
                    Panel icon = new Panel() { CssClass = "grid-header-icon " + Icon };
                    headercontrols_wrapper.Controls.Add(icon);
                }
                Panel heading_text = new Panel() { CssClass = "grid-header-text" };
                headercontrols_wrapper.Controls.Add(heading_text);
                // A plain Control is used as the template container so the template's controls sit
                // directly inside the heading text div.
                _headerContainerControl = new Control();
                if (Header != null)
                    Header.InstantiateIn(_headerContainerControl);
                heading_text.Controls.Add(_headerContainerControl);

                Panel collapse_button = new Panel() { CssClass = "grid-header-controls" };
                headercontrols_wrapper.Controls.Add(collapse_button);

                HtmlAnchor collapseLink = new HtmlAnchor() { HRef = "javascript:;", Title = Collapsed ? ExpandText : CollapseText, InnerHtml = "<span>" + (Collapsed ? ExpandText : CollapseText) + "</span>" };

                if (CollapsibleDirection == CollapsibleDirections.Vertical)
                {
                    collapseLink.Attributes.Add("class", Collapsed ? "expand-vertical" : "collapse-vertical");
                }
                else
                {
                    collapseLink.Attributes.Add("class", Collapsed ? "expand-horizontal" : "collapse-horizontal");
                }

                if (!Collapsible)
                {
                    collapse_button.Style.Add("display", "none");
                }

                // TabIndex plus the modifier, added as int and cast back to short. When this runs
                // from RenderControl, TabIndex is already 0, so the link gets just the modifier: 0
                // + 3 gives tabindex 3.
                short tabIndex = (short)(TabIndex + CollapseButtonTabIndexModifier);
                collapseLink.Attributes.Add("tabindex", tabIndex.ToString());
                collapse_button.Controls.Add(collapseLink);

                this.Controls.Add(_headerControl);
            }
            #endregion

            // Execute Toolbar template if given and put into a div
            // -----------------------------------------------------------------

            #region Toolbar Control
            if (Toolbars == null)
            {
                this.CssClass += " without-toolbar";
            }
            else
            {
                //Here we count controls to see if its single/double or triple toolbar - sets the CSS accordingly
                _toolbarsControl = new Panel() { CssClass = "grid-toolbars" };
                _toolbarsContainerControl = new Control();
                if (Toolbars != null)
                    Toolbars.InstantiateIn(_toolbarsContainerControl);
                _toolbarsControl.Controls.Add(_toolbarsContainerControl);
                this.Controls.Add(_toolbarsControl);

				ToolbarGroup tlbarGroup = null;
                int noToolbarGroups = 0;

                // Only the template's top-level controls are searched, and a later ToolbarGroup
                // replaces an earlier one, so the last group found is the one counted.
                foreach (Control ctrl in _toolbarsContainerControl.Controls)
                {
                    if (ctrl is ToolbarGroup)
                        tlbarGroup = (ToolbarGroup)ctrl;
                }
                
                if (tlbarGroup != null)
                {
                    foreach (Control ctrl in tlbarGroup.Controls)
                    {
                        if (ctrl is Toolbar)
                        {
                            if (!((Toolbar)ctrl).Hidden)
                                noToolbarGroups++;
                        }
                    }
                }

                // Hidden toolbars were skipped above. A count of 0, or more than 3, adds neither a
                // with-toolbar class nor without-toolbar.
                switch (noToolbarGroups)
                {
                    case 1:
                        this.CssClass += " with-toolbar";
                        break;
                    case 2:
                        this.CssClass += " with-double-toolbar";
                        break;
                    case 3:
                        this.CssClass += " with-triple-toolbar";
                        break;
                }
            }
            #endregion

            // From here the headers, content table and summary are built into BodyContent, which
            // is added to the grid only after the summary.
            _contentControl = BodyContent;

            //Add a rownumbering column at the beginning
            GridColumn rowColumn = new GridColumn("#", "rowNumbering", "66px");

            //Start at column 1 if we have row numbering
            int i, j;
            // Aggregation rows put their Count/Sum/Average/Minimum/Maximum labels in this column,
            // so it is forced on whenever any aggregation exists. i is where the header loop
            // starts, because the # header cell is built separately. j counts every column, hidden
            // and inserted ones included; it sets the empty row's colspan and the number of cells
            // in each aggregation row.
            if (RowNumbering || (Aggregation != null && Aggregation.Count > 0))
            {
                CssClass += " with-rownumbering";

                // Becomes Columns[0], so every later per-column loop, GridStyles index and summary
                // column mapping includes it.
                Columns.Insert(0, rowColumn);

                i = 1;
                j = this.Columns.Count;
            }
            else
            {
                CssClass += " without-rownumbering";
                i = 0;
                j = this.Columns.Count;
            }

            #region Build the colgroup element
            // Built now but attached to the content table later. Each col carries JSON
            // data-options and may also carry hidden or sortable classes and a width style.
            HtmlGenericControl colgroup = new HtmlGenericControl("colgroup");

            // Running totals for the width pass. nonHiddenCol is the last visible percent column,
            // totalPercent and totalPer sum percentages whose meaning depends on the mode, and
            // totalNonHidden counts columns as each branch below decides.
            int nonHiddenCol = 0;
            bool hasModulusColumn = false;
            double totalPer = 0;
            double totalPercent = 0;
            int totalNonHidden = 0;

            for (int x = 0, c = this.Columns.Count; x < c; x++)
            {
                if (!this.UseBucketWidth)
                {
                    // Default mode: only visible columns whose width looks like a percentage (a
                    // digit, optional spaces, then %) are summed and counted. Each width is parsed
                    // under the current culture after its percent symbol is removed. Pixel widths
                    // and hidden columns are ignored, and the last match becomes nonHiddenCol.
                    if (!this.Columns[x].Hidden && Regex.IsMatch(this.Columns[x].Width.ToString(), @"[0-9] ? *%"))
                    {
                        nonHiddenCol = x;
                        totalPercent += double.Parse(this.Columns[x].Width.Replace(CultureInfo.CurrentCulture.NumberFormat.PercentSymbol, ""));
                        totalNonHidden++;
                    }
                }
                else
                {
                    // Bucket mode: hidden percent columns go into totalPercent, which cancels out
                    // of the bucket. Every other column is counted in totalNonHidden and, if its
                    // width is a percentage, adds that percentage to totalPer.
                    if (this.Columns[x].Hidden && Regex.IsMatch(this.Columns[x].Width.ToString(), @"[0-9] ? *%"))
                    {
                        totalPercent += double.Parse(this.Columns[x].Width.Replace(CultureInfo.CurrentCulture.NumberFormat.PercentSymbol, ""));
                    }
                    else
                    {
                        totalNonHidden++;
                        if (Regex.IsMatch(this.Columns[x].Width.ToString(), @"[0-9] ? *%"))
                        {
                            totalPer += double.Parse(this.Columns[x].Width.Replace(CultureInfo.CurrentCulture.NumberFormat.PercentSymbol, ""));
                        }
                    }
                }

                // A modulus column anywhere turns off the default mode's last-column stretch
                // below.
                if (Columns[x].Modulus)
                {
                    hasModulusColumn = true;
                }
            }

            var bucketSize = 0;
            double delta = 0;

            // Simplifies to 100 - totalPer, the percentage left after the counted columns' own
            // percent widths. In default mode totalPer stays 0, and the bucket is not used.
            var bucket = ((totalPercent + 100) - (totalPer + totalPercent));
            if (bucket > 0 && this.UseBucketWidth)
            {
                // Example: three counted columns of 20%, 10% and empty give totalPer 30 and a
                // bucket of 70. 70 / 3 = 23.33, so bucketSize is 23, and delta becomes 70 % 3 = 1,
                // one whole percent still to hand out.
                var tempPerColumn = bucket / totalNonHidden; // should work for col hidden or not
                bucketSize = (int)Math.Floor(tempPerColumn);
                delta = tempPerColumn - bucketSize;
                if (delta > 0) // the bucket must not go over 100%, so we try and find exactly the least amount added to width
                    delta = bucket % totalNonHidden;
            }

            bool hasSortableColumns = false;
            // Builds one col for each column, hidden ones included, so colgroup positions match
            // Columns indexes.
            for (int x = 0, c = this.Columns.Count; x < c; x++)
            {
                HtmlGenericSelfClosingControl col = new HtmlGenericSelfClosingControl("col");
                Dictionary<string, object> colOptions = new Dictionary<string, object>();

                if (!String.IsNullOrEmpty(this.Columns[x].Name))
                    colOptions["name"] = this.Columns[x].Name;

                if (Columns[x].Hidden)
                    colOptions["hidden"] = true;

                if (Columns[x].Sortable)
                    colOptions["sortable"] = true;

                if (Columns[x].Modulus)
                    colOptions["modulus"] = true;

                // Captured before bucket mode rewrites Width below, so data-options keep the
                // configured width while the style gets the computed one.
                if (!String.IsNullOrEmpty(this.Columns[x].Width))
                    colOptions["width"] = this.Columns[x].Width;

                if (Columns[x].Align != GridColumn.Alignment.none)
                    colOptions["align"] = this.Columns[x].Align.ToString();

                // DataType is always set, so every col ends up with a data-options attribute.
                colOptions["datatype"] = Columns[x].DataType.ToString();

                if (UseBucketWidth)
                {
                    // In bucket mode every column's width is read as a number once the culture's
                    // percent symbol is removed. An empty or unit-suffixed width, such as the
                    // row-numbering "66px", counts as 0 and gets only the bucket share.
                    double temp;
                    if (!Double.TryParse(this.Columns[x].Width.Replace(CultureInfo.CurrentCulture.NumberFormat.PercentSymbol, ""), out temp))
                        temp = 0;
                    // Every column, hidden or not, gets bucketSize. Continuing the example: 20 +
                    // 23 + 1 = 44%, 10 + 23 = 33% and 0 + 23 = 23%, which sum to 100%.
                    temp = temp + bucketSize;

                    // delta drops by one each time it is spent, so the first columns in order each
                    // take one extra percent while it stays positive.
                    if (delta > 0)
                    {
                        temp += 1;
                        delta -= 1;
                    }

                    this.Columns[x].Width = temp + "%";
                }

                List<string> colCssStyles = new List<string>(0);

                // Hidden or widthless columns get no inline style, only their class and
                // data-options.
                if (!Columns[x].Hidden && this.Columns[x].Width != "")
                {
                    //% - do calculation
                    //If they're only 1 column and the width is 100% then we don't want any configuration
                    if (!this.UseBucketWidth && (!hasModulusColumn && x == nonHiddenCol && Regex.IsMatch(this.Columns[x].Width.ToString(), @"[0-9] ? *%")))
                    {
                        var totalSpecified = totalPercent + totalPer;

                        double newWidth = 100 - (totalSpecified - Double.Parse(this.Columns[x].Width.Replace(CultureInfo.CurrentCulture.NumberFormat.PercentSymbol, "")));
                        colCssStyles.Add("width:" + newWidth + "%");
                    }
                    else
                    {
                        // Other columns keep their width as given. Modulus columns get it as
                        // min-width instead of width.
                        colCssStyles.Add((Columns[x].Modulus ? "min-width:" : "width:") + Columns[x].Width);
                    }
                }

                List<string> colCssClasses = new List<string>(0);
                // hidden takes precedence over sortable, so only visible sortable columns make the
                // header table focusable.
                if (Columns[x].Hidden)
                {
                    colCssClasses.Add("hidden");
                }
                else if (Columns[x].Sortable)
                {
                    colCssClasses.Add("sortable");
                    hasSortableColumns = true;
                }


                if (colOptions.Count > 0)
                {
                    var colOptionsSerializer = new JavaScriptSerializer();
                    col.Attributes.Add("data-options", colOptionsSerializer.Serialize(colOptions));
                }

                colgroup.Controls.Add(col);

                if (colCssClasses.Count > 0)
                {
                    col.Attributes.Add("class", String.Join(" ", colCssClasses.ToArray()));
                }
                if (colCssStyles.Count > 0)
                {
                    col.Attributes.Add("style", String.Join("; ", colCssStyles.ToArray()));
                }
            }
            #endregion

            #region Column headers
            // The column-header section must be BodyContent's first child, because it and its
            // wrapper are reached below through Controls[0].
            _contentControl.Controls.Add(new Panel() { CssClass = "grid-column-headers" });
            _contentControl.Controls[0].Controls.Add(new Panel() { CssClass = "grid-column-headers-wrapper" });
            HtmlGenericControl headerTable = new HtmlGenericControl("table");
            headerTable.Attributes.Add("class", "grid-column-header-table");

            // The header table is focusable only when some visible column is sortable.
            if (hasSortableColumns)
                headerTable.Attributes.Add("tabindex", this.TabIndex.ToString());
            _contentControl.Controls[0].Controls[0].Controls.Add(headerTable);

            HtmlGenericControl tbody1 = new HtmlGenericControl("tbody");
            headerTable.Controls.Add(tbody1);
            HtmlGenericControl tr1 = new HtmlGenericControl("tr");
            tbody1.Controls.Add(tr1);

            // The # header is built by hand, with fixed data-options and the inserted column's
            // display text. This is why the loop below starts at i.
            if (RowNumbering || (Aggregation != null && Aggregation.Count > 0))
            {

                Dictionary<string, object> colOptions = new Dictionary<string, object>();
                colOptions["name"] = this.Columns[0].Name;
                colOptions["display"] = "#";
                colOptions["hidden"] = false;
                colOptions["sortable"] = false;
                colOptions["modulus"] = false;
                colOptions["width"] = "66px";
                colOptions["datatype"] = "text";
                colOptions["align"] = "right";

                var colOptionsSerializer = new JavaScriptSerializer();

                HtmlGenericControl rownumberingHeader = new HtmlGenericControl("td");
                rownumberingHeader.Attributes.Add("data-options", colOptionsSerializer.Serialize(colOptions));
                tr1.Controls.Add(rownumberingHeader);

                tr1.Controls[0].Controls.Add(new Panel() { CssClass = "grid-column-header-cell" });
                tr1.Controls[0].Controls[0].Controls.Add(new Panel() { CssClass = "grid-column-header-cell-wrapper" });
                tr1.Controls[0].Controls[0].Controls[0].Controls.Add(new Panel() { CssClass = "grid-column-header-text" });
                tr1.Controls[0].Controls[0].Controls[0].Controls[0].Controls.Add(new LiteralControl(this.Columns[0].DisplayText));
                tr1.Controls[0].Controls[0].Controls[0].Controls.Add(new Panel() { CssClass = "grid-column-header-divider" });
            }

            for (int x = i; x < this.Columns.Count; x++)
            {
                List<string> colCssClasses = new List<string>(0);
                HtmlGenericControl headerCell = new HtmlGenericControl("td");
                if (Columns[x].Hidden)
                {
                    colCssClasses.Add("hidden");
                }

                if (!Columns[x].Resizable)
                {
                    colCssClasses.Add("not-resizable");
                }

                if (colCssClasses.Count > 0)
                {
                    headerCell.Attributes.Add("class", String.Join(" ", colCssClasses.ToArray()));
                }

                tr1.Controls.Add(headerCell);

                Panel gridColumnHeaderCell = new Panel() { CssClass = "grid-column-header-cell" };
                headerCell.Controls.Add(gridColumnHeaderCell);
                Panel wrapper = new Panel() { CssClass = "grid-column-header-cell-wrapper" };
                gridColumnHeaderCell.Controls.Add(wrapper);
                Panel wrapperTd1 = new Panel() { CssClass = "grid-column-header-cell-content" };
                wrapper.Controls.Add(wrapperTd1);

                string LabelWrapClass = String.Empty;
                if (this.Columns[x].WrapText)
                {
                    LabelWrapClass = " LabelWrap";
                }

                // The tooltip falls back to DisplayText when Description is empty.
                Panel wrapperTd1Div = new Panel() { CssClass = "grid-column-header-text" + LabelWrapClass, ToolTip = !String.IsNullOrEmpty(this.Columns[x].Description) ? this.Columns[x].Description : this.Columns[x].DisplayText };

                // The heading style goes on the text div, and its text-align, if any, is also
                // copied to the enclosing content div.
                if (GridStyles != null && GridStyles.Count == this.Columns.Count)
                {
                    GridStyles[x].populateHeadingCell(wrapperTd1Div.Style);
                    string alignment = string.Empty;
                    if (GridStyles[x].HeadingCell.TryGetValue("text-align", out alignment) && !string.IsNullOrEmpty(alignment))
                    {
                        wrapperTd1.Style.Add("text-align", alignment);
                    }
                }

                // HeaderName, when set, and Name become extra CSS classes on the text div.
                if (!string.IsNullOrEmpty(this.Columns[x].HeaderName))
                    wrapperTd1Div.CssClass += " " + this.Columns[x].HeaderName;
                wrapperTd1Div.CssClass += " " + this.Columns[x].Name;

                wrapperTd1.Controls.Add(wrapperTd1Div);

                // When LiteralVal is true, DisplayText is written as markup; otherwise it is
                // HTML-encoded first.
                string headerName = this.Columns[x].LiteralVal == true ? this.Columns[x].DisplayText : HttpUtility.HtmlEncode(this.Columns[x].DisplayText);
                wrapperTd1Div.Controls.Add(new LiteralControl(headerName));

                //Wrap div for columns
                gridColumnHeaderCell.Controls.Add(new Panel() { CssClass = "grid-column-header-divider" });
            }
            #endregion


            #region Content
            // The second child of BodyContent, reached below as Controls[1]. The chain
            // body-content, wrapper, scroll-wrapper holds the data table.
            _contentControl.Controls.Add(new Panel() { CssClass = "grid-body-content" });
            _contentControl.Controls[1].Controls.Add(new Panel() { CssClass = "grid-body-content-wrapper" });
            _contentControl.Controls[1].Controls[0].Controls.Add(new Panel() { CssClass = "scroll-wrapper" });


            HtmlGenericControl gridTable = new HtmlGenericControl("table");
            gridTable.Attributes.Add("class", "grid-content-table");
            // Unlike the header table, the content table always gets a tabindex.
            gridTable.Attributes.Add("tabindex", this.TabIndex.ToString());


            _contentControl.Controls[1].Controls[0].Controls[0].Controls.Add(gridTable);

            // The colgroup built above defines the columns; the tbody starts with just one action
            // or empty-grid row.
            gridTable.Controls.Add(colgroup);

            HtmlGenericControl tbody2 = new HtmlGenericControl("tbody");
            gridTable.Controls.Add(tbody2);

            if (ActionLinkMessage != "")
            {
                HtmlGenericControl tr_2 = new HtmlGenericControl("tr");
                tr_2.Attributes.Add("class", "action-row");
                tbody2.Controls.Add(tr_2);

                HyperLink actionLink = new HyperLink() { CssClass = "action-row", NavigateUrl = "javascript:;", Text = this.ActionLinkMessage };
                actionLink.Attributes.Add("tabindex", this.TabIndex.ToString());
                // With a # column, the action row needs an empty first cell under it. The action
                // cell spans totalNonHidden, a count taken from the width pass: in default mode it
                // counts only visible percent-width columns, while in bucket mode it also includes
                // the # column and hidden columns without percent widths.
                if (RowNumbering || (Aggregation != null && Aggregation.Count > 0))
                {
                    tr_2.Controls.Add(new HtmlGenericControl("td"));
                    tr_2.Controls[0].Controls.Add(new Panel() { CssClass = "grid-content-cell" });
                    tr_2.Controls[0].Controls[0].Controls.Add(new Panel() { CssClass = "grid-content-cell-wrapper" });

                    HtmlGenericControl action_td = new HtmlGenericControl("td");
                    action_td.Attributes.Add("class", "action-row");
                    action_td.Attributes.Add("colspan", totalNonHidden.ToString());
                    tr_2.Controls.Add(action_td);

                    tr_2.Controls[1].Controls.Add(new Panel() { CssClass = "grid-content-cell" });
                    tr_2.Controls[1].Controls[0].Controls.Add(new Panel() { CssClass = "grid-content-cell-wrapper" });
                    tr_2.Controls[1].Controls[0].Controls[0].Controls.Add(actionLink);
                }
                else
                {
                    HtmlGenericControl action_td = new HtmlGenericControl("td");
                    action_td.Attributes.Add("class", "action-row");
                    action_td.Attributes.Add("colspan", totalNonHidden.ToString());
                    tr_2.Controls.Add(action_td);

                    tr_2.Controls[0].Controls.Add(new Panel() { CssClass = "grid-content-cell" });
                    tr_2.Controls[0].Controls[0].Controls.Add(new Panel() { CssClass = "grid-content-cell-wrapper" });
                    tr_2.Controls[0].Controls[0].Controls[0].Controls.Add(actionLink);
                }

            }
            else
            {
                // No ActionLinkMessage so do this
                HtmlGenericControl tr_2 = new HtmlGenericControl("tr");
                tr_2.Attributes.Add("class", "empty-grid");
                tbody2.Controls.Add(tr_2);

                HtmlGenericControl td_2 = new HtmlGenericControl("td");
                td_2.Attributes.Add("class", "empty-grid");
                // Spans j, every column including hidden ones and the # column.
                td_2.Attributes.Add("colspan", j.ToString());
                tr_2.Controls.Add(td_2);

                tr_2.Controls[0].Controls.Add(new Panel() { CssClass = "grid-content-cell" });
                tr_2.Controls[0].Controls[0].Controls.Add(new Panel() { CssClass = "grid-content-cell-wrapper" });
                tr_2.Controls[0].Controls[0].Controls[0].Controls.Add(new LiteralControl(this.EmptyGridMessage));
            }

            #endregion


            #region Summary
            // A class is added either way. Items go into a panel appended to BodyContent after the
            // headers and content sections.
            if (Summary.Count == 0 || Summary == null)
            {
                this.CssClass += " without-summary";
            }
            else
            {
                this.CssClass += " with-summary";

                _summaryControl = new Panel() { CssClass = "grid-summary" };
                foreach (SummaryItem item in this.Summary)
                {
                    //Wrappers
                    Panel summary_item = new Panel() { CssClass = "grid-summary-item" };
                    _summaryControl.Controls.Add(summary_item);
                    Panel summary_item_wrapper = new Panel() { CssClass = "grid-summary-item-wrapper" };
                    summary_item.Controls.Add(summary_item_wrapper);

                    Table content_table = new Table() { CssClass = "grid-summary-content-table", CellPadding = 0, CellSpacing = 0, BorderStyle = BorderStyle.NotSet };
                    summary_item_wrapper.Controls.Add(content_table);
                    TableRow tr = new TableRow() { CssClass = "grid-summary-row" };
                    content_table.Controls.Add(tr);

                    //Create the table cells for each item column
                    int k = 0;
                    foreach (ItemColumn itemColumn in item.Columns)
                    {
                        TableCell td = new TableCell();
                        // k walks Columns in step with the item's columns, so when a # column is
                        // inserted, the first item column lines up with it. An item must not have
                        // more columns than Columns holds.
                        if (Columns[k].Hidden)
                        {
                            td.Attributes.Add("class", "hidden");
                        }

                        if (itemColumn.Align != ItemColumn.Alignment.none)
                        {
                            td.Style.Add("text-align", itemColumn.Align.ToString());
                        }

                        tr.Controls.Add(td);

                        Panel gridContentTableWrapperWrapper = new Panel() { CssClass = "grid-content-cell" };
                        td.Controls.Add(gridContentTableWrapperWrapper);
                        Panel gridContentTableWrapper = new Panel() { CssClass = "grid-content-cell-wrapper " + this.Columns[item.Columns.IndexOf(itemColumn)].Name };
                        gridContentTableWrapperWrapper.Controls.Add(gridContentTableWrapper);

                        // Each ContentTemplate is instantiated into a fresh Control, so every
                        // summary cell gets its own instance.
                        if (itemColumn.ContentTemplate != null)
                        {
                            Control template = new Control();

                            itemColumn.ContentTemplate.InstantiateIn(template);
                            gridContentTableWrapper.Controls.Add(template);
                        }

                        k++;
                    }
                }

                _contentControl.Controls.Add(_summaryControl);
            }
            #endregion

            // Added only now so the summary is already inside it; the aggregation panel follows as
            // its next sibling.
            this.Controls.Add(_contentControl);

            #region Aggregation
            if (Aggregation.Count == 0 || Aggregation == null)
            {
                this.CssClass += " without-aggregation";
            }
            else
            {
                this.CssClass += " with-aggregation";

                // Starts with the collapsed class. The panel is a header bar (left, centre with a
                // link, right) above a 3x3 frame whose middle centre holds the aggregation table.
                _aggregationControl = new Panel() { CssClass = "grid-aggregation collapsed" };
                _aggregationControl.Controls.Add(new Panel() { CssClass = "grid-aggregation-header" });
                _aggregationControl.Controls[0].Controls.Add(new Panel() { CssClass = "grid-aggregation-header-l" });
                _aggregationControl.Controls[0].Controls.Add(new Panel() { CssClass = "grid-aggregation-header-c" });

                HtmlAnchor aggregationHeaderLink = new HtmlAnchor();
                aggregationHeaderLink.Attributes.Add("class", "grid-aggregation-header-link");
                _aggregationControl.Controls[0].Controls[1].Controls.Add(aggregationHeaderLink);

                HtmlGenericControl aggregationHeaderText = new HtmlGenericControl("span");
                aggregationHeaderText.Attributes.Add("class", "grid-aggregation-header-text");
                // The header label is the fixed text Summary and is not taken from any property.
                aggregationHeaderText.InnerHtml = "Summary";
                _aggregationControl.Controls[0].Controls[1].Controls[0].Controls.Add(aggregationHeaderText);

                aggregationHeaderText = new HtmlGenericControl("span");
                aggregationHeaderText.Attributes.Add("class", "grid-aggregation-header-arrow");
                _aggregationControl.Controls[0].Controls[1].Controls[0].Controls.Add(aggregationHeaderText);

                _aggregationControl.Controls[0].Controls.Add(new Panel() { CssClass = "grid-aggregation-header-r" });


                _aggregationControl.Controls.Add(new Panel() { CssClass = "grid-aggregation-content" });
                _aggregationControl.Controls[1].Controls.Add(new Panel() { CssClass = "grid-aggregation-content-t" });
                _aggregationControl.Controls[1].Controls[0].Controls.Add(new Panel() { CssClass = "grid-aggregation-content-t-l" });
                _aggregationControl.Controls[1].Controls[0].Controls.Add(new Panel() { CssClass = "grid-aggregation-content-t-c" });
                _aggregationControl.Controls[1].Controls[0].Controls.Add(new Panel() { CssClass = "grid-aggregation-content-t-r" });

                _aggregationControl.Controls[1].Controls.Add(new Panel() { CssClass = "grid-aggregation-content-m" });
                _aggregationControl.Controls[1].Controls[1].Controls.Add(new Panel() { CssClass = "grid-aggregation-content-m-l" });
                _aggregationControl.Controls[1].Controls[1].Controls.Add(new Panel() { CssClass = "grid-aggregation-content-m-c" });
                _aggregationControl.Controls[1].Controls[1].Controls[1].Controls.Add(new Panel() { CssClass = "grid-aggregation-content-wrapper" });

                _aggregationControl.Controls[1].Controls[1].Controls[1].Controls[0].Controls.Add(new Table() { CssClass = "grid-aggregation-content-table", CellPadding = 0, CellSpacing = 0, BorderStyle = BorderStyle.NotSet });

                // Runs before any rows are built, so the table rows follow the order
                // SortDoAggregation leaves.
                this.Aggregation.SortDoAggregation();

                // Each entry adds one TableRow and then fills Controls[c], taking it to be the row
                // just added. Every entry must therefore be one of the five handled types, so that
                // there is exactly one row per entry.
                for (int c = 0; c < this.Aggregation.Count; c++)
                {
                    if (this.Aggregation[c].DoAggregation == AggregationRow.AggregationTypes.Count)
                    {
                        _aggregationControl.Controls[1].Controls[1].Controls[1].Controls[0].Controls[0].Controls.Add(
                            new TableRow() { CssClass = "aggregation-count" });

                        // j cells per row: cell 0 sits under the # column and carries the label,
                        // and the others are empty apart from the column's alignment.
                        for (int x = 0; x < j; x++)
                        {
                            if (x == 0)
                            {
                                TableCell td = new TableCell();
                                td.Text = "Count";
                                _aggregationControl.Controls[1].Controls[1].Controls[1].Controls[0].Controls[0].Controls[c].Controls.Add(td);
                            }
                            else
                            {
                                TableCell td = new TableCell();
                                if (this.Columns[x].Align.ToString() != "none")
                                {
                                    td.Style.Add("text-align", this.Columns[x].Align.ToString());
                                }
                                _aggregationControl.Controls[1].Controls[1].Controls[1].Controls[0].Controls[0].Controls[c].Controls.Add(td);
                            }
                        }

                    }

                    // Same layout as the Count row, labelled Sum with the aggregation-summary
                    // class.
                    if (this.Aggregation[c].DoAggregation == AggregationRow.AggregationTypes.Sum)
                    {
                        _aggregationControl.Controls[1].Controls[1].Controls[1].Controls[0].Controls[0].Controls.Add(
                            new TableRow() { CssClass = "aggregation-summary" });

                        for (int x = 0; x < j; x++)
                        {
                            if (x == 0)
                            {
                                TableCell td = new TableCell();
                                td.Text = "Sum";
                                _aggregationControl.Controls[1].Controls[1].Controls[1].Controls[0].Controls[0].Controls[c].Controls.Add(td);
                            }
                            else
                            {
                                TableCell td = new TableCell();
                                if (this.Columns[x].Align.ToString() != "none")
                                {
                                    td.Style.Add("text-align", this.Columns[x].Align.ToString());
                                }
                                _aggregationControl.Controls[1].Controls[1].Controls[1].Controls[0].Controls[0].Controls[c].Controls.Add(td);
                            }
                        }

                    }

                    if (this.Aggregation[c].DoAggregation == AggregationRow.AggregationTypes.Avg)
                    {
                        _aggregationControl.Controls[1].Controls[1].Controls[1].Controls[0].Controls[0].Controls.Add(
                            new TableRow() { CssClass = "aggregation-average" });

                        for (int x = 0; x < j; x++)
                        {
                            if (x == 0)
                            {
                                TableCell td = new TableCell();
                                td.Text = "Average";

                                _aggregationControl.Controls[1].Controls[1].Controls[1].Controls[0].Controls[0].Controls[c].Controls.Add(td);
                            }
                            else
                            {
                                TableCell td = new TableCell();
                                if (this.Columns[x].Align.ToString() != "none")
                                {
                                    td.Style.Add("text-align", this.Columns[x].Align.ToString());
                                }
                                _aggregationControl.Controls[1].Controls[1].Controls[1].Controls[0].Controls[0].Controls[c].Controls.Add(td);
                            }
                        }
                    }

                    if (this.Aggregation[c].DoAggregation == AggregationRow.AggregationTypes.Min)
                    {
                        _aggregationControl.Controls[1].Controls[1].Controls[1].Controls[0].Controls[0].Controls.Add(
                            new TableRow() { CssClass = "aggregation-minimum" });

                        for (int x = 0; x < j; x++)
                        {
                            if (x == 0)
                            {
                                TableCell td = new TableCell();
                                td.Text = "Minimum";

                                _aggregationControl.Controls[1].Controls[1].Controls[1].Controls[0].Controls[0].Controls[c].Controls.Add(td);
                            }
                            else
                            {
                                TableCell td = new TableCell();
                                if (this.Columns[x].Align.ToString() != "none")
                                {
                                    td.Style.Add("text-align", this.Columns[x].Align.ToString());
                                }
                                _aggregationControl.Controls[1].Controls[1].Controls[1].Controls[0].Controls[0].Controls[c].Controls.Add(td);
                            }
                        }
                    }

                    // Same layout as the other rows, labelled Maximum with the aggregation-maximum
                    // class.
                    if (this.Aggregation[c].DoAggregation == AggregationRow.AggregationTypes.Max)
                    {
                        _aggregationControl.Controls[1].Controls[1].Controls[1].Controls[0].Controls[0].Controls.Add(new TableRow() { CssClass = "aggregation-maximum" });

                        for (int x = 0; x < j; x++)
                        {
                            if (x == 0)
                            {
                                TableCell td = new TableCell();
                                td.Text = "Maximum";

                                _aggregationControl.Controls[1].Controls[1].Controls[1].Controls[0].Controls[0].Controls[c].Controls.Add(td);
                            }
                            else
                            {
                                TableCell td = new TableCell();
                                if (this.Columns[x].Align.ToString() != "none")
                                {
                                    td.Style.Add("text-align", this.Columns[x].Align.ToString());
                                }
                                _aggregationControl.Controls[1].Controls[1].Controls[1].Controls[0].Controls[0].Controls[c].Controls.Add(td);
                            }
                        }
                    }
                }

                // Appended after the rows so the middle row of the frame reads left, centre,
                // right.
                _aggregationControl.Controls[1].Controls[1].Controls.Add(new Panel() { CssClass = "grid-aggregation-content-m-r" });


                // The bottom frame row, index 2 under the content panel, completes the 3x3 frame
                // around the table.
                _aggregationControl.Controls[1].Controls.Add(new Panel() { CssClass = "grid-aggregation-content-b" });
                _aggregationControl.Controls[1].Controls[2].Controls.Add(new Panel() { CssClass = "grid-aggregation-content-b-l" });
                _aggregationControl.Controls[1].Controls[2].Controls.Add(new Panel() { CssClass = "grid-aggregation-content-b-c" });
                _aggregationControl.Controls[1].Controls[2].Controls.Add(new Panel() { CssClass = "grid-aggregation-content-b-r" });

                this.Controls.Add(_aggregationControl);
            }
            #endregion

            #region Footer
            if (Footer == null)
            {
                this.CssClass += " without-footer";
            }
            else
            {
                // The footer's controls are rendered even when the result is without-footer; the
                // class only reflects whether the last toolbar is visible.
                _footerControl = new Panel() { CssClass = "grid-footer" };
                _footerContainerControl = new Control();
                if (Footer != null)
                    Footer.InstantiateIn(_footerContainerControl);
                _footerControl.Controls.Add(_footerContainerControl);
                this.Controls.Add(_footerControl);

				ToolbarGroup tlbarGroup = null;
                Toolbar toolbar = null;

                foreach (Control ctrl in _footerContainerControl.Controls)
                {
                    if (ctrl is ToolbarGroup)
                        tlbarGroup = (ToolbarGroup)ctrl;
                }

               
                // Later toolbars overwrite earlier ones, so only the final Toolbar in the final
                // ToolbarGroup counts.
                if (tlbarGroup != null)
                {
                    foreach (Control ctrl in tlbarGroup.Controls)
                    {
                        if (ctrl is Toolbar)
                        {
                            toolbar = (Toolbar)ctrl;
                        }
                    }
                }

                if (toolbar != null && !toolbar.Hidden)
                {
                    this.CssClass += " with-footer";
                }
                else
                {
                    this.CssClass += " without-footer";
                }
            }
            #endregion

            #region Edit Templates
            // One cell for each column, # column included, so these cells line up by index with
            // the colgroup.
            this._editTemplateSection = new Panel() { CssClass = "grid-edit-templates" };
            HtmlTable editTemplatesTable = new HtmlTable();
            editTemplatesTable.Attributes.Add("class", "grid-edit-templates-table");
            HtmlTableRow editTemplatesTableTr = new HtmlTableRow();
            editTemplatesTable.Controls.Add(editTemplatesTableTr);

            this._editTemplateSection.Controls.Add(editTemplatesTable);

            for (int z = 0, c = this.Columns.Count; z < c; z++)
            {
                HtmlTableCell editTableTd = new HtmlTableCell();
                if (Columns[z].Hidden)
                {
                    editTableTd.Attributes.Add("class", "hidden");
                }
                // The GridStyles edit style takes precedence. The column's own alignment is used
                // only when GridStyles is missing or its count does not match Columns.
                if (this.GridStyles != null && this.GridStyles.Count == this.Columns.Count)
                {
                    GridStyles[z].populateEditCell(editTableTd.Style);
                }
                else if (Columns[z].Align != GridColumn.Alignment.none)
                {
                    editTableTd.Style.Add("text-align", Columns[z].Align.ToString());
                }
                editTemplatesTableTr.Controls.Add(editTableTd);

                Panel gridContentCell = new Panel() { CssClass = "grid-content-cell edit-mode" };
                editTableTd.Controls.Add(gridContentCell);
                Panel gridContentCellWrapper = new Panel() { CssClass = "grid-content-cell-wrapper " + this.Columns[z].Name };
                gridContentCell.Controls.Add(gridContentCellWrapper);

                if (Columns[z].EditTemplate != null)
                {
                    // Instantiated straight into the wrapper, whose class carries the column name.
                    this.Columns[z].EditTemplate.InstantiateIn(gridContentCellWrapper);
                }
            }

            this.Controls.Add(this._editTemplateSection);
            #endregion

            #region Display Templates
            // Mirrors the edit row, but without the edit-mode class and with no alignment fallback
            // when GridStyles does not apply.
            this._displayTemplateSection = new Panel() { CssClass = "grid-display-templates" };

            HtmlTable displayTemplatesTable = new HtmlTable();
            displayTemplatesTable.Attributes.Add("class", "grid-display-templates-table");
            HtmlTableRow displayTemplatesTableTr = new HtmlTableRow();
            displayTemplatesTable.Controls.Add(displayTemplatesTableTr);

            this._displayTemplateSection.Controls.Add(displayTemplatesTable);

            for (int z = 0, c = this.Columns.Count; z < c; z++)
            {
                HtmlTableCell displayTableTd = new HtmlTableCell();
                if (Columns[z].Hidden)
                {
                    displayTableTd.Attributes.Add("class", "hidden");
                }

                if (this.GridStyles != null && this.GridStyles.Count == this.Columns.Count)
                {
                    GridStyles[z].populateDisplayCell(displayTableTd.Style);
                }

                displayTemplatesTableTr.Controls.Add(displayTableTd);

                Panel displayGridContentCell = new Panel() { CssClass = "grid-content-cell" };
                displayTableTd.Controls.Add(displayGridContentCell);
                Panel displayGridContentCellWrapper = new Panel() { CssClass = "grid-content-cell-wrapper " + this.Columns[z].Name };
                displayGridContentCell.Controls.Add(displayGridContentCellWrapper);

                if (Columns[z].DisplayTemplate != null)
                {
                    this.Columns[z].DisplayTemplate.InstantiateIn(displayGridContentCellWrapper);
                }
            }

            this.Controls.Add(this._displayTemplateSection);
            #endregion Display Templates
        }
		#endregion

        #region Render Control
        /// <summary>
        /// Setting TabIndex to 0 keeps a tabindex attribute off the grid div, since WebControl
        /// writes one only for non-zero values. Children built during this call then use 0 for the
        /// tables and the action link, and the modifier alone for the collapse link. Children built
        /// earlier keep the values they were built with.
        /// </summary>
        public override void RenderControl(HtmlTextWriter writer)
        {
            this.TabIndex = 0;

            // Builds only when no children exist, so a tree created earlier in the page life cycle
            // is rendered as it is.
            if (this.Controls.Count == 0)
            {
                CreateChildControls();
            }

            base.RenderControl(writer);
        }
		#endregion

        /// <summary>
        /// The outer element is a div carrying the accumulated CssClass and any inline min-height.
        /// </summary>
        protected override HtmlTextWriterTag TagKey
        {
            get
            {
                return HtmlTextWriterTag.Div;
            }
        }
    }
}
