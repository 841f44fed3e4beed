/*
 * Shows a model's validation results in a four-column tree: an icon, the item name, the item type
 * and the message. The model given to the constructor is bound to the tree only when the page is
 * activated. The copy button joins every row's message into one clipboard text. Clicking a
 * hyperlinked message opens a modal details dialog. SetProvider must run before the page loads or
 * is clicked, because those handlers read the stored provider.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using SourceCode.Management.Controls.Framework;
using SourceCode.Management.Controls.Tree;
using SourceCode.Management.Controls.Tree.NodeControls;


namespace SourceCode.Management.Controls;

public class ErrorsWarningsPage : UserControl, IPage, IServiceProvider
{
	private IServiceProvider _provider;

	private IUIFrameworkService _uiService;

	private ValidationDetailsView _model;
	private IContainer components;
	private NodeIcon ncIcon;
	private NodeTextBox ncName;
	private NodeTextBox ncValidationMessage;
	private TreeColumn cIcon;
	private TreeColumn cMessage;
	private TreeViewAdv TreeView;
	private Button btCopyToClipboard;
	private TreeColumn cErrorItemName;
	private TreeColumn cErrorItemType;
	private NodeTextBox ncType;
	private NodeTextBox ncErrorItemName;
	private NodeTextBox ncErrorItemType;
	private Button btnShowDetail;

	public ErrorsWarningsPage(ValidationDetailsView model)
	{
		_model = model;
		InitializeComponent();
	}

	/// <summary>
	/// A null provider also clears the UI service, so both references are set or cleared together.
	/// </summary>
	public void SetProvider(IServiceProvider parentProvider)
	{
		_provider = parentProvider;

		if (_provider != null)
			_uiService = _provider.GetRequiredService<IUIFrameworkService>();
		else
			_uiService = null;
	}

	#region IPage Members

	public void Activate()
	{
		Text = Resources.ValidationDetailsTitle;
		// The tree stays empty until the host calls Activate, because the model is only attached
		// here.
		TreeView.Model = _model;
	}

	public void Deactivate()
	{
	}

	public bool IsDirty => false;
	public bool SetMinimumSizeToInitialSize { get; set; }
	public bool Cancel() => true;

	public bool Finish() => true;

	public string Description { get; set; }

	public int HelpID { get; set; }

	public bool ValidateAccept() => true;

	public bool ValidateCancel() => true;

	/// <summary>
	/// Closing follows the same rule as cancelling, so it is always allowed.
	/// </summary>
	public bool ValidateClose() => ((IPage)this).ValidateCancel();

	#endregion

	/// <summary>
	/// Returns null for every service type, so nothing is offered to child components.
	/// </summary>
	public object GetService(Type serviceType) => null;

	private void btCopyToClipboard_Click(object sender, EventArgs e)
	{
		var strCopyToClipboard = new System.Text.StringBuilder();
		// Adds one line per ValidationDetailsNode in AllNodes order, and skips nodes with other
		// tags.
		foreach (TreeNodeAdv node in TreeView.AllNodes)
		{
			if (node.Tag is ValidationDetailsNode)
				strCopyToClipboard.AppendLine(((ValidationDetailsNode)node.Tag).ValidationMessage);
		}
		// Clipboard.SetText throws on an empty string, so nothing is copied when there are no validation nodes.
		if (strCopyToClipboard.Length > 0)
			Clipboard.SetText(strCopyToClipboard.ToString());
	}

	private void OpenDetails()
	{
		var session = _provider.GetService<Deployment.Management.Session>();
		var node = TreeView.SelectedNode;

		// The details dialog opens only if a Session service is available and the selected node
		// carries validation details.
		if (session != null && node != null && node.Tag != null && node.Tag is ValidationDetailsNode)
		{
			var details = (ValidationDetailsNode)node.Tag;

			// The dialog is disposed once the modal ShowDialog call returns. Its owner is the form
			// that contains this page.
			using (var dialog = UIManagerService.CreateDialog(_provider))
			{
				dialog.CalculateSize = true;
				dialog.BorderStyle = FormBorderStyle.Sizable;
				dialog.DialogButtons = DialogButtons.OK;
				dialog.Page = new AdditionalErrorDetailsPage(details.UnderlyingResult);
				dialog.ShowDialog(this.FindForm());
			}
		}
	}

	private void TreeView_NodeMouseClick(object sender, TreeNodeAdvMouseEventArgs e)
	{
		var session = _provider.GetService<Deployment.Management.Session>();

		//if the user clicked on a hyperlink status message, show the details form
		if (ReferenceEquals(e.Control, ncValidationMessage) &&
			e.Node != null && e.Node.Tag is ValidationDetailsNode && ((ValidationDetailsNode)e.Node.Tag).StatusIsHyperlink)
		{
			OpenDetails();
		}
	}

	private void ErrorsWarningsPage_Load(object sender, EventArgs e)
	{
		// Shrinks the hosting dialog by 40 pixels in width and 25 in height. For example, an
		// 800x600 dialog becomes 760x575.
		var dialog = _provider as frmDialog;
		dialog.Width = dialog.Width - 15;
		dialog.Width = dialog.Width - 25;
		dialog.Height = dialog.Height - 25;
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && (components != null))
			components.Dispose();

		_uiService = null;
		_provider = null;
		_model = null;

		base.Dispose(disposing);
	}


	/// <summary>
	/// ncName is drawn in the icon column. ncType has no parent column.
	/// </summary>
	private void InitializeComponent()
	{
		btCopyToClipboard = new System.Windows.Forms.Button();
		TreeView = new TreeViewAdv();
		cIcon = new TreeColumn();
		cErrorItemName = new TreeColumn();
		cErrorItemType = new TreeColumn();
		cMessage = new TreeColumn();
		ncIcon = new NodeIcon();
		ncName = new NodeTextBox();
		ncType = new NodeTextBox();
		ncErrorItemName = new NodeTextBox();
		ncErrorItemType = new NodeTextBox();
		ncValidationMessage = new NodeTextBox();
		btnShowDetail = new Button();
		SuspendLayout();
		// 
		// btCopyToClipboard
		// 
		btCopyToClipboard.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
		btCopyToClipboard.Font = new System.Drawing.Font("Tahoma", 8.25F);
		btCopyToClipboard.Location = new System.Drawing.Point(809, 360);
		btCopyToClipboard.Name = "btCopyToClipboard";
		btCopyToClipboard.Size = new System.Drawing.Size(125, 23);
		btCopyToClipboard.TabIndex = 1;
		btCopyToClipboard.Text = "Copy to Clipboard";
		btCopyToClipboard.UseVisualStyleBackColor = true;
		btCopyToClipboard.Click += btCopyToClipboard_Click;
		// 
		// TreeView
		// 
		TreeView.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) 
						| AnchorStyles.Left) 
						| AnchorStyles.Right)));
		TreeView.BackColor = System.Drawing.SystemColors.Window;
		TreeView.BackgroundImageLayout = ImageLayout.Center;
		TreeView.Columns.Add(cIcon);
		TreeView.Columns.Add(cErrorItemName);
		TreeView.Columns.Add(cErrorItemType);
		TreeView.Columns.Add(cMessage);
		TreeView.DefaultToolTipProvider = null;
		TreeView.DisplayDraggingNodes = true;
		TreeView.DragDropMarkColor = System.Drawing.Color.Black;
		TreeView.EnableWaitSpinner = false;
		TreeView.FullRowSelect = true;
		TreeView.Indent = 15;
		TreeView.LineColor = System.Drawing.SystemColors.ControlDark;
		TreeView.Location = new System.Drawing.Point(0, 0);
		TreeView.Name = "TreeView";
		TreeView.NodeControls.Add(ncIcon);
		TreeView.NodeControls.Add(ncName);
		TreeView.NodeControls.Add(ncType);
		TreeView.NodeControls.Add(ncErrorItemName);
		TreeView.NodeControls.Add(ncErrorItemType);
		TreeView.NodeControls.Add(ncValidationMessage);
		TreeView.RowHeight = 17;
		TreeView.SelectedNode = null;
		TreeView.ShowLines = false;
		TreeView.ShowNodeToolTips = true;
		TreeView.ShowPlusMinus = false;
		TreeView.Size = new System.Drawing.Size(937, 352);
		TreeView.SpinnerActive = false;
		TreeView.SpinnerText = null;
		TreeView.TabIndex = 0;
		TreeView.UseColumns = true;
		TreeView.NodeMouseClick += TreeView_NodeMouseClick;
		// 
		// cIcon
		// 
		cIcon.Header = "";
		cIcon.MinColumnWidth = 30;
		cIcon.SortOrder = SortOrder.None;
		cIcon.TooltipText = null;
		cIcon.Width = 30;
		// 
		// cErrorItemName
		// 
		cErrorItemName.Header = "Error Item Name";
		cErrorItemName.MinColumnWidth = 90;
		cErrorItemName.SortOrder = SortOrder.None;
		cErrorItemName.TooltipText = null;
		cErrorItemName.Width = 200;
		// 
		// cErrorItemType
		// 
		cErrorItemType.Header = "Error Item Type";
		cErrorItemType.MinColumnWidth = 90;
		cErrorItemType.SortOrder = SortOrder.None;
		cErrorItemType.TooltipText = null;
		cErrorItemType.Width = 150;
		// 
		// cMessage
		// 
		cMessage.Header = "Message";
		cMessage.MinColumnWidth = 550;
		cMessage.SortOrder = SortOrder.None;
		cMessage.TooltipText = null;
		cMessage.Width = 550;
		// 
		// ncIcon
		// 
		ncIcon.DataPropertyName = "ValidationIcon";
		ncIcon.LeftMargin = 1;
		ncIcon.ParentColumn = cIcon;
		ncIcon.ScaleMode = ImageScaleMode.AlwaysScale;
		// 
		// ncName
		// 
		ncName.DataPropertyName = "Name";
		ncName.IncrementalSearchEnabled = true;
		ncName.LeftMargin = 3;
		ncName.ParentColumn = cIcon;
		// 
		// ncType
		// 
		ncType.DataPropertyName = "Type";
		ncType.IncrementalSearchEnabled = true;
		ncType.LeftMargin = 3;
		ncType.ParentColumn = null;
		// 
		// ncErrorItemName
		// 
		ncErrorItemName.DataPropertyName = "ErrorItemName";
		ncErrorItemName.IncrementalSearchEnabled = true;
		ncErrorItemName.LeftMargin = 3;
		ncErrorItemName.ParentColumn = cErrorItemName;
		// 
		// ncErrorItemType
		// 
		ncErrorItemType.DataPropertyName = "ErrorItemType";
		ncErrorItemType.IncrementalSearchEnabled = true;
		ncErrorItemType.LeftMargin = 3;
		ncErrorItemType.ParentColumn = cErrorItemType;
		// 
		// ncValidationMessage
		// 
		ncValidationMessage.DataPropertyName = "ValidationMessage";
		ncValidationMessage.IncrementalSearchEnabled = true;
		ncValidationMessage.IsHyperlinkPropertyName = "StatusIsHyperlink";
		ncValidationMessage.LeftMargin = 3;
		ncValidationMessage.ParentColumn = cMessage;
		// 
		// btnShowDetail
		// 
		btnShowDetail.Location = new System.Drawing.Point(0, 0);
		btnShowDetail.Name = "btnShowDetail";
		btnShowDetail.Size = new System.Drawing.Size(75, 23);
		btnShowDetail.TabIndex = 1;
		// 
		// ErrorsWarningsPage
		// 
		AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		AutoScaleMode = AutoScaleMode.Font;
		Controls.Add(TreeView);
		Controls.Add(btnShowDetail);
		Controls.Add(btCopyToClipboard);
		Name = "ErrorsWarningsPage";
		Size = new System.Drawing.Size(937, 386);
		Load += ErrorsWarningsPage_Load;
		ResumeLayout(false);

	}
}
