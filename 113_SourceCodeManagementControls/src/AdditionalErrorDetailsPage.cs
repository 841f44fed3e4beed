/*
 * Shows one validation result's message and icon, then lists where that result was found in a tree
 * of reference locations. The constructor fills the message and icon. SetProvider must run before
 * Activate, because Activate uses the async task service that SetProvider resolves. Activate
 * queues a high-priority task that calls GetReferenceInfo. GetReferenceInfo moves onto the UI
 * thread, asks the deployment Session for reference info and hands the results to SetModel.
 * SetModel either fills the tree or disables it, and ValidateCancel blocks cancelling while the
 * tree's spinner is active.
 */
using SourceCode.ComponentModel;
using SourceCode.Deployment.Management;
using SourceCode.Management.Controls.Tree;
using SourceCode.Management.Controls.Tree.NodeControls;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SourceCode.Management.Controls.Framework;

namespace SourceCode.Management.Controls
{
  public class AdditionalErrorDetailsPage : UserControl, IPage
  {
    /// <summary>
    /// The result shown on this page; it is also the input for building the reference query in
    /// GetReferenceInfo.
    /// </summary>
    private readonly ValidationResult _result;
    private IServiceProvider          _provider;
    private IUIFrameworkService       _uiService;

    public AdditionalErrorDetailsPage( ValidationResult result )
    {
      InitializeComponent();

      _result             = result;
      txtMainMessage.Text = result.Message;

      // Only a Warning result gets the warning image; every other result type gets the error
      // image.
      picBImage.Image = result.Type == ValidationResultType.Warning ? UIModelConstants.DisplayWarningImage : UIModelConstants.DisplayErrorImage;
    }

    /// <summary>
    /// Resolves the UI service as required and the async task service as optional; the async
    /// service is filled only if it is still unset. A null provider leaves both services as they
    /// were.
    /// </summary>
    public void SetProvider( IServiceProvider parentProvider )
    {
      this._provider = parentProvider;

      if ( this._provider != null )
      {
        this._uiService = this._provider.GetRequiredService<IUIFrameworkService>();
        if ( _asyncService == null )
        {
          _asyncService = _provider.GetService<IAsyncTaskManagerService>();
        }
      }
    }

    private IAsyncTaskManagerService _asyncService = null;

    /// <summary>
    /// The spinner is turned on before the query, and the finally block turns it off even if
    /// GetReferenceInfo throws; the label shows the retrieving text while the queued task is
    /// pending.
    /// </summary>
    public void Activate()
    {
      _asyncService.Enqueue( QueuePriority.High, () =>
        {
          try
          {
            TreeView.SpinnerActive = true;
            GetReferenceInfo();
          }
          finally
          {
            TreeView.SpinnerActive = false;
          }
        } );

      Text = Resources.ValidationDetailsTitle;

      lbAdditionalInformation.Text = Resources.ReferenceInfoRetrievingInformation;
    }

    /// <summary>
    /// When called off the UI thread, this method posts itself with BeginInvoke and returns at
    /// once, so the query and SetModel run later on the UI thread.
    /// </summary>
    private void GetReferenceInfo()
    {
      if ( InvokeRequired )
      {
        this.BeginInvoke( new MethodInvoker( () => GetReferenceInfo() ) );
        return;
      }

      var deploymentSession = _provider.GetService<Session>();
      // The query options are built from the stored result, and the returned object is cast to
      // ValidationResults.
      var queryResults      = (ValidationResults)deploymentSession.GetReferenceInfo( QueryValidationOptions.Create( _result ) );

      SetModel( null, new SetModelEventArgs( queryResults ) );
    }
    public delegate void SetModelEventHandler( object sender, SetModelEventArgs e );

    /// <summary>
    /// Uses a blocking Invoke to reach the UI thread. With one or more results the tree gets a new
    /// model and the label says where the error was found; with zero results the label says there
    /// is nothing more and the tree is disabled.
    /// </summary>
    private void SetModel( object sender, SetModelEventArgs e )
    {
      if ( InvokeRequired )
      {
        Invoke( new SetModelEventHandler( SetModel ), new object[] { sender, e } );
        return;
      }

      if ( e.ReferenceResults.Count > 0 )
      {
        var treeViewModel = new ValidationDetailsContextView( e.ReferenceResults );

        TreeView.Model = treeViewModel;
        TreeView.Refresh();

        lbAdditionalInformation.Text = Resources.ReferenceInfoErrorInFollowingLocations;
      }
      else
      {
        lbAdditionalInformation.Text = Resources.ReferenceInfoNoAdditionalInformation;
        TreeView.Enabled             = false;
      }
    }

