/*
 * Turns the categories of a K2Toolbox into navigator pages: one page per category whose name lacks
 * the String_Enviroment_2003 resource text, filled with link labels for the wizards the license
 * provider enables. BuildToolBox walks every category and item. It groups wizards that carry their
 * own Category into collapsible CategoryPanel instances, kept in the CategoryPanels dictionary,
 * which it resets at the start of each call. A CategoryPanel needs Build before AddButton or
 * Maximized, because Build creates its header label, content panel and Buttons list. Maximized
 * then sizes the panel from the buttons its content panel holds, and AddButton clears that cached
 * size.
 */
#region Using...

using ComponentFactory.Krypton.Navigator;
using ComponentFactory.Krypton.Toolkit;
using Microsoft.Build.Evaluation;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.MelneLin.Resources;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.VisualDesigners;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing.Design;

#endregion Using...

namespace SourceCode.MelneLin
{
    /// <summary>
    /// Holds no resources of its own; CategoryPanels is the only state it keeps between calls.
    /// </summary>
    public class ToolboxFactory : IDisposable
    {
        #region Methods

        /// <summary>
        /// Returns only pages that end up with at least one control, so a category whose wizards
        /// are all unlicensed yields no page. CategoryPanels spans all pages of one call, so a
        /// sub-category name met again on a later page maps to the panel already placed on the
        /// earlier page.
        /// </summary>
        public List<KryptonPage> BuildToolBox(K2Toolbox k2Toolbox)
        {
            var _toolboxcontrols = new List<KryptonPage>();            
            CategoryPanels = null;

            foreach (string category in k2Toolbox.CategoryNames)
            {
                // A category whose name contains this resource text is skipped whole, with no page
                // and no panels made for it.
                if (!category.ToString().Contains(Resource2.String_Enviroment_2003))
                {
                    var page = new KryptonPage();
                    page.Text = category;
                    page.TextTitle = category;
                    page.MinimumSize = new Size(200, 50);
                    page.AutoScroll = true;
                    page.HorizontalScroll.Value = page.HorizontalScroll.Minimum;
                    page.HorizontalScroll.Enabled = true;
                    page.HorizontalScroll.Visible = true;
                    // Only four exact category names get a tooltip body; any other category gets
                    // an empty string from SetToolTip.
                    page.ToolTipBody = this.SetToolTip(category.ToString());
                    page.ToolTipTitle = category.ToString();
                    // The image key is the category name with spaces removed, so "Process Wizards"
                    // looks up Image_ToolBoxProcessWizards_16x16; ResourceManager.GetObject
                    // returns null when no such entry exists, which leaves the page without a
                    // small image.
                    page.ImageSmall = (Image)Resource2.ResourceManager.
                            GetObject(string.Format("Image_ToolBox{0}_16x16", category.Replace(" ", "")), Resource2.Culture);

                    // Walks items from last to first. Labels and panels dock to the top, and in
                    // Windows Forms a control added later is docked above the ones added before
                    // it, so the reverse walk shows the items in the toolbox's own order.
                    for (int i = k2Toolbox.GetToolboxItems(category).Count - 1; i >= 0; i--)
                    {
                        // The cast throws InvalidCastException for any item that is not a
                        // ToolboxItemWizard; tbItem is the same object, typed as a ToolboxItem for
                        // the label's Tag.
                        ToolboxItemWizard wizard = (ToolboxItemWizard)k2Toolbox.GetToolboxItems(category)[i];
                        ToolboxItem tbItem = k2Toolbox.GetToolboxItems(category)[i];
                        CategoryPanel cPanel = null;

                        // Licensing is checked by the wizard's Description, not its display name.
                        if (K2LicenseProvider.IsWizardEnabled(wizard.Description))
                        {
                            if (!string.IsNullOrEmpty(wizard.Category))
                            {
                                // Created lazily, so it stays null until some licensed wizard has
                                // a sub-category; the collapse loop below checks for that null.
                                if (CategoryPanels == null)
                                {
                                    CategoryPanels = new Dictionary<string, CategoryPanel>();
                                }

                                // A new panel is built before it is added, because Build creates
                                // its children; the Name set just before becomes its header text.
                                if (!CategoryPanels.ContainsKey(wizard.Category))
                                {
                                    CategoryPanel nPanel = new CategoryPanel();
                                    nPanel.Name = wizard.Category;
                                    nPanel.Build();
                                    page.Controls.Add(nPanel);
                                    CategoryPanels.Add(wizard.Category, nPanel);
                                }

                                cPanel = CategoryPanels[wizard.Category];
                            }

                            var toolboxButton = new KryptonLinkLabel();
                            toolboxButton.Text = string.Format("{0}", wizard.DisplayName);
                            toolboxButton.AutoSize = true;
                            toolboxButton.Dock = DockStyle.Top;
                            toolboxButton.Values.Image = wizard.Bitmap;
                            toolboxButton.Tag = tbItem;

                            CategoryPanel.StyleButton(toolboxButton);

                            // Wizards without a sub-category are docked straight onto the page,
                            // next to any category panels.
                            if (cPanel != null)
                            {
                                cPanel.AddButton(toolboxButton);
                            }
                            else
                            {
                                page.Controls.Add(toolboxButton);
                            }
                        }
                    }

                    if (page.Controls.Count != 0)
                    {
                        _toolboxcontrols.Add(page);
                    }
                }

                // Runs after each category, so panels from earlier pages are collapsed again each
                // time. For those panels the repeat only resets their height and arrow, unless
                // AddButton has cleared their cached size in the meantime.
                if (CategoryPanels != null)
                {
                    foreach (KeyValuePair<string, CategoryPanel> panel in CategoryPanels)
                    {
                        // Collapses the panels. A Maximized set after buttons are added also fixes
                        // each panel's expanded height from the buttons it holds at that moment.
                        panel.Value.Maximized = false;
                    }
                }
            }

            return _toolboxcontrols;
        }
        /// <summary>
        /// Sub-category panels keyed by wizard Category. It is set to null at the start of each
        /// BuildToolBox and filled during it, so after a call it holds that call's panels, or null
        /// if none were made.
        /// </summary>
        public Dictionary<string, CategoryPanel> CategoryPanels { get; set; }

