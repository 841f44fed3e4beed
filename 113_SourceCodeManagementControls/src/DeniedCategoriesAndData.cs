/*
 * Shows a page listing the objects the user was denied rights to, for view or modify rights. The
 * constructor sets the title, the error image and every label text, with the second label chosen
 * from the rights argument. It then fills a details list view from the given TypeRef sequence.
 * Most IPage members are no-ops that accept, and SetProvider only stores the provider and its UI
 * service.
 */
using SourceCode.ComponentModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SourceCode.Management.Controls.Framework;

namespace SourceCode.Management.Controls
{
  public class DeniedCategoriesAndData : UserControl, IPage
  {
    IEnumerable<TypeRef> _categoryDeniedObjects;
    private IServiceProvider _provider;
    private IUIFrameworkService _uiService;

    public DeniedCategoriesAndData( IEnumerable<TypeRef> categoryDeniedObjects, string rights = "view" )
    {
      InitializeComponent();

      _categoryDeniedObjects = categoryDeniedObjects;

      Text = Resources.DeniedCategoriesAndDataTitle;

      picError.Image = UIModelConstants.DisplayErrorImage;

      lblDenyErrorTop.Text = Resources.DeniedCategoriesAndDataErrorTop;

      // Matching ignores case, so "View" or "MODIFY" also match; any other value leaves the
      // designer's default text on this label.
      if ( string.Equals( rights, "view", StringComparison.InvariantCultureIgnoreCase ) )
      {
        lblDenyErrorMiddle1.Text = Resources.DeniedCategoriesAndDataErrorMiddlePart1ForViewRights;
      }
      else if ( string.Equals( rights, "modify", StringComparison.InvariantCultureIgnoreCase ) )
      {
        lblDenyErrorMiddle1.Text = Resources.DeniedCategoriesAndDataErrorMiddlePart1ForModifyRights;
      }

      lblDenyErrorMiddle2.Text = Resources.DeniedCategoriesAndDataErrorMiddlePart2;

      lblDenyErrorBottom.Text = Resources.DeniedCategoriesAndDataErrorBottom;

      PopulateListView();
    }

    /// <summary>
    /// Only forwards to the base property.
    /// </summary>
    public override string Text
    {
      get { return base.Text; }
      set { base.Text = value; }
    }

    /// <summary>
    /// BeginUpdate and EndUpdate wrap the loop so the list repaints once, not once per added row.
    /// Each row takes its Type column from the first item of the parsed namespace, its Name from
    /// the TypeRef, and its Location from the second item, so the namespace must parse to at least
    /// two items.
    /// </summary>
    private void PopulateListView()
    {
      lvDeniedListView.BeginUpdate();

      foreach( TypeRef typeRef in _categoryDeniedObjects )
      {
        ListViewItem li  = new ListViewItem();
        var          fns = FormalNamespace.Parse( typeRef.Namespace );

        li.Text = fns[ 0 ].ItemName;

        li.SubItems.Add( typeRef.Name );

        li.SubItems.Add( fns[ 1 ].ItemName );

        lvDeniedListView.Items.Add( li );
      }

      // A width of -1 sizes the Location column to its longest item; this is done after all rows
      // are added so every entry is measured.
      lvDeniedListView.Columns["cLocation"].Width = -1;

      lvDeniedListView.EndUpdate();
    }

    /// <summary>
    /// Sets the provider.
    /// </summary>
    /// <param name="parentProvider">The parent provider.</param>
    public void SetProvider( IServiceProvider parentProvider )
    {
      // A null provider also clears the UI service, so no earlier service is left behind.
      _provider = parentProvider;
      if( _provider != null )
      {
        _uiService = _provider.GetRequiredService<IUIFrameworkService>();
      }
      else
      {
        _uiService = null;
      }
    }

    public void Activate()
    {
    }

    public void Deactivate()
    {
    }

    public bool IsDirty
    {
      get { return false; }
    }

    public string Description
    {
      get { throw new NotImplementedException(); }
      set { throw new NotImplementedException(); }
    }

    public int HelpID { get; set; }
    /// <summary>
    /// Defaults to true on this page.
    /// </summary>
    public bool SetMinimumSizeToInitialSize { get; set; } = true;

    public bool Cancel()
    {
      return true;
    }

    public bool Finish()
    {
      return true;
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
      // Goes through the IPage interface to ValidateCancel, which always accepts.
      return ( this as IPage ).ValidateCancel();
    }

    /// <summary>
    /// Explicit interface implementation, so this method can be reached only through
    /// IServiceProvider.
    /// </summary>
    object IServiceProvider.GetService( Type serviceType )
    {
      throw new NotImplementedException();
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose( bool disposing )
    {
      if( disposing && ( components != null ) )
      {
        components.Dispose();
      }

      // Releases the provider and UI service references after the designer components are
      // disposed.
      this._uiService = null;
      this._provider = null;

      base.Dispose( disposing );
    }