    public void Deactivate()
    {
    }

    public bool IsDirty => false;

    public bool Cancel()
    {
      return true;
    }

    public bool Finish()
    {
      return true;
    }

    public string Description
    {
      get => throw new NotImplementedException();
      set => throw new NotImplementedException();
    }

    public int HelpID { get; set; }

    public bool SetMinimumSizeToInitialSize { get; set; }

    public bool ValidateAccept()
    {
      return true;
    }

    public bool ValidateCancel()
    {
      // Cancelling is refused while the spinner is active; ValidateClose delegates here, so
      // closing is blocked too.
      if ( TreeView.SpinnerActive == true )
      {
        return false;
      }

      return true;
    }

    public bool ValidateClose()
    {
      return ( this as IPage ).ValidateCancel();
    }

    public object GetService( Type serviceType )
    {
      throw new NotImplementedException();
    }

    #region Events

    private void AdditionalErrorDetailsPage_Load( object sender, EventArgs e )
    {
      // Treats the provider as the hosting dialog and shrinks it. For example, a width of 800
      // becomes 785 and then 760, a net 40 pixels, while the height loses 25.
      var dialogBox = ( _provider as frmDialog );
      dialogBox.Width = dialogBox.Width - 15;
      dialogBox.Width = dialogBox.Width - 25;
      dialogBox.Height = dialogBox.Height - 25;
    }

    #endregion 

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose( bool disposing )
    {
      if ( disposing && ( components != null ) )
      {
        components.Dispose();
      }

      // Drops the provider and UI service references after the designer components are disposed.
      this._uiService = null;
      this._provider  = null;

      base.Dispose( disposing );
    }

