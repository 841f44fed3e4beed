/*
 * A user control that holds descriptions of toolbar buttons in separate lists, one per attribute:
 * image, label, id, click script, disabled value and search flag. It also holds an image path
 * prefix. Each public property only reads or replaces its backing field. OnInit sets up empty
 * lists, which a page then fills through these properties.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;

public class Management_Controls_TopButtonBar : UserControl
{
    #region Members

    protected void Page_Load(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// Each list stays null until OnInit assigns a fresh empty one.
    /// </summary>
    private List<string> _image;
    private List<string> _label;
    private List<string> _id;
    private List<string> _onclick;
    private List<string> _disabled;
    private List<bool> _isSearch;
    private bool _showExpand;
    private string _imagePath;

    #endregion Members

    #region Properties

    public bool ShowExpand
    {
        get { return false; }
        set { _showExpand = value; }
    }

    public List<bool> IsSearch
    {
        get { return _isSearch; }
        set { _isSearch = value; }
    }

    public List<string> Disabled
    {
        get { return _disabled; }
        set { _disabled = value; }
    }

    public List<string> OnClick
    {
        get { return _onclick; }
        set { _onclick = value; }
    }

    /// <summary>
    /// This property is separate from the inherited Control.ID, which names the control itself.
    /// </summary>
    public List<string> _ID
    {
        get { return _id; }
        set { _id = value; }
    }

    public List<string> Label
    {
        get { return _label; }
        set { _label = value; }
    }

    public List<string> Image
    {
        get { return _image; }
        set { _image = value; }
    }

    public string ImagePath
    {
        get { return _imagePath; }
        set { _imagePath = value; }
    }

    #endregion Properties

    #region Functions

    /// <summary>
    /// Any lists or path assigned through the properties before initialization are replaced here,
    /// so callers must populate them afterwards.
    /// </summary>
    protected override void OnInit(EventArgs e)
    {
        _ID = new List<string>();
        Image = new List<string>();
        Label = new List<string>();
        OnClick = new List<string>();
        Disabled = new List<string>();
        IsSearch = new List<bool>();
        // The default prefix climbs four directory levels.
        ImagePath = "../../../../";
    }

    #endregion Functions
}
