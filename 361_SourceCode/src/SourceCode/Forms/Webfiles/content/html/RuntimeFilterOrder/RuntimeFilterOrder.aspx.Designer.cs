namespace SourceCode.Forms.Webfiles.content.html.RuntimeFilterOrder {
    
    
    /// <summary>
    /// RuntimeFilterOrder class.
    /// </summary>
    /// <remarks>
    /// Auto-generated class.
    /// </remarks>
    public partial class RuntimeFilterOrder {
        
        /// <summary>
        /// FilterPaneContainer control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::SourceCode.Forms.Web.Controls.PaneContainer FilterPaneContainer;
        
        /// <summary>
        /// FilterTopPane control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::SourceCode.Forms.Web.Controls.Pane FilterTopPane;
        
        /// <summary>
        /// headerText control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::System.Web.UI.WebControls.Literal headerText;
        
        /// <summary>
        /// FilterNameField control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::SourceCode.Forms.Web.Controls.FormField FilterNameField;
        
        /// <summary>
        /// FilterName control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::SourceCode.Forms.Web.Controls.Input.Textbox FilterName;
        
        /// <summary>
        /// FilterBottomPane control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::SourceCode.Forms.Web.Controls.Pane FilterBottomPane;
        
        /// <summary>
        /// FilterTabBox control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::SourceCode.Forms.Web.Controls.TabBox FilterTabBox;
        
        /// <summary>
        /// FilterTabs control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::SourceCode.Forms.Web.Controls.Tabs FilterTabs;
        
        /// <summary>
        /// FilterTab control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::SourceCode.Forms.Web.Controls.Tab FilterTab;
        
        /// <summary>
        /// OrderTab control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::SourceCode.Forms.Web.Controls.Tab OrderTab;
        
        /// <summary>
        /// FilterTabBoxTabBody control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::SourceCode.Forms.Web.Controls.TabBody FilterTabBoxTabBody;
        
        /// <summary>
        /// FilterTabBoxTabsContent control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::SourceCode.Forms.Web.Controls.TabContent FilterTabBoxTabsContent;
    }
}