    #region Component Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.txtMainMessage = new System.Windows.Forms.TextBox();
      this.lbAdditionalInformation = new System.Windows.Forms.Label();
      this.picBImage = new System.Windows.Forms.PictureBox();
      this.TreeView = new SourceCode.Management.Controls.Tree.TreeViewAdv();
      this.cName = new SourceCode.Management.Controls.Tree.TreeColumn();
      this.cType = new SourceCode.Management.Controls.Tree.TreeColumn();
      this.cMessage = new SourceCode.Management.Controls.Tree.TreeColumn();
      this.ncIcon = new SourceCode.Management.Controls.Tree.NodeControls.NodeIcon();
      this.ncName = new SourceCode.Management.Controls.Tree.NodeControls.NodeTextBox();
      this.ncType = new SourceCode.Management.Controls.Tree.NodeControls.NodeTextBox();
      this.ncMessage = new SourceCode.Management.Controls.Tree.NodeControls.NodeTextBox();
      ((System.ComponentModel.ISupportInitialize)(this.picBImage)).BeginInit();
      this.SuspendLayout();
      // 
      // txtMainMessage
      // 
      this.txtMainMessage.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left )
            | System.Windows.Forms.AnchorStyles.Right ) ) );
      this.txtMainMessage.BorderStyle = System.Windows.Forms.BorderStyle.None;
      this.txtMainMessage.Location = new System.Drawing.Point( 45, 13 );
      this.txtMainMessage.Multiline = true;
      this.txtMainMessage.Name = "txtMainMessage";
      this.txtMainMessage.ReadOnly = true;
      this.txtMainMessage.Size = new System.Drawing.Size( 661, 46 );
      this.txtMainMessage.TabIndex = 10;
      this.txtMainMessage.TabStop = false;
      // 
      // lbAdditionalInformation
      // 
      this.lbAdditionalInformation.AutoSize = true;
      this.lbAdditionalInformation.Location = new System.Drawing.Point( 4, 68 );
      this.lbAdditionalInformation.Name = "lbAdditionalInformation";
      this.lbAdditionalInformation.Size = new System.Drawing.Size( 223, 13 );
      this.lbAdditionalInformation.TabIndex = 4;
      this.lbAdditionalInformation.Text = "The error was found in the following locations:";
      // 
      // picBImage
      // 
      this.picBImage.Image = Resources.DeployError;
      this.picBImage.InitialImage = Resources.DisplayError;
      this.picBImage.Location = new System.Drawing.Point( 7, 13 );
      this.picBImage.Name = "picBImage";
      this.picBImage.Size = new System.Drawing.Size( 32, 32 );
      this.picBImage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
      this.picBImage.TabIndex = 5;
      this.picBImage.TabStop = false;
      // 
      // TreeView
      // 
      this.TreeView.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom )
            | System.Windows.Forms.AnchorStyles.Left )
            | System.Windows.Forms.AnchorStyles.Right ) ) );
      this.TreeView.BackColor = System.Drawing.SystemColors.Window;
      this.TreeView.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
      this.TreeView.Columns.Add( this.cName );
      this.TreeView.Columns.Add( this.cType );
      this.TreeView.Columns.Add( this.cMessage );
      this.TreeView.DefaultToolTipProvider = null;
      this.TreeView.DisplayDraggingNodes = true;
      this.TreeView.DragDropMarkColor = System.Drawing.Color.Black;
      this.TreeView.EnableWaitSpinner = false;
      this.TreeView.FullRowSelect = true;
      this.TreeView.Indent = 15;
      this.TreeView.LineColor = System.Drawing.SystemColors.ControlDark;
      this.TreeView.LoadOnDemand = true;
      this.TreeView.Location = new System.Drawing.Point( 0, 88 );
      this.TreeView.Name = "TreeView";
      this.TreeView.NodeControls.Add( this.ncIcon );
      this.TreeView.NodeControls.Add( this.ncName );
      this.TreeView.NodeControls.Add( this.ncType );
      this.TreeView.NodeControls.Add( this.ncMessage );
      this.TreeView.RowHeight = 17;
      this.TreeView.SelectedNode = null;
      this.TreeView.ShowLines = false;
      this.TreeView.ShowNodeToolTips = true;
      this.TreeView.ShowPlusMinus = false;
      this.TreeView.Size = new System.Drawing.Size( 706, 365 );
      this.TreeView.SpinnerActive = false;
      this.TreeView.SpinnerText = null;
      this.TreeView.TabIndex = 0;
      this.TreeView.UseColumns = true;
      // 
      // cName
      // 
      this.cName.Header = "Name";
      this.cName.MinColumnWidth = 100;
      this.cName.SortOrder = System.Windows.Forms.SortOrder.None;
      this.cName.TooltipText = null;
      this.cName.Width = 250;
      // 
      // cType
      // 
      this.cType.Header = "Type";
      this.cType.MinColumnWidth = 50;
      this.cType.SortOrder = System.Windows.Forms.SortOrder.None;
      this.cType.TooltipText = null;
      this.cType.Width = 120;
      // 
      // cMessage
      // 
      this.cMessage.Header = "Message";
      this.cMessage.SortOrder = System.Windows.Forms.SortOrder.None;
      this.cMessage.TooltipText = null;
      this.cMessage.Width = 325;
      // 
      // ncIcon
      // 
      this.ncIcon.DataPropertyName = "Image";
      this.ncIcon.LeftMargin = 1;
      this.ncIcon.ParentColumn = this.cName;
      this.ncIcon.ScaleMode = SourceCode.Management.Controls.Tree.ImageScaleMode.Clip;
      // 
      // ncName
      // 
      this.ncName.DataPropertyName = "Name";
      this.ncName.IncrementalSearchEnabled = true;
      this.ncName.LeftMargin = 3;
      this.ncName.ParentColumn = this.cName;
      // 
      // ncType
      // 
      this.ncType.DataPropertyName = "Type";
      this.ncType.IncrementalSearchEnabled = true;
      this.ncType.LeftMargin = 3;
      this.ncType.ParentColumn = this.cType;
      // 
      // ncMessage
      // 
      this.ncMessage.DataPropertyName = "Message";
      this.ncMessage.IncrementalSearchEnabled = true;
      this.ncMessage.LeftMargin = 3;
      this.ncMessage.ParentColumn = this.cMessage;
      // 
      // AdditionalErrorDetailsPage
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add( this.TreeView );
      this.Controls.Add( this.picBImage );
      this.Controls.Add( this.lbAdditionalInformation );
      this.Controls.Add( this.txtMainMessage );
      this.Name = "AdditionalErrorDetailsPage";
      this.Size = new System.Drawing.Size( 709, 456 );
      this.Load += new System.EventHandler( this.AdditionalErrorDetailsPage_Load );
      ( (System.ComponentModel.ISupportInitialize)( this.picBImage ) ).EndInit();
      this.ResumeLayout( false );
      this.PerformLayout();

    }

    #endregion

    private IContainer components;
    private TextBox txtMainMessage;
    private Label lbAdditionalInformation;
    private PictureBox picBImage;
    private TreeViewAdv TreeView;
    private NodeIcon ncIcon;
    private NodeTextBox ncName;
    private NodeTextBox ncType;
    private NodeTextBox ncMessage;
    private TreeColumn cName;
    private TreeColumn cType;
    private TreeColumn cMessage;
  }
}
