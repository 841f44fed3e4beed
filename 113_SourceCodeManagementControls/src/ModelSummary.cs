/*
 * A wizard page that collects a package name, description and folder, then saves the view model's
 * query context to a .kspx file in that folder. The host calls SetProvider, which supplies the
 * services, and then Activate, which fills any empty fields from the Original* properties, the
 * last stored location or the user's Personal folder. ValidateAccept checks the name and folder
 * only while the page is active. Finish writes the name, description and default page into the
 * model, asks before overwriting an existing file, saves, and stores the folder so the next
 * Activate proposes it again.
 */
namespace SourceCode.Management.Controls
#region Using Directives
{
  using System;
  using System.IO;
  using System.Linq;
  using System.Text;
  using System.Windows.Forms;

  using SourceCode.Management.Controls.Framework;
  #endregion

  /// <summary>
  /// Summary page for creating a package.
  /// </summary>
  public class ModelSummary : UserControl, IPage
  {
    #region Ctor/private data
    /// <summary>
    /// Appended in Finish when the name lacks it, and used by GetValidPackageName when probing for
    /// a free file name.
    /// </summary>
    private const string DefaultFileExtension = ".kspx";
    /// <summary>
    /// Base for generated names; GetValidPackageName always adds a number, so the first proposal is
    /// "Package1".
    /// </summary>
    private const string DefaultFileName = "Package";

    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Label label1;
    private SourceCode.Management.Controls.Tree.TreeColumn clmnTreeName;
    private SourceCode.Management.Controls.Tree.TreeColumn clmnTreeType;
    private SourceCode.Management.Controls.Tree.NodeControls.NodeStateIcon nCtrlTreeIcon;
    private SourceCode.Management.Controls.Tree.NodeControls.NodeTextBox nCtrlTreeName;
    private SourceCode.Management.Controls.Tree.NodeControls.NodeTextBox nCtrlTreeType;
    private System.Windows.Forms.TextBox txtLocation;
    private System.Windows.Forms.TextBox txtDescription;
    private System.Windows.Forms.TextBox txtName;
    private System.Windows.Forms.Label lblPackageLocation;
    private System.Windows.Forms.Label lblPackageDescr;
    private System.Windows.Forms.Label lblPackageName;
    private System.Windows.Forms.Label lblPackageSummaryTopDescr;
    private System.Windows.Forms.Button btnBrowse;

    /// <summary>
    /// Set by SetProvider; Activate and Finish read the data store service from it, and Model uses
    /// it to find the wizard host.
    /// </summary>
    private System.IServiceProvider _provider;
    /// <summary>
    /// Resolved in SetProvider and used for every error box and overwrite prompt, so SetProvider
    /// must run before ValidateAccept or Finish.
    /// </summary>
    private IUIFrameworkService _uiService;
    /// <summary>
    /// Comes from the constructor, or is filled in lazily by Model when the page was built without
    /// one.
    /// </summary>
    private ViewModel _model;
    private System.Windows.Forms.Label label2;
    /// <summary>
    /// Set by Activate and cleared by Deactivate; while false, ValidateAccept passes without
    /// checking the fields.
    /// </summary>
    private bool _active;

    /// <summary>
    /// Original Location
    /// </summary>
    public string OriginalLocation
    {
      // When not empty, Activate uses this folder instead of the stored or Personal folder.
      get;
      set;
    }

    /// <summary>
    /// Original File name
    /// </summary>
    public string OriginalFileName
    {
      // When not empty, Activate shows this name instead of generating a free one.
      get;
      set;
    }

    /// <summary>
    /// Original description
    /// </summary>
    public string OriginalDescription
    {
      // When not empty, Activate copies it into the description box.
      get;
      set;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ModelSummary"/> class.
    /// </summary>
    public ModelSummary()
    {
      this.InitializeComponent();
    }


    /// <summary>
    /// Initializes a new instance of the <see cref="ModelSummary"/> class.
    /// </summary>
    /// <param name="model">The model.</param>
    public ModelSummary(ViewModel model) : this()
    {
      // Field labels get a trailing colon, e.g. a PackageName resource of "Name" shows as "Name:".
      _model = model;
      Text = Resources.CreatePackage;
      Description = Resources.PackageSummaryTopDescriptionStart;
      lblPackageName.Text = string.Format("{0}:", Resources.PackageName);
      lblPackageDescr.Text = string.Format("{0}:", Resources.Description);
      lblPackageLocation.Text = string.Format("{0}:", Resources.Location);
    }

    /// <summary>
    /// Gets the valid name of the package.
    /// </summary>
    /// <param name="packageName">Name of the package.</param>
    /// <returns>Package Name</returns>
    /// <summary>
    /// The package's view model; a page built without one (the start page of a new package) takes the view of
    /// the wizard's package content page.
    /// </summary>
    private ViewModel Model
    {
      get
      {
        // Takes the first ModelTreeControl page whose tree model is a ViewModel. If the provider,
        // host service or such a page is missing, the result is null and the lookup is tried again
        // on the next access.
        if (_model == null)
          _model = _provider?.GetService<IWizardHostService>()?.Pages.OfType<ModelTreeControl>().Select(x => x.TreeView.Model as ViewModel).FirstOrDefault(x => x != null);
        return _model;
      }
    }

    /// <summary>
    /// Probes txtLocation for numbered names until one has no file: if Package1.kspx exists but
    /// Package2.kspx does not, the result is "Package2". The name is returned without the
    /// extension. Activate sets the location first so the probe runs against the folder the user
    /// will see.
    /// </summary>
    private string GetValidPackageName(string packageName)
    {
      int cnt = 1;
      var pkgBaseName = packageName + cnt;
      var testPath = Path.Combine(txtLocation.Text, pkgBaseName + DefaultFileExtension);
      while (File.Exists(testPath))
      {
        cnt++;
        pkgBaseName = packageName + cnt;
        testPath = Path.Combine(txtLocation.Text, pkgBaseName + DefaultFileExtension);
      }

      return pkgBaseName;
    }

    #endregion

    #region Properties
    /// <summary>
    /// Gets or sets a value indicating whether [set minimum size to initial size].
    /// </summary>
    /// <value>
    /// 	<c>true</c> if [set minimum size to initial size]; otherwise, <c>false</c>.
    /// </value>
    public bool SetMinimumSizeToInitialSize { get; set; }

    /// <summary>
    /// Gets or sets the text.
    /// </summary>
    /// <value>The text.</value>
    public override string Text
    {
      get
      {
        return base.Text;
      }
      set
      {
        base.Text = value;
      }
    }

    /// <summary>
    /// Gets or sets the description.
    /// </summary>
    /// <value>The description.</value>
    public string Description
    {
      get
      {
        return lblPackageSummaryTopDescr.Text;
      }
      set
      {
        lblPackageSummaryTopDescr.Text = value;
      }
    }

    /// <summary>
    /// Gets or sets the help ID.
    /// </summary>
    /// <value>The help ID.</value>
    public int HelpID
    {
      get;
      set;
    }
    #endregion

    #region IPage Implementation
    /// <summary>
    /// Sets the provider.
    /// </summary>
    /// <param name="provider">The provider.</param>
    void IPage.SetProvider(IServiceProvider provider)
    {
      _provider = provider;
      if (_provider != null)
        _uiService = _provider.GetRequiredService<IUIFrameworkService>();
      else
        _uiService = null;
    }

    /// <summary>
    /// Activates this instance.
    /// </summary>
    public void Activate()
    {
      // Fields are filled only while the location box is empty, so returning to the page keeps
      // what the user typed.
      _active = true;
      if (string.IsNullOrEmpty(txtLocation.Text))
      {
        string defaultLocation = "";
        //determine specified location
        if (string.IsNullOrEmpty(OriginalLocation))
        {
          // This lookup runs on _provider directly, so SetProvider must have supplied a provider
          // by now.
          var dsService = _provider.GetService<IDataStoreService>();
          if (dsService != null)
          {
            // Finish writes this same key after a successful save.
            var lastLoc = dsService.GetValue(Resources.LocationStoreConstant);
            if (lastLoc != null)
            {
              defaultLocation = lastLoc.ToString();
            }
          }
          
          //just use users home folder
          if (string.IsNullOrEmpty(defaultLocation))
            defaultLocation = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        }
        else
        {
          defaultLocation = OriginalLocation;
        }

        txtLocation.Text = defaultLocation;

        if (string.IsNullOrEmpty(OriginalFileName))
        {
          txtName.Text = GetValidPackageName(DefaultFileName);
        }
        else
        {
          txtName.Text = OriginalFileName;
        }


        if (!string.IsNullOrEmpty(OriginalDescription))
        {
          txtDescription.Text = OriginalDescription;
        }

      }
    }

    /// <summary>
    /// Deactivates this instance.
    /// </summary>
    public void Deactivate()
    {
      _active = false;
    }

    /// <summary>
    /// Gets a value indicating whether this instance is dirty.
    /// </summary>
    /// <value>
    /// 	<c>true</c> if this instance is dirty; otherwise, <c>false</c>.
    /// </value>
    bool IPage.IsDirty
    {
      get
      {
        // The page counts as dirty once the model's root has any child node; a model without a
        // root is never dirty.
        return this.Model.RootNode == null ? false : this.Model.RootNode.Nodes.Count > 0;
      }
    }

    /// <summary>
    /// Validates the accept.
    /// </summary>
    /// <returns></returns>
    bool IPage.ValidateAccept()
    {
      // Only the page that is currently shown blocks the wizard.
      if (!_active)
        return true;

      var msgSb = new StringBuilder();
      Control firstprob = null;
      // An empty name, or one that is only an extension such as ".kspx", leaves nothing before the
      // extension and is rejected.
      if (string.IsNullOrEmpty(Path.GetFileNameWithoutExtension(txtName.Text)))
      {
        msgSb.AppendLine(txtName.Text);
        msgSb.AppendLine(Resources.InvalidName);
        firstprob = txtName;
      }

      if (!Directory.Exists(txtLocation.Text))
      {
        msgSb.AppendLine(txtLocation.Text);
        msgSb.AppendLine(Resources.InvalidLocationName);
        // Both problems go into one message, and focus goes to the first one, checking the name
        // before the location.
        if (firstprob == null)
          firstprob = txtLocation;
      }

      if (msgSb.Length > 0)
      {
        if (firstprob != null)
          firstprob.Focus();
        _uiService.ShowError(null, msgSb.ToString(), this.FindForm());
        return false;
      }

      return true;
    }

    /// <summary>
    /// Validates the close.
    /// </summary>
    /// <returns></returns>
    bool IPage.ValidateClose()
    {
      // Closing uses the cancel rule, which always allows it.
      return ((IPage)this).ValidateCancel();
    }

    /// <summary>
    /// Cancels this instance.
    /// </summary>
    /// <returns></returns>
    bool IPage.Cancel()
    {
      return true;
    }
    /// <summary>
    /// Gets the service.
    /// </summary>
    /// <param name="serviceType">Type of the service.</param>
    /// <returns></returns>
    object IServiceProvider.GetService(Type serviceType)
    {
      // Lets the page act as a service provider by forwarding to the host's provider, or returning
      // null before SetProvider.
      return _provider == null ? null : _provider.GetService(serviceType);
    }
    #endregion

    /// <summary>
    /// Handles the Click event of the btnBrowse control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
    private void btnBrowse_Click(object sender, EventArgs e)
    {
      using (FolderBrowserDialog fbrowser = new FolderBrowserDialog())
      {
        // The dialog opens at the current location; the box changes only when the user confirms
        // with OK.
        fbrowser.SelectedPath = txtLocation.Text;
        fbrowser.Description = Resources.LocationDescription;
        if (fbrowser.ShowDialog() == DialogResult.OK)
        {
          txtLocation.Text = fbrowser.SelectedPath;
        }
      }
    }

    #region IWizardPage Members

    /// <summary>
    /// This method shouldn't follow normal rules..,
    /// cancelling the dialog, shouldn't set the package to NULL
    /// </summary>
    /// <returns></returns>
    public bool ValidateCancel()
    {
      return true;
    }

    /// <summary>
    /// Finishes this instance.
    /// </summary>
    /// <returns></returns>
    public bool Finish()
    {
      try
      {

        // The model is changed before the overwrite prompt, so declining still leaves the new name
        // and description in it. A null Model or a query context of another type throws here and
        // is reported by the catch below.
        var qcModel = (SourceCode.ComponentModel.Model)Model.QueryContext;
        qcModel.Name = txtName.Text;
        qcModel.Description = txtDescription.Text;

        var pkgName = txtName.Text;
        // For example, "Sales" becomes "Sales.kspx", while "Sales.kspx" stays as typed.
        if (!pkgName.EndsWith(DefaultFileExtension))
          pkgName += DefaultFileExtension;

        // save default page setting
        if (Model is ModelView)
        {
          var view = (ModelView)Model;
          // "0" is stored when the view has no default node; otherwise the node's id is stored as
          // text.
          var defVal = view.DefaultNode != null ? view.DefaultNode.UnderlyingItem.Id.ToString() : "0";
          qcModel.ModelProperties[Resources.DefaultPageSettingName] = defVal;
        }

        var kspxPath = Path.Combine(txtLocation.Text, pkgName);
        if (File.Exists(kspxPath))
        {
          // The prompt shows the name as typed; any answer other than Yes ends without writing the
          // file.
          if (_uiService.ShowMessage(string.Format(Resources.FileExists, txtName.Text),
            Resources.FileExistsCaption, ExtendedMessageBoxButtons.YesNo, this.FindForm()) != System.Windows.Forms.DialogResult.Yes)
          {
            return false;
          }
        }

        // FileMode.Create replaces an existing file's contents, which is why the overwrite prompt
        // comes first.
        using (var ms = new FileStream(kspxPath, FileMode.Create, FileAccess.ReadWrite))
        {
          qcModel.Save(ms);
        }

        // The folder is stored only after the save has succeeded, so a failed save leaves the
        // stored location unchanged.
        var dsService = _provider.GetService<IDataStoreService>();
        if (dsService != null)
        {
          dsService.SetValue(Resources.LocationStoreConstant, txtLocation.Text);
        }

        return true;
      }
      catch (Exception exc)
      {
        // Any failure, including I/O errors from the save, is shown to the user and returns false,
        // so the wizard stays on this page.
        _uiService.ShowError(exc, exc.Message, this.FindForm());
        return false;
      }
    }

    #endregion


    /// <summary>
    /// Disposes the designer container, if one was created, before the base control releases its
    /// own resources.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.label1 = new System.Windows.Forms.Label();
      this.txtLocation = new System.Windows.Forms.TextBox();
      this.txtDescription = new System.Windows.Forms.TextBox();
      this.txtName = new System.Windows.Forms.TextBox();
      this.lblPackageLocation = new System.Windows.Forms.Label();
      this.lblPackageDescr = new System.Windows.Forms.Label();
      this.lblPackageName = new System.Windows.Forms.Label();
      this.lblPackageSummaryTopDescr = new System.Windows.Forms.Label();
      this.btnBrowse = new System.Windows.Forms.Button();
      this.clmnTreeName = new SourceCode.Management.Controls.Tree.TreeColumn();
      this.clmnTreeType = new SourceCode.Management.Controls.Tree.TreeColumn();
      this.nCtrlTreeIcon = new SourceCode.Management.Controls.Tree.NodeControls.NodeStateIcon();
      this.nCtrlTreeName = new SourceCode.Management.Controls.Tree.NodeControls.NodeTextBox();
      this.nCtrlTreeType = new SourceCode.Management.Controls.Tree.NodeControls.NodeTextBox();
      this.label2 = new System.Windows.Forms.Label();
      this.SuspendLayout();
      // 
      // label1
      // 
      this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right));
      this.label1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
      this.label1.Location = new System.Drawing.Point(10, 33);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(768, 2);
      this.label1.TabIndex = 1;
      // 
      // txtLocation
      // 
      this.txtLocation.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.txtLocation.Location = new System.Drawing.Point(205, 150);
      this.txtLocation.Name = "txtLocation";
      this.txtLocation.Size = new System.Drawing.Size(492, 21);
      this.txtLocation.TabIndex = 7;
      // 
      // txtDescription
      // 
      this.txtDescription.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.txtDescription.Location = new System.Drawing.Point(205, 76);
      this.txtDescription.Multiline = true;
      this.txtDescription.Name = "txtDescription";
      this.txtDescription.Size = new System.Drawing.Size(573, 66);
      this.txtDescription.TabIndex = 5;
      // 
      // txtName
      // 
      this.txtName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.txtName.Location = new System.Drawing.Point(205, 49);
      this.txtName.Name = "txtName";
      this.txtName.Size = new System.Drawing.Size(573, 21);
      this.txtName.TabIndex = 3;
      // 
      // lblPackageLocation
      // 
      this.lblPackageLocation.AutoSize = true;
      this.lblPackageLocation.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.lblPackageLocation.Location = new System.Drawing.Point(10, 150);
      this.lblPackageLocation.Name = "lblPackageLocation";
      this.lblPackageLocation.Size = new System.Drawing.Size(128, 13);
      this.lblPackageLocation.TabIndex = 6;
      this.lblPackageLocation.Text = "lblPackageDetailLocation";
      // 
      // lblPackageDescr
      // 
      this.lblPackageDescr.AutoSize = true;
      this.lblPackageDescr.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.lblPackageDescr.Location = new System.Drawing.Point(10, 76);
      this.lblPackageDescr.Name = "lblPackageDescr";
      this.lblPackageDescr.Size = new System.Drawing.Size(115, 13);
      this.lblPackageDescr.TabIndex = 4;
      this.lblPackageDescr.Text = "lblPackageDetailDescr";
      // 
      // lblPackageName
      // 
      this.lblPackageName.AutoSize = true;
      this.lblPackageName.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.lblPackageName.Location = new System.Drawing.Point(10, 49);
      this.lblPackageName.Name = "lblPackageName";
      this.lblPackageName.Size = new System.Drawing.Size(115, 13);
      this.lblPackageName.TabIndex = 2;
      this.lblPackageName.Text = "lblPackageDetailName";
      // 
      // lblPackageSummaryTopDescr
      // 
      this.lblPackageSummaryTopDescr.AutoSize = true;
      this.lblPackageSummaryTopDescr.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.lblPackageSummaryTopDescr.Location = new System.Drawing.Point(10, 10);
      this.lblPackageSummaryTopDescr.Name = "lblPackageSummaryTopDescr";
      this.lblPackageSummaryTopDescr.Size = new System.Drawing.Size(134, 13);
      this.lblPackageSummaryTopDescr.TabIndex = 0;
      this.lblPackageSummaryTopDescr.Text = "lblPackageDetailTopDescr";
      // 
      // btnBrowse
      // 
      this.btnBrowse.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.btnBrowse.Location = new System.Drawing.Point(703, 148);
      this.btnBrowse.Name = "btnBrowse";
      this.btnBrowse.Size = new System.Drawing.Size(75, 23);
      this.btnBrowse.TabIndex = 8;
      this.btnBrowse.Text = "Browse...";
      this.btnBrowse.UseVisualStyleBackColor = true;
      this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
      // 
      // clmnTreeName
      // 
      this.clmnTreeName.Header = "Name";
      this.clmnTreeName.SortOrder = System.Windows.Forms.SortOrder.None;
      this.clmnTreeName.TooltipText = null;
      this.clmnTreeName.Width = 550;
      // 
      // clmnTreeType
      // 
      this.clmnTreeType.Header = "Type";
      this.clmnTreeType.SortOrder = System.Windows.Forms.SortOrder.None;
      this.clmnTreeType.TooltipText = null;
      this.clmnTreeType.Width = 150;
      // 
      // nCtrlTreeIcon
      // 
      this.nCtrlTreeIcon.DataPropertyName = "Image";
      this.nCtrlTreeIcon.LeftMargin = 1;
      this.nCtrlTreeIcon.ParentColumn = this.clmnTreeName;
      this.nCtrlTreeIcon.ScaleMode = SourceCode.Management.Controls.Tree.ImageScaleMode.Clip;
      // 
      // nCtrlTreeName
      // 
      this.nCtrlTreeName.DataPropertyName = "Name";
      this.nCtrlTreeName.IncrementalSearchEnabled = true;
      this.nCtrlTreeName.LeftMargin = 3;
      this.nCtrlTreeName.ParentColumn = this.clmnTreeName;
      this.nCtrlTreeName.Trimming = System.Drawing.StringTrimming.EllipsisCharacter;
      // 
      // nCtrlTreeType
      // 
      this.nCtrlTreeType.DataPropertyName = "Type";
      this.nCtrlTreeType.IncrementalSearchEnabled = true;
      this.nCtrlTreeType.LeftMargin = 3;
      this.nCtrlTreeType.ParentColumn = this.clmnTreeType;
      this.nCtrlTreeType.Trimming = System.Drawing.StringTrimming.EllipsisCharacter;
      // 
      // label2
      // 
      this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.label2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
      this.label2.Location = new System.Drawing.Point(12, 181);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(768, 2);
      this.label2.TabIndex = 9;
      // 
      // ModelSummary
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.label2);
      this.Controls.Add(this.btnBrowse);
      this.Controls.Add(this.txtLocation);
      this.Controls.Add(this.txtDescription);
      this.Controls.Add(this.txtName);
      this.Controls.Add(this.lblPackageLocation);
      this.Controls.Add(this.lblPackageDescr);
      this.Controls.Add(this.lblPackageName);
      this.Controls.Add(this.lblPackageSummaryTopDescr);
      this.Controls.Add(this.label1);
      this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.Name = "ModelSummary";
      this.Size = new System.Drawing.Size(792, 523);
      this.ResumeLayout(false);
      this.PerformLayout();

    }

  }
}
