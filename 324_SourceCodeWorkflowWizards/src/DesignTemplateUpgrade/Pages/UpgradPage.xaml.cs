/*
 * Wizard page that lists the host process's items whose code can be regenerated, lets the user
 * tick them, and on leaving the page clears and rebuilds the code files of the ticked items.
 * OnActivate disables the tree and starts a half-second timer. Its tick builds the tree from each
 * execution layer's lines, activities, events, actions, process rules and escalations. Per layer,
 * refList first holds the Guids of upgradable items, and each Guid is removed once shown, so an
 * item gets at most one node per layer. OnDeactivate checks for any tick, asks for confirmation
 * and runs ResetExecutableItems over the tree.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using System.Windows.Threading;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.Interop;
using SourceCode.Workflow.Design.Exceptions;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Common;
using SourceCode.Workflow.VisualDesigners;

namespace SourceCode.Workflow.Wizards.DesignTemplateUpgrade.Pages
{
	/// <summary>
	/// Interaction logic for UpgradPage.xaml
	/// </summary>
	public partial class UpgradPage : WizardPage
	{
		/// <summary>
		/// Delays building the tree until after activation. OnActivate starts it and the first tick
		/// stops it, so the build runs once per start.
		/// </summary>
		DispatcherTimer _timer;

		public UpgradPage() : base()
		{
			InitializeComponent();
			_timer = new DispatcherTimer();
			// 500 ms: days, hours, minutes and seconds are all 0, and milliseconds is 500.
			_timer.Interval = new TimeSpan(0, 0, 0, 0, 500);
			_timer.Tick += new EventHandler(_timer_Tick);

			this.PageHelpIndex = "56001";
		}

		/// <summary>
		/// Appends matches after any existing children of item.
		/// </summary>
		private void AddExecutableItems( TreeViewItem item, ExecutableItem[] execItems, List<Guid> refList )
		{
			AddExecutableItems( item, execItems, refList, true );
		}

		/// <summary>
		/// Creates a node for each item whose Guid is still in refList and tags it with the item so
		/// ResetExecutableItems can reach it. It then drops the Guid so later calls in the same
		/// layer skip it. With add false, each node goes to index 0, so items A then B end up as B,
		/// A ahead of the existing children.
		/// </summary>
		private void AddExecutableItems( TreeViewItem item, ExecutableItem[] execItems, List<Guid> refList, bool add )
		{
			foreach ( ExecutableItem e in execItems )
			{
				if ( refList.Contains( e.Guid ) )
				{
					CheckableTreeItem subItem = new CheckableTreeItem();
					subItem.Header = e.PropertyName;
					subItem.Tag = e;
					if ( add )
					{
						item.Items.Add( subItem );
					}
					else
					{
						item.Items.Insert( 0, subItem );
					}
					refList.Remove( e.Guid );
				}
			}
		}

		private void _timer_Tick(object sender, EventArgs e)
		{
			_timer.Stop();
			trvItems.IsEnabled = true;
			txbMessage.Visibility = System.Windows.Visibility.Hidden;

			// The tree is filled only when the host's service provider is a Process; otherwise
			// trvItems stays empty.
			SourceCode.Workflow.Authoring.Process process = Wizard.Host.ServiceProvider as SourceCode.Workflow.Authoring.Process;
			if ( process != null )
			{
				CheckableTreeItem proc = new CheckableTreeItem();
				proc.Header = process.Name;

				// Loop through the execution layers
				foreach ( SourceCode.Workflow.Authoring.ExecutionLayer execLayer in process.ExecutionLayers )
				{
					// Rebuilt for every execution layer and holding only the items that
					// IsUpgradableItem accepts. Nodes are made only for Guids found here.
					List<Guid> refList = new List<Guid>();
					foreach ( SourceCode.Workflow.Authoring.ExecutableItem execItem in execLayer.ExecutableItems )
					{
						if ( IsUpgradableItem(execItem) )
						{
							refList.Add( execItem.Guid );
						}
					}

					CheckableTreeItem execLayerItem = new CheckableTreeItem();
					execLayerItem.Header = execLayer.Name;

					// Display lines
					CheckableTreeItem linesItem = new CheckableTreeItem();
					linesItem.Header = "Lines";

					foreach ( SourceCode.Workflow.Authoring.Line line in process.Lines )
					{
						CheckableTreeItem lineItem = new CheckableTreeItem();
						lineItem.Header = line.Name;
						AddExecutableItems( lineItem, line.ExecutableItems, refList );

						// Container nodes are kept only when they gained children, so branches
						// with nothing upgradable are pruned. The same check repeats at each level
						// below.
						if ( lineItem.Items.Count > 0 )
						{
							linesItem.Items.Add( lineItem );
						}
					}
					if ( linesItem.Items.Count > 0 )
					{
						execLayerItem.Items.Add( linesItem );
					}


					// Display activities
					CheckableTreeItem actsItem = new CheckableTreeItem();
					actsItem.Header = "Activities";

					foreach ( Activity act in process.Activities )
					{
						CheckableTreeItem actItem = new CheckableTreeItem();
						actItem.Header = act.Name;

						CheckableTreeItem eventsItem = new CheckableTreeItem();
						eventsItem.Header = "Events";

						foreach ( SourceCode.Workflow.Authoring.Event ev in act.Events )
						{
							// Events whose runtime type is exactly ServerEvent get no node. Their
							// items are removed from refList so no later call in this layer shows
							// them.
							if ( ev.GetType() == typeof( ServerEvent ) )
							{
								foreach ( ExecutableItem ei in ev.ExecutableItems )
								{
									if ( refList.Contains( ei.Guid ) )
										refList.Remove( ei.Guid );
								}
								continue;
							}

							CheckableTreeItem evItem = new CheckableTreeItem();
							evItem.Header = ev.Name;
							
							CheckableTreeItem actsItm = new CheckableTreeItem();
							actsItm.Header = "Actions";

							foreach ( EventAction ea in ev.Actions )
							{
								CheckableTreeItem eaItem = new CheckableTreeItem();
								eaItem.Header = ea.Name;
								AddExecutableItems( eaItem, ea.ExecutableItems, refList );

								if ( eaItem.Items.Count > 0 )
								{
									actsItm.Items.Add( eaItem );
								}
							}
							if ( actsItm.Items.Count > 0 )
							{
								evItem.Items.Add( actsItm );
							}

							// An event's own items follow its Actions node.
							AddExecutableItems( evItem, ev.ExecutableItems, refList );
							if ( evItem.Items.Count > 0 )
							{
								eventsItem.Items.Add( evItem );
							}
						}
						if ( eventsItem.Items.Count > 0 )
						{
							actItem.Items.Add( eventsItem );
						}

						// An activity's own items are inserted ahead of its Events node.
						AddExecutableItems( actItem, act.ExecutableItems, refList, false );

						if ( actItem.Items.Count > 0 )
						{
							actsItem.Items.Add( actItem );
						}
					}
					if ( actsItem.Items.Count > 0 )
					{
						execLayerItem.Items.Add( actsItem );
					}

					if ( execLayerItem.Items.Count > 0 )
					{
						proc.Items.Add( execLayerItem );
					}

					// Insert any items on the process level
					if ( process.StartRule != null && refList.Contains( process.StartRule.Guid ) )
					{
						// An unclaimed start rule becomes a tagged leaf directly under the process
						// node.
						CheckableTreeItem startItem = new CheckableTreeItem();
						startItem.Header = process.StartRule.PropertyName;
						startItem.Tag = process.StartRule;
						proc.Items.Insert( 0, startItem );
						refList.Remove( process.StartRule.Guid );
					}
					if ( process.FinishRule != null && refList.Contains( process.FinishRule.Guid ) )
					{
						CheckableTreeItem finishItem = new CheckableTreeItem();
						// The finish rule goes through AddExecutableItems, so the tagged node is a
						// child of finishItem and finishItem itself carries no Tag.
						AddExecutableItems( finishItem, new ExecutableItem[] { process.FinishRule }, refList, false );
						finishItem.Header = process.FinishRule.PropertyName;
						proc.Items.Insert( 0, finishItem );
						refList.Remove( process.FinishRule.Guid );
					}
					if ( process.Exception != null && refList.Contains( process.Exception.Guid ) )
					{
						CheckableTreeItem exceptionItem = new CheckableTreeItem();
						exceptionItem.Header = process.Exception.PropertyName;
						exceptionItem.Tag = process.Exception;
						// Each insert at index 0 pushes earlier ones down: start, then finish,
						// then exception gives the order exception, finish, start, all ahead of
						// the layer nodes.
						proc.Items.Insert( 0, exceptionItem );
						refList.Remove( process.Exception.Guid );
					}
					if ( process.Escalations != null && process.Escalations.Count > 0 )
					{
						foreach ( Escalation escal in process.Escalations )
						{
							CheckableTreeItem escalItem = new CheckableTreeItem();
							AddExecutableItems( escalItem, escal.ExecutableItems, refList, false );
							escalItem.Header = escal.Name;
							// Escalation nodes are inserted even when AddExecutableItems gave them
							// no children, unlike the pruned branches above.
							proc.Items.Insert( 0, escalItem );
						}
					}
				}
				trvItems.Items.Add( proc );
			}

		}

		/// <summary>
		/// The tree stays disabled until the tick fills it; returning true lets activation go on.
		/// </summary>
		protected override bool OnActivate()
		{
			trvItems.IsEnabled = false;
			_timer.Start();
			return true;
		}

		private bool IsUpgradableItem( ExecutableItem execItem )
		{
			// Destination, escalation, event item, exception, finish action, line, 
			// precedingRule, start, succeeding, update action
			if ( execItem is InteropDestinationRule  ||
				execItem is InteropEscalationAction ||
				execItem is InteropEscalationRule ||
				execItem is InteropEventItem ||
				execItem is InteropExceptionRule ||
				execItem is InteropFinishActionItem ||
				execItem is InteropLineRule ||
				execItem is InteropPrecedingRule ||
				execItem is InteropStartRule ||
				execItem is InteropSucceedingRule ||
				execItem is InteropUpdateActionItem )
			{
				// Interop rule, action and event-item types are not offered, and neither is
				// ExceptionDefault; every other ExecutableItem is.
				return false;
			}

			if ( execItem is ExceptionDefault )
				return false;

			return true;
		}

		/// <summary>
		/// Recursively walks every node, and descends into children whether or not their parent is
		/// ticked. A ticked node tagged with an ExecutableItem has its extender's code files
		/// cleared when present, then gets PrepareCodeFiles through IExtenderConfigProvider. A
		/// failed cast or call propagates to OnDeactivate's catch.
		/// </summary>
		private void ResetExecutableItems( CheckableTreeItem item )
		{
			foreach ( CheckableTreeItem i in item.Items )
			{
				if ( i.Checked && i.Tag is ExecutableItem )
				{
					ExecutableItem ei = i.Tag as ExecutableItem;
					if ( ei.Extender != null && ei.Extender.CodeFiles != null )
					{
						ei.Extender.CodeFiles.Clear();
					}
					if ( ei != null )
					{
						((IExtenderConfigProvider)ei).PrepareCodeFiles();
					}
				}
				if ( i.Items.Count > 0 )
				{
					ResetExecutableItems( i );
				}
			}
		}

		/// <summary>
		/// Depth-first check that sets isChecked when checkItem or any descendant is ticked. It
		/// never resets the flag, so callers must pass false.
		/// </summary>
		private void ItemHasBeenSelected(CheckableTreeItem checkItem, ref bool isChecked)
		{
			if (checkItem.Checked)
			{
				isChecked = true;
				return;
			}
			if (checkItem.Items.Count > 0)
			{
				foreach (CheckableTreeItem childItem in checkItem.Items)
				{
					ItemHasBeenSelected(childItem, ref isChecked);
				}
			}
		}

		protected override bool OnDeactivate()
		{
		  bool isChecked = false;
  		// The tree is empty if the timer has not yet run or the host was not a Process.
  		if (trvItems.Items.Count > 0)
  			ItemHasBeenSelected(trvItems.Items[0] as CheckableTreeItem, ref isChecked);
			// With a tick, choosing OK resets the items and Cancel still returns true without
			// changes. With nothing ticked, Cancel keeps the user on the page.
			if( isChecked )
			{
				ModalWindowButtonTypes result = VisualDesigners.WizardHost.ModalWindow.ShowMessage(
					Wizard.Host.WindowHandle,
					ModalWindowIconTypes.Question,
					Wizards.Resources.UpgradeTemplatesMessageHeader,
					Wizards.Resources.UpgradeTemplatesMessageBody,
					ModalWindowButtonTypes.OK,
					ModalWindowButtonTypes.Cancel);
				
				if ( result == ModalWindowButtonTypes.OK )
				{
					try
					{
						(Wizard.Host.AvalonWindowObject as System.Windows.Window).Cursor = System.Windows.Input.Cursors.Wait;
						trvItems.Visibility = System.Windows.Visibility.Hidden;
						txbMessage.Visibility = System.Windows.Visibility.Visible;
						txbMessage.Text = Wizards.Resources.UpgradeTemplatesWaitMessage;
						foreach ( CheckableTreeItem item in trvItems.Items )
						{
							ResetExecutableItems( item );
						}
					}
					catch
					{
						// Any exception restores the tree view and keeps the page by returning
						// false; the finally block resets the cursor in every outcome.
						trvItems.Visibility = System.Windows.Visibility.Visible;
						txbMessage.Visibility = System.Windows.Visibility.Hidden;
						return false;
					}
					finally
					{
						(Wizard.Host.AvalonWindowObject as System.Windows.Window).Cursor = System.Windows.Input.Cursors.Arrow;
					}
				}
			}
			else
			{
				ModalWindowButtonTypes result = VisualDesigners.WizardHost.ModalWindow.ShowMessage(
					Wizard.Host.WindowHandle,
					ModalWindowIconTypes.Question,
					Wizards.Resources.UpgradeTemplatesMessageHeader,
					Wizards.Resources.UpgradeTemplatesFinishMessage,
					ModalWindowButtonTypes.OK,
					ModalWindowButtonTypes.Cancel);

				if ( result == ModalWindowButtonTypes.Cancel )
				{
					return false;
				}

			}
		  return true;
		}

		protected override bool OnValidate()
		{
			// No input checks here; whether the page may be left is decided in OnDeactivate.
			return true;
		}
	}
	
}