        /// <summary>
        /// Matches the exact category name, case-sensitively, to a resource string; any unlisted
        /// name returns string.Empty.
        /// </summary>
        private string SetToolTip(string category)
        {
            string tooltip = string.Empty;
            switch (category)
            {
                case @"Process Wizards":
                    tooltip = Resource2.String_K2_PageToolBodyProcessWiz;
                    break;

                case @"Activity Wizards":
                    tooltip = Resource2.String_K2_PageToolBodyActivityWiz;
                    break;

                case @"Event Wizards":
                    tooltip = Resource2.String_K2_PageToolBodyEventWiz;
                    break;

                case @"Line Wizards":
                    tooltip = Resource2.String_K2_PageToolBodyLineWiz;
                    break;
            }

            return tooltip;
        }

        #endregion Methods

        #region Dispose

        /// <summary>
        /// Does nothing; the pages and panels built by BuildToolBox are not disposed here.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion Dispose
    }

    /// <summary>
    /// A collapsible group with a clickable header label and a content panel of item labels. Its
    /// collapsed height is the header height; its expanded height is one header height per item
    /// plus the header.
    /// </summary>
    public class CategoryPanel : KryptonPanel
    {
        #region Variables

        /// <summary>
        /// Read by Build for the header text, so it must be set before Build; it hides the
        /// inherited Control.Name, which stays a separate value.
        /// </summary>
        public string Name { get; set; }

        private KryptonPanel _kPanelContent;
        private KryptonLinkLabel lnkCategoryLabel;
        /// <summary>
        /// A value of 0 means not yet computed; AddButton resets it, and the next Maximized set
        /// recomputes it.
        /// </summary>
        private int _maxSize;
        /// <summary>
        /// The header height recorded by Build, used as the collapsed height.
        /// </summary>
        private int _minSize;

        #endregion Variables

        #region Properties

        /// <summary>
        /// Gets or sets the buttons.
        /// </summary>
        /// <value>The buttons.</value>
        public List<KryptonLinkLabel> Buttons { get; set; }

