using SourceCode.Forms.Controls.Web.ControlPack;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Controls.Web.Shared;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace SourceCode.Forms.Controls.Web.ManagementControlPack.SerializationGrid
{
    [ClientCss("SourceCode.Forms.Controls.Web.ManagementControlPack.SerializationGrid.Resources.Style.SerializationGrid.css")]
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Common.ControlPackBase.js")]
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Common.ControlPackUtils.js")]
    [ClientScript("SourceCode.Forms.Controls.Web.ManagementControlPack.SerializationGrid.Resources.JS.SerializationGridConfig.js")]
    [ClientScript("SourceCode.Forms.Controls.Web.ManagementControlPack.SerializationGrid.Resources.JS.SerializationGrid.js")]
    [ClientScript("SourceCode.Forms.Controls.Web.ManagementControlPack.SerializationGrid.Resources.JS.jquery.forms.controls.grid2.js")]
    [ControlTypeDefinition("SourceCode.Forms.Controls.Web.ManagementControlPack.SerializationGrid.Resources.Install.xml")]
    class SerializationGrid : ControlPack.ControlPackBase
    {
        #region Constructor
        /// <summary>
        /// Registers under "SFCSerializationGrid"; the Install.xml definition goes with this name.
        /// </summary>
        public SerializationGrid() : base("SFCSerializationGrid", false) { }
        #endregion

        #region Public Properties

        // Do not use/delete this!!!!
        /// <summary>
        /// Gets or sets the Smart Object for the serialization grid
        /// </summary>
        public string AssociationSO
        {
            get => GetOption("AssociationSO", string.Empty);
            // The setter's default is "test" while the getter's is an empty string, so the setter
            // and getter use different defaults.
            set => SetOption("AssociationSO", value, "test");
        }

        
        /// <summary>
        /// Gets or sets the serialized list
        /// </summary>
        public string SerializedValue { get; set; }

        // Do not use/delete this!!!!
        /// <summary>
        /// Gets or sets the list GUID for the List method
        /// </summary>
        public string AssociationMethod
        {
            get => GetOption("AssociationMethod", string.Empty);
            set => SetOption("AssociationMethod", value, string.Empty);
        }

        // Do not use/delete this!!!!
        /// <summary>
        /// Gets or sets the serialization Smart Object guid
        /// </summary>
        public string SerializationSO                                                   // this is the serialization SmartObject
        {
            get => GetOption("SerializationSO", string.Empty);
            set => SetOption("SerializationSO", value, string.Empty);
        }

        // Do not use/delete this!!!!
        /// <summary>
        /// Gets or sets the smart object columns configuration
        /// </summary>
        public string SmartObjectColumnsConfig
        {
            get => GetOption("SmartObjectColumnsConfig", string.Empty);
            set => SetOption("SmartObjectColumnsConfig", value, string.Empty);
        }

        // Do not use/delete this!!!!
        public IList<GridColumnConfig> ColumnSettings
        {
            // Deserialized on every get, so each read returns a new list and edits to it are not
            // stored unless the list is assigned back. Null when the config is empty or invalid.
            get => GridColumnConfig.DeserializeArray(SmartObjectColumnsConfig);
            set => SmartObjectColumnsConfig = GridColumnConfig.SerializeArray(value);
        }
        
        /// <summary>
        /// Gets or sets the object property that the value of this control will be stored in.
        /// </summary>
        public string Field
        {
            get => GetOption("field", string.Empty);
            set => SetOption("field", value, string.Empty);
        }

        /// <summary>
        /// Gets or sets the data type associated with the value of this control
        /// </summary>
        public string DataType
        {
            get => GetOption("dataType", string.Empty);
            set => SetOption("dataType", value, string.Empty);
        }
        /// <summary>
        /// Gets or sets if the table has to enable paging or not
        /// </summary>
        public bool usePaging
        {
            get => GetOption<bool>("usePaging", true);
            set => SetOption("usePaging", value, true);
        }
        
        /// <summary>
        /// Gets or sets if the SmartObject is dynamic
        /// </summary>
        public bool IsDynamic
        {
            get => GetOption<bool>("isDynamic", false);
            set => SetOption("isDynamic", value, false);
        }

        /// <summary>
        /// Gets or sets the pagesize based on rows
        /// </summary>
        public int PageRows
        {
            // Defaults to 10 rows per page.
            get => GetOption("PageRows", 10);
            set => SetOption("PageRows", value, 10);
        }
        
        /// <summary>
        /// Gets or sets if it's enable or not
        /// </summary>
        public bool IsEnabledGrid
        {
            get => GetOption<bool>("IsEnabledGrid", true);
            set => SetOption("IsEnabledGrid", value, true);
        }
        
        /// <summary>
        /// Gets or sets the visibility of the control via the Forms Designer
        /// </summary>
        public override bool IsVisible
        {
            get => GetOption("IsVisible", true);
            set => SetOption("IsVisible", value, true);
        }
        
        /// <summary>
        /// Gets or sets if the row can be selected
        /// </summary>
        public bool EnableSelectRows
        {
            get => GetOption("EnableSelectRows", true);
            set => SetOption("EnableSelectRows", value, true);
        }
        #endregion

        /// <summary>
        /// Child control creation
        /// </summary>
        protected override void CreateChildControls()
        {
            // This sets the outer element's style attribute to a full width.
            Attributes.Add("style", "width:100%");
            Panel divContainer = new Panel();
            divContainer.Attributes.Add("class", "stylewrapper");
                divContainer.Visible = true; 

            SourceCode.Forms.Web.Controls.Grid pagedGrid = new SourceCode.Forms.Web.Controls.Grid();
            // Prefixing with ClientID keeps the grid ID unique when several of these controls are
            // on one form.
            pagedGrid.ID = ClientID + "_SerializationGrid";
           
            pagedGrid.Width = new Unit(Width);
            // Design mode disables the grid and fixes it at 250x250, overriding the configured
            // width.
            if (State == 
                Shared.ControlState.Design)
            {
                pagedGrid.Enabled = false;
                pagedGrid.Height = new Unit(250);
                pagedGrid.Width = new Unit(250);
            }
            pagedGrid.Visible = true;
            pagedGrid.CssClass = "SerializationGrid";
            SourceCode.Forms.Web.Controls.GridColumn CheckBoxCol = new SourceCode.Forms.Web.Controls.GridColumn();
            CheckBoxCol.Sortable = false;
            CheckBoxCol.Resizable = false;
            CheckBoxCol.Width = "30px";
            // The first column is always a fixed 30px checkbox column for row selection and cannot
            // be sorted or resized.
            CheckBoxCol.EditTemplate = new FieldTemplate("yesno");
            pagedGrid.Columns.Add(CheckBoxCol);

            // make columns
            if (ColumnSettings != null)
            {
                foreach (var column in ColumnSettings)
                {
                    
                    // The column name is HTML-encoded before it becomes the column's identifier.
                    SourceCode.Forms.Web.Controls.GridColumn gridCol = new SourceCode.Forms.Web.Controls.GridColumn(HttpUtility.HtmlEncode(column.ColumnName));
                    try
                    {
                        // A null Type throws on ToLower, and the column then falls back to a text
                        // field.
                        gridCol.EditTemplate = new FieldTemplate(column.Type.ToLower());
                    }
                    catch (Exception ex)
                    {
                        gridCol.EditTemplate = new FieldTemplate("text");
                    }

                    if (!column.Visible)
                    {
                        gridCol.Hidden = true;
                    }
                    if (column.Sortable)
                    {
                        gridCol.Sortable = true;
                    }
                    else
                    {
                        gridCol.Sortable = false;
                    }
                    if (!String.IsNullOrEmpty(column.DisplayName))
                    {
                        gridCol.DisplayText = column.DisplayName;
                    }
                    if (!String.IsNullOrEmpty(column.Width))
                    {
                        gridCol.Width = column.Width;
                    }
                    
                    pagedGrid.Columns.Add(gridCol);

                }
            }
            else
            {
                // With no valid column config, three placeholder columns "Column 0" to "Column 2"
                // are shown.
                for (int x = 0; x < 3; x++)
                {
                    SourceCode.Forms.Web.Controls.GridColumn gridCol = new SourceCode.Forms.Web.Controls.GridColumn("Column " + x.ToString());
                    pagedGrid.Columns.Add(gridCol);
                }
            }

            divContainer.Controls.Add(pagedGrid);
         
            Controls.Add(divContainer);


            // The overlay is added after the grid so it sits on top, and its CSS class can block
            // interaction when the control is disabled.
            PanelInternal disableoverlay = new PanelInternal();

            disableoverlay.CssClass = "disable-overlay";
            Controls.Add(disableoverlay);

            base.CreateChildControls();
        }
    }
}
