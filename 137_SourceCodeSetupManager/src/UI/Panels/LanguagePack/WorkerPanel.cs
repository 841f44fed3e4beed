/*
 * Runs the language-pack component work for the setup and shows its progress. ActivatePanel builds
 * a tree of the ordered packages that have components marked for install or uninstall. FinishPanel
 * starts a BackgroundWorker that copies setup files, then runs Execute on its own thread and pumps
 * UI messages until that thread ends. Execute walks the same packages, runs each component and
 * sets tree icons and progress bars through Control.Invoke, because it runs off the UI thread.
 * While a component runs, ProgressCounter's static Started and Completed events drive the
 * per-component progress bar and status label.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using SourceCode.Install.IO;
using SourceCode.Install.Logging;
using SourceCode.Install.Package;
using SourceCode.Install.Package.Components;
using SourceCode.Install.SQL;
using SourceCode.Install.VariableStore;
using SourceCode.Install.Windows;
using SourceCode.SetupManager.Panels;
using Settings = SourceCode.Install.Settings;
using IComponent = SourceCode.Install.Package.Components.IComponent;
using Component = SourceCode.Install.Package.Components.Component;

namespace SourceCode.SetupManager.UI.Panels.LanguagePack
{
	public class WorkerPanel : ContentBasePanel
	{
		private System.ComponentModel.IContainer components;
		private TreeView ComponentsTree;
		private ImageList TreeIcons;
		private XpProgressBar TotalProgress;
		private Label label1;
		private Label label2;
		private Label label3;
		private XpProgressBar ComponentProgress;
		private Label CurrentProgress;
		private Panel ProgressPanel;
		private Label lblComponentAction;

		/// <summary>
		/// Readonly and set to empty, so FinishPanel always writes an empty string into
		/// lblComponentAction.
		/// </summary>
		private readonly string _componentAction = string.Empty;

		public WorkerPanel()
		{
			this.InitializeComponent();
		}

		public override void ActivatePanel()
		{
			base.ActivatePanel();
			this.LocalizePanel();
			// Clears only the package nodes under the single designer root, so activating the
			// panel again rebuilds the tree instead of appending to it.
			this.ComponentsTree.Nodes[0].Nodes.Clear();
			this.TotalProgress.Position = 0;
			// The handlers are added on every activation and not removed in this class, so a
			// second activation makes each event fire its handler twice.
			ProgressCounter.Completed += this.TargetCompleted;
			ProgressCounter.Started += this.TargetStarted;
			var packages = InstallState.CurrentPackages.OrderBy(p => p.Order).ToList();
			Settings.RetryableExecutionEnabled = true;
			foreach (var package in packages)
			{
				// The node key is the package name with underscores as spaces, e.g. "Lang_Pack"
				// becomes "Lang Pack"; Execute finds nodes by the same key, so the two must match.
				TreeNode pNode = new TreeNode(package.Name.Replace("_", " ")) { Name = package.Name.Replace("_", " ") };
				// The package node is added only when its first install or uninstall component is
				// found, so packages with none of these get no node.
				bool pAdded = false;
				foreach (IComponent comp in package.Components)
				{
					if ((comp.ComponentAction == ComponentAction.Install) || (comp.ComponentAction == ComponentAction.Uninstall))
					{
						if (!pAdded)
						{
							this.ComponentsTree.Nodes[0].Nodes.Add(pNode);
							pAdded = true;
						}
						TreeNode cNode = new TreeNode(comp.DisplayName) { Name = comp.DisplayName.Replace("_", " ") };
						pNode.Nodes.Add(cNode);
					}
					pNode.Collapse();
				}
			}
			this.ComponentsTree.Nodes[0].Expand();
			this.ComponentsTree.Nodes[0].EnsureVisible();
		}

		private void ReplaceVars()
		{
			// Loads every variable from the host server database into the variable store before
			// any component runs.
			Store.Update(DatabaseVariableHelper.GetAllVariablesFromDatabase(DefaultFolderPaths.GetHostServerConnectionString()));
		}

		private void Execute()
		{
			this.ReplaceVars();
			int componentsExecuted = 0;
			Global_Setup.StopBusy(this.ParentForm, 0);
			// LocalizePanel hid these controls; this method runs on a worker thread, so each
			// change goes through Invoke to the UI thread.
			label1.Invoke(new SetLabelVisibility(EnsureLabelVisibility), label1);
			label2.Invoke(new SetLabelVisibility(EnsureLabelVisibility), label2);
			label3.Invoke(new SetLabelVisibility(EnsureLabelVisibility), label3);
			// A height of 183 puts the tree's bottom at 56 + 183 = 239, above the progress bars
			// and labels that start at y 255.
			this.ComponentsTree.Invoke(new SetControlHeight(EnsureHeight), this.ComponentsTree, 183);
			this.TotalProgress.Invoke(new SetProgressVisibility(EnsureProgressVisibility), this.TotalProgress);
			ComponentProgress.Invoke(new SetProgressVisibility(EnsureProgressVisibility), ComponentProgress);

			Log.WriteDebug("LPDebug");

			foreach (var p in InstallState.CurrentPackages.OrderBy(p => p.Order))
			{
				Log.WriteDebug($"LPDebug - Package infos: {p.Abbreviation} - {p.Name} - {p.FriendlyName}");
				// The Any test skips the same packages that ActivatePanel gave no node, so the
				// Find(...)[0] lookup below has a node to return.
				if (p.Components.Any(c => c.ComponentAction == ComponentAction.Install || c.ComponentAction == ComponentAction.Uninstall))
				{
					foreach (var comp in p.Components)
					{
						Log.WriteDebug($"LPDebug - Component infos: {comp.Name} - Number of comps: {comp.Targets.Count}");
						// Recomputed for each component as package count times this package's
						// component count; e.g. 3 packages and a 4-component package give 12.
						this.TotalProgress.PositionMax = InstallState.CurrentPackages.Count * p.Components.Count;
						SetControlPropertyThreadSafe(ComponentProgress, "Position", 0);
						var pNode = this.ComponentsTree.Nodes.Find(p.Name.Replace("_", " "), true)[0];
						// Icon indices come from TreeIcons: 2 is busy, 3 is approved, 4 is error.
						this.ComponentsTree.Invoke(new SetImageIndexDelegate(SetImageIndex), pNode, 2);
						// The component bar spans one step per target; TargetCompleted advances it
						// by one as each target finishes.
						SetControlPropertyThreadSafe(ComponentProgress, "PositionMax", comp.Targets.Count);
						// Reset for each component, so a later component that does not fail sets
						// the package icon back to 3 after an earlier failure set it to 4.
						bool compFailed = false;

						if ((comp.ComponentAction == ComponentAction.Install) || (comp.ComponentAction == ComponentAction.Uninstall))
						{
							// Component nodes are looked up by DisplayName with underscores
							// replaced, the same key ActivatePanel gave them.
							var cNode = pNode.Nodes.Find(comp.DisplayName.Replace("_", " "), true)[0];
							this.ComponentsTree.Invoke(new SetVisibleDelegate(this.EnsureNodeVisibility), cNode);
							componentsExecuted++;
							this.ComponentsTree.Invoke(new SetImageIndexDelegate(SetImageIndex), cNode, 2);
							bool addRemove = true;
							// For Application-level packages, false is passed to Execute as the
							// addRemove argument.
							if (p.AddRemoveProgramsLevel == AddRemoveProgramsLevel.Application)
							{
								Log.Write($"{p.FriendlyName}: AddRemove level: {p.AddRemoveProgramsLevel}");
								addRemove = false;
							}
							Log.WriteDebug($"LPDebug - Executing component");
							if (comp.Execute(addRemove))
							{
								this.ComponentsTree.Invoke(new SetImageIndexDelegate(SetImageIndex), cNode, 3);
							}
							else
							{
								Log.WriteError("Component update failed: {0}", comp.Name);
								this.ComponentsTree.Invoke(new SetImageIndexDelegate(SetImageIndex), cNode, 4);
								compFailed = true;
								this.ComponentsTree.Invoke(new SetImageIndexDelegate(SetImageIndex), pNode, 4);
							}
						}
						if (!compFailed)
						{
							this.ComponentsTree.Invoke(new SetImageIndexDelegate(SetImageIndex), pNode, 3);
						}
						TotalProgress.Position = componentsExecuted;
					}
					// When every component of the package is an uninstall and entries are kept per
					// package, the package's own Add/Remove Programs entry is removed by friendly
					// name.
					if ((p.Components.All((c) => { return c.ComponentAction == ComponentAction.Uninstall; })) && (p.AddRemoveProgramsLevel == AddRemoveProgramsLevel.Package))
					{
						RemoveRegistryKeys(new List<string>() { p.FriendlyName });
					}
				}
			}
			// Also removes the entries for the previous releases listed by FirstPanel, after all
			// packages are done.
			RemoveRegistryKeys(FirstPanel.PreviousReleases);

			this.TotalProgress.Position += 1;
		}

		#region updating UI

		/// <summary>
		/// These helpers are passed as delegates to Invoke so the changes run on the UI thread.
		/// </summary>
		private void SetImageIndex(TreeNode node, int index)
		{
			node.ImageIndex = index;
		}

		private void EnsureNodeVisibility(TreeNode node)
		{
			node.EnsureVisible();
		}

		private void EnsureProgressVisibility(XpProgressBar progBar)
		{
			progBar.Visible = true;
		}

		private void EnsureLabelVisibility(Label label)
		{
			label.Visible = true;
		}

		private void EnsureHeight(Control control, int height)
		{
			control.Height = height;
		}

		public void ExecuteCommandSync(object command)
		{
			try
			{
				ProcessStartInfo procStartInfo = new ProcessStartInfo("cmd", "/c " + command);
				procStartInfo.RedirectStandardOutput = true;
				procStartInfo.UseShellExecute = false;
				procStartInfo.CreateNoWindow = true;
				Process proc = new Process()
				{
					StartInfo = procStartInfo,
				};
				proc.Start();
				string result = proc.StandardOutput.ReadToEnd();
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Reads the current position on the calling thread, then sets position plus one through
		/// the thread-safe helper.
		/// </summary>
		public void TargetCompleted(object obj, EventArgs e)
		{
			SetControlPropertyThreadSafe(ComponentProgress, "Position", ComponentProgress.Position + 1);
		}

		public void TargetStarted(object obj, EventArgs e)
		{
			// Shows only the file-name part of the current target's ID, e.g. "C:\a\b.dll" shows as
			// "b.dll".
			SetControlPropertyThreadSafe(CurrentProgress, "Text", Path.GetFileName(ProgressCounter.CurrentTarget.ID));
		}

		#endregion

		#region LocalizePanel

		/// <summary>
		/// Hides the progress bars and labels until Execute shows them.
		/// </summary>
		protected override void LocalizePanel()
		{
			this.lblHeading.Text = "Components to configure";
			this.lblInfo.Text = "";
			this.TotalProgress.Visible = false;
			ComponentProgress.Visible = false;
			label1.Visible = false;
			label2.Visible = false;
			label3.Visible = false;
		}

		#endregion

		/// <summary>
		/// Off the UI thread the method calls itself again through Invoke; on the UI thread it sets
		/// the named property through reflection, so the name must match a public settable property
		/// or InvokeMember throws.
		/// </summary>
		private static void SetControlPropertyThreadSafe(Control control, string propertyName, object propertyValue)
		{
			if (control.InvokeRequired)
			{
				control.Invoke(new SetControlPropertyThreadSafeDelegate(SetControlPropertyThreadSafe), new object[] { control, propertyName, propertyValue });
			}
			else
			{
				control.GetType().InvokeMember(propertyName, System.Reflection.BindingFlags.SetProperty, null, control, new object[] { propertyValue });
			}
		}

		/// <summary>
		/// Cancels every selection, so the tree only displays status.
		/// </summary>
		private void ComponentsTree_BeforeSelect(object sender, TreeViewCancelEventArgs e)
		{
			e.Cancel = true;
		}

		private void ComponentsTree_MouseDown(object sender, MouseEventArgs e)
		{
			try
			{
				// GetNodeAt returns null when the click is not on a node; the empty catch absorbs
				// the exception that follows.
				var node = this.ComponentsTree.GetNodeAt(e.Location);
				node.BackColor = Color.White;
				node.ForeColor = Color.Black;
			}
			catch { }
		}

		#region Delegate helpers

		private delegate void SetProgressVisibility(XpProgressBar progBar);

		private delegate void SetLabelVisibility(Label label);

		private delegate void SetControlHeight(Control control, int height);

		private delegate void SetControlPropertyThreadSafeDelegate(Control control, string propertyName, object propertyValue);

		private delegate void SetImageIndexDelegate(TreeNode node, int index);

		private delegate void SetVisibleDelegate(TreeNode node);

		/// <summary>
		/// Names for which no GUID is found are skipped; an empty list does nothing.
		/// </summary>
		public void RemoveRegistryKeys(List<string> installedComponentsToRemove)
		{
			foreach (string installedComponentName in installedComponentsToRemove)
			{
				string guid = SourceCode.Install.Windows.InstallChecking.InstallCheckingService.GetGUIDfromNamePart(new[] { installedComponentName }, true);
				if (!string.IsNullOrEmpty(guid))
				{
					Component.RemoveAddRemoveProgramsEntry(guid);
				}
			}
		}

		#endregion
		/// <summary>
		/// Deletes any existing language pack folder under the install directory, then copies the
		/// current directory into a setup folder there.
		/// </summary>
		public void CreateStructure()
		{
			try
			{
				var tempName = Path.Combine(DefaultFolderPaths.InstallDir, @"K2 Language Pack Setup");
				var bpServerPath = Path.Combine(DefaultFolderPaths.InstallDir, @"K2 Language Pack");
				if (Directory.Exists(bpServerPath))
				{
					IOHelper.DeleteFolder(bpServerPath);
				}
				// Skips the copy when the current directory path contains the install directory,
				// e.g. when setup already runs from inside it.
				if (!Environment.CurrentDirectory.Contains(DefaultFolderPaths.InstallDir))
				{
					IOHelper.CopyFolder(Environment.CurrentDirectory, tempName, "*.*", true);
				}

			}
			catch (Exception ex)
			{
				// Failures are only logged as a warning; FinishPanel and Execute go on regardless.
				Log.WriteWarning("Could not create Language Pack Structure. Exception: {0}", ex);
			}
		}



		private void bgw_DoWork(object sender, DoWorkEventArgs e)
		{
			this.CreateStructure();
		}

		public override bool FinishPanel()
		{
			((Main)this.ParentForm).btnBack.Enabled = false;
			((Main)this.ParentForm).btnNext.Enabled = false;
			((Main)this.ParentForm).btnCancel.Enabled = false;

			// The worker is not waited on, so the copy runs at the same time as Execute with no
			// order between them.
			BackgroundWorker bgw = new BackgroundWorker();
			bgw.DoWork += new DoWorkEventHandler(bgw_DoWork);
			bgw.RunWorkerAsync();
			var execThread = new Thread(delegate (object e)
			{
				this.Execute();
				return;
			});
			execThread.Start();
			lblComponentAction.Text = _componentAction;
			// Pumping messages lets the Invoke calls from execThread run; blocking the UI thread
			// with Join would stall them, since Invoke waits for the UI thread.
			while (execThread.IsAlive) { Application.DoEvents(); }
			// Returns true even when components failed; failures show only as error icons and log
			// entries.
			return true;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary>
		/// The order of the TreeIcons key names fixes the indices 2, 3 and 4 that Execute uses for
		/// the busy, approved and error icons.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			TreeNode treeNode1 = new TreeNode("");
			ComponentResourceManager resources = new ComponentResourceManager(typeof(WorkerPanel));
			this.ComponentsTree = new TreeView();
			this.TreeIcons = new ImageList(this.components);
			this.TotalProgress = new XpProgressBar();
			this.label1 = new Label();
			this.label2 = new Label();
			this.label3 = new Label();
			this.ComponentProgress = new XpProgressBar();
			this.CurrentProgress = new Label();
			this.ProgressPanel = new Panel();
			this.lblComponentAction = new Label();
			this.ProgressPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// lblHeading
			// 
			this.lblHeading.Font = new Font("Verdana", 12F);
			this.lblHeading.Location = new Point(21, 23);
			this.lblHeading.Size = new Size(149, 25);
			this.lblHeading.Text = "K2 belbera";
			// 
			// lblInfo
			// 
			this.lblInfo.Location = new Point(9, 322);
			// 
			// ComponentsTree
			// 
			this.ComponentsTree.BorderStyle = BorderStyle.FixedSingle;
			this.ComponentsTree.ImageKey = "18_Install.gif";
			this.ComponentsTree.ImageList = this.TreeIcons;
			this.ComponentsTree.LineColor = Color.DarkGray;
			this.ComponentsTree.Location = new Point(26, 56);
			this.ComponentsTree.Name = "ComponentsTree";
			treeNode1.ImageKey = "BP_logo16pix1.ico";
			treeNode1.Name = "Node0";
			treeNode1.Text = "";
			this.ComponentsTree.Nodes.AddRange(new TreeNode[] { treeNode1 });
			this.ComponentsTree.SelectedImageKey = "18_Install.gif";
			this.ComponentsTree.ShowPlusMinus = false;
			this.ComponentsTree.Size = new Size(502, 266);
			this.ComponentsTree.StateImageList = this.TreeIcons;
			this.ComponentsTree.TabIndex = 43;
			this.ComponentsTree.BeforeSelect += new TreeViewCancelEventHandler(this.ComponentsTree_BeforeSelect);
			this.ComponentsTree.MouseDown += new MouseEventHandler(this.ComponentsTree_MouseDown);
			// 
			// TreeIcons
			// 
			this.TreeIcons.ImageStream = (ImageListStreamer)resources.GetObject("TreeIcons.ImageStream");
			this.TreeIcons.TransparentColor = Color.Transparent;
			this.TreeIcons.Images.SetKeyName(0, "K2Logo16.ico");
			this.TreeIcons.Images.SetKeyName(1, "18_Install.gif");
			this.TreeIcons.Images.SetKeyName(2, "Busy16.png");
			this.TreeIcons.Images.SetKeyName(3, "Approve16.png");
			this.TreeIcons.Images.SetKeyName(4, "Error16.png");
			// 
			// TotalProgress
			// 
			this.TotalProgress.ColorBackGround = Color.FromArgb(249, 250, 248);
			this.TotalProgress.ColorBarBorder = Color.FromArgb(232, 239, 229);
			this.TotalProgress.ColorBarCenter = Color.FromArgb(206, 231, 247);
			this.TotalProgress.ColorText = Color.Black;
			this.TotalProgress.Font = new Font("Verdana", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.TotalProgress.Location = new Point(180, 255);
			this.TotalProgress.Margin = new Padding(0);
			this.TotalProgress.Name = "TotalProgress";
			this.TotalProgress.Position = 0;
			this.TotalProgress.PositionMax = 100;
			this.TotalProgress.PositionMin = 0;
			this.TotalProgress.ShadowColor = Color.Black;
			this.TotalProgress.ShadowX = 0;
			this.TotalProgress.ShadowY = 0;
			this.TotalProgress.Size = new Size(350, 17);
			this.TotalProgress.SteepDistance = 0;
			this.TotalProgress.SteepWidth = 1;
			this.TotalProgress.TabIndex = 45;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new Point(23, 255);
			this.label1.Name = "label1";
			this.label1.Size = new Size(119, 17);
			this.label1.TabIndex = 46;
			this.label1.Text = "Total Progress: ";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new Point(23, 280);
			this.label2.Name = "label2";
			this.label2.Size = new Size(168, 17);
			this.label2.TabIndex = 47;
			this.label2.Text = "Component Progress: ";
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new Point(23, 305);
			this.label3.Name = "label3";
			this.label3.Size = new Size(66, 17);
			this.label3.TabIndex = 48;
			this.label3.Text = "Status: ";
			// 
			// ComponentProgress
			// 
			this.ComponentProgress.ColorBackGround = Color.FromArgb(249, 250, 248);
			this.ComponentProgress.ColorBarBorder = Color.FromArgb(232, 239, 229);
			this.ComponentProgress.ColorBarCenter = Color.FromArgb(206, 231, 247);
			this.ComponentProgress.ColorText = Color.Black;
			this.ComponentProgress.Font = new Font("Verdana", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.ComponentProgress.Location = new Point(180, 280);
			this.ComponentProgress.Margin = new Padding(0);
			this.ComponentProgress.Name = "ComponentProgress";
			this.ComponentProgress.Position = 0;
			this.ComponentProgress.PositionMax = 100;
			this.ComponentProgress.PositionMin = 0;
			this.ComponentProgress.ShadowColor = Color.Black;
			this.ComponentProgress.ShadowX = 0;
			this.ComponentProgress.ShadowY = 0;
			this.ComponentProgress.Size = new Size(351, 17);
			this.ComponentProgress.SteepDistance = 0;
			this.ComponentProgress.SteepWidth = 1;
			this.ComponentProgress.TabIndex = 39;
			// 
			// CurrentProgress
			// 
			this.CurrentProgress.AutoSize = true;
			this.CurrentProgress.Location = new Point(-2, 21);
			this.CurrentProgress.Name = "CurrentProgress";
			this.CurrentProgress.Size = new Size(0, 17);
			this.CurrentProgress.TabIndex = 41;
			// 
			// ProgressPanel
			// 
			this.ProgressPanel.Controls.Add(this.CurrentProgress);
			this.ProgressPanel.Location = new Point(179, 287);
			this.ProgressPanel.Name = "ProgressPanel";
			this.ProgressPanel.Size = new Size(352, 62);
			this.ProgressPanel.TabIndex = 44;
			// 
			// lblComponentAction
			// 
			this.lblComponentAction.AutoSize = true;
			this.lblComponentAction.Location = new Point(176, 305);
			this.lblComponentAction.Name = "lblComponentAction";
			this.lblComponentAction.Size = new Size(0, 17);
			this.lblComponentAction.TabIndex = 49;
			// 
			// WorkerPanel
			// 
			this.AutoScaleMode = AutoScaleMode.None;
			this.BackColor = Color.FromArgb(249, 250, 248);
			this.Controls.Add(this.ComponentsTree);
			this.Controls.Add(this.lblComponentAction);
			this.Controls.Add(this.ComponentProgress);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.TotalProgress);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.ProgressPanel);
			this.MaximumSize = new Size(554, 376);
			this.MinimumSize = new Size(554, 376);
			this.Name = "WorkerPanel";
			this.Size = new Size(554, 376);
			this.Controls.SetChildIndex(this.ProgressPanel, 0);
			this.Controls.SetChildIndex(this.label1, 0);
			this.Controls.SetChildIndex(this.label2, 0);
			this.Controls.SetChildIndex(this.TotalProgress, 0);
			this.Controls.SetChildIndex(this.label3, 0);
			this.Controls.SetChildIndex(this.ComponentProgress, 0);
			this.Controls.SetChildIndex(this.lblHeading, 0);
			this.Controls.SetChildIndex(this.lblInfo, 0);
			this.Controls.SetChildIndex(this.lblComponentAction, 0);
			this.Controls.SetChildIndex(this.ComponentsTree, 0);
			this.ProgressPanel.ResumeLayout(false);
			this.ProgressPanel.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