    #region Component Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.lvDeniedListView = new System.Windows.Forms.ListView();
      this.cType = new System.Windows.Forms.ColumnHeader();
      this.cName = new System.Windows.Forms.ColumnHeader();
      this.cLocation = new System.Windows.Forms.ColumnHeader();
      this.panel1 = new System.Windows.Forms.Panel();
      this.lblDenyErrorMiddle2 = new System.Windows.Forms.Label();
      this.lblDenyErrorBottom = new System.Windows.Forms.Label();
      this.lblDenyErrorMiddle1 = new System.Windows.Forms.Label();
      this.lblDenyErrorTop = new System.Windows.Forms.Label();
      this.picError = new System.Windows.Forms.PictureBox();
      this.panel1.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.picError)).BeginInit();
      this.SuspendLayout();
      // 
      // lvDeniedListView
      // 
      this.lvDeniedListView.Columns.AddRange( new System.Windows.Forms.ColumnHeader[] {
            this.cType,
            this.cName,
            this.cLocation} );
      this.lvDeniedListView.Dock = System.Windows.Forms.DockStyle.Fill;
      this.lvDeniedListView.FullRowSelect = true;
      this.lvDeniedListView.Location = new System.Drawing.Point( 0, 113 );
      this.lvDeniedListView.Name = "lvDeniedListView";
      this.lvDeniedListView.Size = new System.Drawing.Size( 937, 273 );
      this.lvDeniedListView.TabIndex = 2;
      this.lvDeniedListView.UseCompatibleStateImageBehavior = false;
      this.lvDeniedListView.View = System.Windows.Forms.View.Details;
      // 
      // cType
      // 
      this.cType.Name = "cType";
      this.cType.Text = "Type";
      this.cType.Width = 150;
      // 
      // cName
      // 
      this.cName.Name = "cName";
      this.cName.Text = "Name";
      this.cName.Width = 250;
      // 
      // cLocation
      // 
      this.cLocation.Name = "cLocation";
      this.cLocation.Text = "Location";
      this.cLocation.Width = 533;
      // 
      // panel1
      // 
      this.panel1.Controls.Add( this.lblDenyErrorMiddle2 );
      this.panel1.Controls.Add( this.lblDenyErrorBottom );
      this.panel1.Controls.Add( this.lblDenyErrorMiddle1 );
      this.panel1.Controls.Add( this.lblDenyErrorTop );
      this.panel1.Controls.Add( this.picError );
      this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
      this.panel1.Location = new System.Drawing.Point( 0, 0 );
      this.panel1.Name = "panel1";
      this.panel1.Size = new System.Drawing.Size( 937, 113 );
      this.panel1.TabIndex = 3;
      // 
      // lblDenyErrorMiddle2
      // 
      this.lblDenyErrorMiddle2.AutoSize = true;
      this.lblDenyErrorMiddle2.Location = new System.Drawing.Point( 5, 65 );
      this.lblDenyErrorMiddle2.Name = "lblDenyErrorMiddle2";
      this.lblDenyErrorMiddle2.Size = new System.Drawing.Size( 354, 13 );
      this.lblDenyErrorMiddle2.TabIndex = 4;
      this.lblDenyErrorMiddle2.Text = "Contact a CALRELIO Security Administrator to assist you in resolving these issues.";
      // 
      // lblDenyErrorBottom
      // 
      this.lblDenyErrorBottom.AutoSize = true;
      this.lblDenyErrorBottom.Location = new System.Drawing.Point( 5, 89 );
      this.lblDenyErrorBottom.Name = "lblDenyErrorBottom";
      this.lblDenyErrorBottom.Size = new System.Drawing.Size( 304, 13 );
      this.lblDenyErrorBottom.TabIndex = 3;
      this.lblDenyErrorBottom.Text = "Here is the list of objects that you have been denied access to:";
      // 
      // lblDenyErrorMiddle1
      // 
      this.lblDenyErrorMiddle1.AutoSize = true;
      this.lblDenyErrorMiddle1.Location = new System.Drawing.Point( 5, 52 );
      this.lblDenyErrorMiddle1.Name = "lblDenyErrorMiddle1";
      this.lblDenyErrorMiddle1.Size = new System.Drawing.Size( 485, 13 );
      this.lblDenyErrorMiddle1.TabIndex = 2;
      this.lblDenyErrorMiddle1.Text = "You must have view rights to all objects in the system to perform packaging and d" +
          "eployment activities.";
      // 
      // lblDenyErrorTop
      // 
      this.lblDenyErrorTop.AutoSize = true;
      this.lblDenyErrorTop.Location = new System.Drawing.Point( 44, 17 );
      this.lblDenyErrorTop.Name = "lblDenyErrorTop";
      this.lblDenyErrorTop.Size = new System.Drawing.Size( 204, 13 );
      this.lblDenyErrorTop.TabIndex = 1;
      this.lblDenyErrorTop.Text = "Deny rights detected. Unable to continue.";
      // 
      // picError
      // 
      this.picError.Location = new System.Drawing.Point( 6, 8 );
      this.picError.Name = "picError";
      this.picError.Size = new System.Drawing.Size( 32, 32 );
      this.picError.TabIndex = 0;
      this.picError.TabStop = false;
      // 
      // DeniedCategoriesAndData
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add( this.lvDeniedListView );
      this.Controls.Add( this.panel1 );
      this.Name = "DeniedCategoriesAndData";
      this.Size = new System.Drawing.Size( 937, 386 );
      this.panel1.ResumeLayout( false );
      this.panel1.PerformLayout();
      ( (System.ComponentModel.ISupportInitialize)( this.picError ) ).EndInit();
      this.ResumeLayout( false );

    } 
    #endregion

    private IContainer components;
    private ListView lvDeniedListView;
    private ColumnHeader cType;
    private ColumnHeader cName;
    private ColumnHeader cLocation;
    private Panel panel1;
    private Label lblDenyErrorBottom;
    private Label lblDenyErrorMiddle1;
    private Label lblDenyErrorTop;
    private PictureBox picError;
    private Label lblDenyErrorMiddle2;
  }
}