        /// <summary>
        /// Reads true only when Height equals the cached expanded size; setting it resizes the
        /// panel and swaps the header arrow between open and closed.
        /// </summary>
        public bool Maximized
        {
            get { return this.Height == this._maxSize; }
            set
            {
                // Needs Build to have run, since this reads the content panel and the header
                // label.
                if (this._maxSize == 0)
                {
                    // Computed when unset, e.g. 4 items with a 20-pixel header give 4*20+20 = 100.
                    this._maxSize = (this._kPanelContent.Controls.Count * this.lnkCategoryLabel.Height) + this.lnkCategoryLabel.Height;
                }

                if (value)
                {
                    this.Height = this._maxSize;
                    this.lnkCategoryLabel.Values.Image = Resource2.Image_CategoryArrowOpen_16x16;
                }
                else
                {
                    this.Height = this._minSize;
                    this.lnkCategoryLabel.Values.Image = Resource2.Image_CategoryArrowClosed_16x16;
                }
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Handles the Click event of the lnkCategoryLabel control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void lnkCategoryLabel_Click(object sender, EventArgs e)
        {
            // Each header click flips the panel between collapsed and expanded.
            this.Maximized = !this.Maximized;
        }

        /// <summary>
        /// Adds the button.
        /// </summary>
        /// <param name="button">The button.</param>
        public void AddButton(KryptonLinkLabel button)
        {
            // Needs Build first, since Buttons is null before it. The label goes into the content
            // panel, so Maximized counts it; clearing _maxSize makes the next Maximized set
            // recompute the height with this label included.
            this._kPanelContent.Controls.Add(button);
            this.Buttons.Add(button);
            this._maxSize = 0;
        }

        /// <summary>
        /// Styles the button.
        /// </summary>
        /// <param name="button">The button.</param>
        public static void StyleButton(KryptonLinkLabel button)
        {
            // Shared by item labels and header labels, so any change here alters both; the font
            // family comes from a resource string, at size 10.
            button.StateCommon.Image.ImageH = PaletteRelativeAlign.Near;
            button.StateCommon.ShortText.TextH = PaletteRelativeAlign.Near;
            button.LinkBehavior = KryptonLinkBehavior.HoverUnderline;
            button.OverrideNotVisited.ShortText.Color1 = Color.Black;
            button.OverrideNotVisited.ShortText.Color2 = Color.Red;
            button.OverrideFocus.ShortText.Color1 = Color.Black;
            button.OverrideFocus.ShortText.Color2 = Color.Red;
            button.OverridePressed.ShortText.Color1 = Color.Black;
            button.OverridePressed.ShortText.Color2 = Color.Red;
            button.OverrideVisited.ShortText.Color1 = Color.Black;
            button.OverrideVisited.ShortText.Color2 = Color.Red;
            button.StateCommon.ShortText.Font = new Font(Resource2.String_Enviroment_FontType, 10, FontStyle.Regular);
        }

        /// <summary>
        /// Builds this instance.
        /// </summary>
        public void Build()
        {
            this.Buttons = new List<KryptonLinkLabel>();
            this.lnkCategoryLabel = new KryptonLinkLabel();
            this._kPanelContent = new KryptonPanel();
            var panelContainer = new KryptonPanel();
            var panelCategoryHeader = new KryptonPanel();
            var panelLeftPadding = new KryptonPanel();

            // Docking runs in reverse add order: the header, added last, takes the top, the
            // padding then takes the left, and the content fills what remains.
            panelContainer.Controls.Add(this._kPanelContent);
            panelContainer.Controls.Add(panelLeftPadding);
            panelContainer.Controls.Add(panelCategoryHeader);
            panelCategoryHeader.Controls.Add(this.lnkCategoryLabel);

            panelContainer.Dock = DockStyle.Fill;
            panelContainer.StateNormal.Color1 = Color.White;

            this.lnkCategoryLabel.Text = string.Format("{0}", this.Name);
            this.lnkCategoryLabel.Values.Image = Resource2.Image_CategoryArrowClosed_16x16;
            this.lnkCategoryLabel.AutoSize = true;
            this.lnkCategoryLabel.Dock = DockStyle.Top;
            this.lnkCategoryLabel.Click += this.lnkCategoryLabel_Click;

            StyleButton(this.lnkCategoryLabel);

            panelCategoryHeader.Dock = DockStyle.Top;
            panelCategoryHeader.StateNormal.Color1 = Color.White;
            panelCategoryHeader.Height = this.lnkCategoryLabel.Height;
            // The collapsed height is the header height as it stands at this point.
            this._minSize = panelCategoryHeader.Height;

            panelLeftPadding.Dock = DockStyle.Left;
            panelLeftPadding.StateNormal.Color1 = Color.White;
            panelLeftPadding.Width = 10;

            this._kPanelContent.Dock = DockStyle.Fill;
            this._kPanelContent.StateNormal.Color1 = Color.White;
            this.Dock = DockStyle.Top;
            this.StateNormal.Color1 = Color.White;
            this.Controls.Add(panelContainer);
            // Starts collapsed at header height, which matches the closed arrow set above.
            this.Height = panelCategoryHeader.Height;
        }

        #endregion Methods
    }
}
