using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

/// <summary>
/// This Control will create a Header with a bold label seperated by a little graphic, and a Top Toolbar.
/// </summary>

public partial class Management_Controls_Header : System.Web.UI.UserControl
{
    #region Private Members
    /// <summary>
    /// List of image strings for all right side button
    /// </summary>
    private List<string> _image;
    /// <summary>
    /// List of Name for all right side Button 
    /// </summary>
    private List<string> _label;
    /// <summary>
    /// List of Id for all right side Button 
    /// </summary>
    private List<string> _id;
    /// <summary>
    /// List of onclick event for all right side Button 
    /// </summary>
    private List<string> _onclick;
    /// <summary>
    /// List of Disabled with onclick event for all right side Button 
    /// </summary>
    private List<string> _disabled;
    /// <summary>
    /// Decide if Button or QueryField
    /// </summary>
    private List<bool> _isSearch;      
    /// <summary>
    /// Decides whether the expanded button should be visible or not
    /// </summary>
    private bool _showExpand;
    /// <summary>
    /// Path of Images 
    /// </summary>
    private string _imagePath;
    /// <summary>
    /// Header of Header 
    /// </summary>
    private string _header;
    #endregion

    #region Public Methods
    /// <summary>
    /// gets and sets the header text for the Header label
    /// </summary>
    public string Header
    {
        get { return _header; }
        set { _header = value; }
    }

    /// <summary>
    /// Gets and sets the visibility of the expand button
    /// </summary>
    public bool ShowExpand
    {
        get { return false;}
        set { _showExpand = value; }
    }

    /// <summary>
    /// Gets and sets the button or Query Search box. true = Search Search box
    /// </summary>
    public List<bool> IsSearch
    {
        get { return _isSearch; }
        set { _isSearch = value; }
    }

    /// <summary>
    /// Gets and sets the disabled button, it will not fire off onclick event.
    /// </summary>
    public List<string> Disabled
    {
        get { return _disabled; }
        set { _disabled = value; }
    }

    /// <summary>
    /// Gets and sets the OnClick Javascript function for each top toolbar button
    /// </summary>
    public List<string> OnClick
    {
        get { return _onclick; }
        set { _onclick = value; }
    }
    /// <summary>
    /// Gets and Sets the ID for each top toolbar button
    /// </summary>
    public List<string> _ID
    {
        get { return _id; }
        set { _id = value; }
    }
    /// <summary>
    ///  Gets and sets the Label for each top toolbar button
    /// </summary>
    public List<string> Label
    {
        get { return _label; }
        set { _label = value; }
    }
    /// <summary>
    /// Gets and sets the Image path for top tool bar
    /// </summary>
    public List<string> Image
    {
        get { return _image; }
        set { _image = value; }
    }
    /// <summary>
    /// Gets and sets the path for the images
    /// </summary>
    public string ImagePath
    {
        get { return _imagePath; }
        set { _imagePath = value; }
    }
    #endregion

    #region Page Events
    /// <summary>
    /// Overiding On Init to setup right side buttons
    /// </summary>
    /// <param name="e">EventArgs e</param>
    protected override void OnInit(EventArgs e)
    {
        // Every list is recreated empty on each request, so button definitions from an earlier
        // request are not kept.
        this._ID = new List<string>();
        this.Image = new List<string>();
        this.Label = new List<string>();
        this.OnClick = new List<string>();
        this.Disabled = new List<string>();
      	this.IsSearch = new List<bool>();
        // Default relative image prefix; a host can override it before load.
        this.ImagePath = "../../../../";   
    }

    /// <summary>
    /// Overiding on Page Load to setup Right side buttons
    /// </summary>
    /// <param name="sender">Sets Lebel, TopToolBar.Image, TopToolBar.Label, TopToolBar.OnClick, TopToolBar.Disabled, TopToolBar.IsSearch,TopToolBar.ShowExpand, </param>
    /// <param name="e"></param>
    protected void Page_Load(object sender, EventArgs e)
    {

        // Header and toolbar settings are copied to TopButtonBar1 on load. A host must set them
        // between Init, which resets them, and this point.
        this.lblHeader.Text = Header;
        // The list instances are passed by reference, so the toolbar and this header share the
        // same lists.
        this.TopButtonBar1._ID = this._ID;
        this.TopButtonBar1.Image = this.Image;
        this.TopButtonBar1.Label = this.Label;
        this.TopButtonBar1.OnClick = this.OnClick;
        this.TopButtonBar1.Disabled = this.Disabled;
        this.TopButtonBar1.IsSearch = this.IsSearch;
        // ShowExpand is read through its getter here.
        this.TopButtonBar1.ShowExpand = this.ShowExpand;
        this.TopButtonBar1.ImagePath = this.ImagePath;
    }

    #endregion
}
