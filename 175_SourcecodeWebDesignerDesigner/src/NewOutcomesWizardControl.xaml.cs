/*
 * Maintains the ordered list of outcomes (outgoing lines) for one activity as a stack of row
 * controls in OutcomesStack, and writes that list into the process model. Rows come from the
 * existing lines passed to the constructor, from the Add button, from dropped outcome templates
 * whose XML is parsed in ApplyOutcome, and from SynchWithActions or UpdateActions when the
 * activity's action names change. Removed rows are parked in _deletedItems so that ApplyToActivity
 * can later unlink and delete the lines they were bound to. ApplyToActivity then updates or
 * creates one Line per row, orders activity.Lines to match the stack, and deletes activities left
 * with no incoming lines. IsComplete and BeforeNext check row names, and IsComplete also checks
 * action rules, before the host wizard moves on. CheckButtons has to run again after every change
 * to the rows or to their selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Ink;
using Sourcecode.WebDesigner.Designer.MVC;
using Sourcecode.WebDesigner.Designer.DragDrop;
using Sourcecode.WebDesigner.Designer.WizardIcons;
using SourceCode.WebDesigner.Designer.ObjectModel;
using System.Xml.Linq;
using Sourcecode.WebDesigner.Designer.CommonButtonIcons;

namespace Sourcecode.WebDesigner.Designer
{
	public partial class NewOutcomesWizardControl : UserControl, IWizardControl, IDisposable, IDragDrop
	{
		#region Fields
		/// <summary>
		/// Set to false while a rule editor popup from Edit is open, so OnKeyPress ignores Enter
		/// and Escape until the popup closes.
		/// </summary>
		private bool _isEnabled = true;
		private Process _process;
		private int _level;
		private bool _isServerWizard;
		/// <summary>
		/// Action names offered to the rule editor; null when the activity has none. CheckActions,
		/// UpdateActions and EnsureAllActions replace this array.
		/// </summary>
		private string[] _actions;
		/// <summary>
		/// Holds the actions as received at construction or at the last UpdateActions, and
		/// CheckActions merges them back in. It is the same array reference as _actions at those
		/// points.
		/// </summary>
		private string[] _originalActions;
		/// <summary>
		/// Fixed at construction: true when no actions were supplied. CheckActions only rebuilds
		/// _actions when this is true.
		/// </summary>
		private bool _isBlankActivity;
		private string _serverWizardIcon;
		private bool _isStartActivity;
		double _activityControlYPos;
		/// <summary>
		/// Passed to every row control this page creates.
		/// </summary>
		private string _currentActivityGuid;
		/// <summary>
		/// Compared with Line.Guid in "B" format by ApplyOutcome to find the source activity for
		/// "rework" outcomes.
		/// </summary>
		private string _currentLineGuid;

		/// <summary>
		/// Rows removed by the Remove button wait here until ApplyToActivity or Dispose processes
		/// them. Both of those methods set the field to null afterwards.
		/// </summary>
		private List<NewOutcomeWizardLineControl> _deletedItems = new List<NewOutcomeWizardLineControl>();
		
		private bool _isDisposed;
		/// <summary>
		/// Non-null only while the Edit popup is open; OnDragOver forwards drags to it during that
		/// time.
		/// </summary>
		private NewOutcomeRulesWizardControl _currentRulesEditor;
		/// <summary>
		/// True while a dropped template's XML is loading, so that a second drop is refused with a
		/// message.
		/// </summary>
		private bool _isLoadedOutcome;
		/// <summary>
		/// Host container, set through SetWizardContainer; PageHeading and OnKeyPress depend on it
		/// being set.
		/// </summary>
		private WizardContainer _wizardContainer;

		private string _pageTitle = Sourcecode.WebDesigner.Designer.Resources.OutcomesWizard_PageTitle;
		private bool _isMinMaxButtonEnabled;
		#endregion

		#region Construction

		public NewOutcomesWizardControl()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Builds one row per existing outcome line, in list order, and stores the wizard context
		/// used later when applying.
		/// </summary>
		public NewOutcomesWizardControl(string currentActivityGuid, string currentLineGuid, Process process, int level, bool isServerWizard, EventedList<Line> outcomes, string[] actions, string serverWizardIcon, bool isStartActivity, double activityControlYPos)
		{
			_currentLineGuid = currentLineGuid;
			_currentActivityGuid = currentActivityGuid;
			_activityControlYPos = activityControlYPos;

			if (actions != null)
			{
				// An array holding a single empty string is treated as no actions at all, so [""]
				// makes the activity blank just as null or an empty array does.
				if ( (actions.Length == 1) && (string.IsNullOrEmpty(actions[0])) )
				{
					actions = null;
				}
			}

			_isStartActivity = isStartActivity;
			_serverWizardIcon = serverWizardIcon;
			_actions = actions;
			_process = process;
			_level = level;
			_isServerWizard = isServerWizard;
			_isBlankActivity = (_actions == null) || (_actions.Length == 0);
			_originalActions = _actions;

			this.InitializeComponent();
			this.Text1.Text = Sourcecode.WebDesigner.Designer.Resources.OutcomesWizardControl_Text1;
			this.Text2.Text = Sourcecode.WebDesigner.Designer.Resources.OutcomesWizardControl_Text2;
			this.MainFrame.Text = Sourcecode.WebDesigner.Designer.Resources.OutcomesWizardControl_Text3;
			this.AddButton.Content = new IconTextContentControlSmall(new AddIcon14(), Sourcecode.WebDesigner.Designer.Resources.Button_Add);
			this.EditButton.Content = new IconTextContentControlSmall(new EditIcon14(), Sourcecode.WebDesigner.Designer.Resources.Button_Edit);
			this.RemoveButton.Content = new IconTextContentControlSmall(new DeleteIcon14(), Sourcecode.WebDesigner.Designer.Resources.Button_Remove);
			this.RemoveAllButton.Content = new IconTextContentControlSmall(new DeleteAllIcon14(), Sourcecode.WebDesigner.Designer.Resources.Button_RemoveAll);
			this.MoveUpButton.Content = new IconTextContentControlSmall(new MoveUpIcon14(), Sourcecode.WebDesigner.Designer.Resources.Button_MoveUp);
			this.MoveDownButton.Content = new IconTextContentControlSmall(new MoveDownIcon14(), Sourcecode.WebDesigner.Designer.Resources.Button_MoveDown);

			if (outcomes != null)
			{
				foreach (Line line in outcomes)
				{
					// Existing lines become rows with the final argument false. Rows the user adds
					// through Add or a template drop pass true.
					NewOutcomeWizardLineControl item = new NewOutcomeWizardLineControl(_currentActivityGuid, this, _process, _level, line.DisplayName, line.Description, line.Rules, line.To, line, false);
					this.OutcomesStack.Children.Add(item);
				}
			}
		}

		internal double ActivityControlYPos
		{
			get { return _activityControlYPos; }
		}

		internal bool IsServerWizard
		{
			get { return _isServerWizard; }
		}

		internal bool IsBlankActivity
		{
			get { return _isBlankActivity; }
		}

		/// <summary>
		/// Reconciles the rows' action rules with an edited action list. Pass one records which new
		/// actions some ActionRule already selects. Pass two normalises matching rules to the new
		/// casing, or by position retargets a rule whose action vanished, and adds a row for any
		/// action still unclaimed. Pass three strips ActionRules whose action is no longer listed.
		/// </summary>
		internal void SynchWithActions(string[] oldActions, string[] newActions)
		{			
			// A single empty entry means the action list was cleared.
			if (newActions.Length == 1 && string.IsNullOrEmpty(newActions[0]))
			{
				newActions = new string[0];
			}

			// Keys compare case-insensitively, so newActions must not hold two names that differ
			// only in case, because Dictionary.Add throws on a duplicate key.
			Dictionary<string, bool> actionsFoundDictionary = new Dictionary<string, bool>(new CaseInsensitiveStringComparer());

			foreach (string action in newActions)
			{
				actionsFoundDictionary.Add(action, false);
				foreach (NewOutcomeWizardLineControl child in this.OutcomesStack.Children)
				{
					if (child.Rules != null)
					{
						foreach (Rule rule in child.Rules)
						{
							if ((rule is ActionRule) && (string.Compare((rule as ActionRule).SelectedAction, action, StringComparison.OrdinalIgnoreCase) == 0))
							{
								actionsFoundDictionary[action] = true;
								break;
							}
						}
					}

					if (actionsFoundDictionary[action])
					{
						break;
					}
				}
			}

			List<string> moreThanOneMatchingAction = new List<string>();
			//update the action rule actions
			int childCount = 0;
			// childCount is the index of the action in newActions, and currentActionIndexInList is
			// the index of the row. A rule is only retargeted when the row sits at the same
			// position as the action.
			foreach (string action in newActions)
			{
				int currentActionIndexInList = 0;
				bool setCurrentAction = false;
				foreach (NewOutcomeWizardLineControl child in this.OutcomesStack.Children)
				{
					if (child.Rules != null)
					{
						foreach (Rule rule in child.Rules)
						{
							if (rule is ActionRule)
							{
								ActionRule actionRule = rule as ActionRule;
								if (string.Compare(actionRule.SelectedAction, action, StringComparison.OrdinalIgnoreCase) == 0)
								{
									// Keeps the rule but adopts the casing from the new list, e.g.
									// "approve" becomes "Approve".
									actionRule.SelectedAction = action;
									setCurrentAction = true;
									break;
								}
								else
								{
									if (childCount == currentActionIndexInList)
									{
										// Treats a rename: if some old action is gone and this
										// rule's action is also gone, the rule takes the new
										// action. Example: old [Approve, Deny], new [Approve,
										// Reject]. Row 1's rule "Deny" is missing from the new
										// list, as is old "Deny", and Reject is not yet claimed,
										// so the rule becomes Reject.
										foreach (string originalAction in oldActions)
										{
											if (!newActions.Contains(originalAction, new CaseInsensitiveStringComparer()) && !newActions.Contains(actionRule.SelectedAction, new CaseInsensitiveStringComparer()))
											{
												if (!actionsFoundDictionary[action])
												{
													//skip this one, because we've already set a new action for this line
													if (!moreThanOneMatchingAction.Contains(action, new CaseInsensitiveStringComparer()))
													{
														moreThanOneMatchingAction.Add(action);
														actionRule.SelectedAction = action;
														setCurrentAction = true;
													}
													setCurrentAction = true;
													break;
												}
												else
												{
													if (string.Compare(originalAction, actionRule.SelectedAction, StringComparison.OrdinalIgnoreCase) == 0)
													{
														if (!actionsFoundDictionary[action])
														{
															actionRule.SelectedAction = action;
															setCurrentAction = true;
															break;
														}
													}
												}
											}
										}

										if (setCurrentAction)
											break;
									}
								}
							}
						}
					}

					currentActionIndexInList++;

					if (setCurrentAction)
					{
						break;
					}
				}

				// Example of the unique name: action "Approve" with rows "Approve" and "Approve1"
				// already present gives "Approve2".
				if (!setCurrentAction)
				{
					//a new action has been added and we have not set it, so now we must make a new Outcome for the action
					string outcomeName = action;
					int count = 0;
					bool nameInUse = true;
					while (nameInUse)
					{
						nameInUse = false;
						foreach (NewOutcomeWizardLineControl child in this.OutcomesStack.Children)
						{
							if (string.Compare(child.OutcomeName.Text, outcomeName, StringComparison.OrdinalIgnoreCase) == 0)
							{ 
								count++;
								outcomeName = action + count.ToString(); 
								nameInUse = true;
								break;
							}
						}
					}

					NewOutcomeWizardLineControl newChild = new NewOutcomeWizardLineControl(_currentActivityGuid, this, _process, _level, outcomeName, string.Empty,null, null, null, false);

					// Rows created in the server wizard get no default action rule.
					if (!_isServerWizard)
					{
						//add default action rule
						newChild.AddDefaultRule(action);
					}

					this.OutcomesStack.Children.Add(newChild);
					
				}

				childCount++;
			}

			//remove invalid actions
			foreach (NewOutcomeWizardLineControl child in this.OutcomesStack.Children)
			{
				bool removedRule = true;
				// Restarts the scan after each removal instead of continuing to enumerate a list
				// that has just changed. Rows themselves are kept even if all their rules go.
				while (removedRule && child.Rules != null)
				{
					removedRule = false;
					foreach (Rule rule in child.Rules)
					{
						if (rule is ActionRule)
						{
							ActionRule actionRule = rule as ActionRule;
							bool found = false;
							foreach (string action in newActions)
							{
								if (string.Compare(action, actionRule.SelectedAction, StringComparison.OrdinalIgnoreCase) == 0)
								{
									found = true;
									break;
								}
							}

							if (!found)
							{
								child.Rules.Remove(rule);
								removedRule = true;
								break;
							}
						}
					}
				}				
			}

			CheckButtons();
		}
		
		/// <summary>
		/// Add is always on and Remove All is on whenever rows exist. Remove needs at least one
		/// selected row, while Edit and Move need exactly one. Example: three rows with only the
		/// last selected gives Move Up on and Move Down off.
		/// </summary>
		public void CheckButtons()
		{
			this.AddButton.IsEnabled = true;
			this.RemoveButton.IsEnabled = false;
			this.RemoveAllButton.IsEnabled = this.OutcomesStack.Children.Count > 0;
			this.EditButton.IsEnabled = false;
			this.MoveUpButton.IsEnabled = false;
			this.MoveDownButton.IsEnabled = false;
			int i = 0;
			int selCount = 0;
			foreach (NewOutcomeWizardLineControl child in this.OutcomesStack.Children)
			{
				if (child.IsSelected)
				{
					selCount++;
					if (selCount == 1)
					{
						if (i > 0)
						{
							MoveUpButton.IsEnabled = true;
						}
						if (i < this.OutcomesStack.Children.Count - 1)
						{
							MoveDownButton.IsEnabled = true;
						}
						this.EditButton.IsEnabled = true;
					}
					else
					{
						EditButton.IsEnabled = false;
						MoveUpButton.IsEnabled = false;
						MoveDownButton.IsEnabled = false;
					}
					this.RemoveButton.IsEnabled = true;

				}
				i++;
			}
		}

		public void ApplyToActivity(Activity activity)
		{
			ApplyToActivity(activity, false);
		}
		
		/// <summary>
		/// First processes removed rows: it unlinks their lines and queues lines and target
		/// activities for deletion. It then walks the remaining rows in stack order, updating or
		/// creating lines and fixing their positions. Queued deletions and the orphan-activity
		/// cleanup run last, so rows are applied against a model that still holds the old lines.
		/// </summary>
		public void ApplyToActivity(Activity activity, bool createActions)
		{
			List<string> actions = new List<string>();
			// These lists defer deletions until all rows are applied: incoming lines that come
			// from deeper levels, lines of removed rows, other-source targets whose level is
			// recomputed at the end, and targets deleted together with their line.
			List<Line> malformedLinesToRemove = new List<Line>();
			List<Line> renamedLinesToRemove = new List<Line>();
			List<Activity> cycledActivitiesToReset = new List<Activity>();
			List<Activity> activitiesUsedToMakeCycleNoBackTo = new List<Activity>();

			#region Before applying the wizard we must check for deleted Outcomes.
			if (_deletedItems != null)
			{
				foreach (NewOutcomeWizardLineControl control in _deletedItems)
				{
					// A removed row that was never bound to a line needs no change to the process.
					if (control.LinkedLine != null)
					{
						bool haveBeenRenamed = false;
						//We need to delete all references to any line or lines
						foreach (NewOutcomeWizardLineControl currentControl in this.OutcomesStack.Children)
						{
							if ((currentControl.LinkedLine == control.LinkedLine) || (currentControl.LinkedObject == control.LinkedObject))
							{
								haveBeenRenamed = true;
								//This has been renamed so we need to remove the unwanted line.
								if ((control.LinkedLine.To == null) && (currentControl.LinkedObject == control.LinkedObject) && (currentControl.LinkedObject is Line))
								{
									currentControl.ClearLinkedObject();
								}
							}
						}

						Line renamedLine = control.LinkedLine;
						// Reassigns the link chain: the first process line that linked to the
						// removed line becomes unlinked, and every other line that linked to it is
						// repointed to that first line.
						foreach (Line processLine in _process.Lines)
						{
							if (processLine.LinkedLine == renamedLine)
							{
								processLine.LinkedLine = null;
								foreach (Line line in _process.Lines)
								{
									if (line.LinkedLine == renamedLine)
									{
										line.LinkedLine = processLine;
									}
								}
							}
						}

						bool removeActivity = true;
						Activity additionalActivity = null;
						//We need to check for no activity and remove activity in this condition.
						if (control.LinkedLine.To != null)
						{
							if (!haveBeenRenamed)
							{
								// The target survives if it is also reached from another activity,
								// and it is then queued for a level reset.
								foreach (Line line in control.LinkedLine.To.FromLines)
								{
									if (line.From != control.LinkedLine.From)
									{
										removeActivity = false;
										additionalActivity = control.LinkedLine.To;
										break;
									}
								}
							}
							else
							{
								removeActivity = false;
							}
						}
						else
						{
							removeActivity = false;
						}

						bool isCycled = false;
						if (control.LinkedLine.To != null)
						{
							for (int index = 0; index < control.LinkedLine.To.FromLines.Count; index++)
							{
								if (control.LinkedLine.To.FromLines[index].Name != control.LinkedLine.Name)
								{
									// Another incoming line whose source is at or above the
									// target's level keeps the target alive. One from a deeper
									// level marks a cycle, and that line is queued as malformed.
									if (control.LinkedLine.To.FromLines[index].From.Level <= control.LinkedLine.To.Level)
									{
										removeActivity = false;
										break;
									}
									else
									{
										isCycled = true;
										if (!malformedLinesToRemove.Contains(control.LinkedLine.To.FromLines[index]))
										{
											malformedLinesToRemove.Add(control.LinkedLine.To.FromLines[index]);
										}
									}
								}
							}
						}

						// When a cycle was suspected but CycleCheck does not confirm it and the
						// target is kept, the whole malformed queue is emptied, including entries
						// added for earlier rows.
						if (isCycled && !CycleCheck(control.LinkedLine.To, control.LinkedLine.To, activity, true, new HashSet<string>()) && !removeActivity)
						{
							malformedLinesToRemove.Clear();
						}
								

						if (removeActivity)
						{
							activitiesUsedToMakeCycleNoBackTo.Add(control.LinkedLine.To);
						}

						// The removed line itself is always queued, whatever happened to its
						// target.
						renamedLinesToRemove.Add(control.LinkedLine);

						if (additionalActivity != null)
						{
							cycledActivitiesToReset.Add(additionalActivity);
						}
						
						control.Dispose();
					}
				}
			}
			#endregion
			if (_deletedItems != null)
			{
				_deletedItems.Clear();
				_deletedItems = null;
			}

			int currentLineIndex = 0;
			// currentLineIndex is the row's position in the stack and becomes the line's index in
			// activity.Lines.
			foreach (NewOutcomeWizardLineControl child in this.OutcomesStack.Children)
			{
				Line newMainLine = null;

				// The row links to another existing Line rather than to an activity. Its rules are
				// copied into a new list so that later edits to the row do not share the list.
				if (child.LinkedObject is Line)
				{
					Line lineToUpdate = child.LinkedObject as Line;
					newMainLine = lineToUpdate;

					//update properties
					EventedList<Rule> newRules = new EventedList<Rule>();
					if (child.Rules != null)
					{
						foreach (Rule rule in child.Rules)
						{
							newRules.Add(rule);
						}
					}
					lineToUpdate.Rules = newRules;

					bool existingChild = false;

					foreach (Line fromLine in activity.Lines)
					{
						if (fromLine.LinkedLine == lineToUpdate)
						{
							existingChild = true;
							break;
						}
					}

					// No line of this activity links to lineToUpdate yet and the row has no line
					// of its own, so a target-less line is created that links to it. In client,
					// non-start wizards its Action takes the linked line's display name.
					if (!existingChild && (child.LinkedLine == null))
					{						
						//make child
						Line newLine = new Line(activity, null);
						newMainLine = newLine;

						newLine.DisplayName = child.OutcomeName.Text;
						MainApplication.MainApplicationControl.Process.Lines.Add(newLine);
						if ((!_isServerWizard) && (!_isStartActivity))
						{
							newLine.Action = lineToUpdate.DisplayName;
						}
						newLine.LinkedLine = lineToUpdate;
					}
					else
					{
						if (child.LinkedObject != child.LinkedLine)
						{
							// The row's own line drops its target and links to the chosen Line
							// instead. In the else branch child.LinkedLine is null, so
							// lineToUpdate's link is cleared.
							if ((child.LinkedLine != null) && (child.LinkedObject is Line))
							{
								child.LinkedLine.To = null;
								child.LinkedLine.LinkedLine = child.LinkedObject as Line;
							}
							else
							{
								lineToUpdate.LinkedLine = child.LinkedLine;
							}
						}
					}
				}

				{					
					string name = child.OutcomeName.Text.Trim();
					if (string.IsNullOrEmpty(name) == false)
					{
						if (string.IsNullOrEmpty(name.Trim(new char[] { ' ', '\r', '\n' })))
						{
							Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_InvalidActions, false);
							//this is just a whitespace name, skip it
							return;
						}
						
						bool existingChild = false;
						bool isCycled = false;
						foreach (Line line in activity.Lines)
						{
							// A line matches by name (case-insensitive, current culture) or
							// because it is the row's own line. Its stored name then takes the
							// row's exact text.
							if ((string.Compare(line.DisplayName, name, System.Globalization.CultureInfo.CurrentCulture, System.Globalization.CompareOptions.IgnoreCase) == 0) || (child.LinkedLine == line))
							{
								line.DisplayName = name;

								Activity originalTo;
								if (child.LinkedObject is Activity)
								{
									// Moving the line to a different activity runs the same
									// deeper-level cycle scan that is used for removed rows.
									// isCycled is declared per row, so it carries over between
									// matched lines.
									if ((line.To != null) && ((child.LinkedObject as Activity) != line.To))
									{
										for (int index = 0; index < line.To.FromLines.Count; index++)
										{
											if (line.To.FromLines[index].Name != line.Name)
											{
												if (line.To.FromLines[index].From.Level <= line.To.Level)
												{
													break;
												}
												else
												{
													isCycled = true;
													if (!malformedLinesToRemove.Contains(line.To.FromLines[index]))
													{
														malformedLinesToRemove.Add(line.To.FromLines[index]);
													}
												}
											}
										}										
									}

									if (isCycled && !CycleCheck(line.To, line.To, activity, true, new HashSet<string>()))
									{
										malformedLinesToRemove.Clear();
									}

									originalTo = null;
									if (line.To != null)
									{
										// The old target is remembered only if another activity
										// still reaches it, and its level is recomputed once the
										// line is moved away.
										foreach (Line line2 in line.To.FromLines)
										{
											if (line2.From != line.From)
											{
												originalTo = line.To;
												break;
											}
										}
									}
									line.To = child.LinkedObject as Activity;
									if (originalTo != null)
									{
										originalTo.EnsureActivityLevel(originalTo, new HashSet<string>());
									}
								}

								// A row with no link target: lines that linked to this line are
								// rechained so the first one found becomes the head and the later
								// ones point to it. The line then loses its link and its target.
								if (child.LinkedObject == null)
								{
									//At this point we need to move the Cyles to the first line in the list
									Line firstCycleLine = null;
									foreach (Line cycleLine in _process.Lines)
									{
										if (cycleLine.LinkedLine == line)
										{
											cycleLine.LinkedLine = firstCycleLine;

											if (firstCycleLine == null)
											{
												firstCycleLine = cycleLine;
											}
										}
									}

									line.LinkedLine = null;
									originalTo = line.To;
									line.To = null;
									if (originalTo != null)
									{										
										originalTo.EnsureActivityLevel(originalTo, new HashSet<string>());
									}
								}

								// Rules are copied only when the row holds a different list object
								// from the line.
								if ((child.Rules != null) && (child.Rules != line.Rules))
								{
									EventedList<Rule> newRules = new EventedList<Rule>();
									foreach (Rule rule in child.Rules)
									{
										newRules.Add(rule);
									}
									line.Rules = newRules;
								}

								newMainLine = line;

								existingChild = true;
							}							
						}

						if (existingChild == false)
						{
							if (child.LinkedObject == null || (child.LinkedObject is Activity))
							{					
								Activity linkedActivity = null;
								if (child.LinkedObject != null)
								{
									linkedActivity = child.LinkedObject as Activity;
								}

								// A new line is only created when its target activity, if any, is
								// still in the process. A target deleted earlier in this apply is
								// skipped.
								if (linkedActivity == null || (linkedActivity != null && _process.Activities.Contains(linkedActivity)) )
								{
									//make child
									Line newLine = new Line(activity, linkedActivity);
									newMainLine = newLine;

									if (linkedActivity != null)
									{
										linkedActivity.FromLines.Add(newLine);
									}
									newLine.Rules.Clear();
									string action = string.Empty;

									if (child.Rules != null)
									{
										foreach (Rule rule in child.Rules)
										{
											newLine.Rules.Add(rule);
											if (rule is ActionRule && string.IsNullOrEmpty(action))
											{
												action = (rule as ActionRule).SelectedAction;
											}
										}
									}

									newLine.DisplayName = name;
									if ((!_isServerWizard) && (!_isStartActivity))
									{
										// In client, non-start wizards the line's Action is the
										// first ActionRule's action, or the outcome name when
										// there is none.
										newLine.Action = (string.IsNullOrEmpty(action) ? name : action);
									}
									
									MainApplication.MainApplicationControl.Process.Lines.Add(newLine);
								}								
							}
						}
					}

					if (newMainLine != null)
					{
						//check the order of the rules is correct
						if (activity.Lines.IndexOf(newMainLine) != currentLineIndex)
						{
							activity.Lines.DisableEvents();
							activity.Lines.Remove(newMainLine);
							activity.Lines.Insert(currentLineIndex, newMainLine);							
							_process.Lines.DisableEvents();
							//Fix the drilldown so that the cheking of the cycles is correct.
							foreach (Line line in activity.Lines)
							{
								bool done = false;
								foreach (Line line2 in activity.Lines)
								{
									if (line != line2)
									{
										int indexOfOrigLine = _process.Lines.IndexOf(line);
										int currentIndex = _process.Lines.IndexOf(line2);
										if (indexOfOrigLine > currentIndex)
										{
											_process.Lines.Remove(line);
											_process.Lines.Insert(currentIndex, line);

											done = true;
											break;
										}

									}
								}

								if (done)
								{
									break;
								}
							}
							_process.Lines.EnableEvents();
							activity.Lines.EnableEvents();
						}
					}
					currentLineIndex++;
				}
			}

			activity.EnsureActions(actions);
			
			// Deferred deletions run in this order: malformed incoming lines, then targets of
			// removed rows, then the removed lines. Each removed line is detached from both ends
			// and from the process.
			foreach (Line line in malformedLinesToRemove)
			{
				MainApplication.MainApplicationControl.Process.Lines.Remove(line);
			}

			foreach (Activity fromActAct in activitiesUsedToMakeCycleNoBackTo)
			{
				fromActAct.Delete(true);
			}

			foreach (Line line in renamedLinesToRemove)
			{
				line.DeleteChildren(MainApplication.MainApplicationControl.Process, line.From);
				if (line.To != null)
				{
					line.To.FromLines.Remove(line);
				}
				line.To = null;
				line.From.Lines.Remove(line);
				MainApplication.MainApplicationControl.Process.Lines.Remove(line);
			}

			#region Cleanup

			bool deletedActivity = true;
			// Any activity other than the start with no incoming lines is deleted, and the scan
			// restarts after each deletion, repeating until a full pass deletes nothing.
			while (deletedActivity)
			{
				deletedActivity = false;
				foreach (Activity act in MainApplication.MainApplicationControl.Process.Activities)
				{
					//Remove activities not at the start that do not have FromLines attached.

					if (act.FromLines.Count == 0 && act != MainApplication.MainApplicationControl.Process.StartActivity)
					{
						act.Delete(false);
						deletedActivity = true;
						break;
					}

				}
			}			
			#endregion

			// Levels are recomputed only for retained targets that still have incoming lines after
			// cleanup.
			foreach (Activity cycledActivityToReset in cycledActivitiesToReset)
			{
				if (cycledActivityToReset.FromLines.Count > 0)
				{
					cycledActivityToReset.EnsureActivityLevel(cycledActivityToReset, new HashSet<string>());
				}
			}

			MainApplication.MainApplicationControl.Designer.Refresh();
		}

		/// <summary>
		/// Walks backwards through FromLines from currentActivity. A branch returns true when it
		/// reaches an activity whose direct predecessors include activityToCheck, and false when it
		/// hits an activity with no predecessors, because hasPreviousActivities stays false.
		/// Results are ANDed, so the answer is true only if every explored path leads back. exclude
		/// skips the node just came from, and visited stops revisits by Name.
		/// </summary>
		private bool CycleCheck(Activity activityToCheck, Activity currentActivity, Activity exclude, bool isCycle, HashSet<string> visited)
		{
			bool hasPreviousActivities = false;
			
			var fromActs = from line in currentActivity.FromLines select line.From;

			var valid = from act in fromActs where act != null select act;

			if (valid.Any(act => act == activityToCheck))
			{
				return isCycle = isCycle;
			}

			if (valid.Count() == 0)
			{
				return isCycle = isCycle && hasPreviousActivities;
			}

			foreach (var act in valid.Where(act => act.Name != exclude.Name))
			{
				if (!visited.Contains(act.Name))
				{
					visited.Add(act.Name);
					isCycle &= CycleCheck(activityToCheck, act, currentActivity, isCycle, visited);
				}
			}

			return isCycle;
		}
		#endregion

		#region IWizardControl members
		public bool IsDisposed
		{
			get { return _isDisposed; }
		}

		/// <summary>
		/// Disposes the rows still shown and those parked in _deletedItems, and drops the
		/// references. IsDisposed reports true from then on.
		/// </summary>
		public void Dispose()
		{
			_isDisposed = true;
			foreach (NewOutcomeWizardLineControl control in this.OutcomesStack.Children)
			{
				control.Dispose();
			}
			this.OutcomesStack.Children.Clear();
			_actions = null;
			_process = null;
			_currentRulesEditor = null;
			if (_deletedItems != null)
			{
				foreach (NewOutcomeWizardLineControl control in _deletedItems)
				{
					control.Dispose();
				}
				_deletedItems.Clear();
				_deletedItems = null;
			}

			_wizardContainer = null;
		}
		#endregion

		#region Events
		/// <summary>
		/// The default name gets a number on collisions starting at 2: "New Outcome", then "New
		/// Outcome2", "New Outcome3", with the base text from resources. The new row is focused
		/// with its name selected for typing.
		/// </summary>
		private void AddButton_Click(object sender, RoutedEventArgs e)
		{
			string str = Sourcecode.WebDesigner.Designer.Resources.OutcomesWizard_NewOutcome;
			int i = 1;
			bool nameInUse = true;
			while (nameInUse)
			{
				nameInUse = false;
				foreach (NewOutcomeWizardLineControl child in this.OutcomesStack.Children)
				{
					if (string.Compare(str, child.OutcomeName.Text, StringComparison.OrdinalIgnoreCase) == 0)
					{
						i++;
						str = Sourcecode.WebDesigner.Designer.Resources.OutcomesWizard_NewOutcome + i;
						nameInUse = true;
						break;
					}
				}
			}
			
			NewOutcomeWizardLineControl control = new NewOutcomeWizardLineControl(_currentActivityGuid, this, _process, _level, str, string.Empty, null, null, null, true);
			this.OutcomesStack.Children.Add(control);
			this.CheckButtons();
			control.OutcomeName.Focus();
			control.OutcomeName.SelectAll();
			CheckActions();
		}

		/// <summary>
		/// Only for client, non-start activities that started blank: rebuilds _actions as the union
		/// of actions picked in row rules, then original actions, then current ones, in that order.
		/// The first two merges ignore case, but the last uses default case-sensitive Contains.
		/// </summary>
		private void CheckActions()
		{
			if (!_isStartActivity && this._isBlankActivity && !_isServerWizard)
			{
				List<string> actionList = new List<string>();
				//build a list of all actions from all actions rules
				foreach (NewOutcomeWizardLineControl line in this.OutcomesStack.Children)
				{
					if (line.Rules != null)
					{
						foreach(Rule rule in line.Rules)
						{
							if (rule is ActionRule && !actionList.Contains((rule as ActionRule).SelectedAction, new CaseInsensitiveStringComparer()))
							{
								actionList.Add((rule as ActionRule).SelectedAction);
							}
						}

					}
				}
				if (this._originalActions != null)
				{
					foreach (string action in _originalActions)
					{
						if (!actionList.Contains(action, new CaseInsensitiveStringComparer()))
						{
							actionList.Add(action);
						}
					}
				}
				if (_actions != null)
				{
					foreach (string action in _actions)
					{
						if (!actionList.Contains(action))
						{
							actionList.Add(action);
						}
					}
				}
				_actions = actionList.ToArray();
			}
		}
		
		/// <summary>
		/// Equals uses ordinal ignore-case, and hashing lowercases first so that case variants fall
		/// into the same bucket.
		/// </summary>
		private class CaseInsensitiveStringComparer : IEqualityComparer<string>
		{
			public bool Equals(string x, string y)
			{
				return string.Compare(x, y, StringComparison.OrdinalIgnoreCase) == 0;
			}

			public int GetHashCode(string obj)
			{
				return obj.ToLower().GetHashCode();
			}
		}

		/// <summary>
		/// Start activities get no icon. Server wizards load the image at RootURL + "/images/" +
		/// the configured icon name, and client wizards use the built-in icon. Any exception yields
		/// null.
		/// </summary>
		private object GetPopupIcon()
		{
			try
			{
				if (_isStartActivity)
				{
					return null;
				}
				if (this._isServerWizard)
				{
					Image control = new Image();
					BitmapImage image = new BitmapImage(new System.Uri(MainApplication.MainApplicationControl.RootURL + "/images/" + _serverWizardIcon));
					control.Source = image;
					return control;
				}
				return new ClientWizardIcon();
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Fails as soon as any ActionRule has an empty action, whatever showMessages is. The check
		/// for rows with no action rules at all only fails when showMessages is true; otherwise the
		/// method returns true.
		/// </summary>
		private bool ValidateLineActions(bool showMessages)
		{
			bool result = true;
			int actionsCount = 0;
			int linesCount = 0;
			foreach (NewOutcomeWizardLineControl line in this.OutcomesStack.Children)
			{
				linesCount++;
				if (line.Rules != null)
				{
					foreach (Rule rule in line.Rules)
					{
						if (rule is ActionRule)
						{
							if (string.IsNullOrEmpty((rule as ActionRule).SelectedAction))
							{
								if (showMessages)
								{		
									Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.OutcomeRulesWizardControl_InvalidActionRule, true);
								}
								return false;
							}
							actionsCount++;
						}
					}
				}
			}

			if (linesCount > 0 && actionsCount == 0)
			{
				if (showMessages)
				{
					Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.OutcomeRulesWizardControl_Outcome_NoActionStatements, false);
					return false;
				}
			}


			return result;
		}

		/// <summary>
		/// Edits a deep copy of the row's rules via Copy(true), so cancelling leaves the row
		/// untouched. _actions is refreshed through CheckActions first, and because str is empty
		/// the copied array has the same length as _actions.
		/// </summary>
		private void Edit(NewOutcomeWizardLineControl lineToEdit, bool deleteOnCancel)
		{
			_isEnabled = false;
			this.CheckActions();
			string str = string.Empty;
			string[] actions = _actions != null ? new string[_actions.Length + (string.IsNullOrEmpty(str) ? 0 : 1)] : null;
			if (_actions != null)
			{
				for (int i = 0; i < _actions.Length; i++)
				{
					actions[i] = _actions[i];
				}
				if (!string.IsNullOrEmpty(str))
				{
					actions[_actions.Length] = str;
				}
			}
			EventedList<Rule> rules = new EventedList<Rule>();
			if (lineToEdit.Rules != null)
			{
				foreach (Rule rule in lineToEdit.Rules)
				{
					rules.Add(rule.Copy(true));
				}
			}
			else{
				rules = null;
			}
			
			NewOutcomeRulesWizardControl ruleEditor = new NewOutcomeRulesWizardControl(_process, lineToEdit.OutcomeName.Text, lineToEdit.Description, rules, actions, _isStartActivity, _isServerWizard);
			this._currentRulesEditor = ruleEditor;
			WizardContainer popContainer = new WizardContainer();
			ruleEditor.RequiresIcon = false;
			popContainer.AddPage(ruleEditor);

			var popup = Page.MainPage.ShowPopup(popContainer, null, true);
			Panel dragPanel = Page.MainPage.GetPopupDragPanel(popup);
			popContainer.SetDragPanel(dragPanel);

			EventHandler closedDel = null;
			closedDel = new EventHandler((object sender, EventArgs args) =>
			{
				// On Finish the row takes the editor's rules and name only if the editor reports
				// complete, and CheckRules runs either way. Cancel with deleteOnCancel removes the
				// row through the Remove handler, which removes every selected row, not just this
				// one.
				if (popContainer.Finished)
				{
					if (ruleEditor.IsComplete(true))
					{
						lineToEdit.Rules = ruleEditor.GetRules();
						lineToEdit.DontDelete = true;
						lineToEdit.OutcomeName.Text = ruleEditor.OutcomeName;
						ruleEditor.Dispose();
						ruleEditor = null;
					}
					lineToEdit.CheckRules();
				}
				else
				{
					if (deleteOnCancel)
					{
						lineToEdit.IsSelected = true;
						RemoveButton_Click(null, null);
					}
				}
				_isEnabled = true;

				this._currentRulesEditor = null;
				popContainer.Dispose();
				popup.IsOpen = false;
				popup.Child = null;
				// The handler detaches itself, and focus returns to the row's name after a 200 ms
				// delay once the popup is gone.
				popContainer.Closed -= closedDel;
				closedDel = null;
				popContainer = null;
				popup = null;
				MainApplication.MainApplicationControl.CallMethodWithDelay(200, new MainApplication.CallMethodWithDelayCallback(DoFocus), lineToEdit);	
			});

			popContainer.Closed += closedDel;
		}

		private void DoFocus(params object[] parameters)
		{
			(parameters[0] as NewOutcomeWizardLineControl).OutcomeName.Focus();
		}

		/// <summary>
		/// Opens one editor per selected row, though CheckButtons only enables Edit when exactly
		/// one row is selected.
		/// </summary>
		private void EditButton_Click(object sender, RoutedEventArgs e)
		{
			foreach (NewOutcomeWizardLineControl child in this.OutcomesStack.Children)
			{
				if (child.IsSelected)
				{
					Edit(child, false);
				}
			}
		}

		private void RemoveButton_Click(object sender, RoutedEventArgs e)
		{
			bool removedChild = true;
			// Restarts enumeration after each removal, because Children changes inside the loop.
			// Removed rows are kept in _deletedItems rather than disposed.
			while (removedChild)
			{
				removedChild = false;
				foreach (NewOutcomeWizardLineControl child in this.OutcomesStack.Children)
				{
					if (child.IsSelected)
					{
						this._deletedItems.Add(child);
						this.OutcomesStack.Children.Remove(child);
						removedChild = true;
						break;
					}
				}
			}
			this.CheckButtons();
		}

		/// <summary>
		/// Selects every row and reuses the Remove path, so all rows end up in _deletedItems.
		/// </summary>
		private void RemoveAllButton_Click(object sender, RoutedEventArgs e)
		{
			foreach (NewOutcomeWizardLineControl child in this.OutcomesStack.Children)
			{
				child.IsSelected = true;
			}
			RemoveButton_Click(null, null);
			this.CheckButtons();						
		}

		/// <summary>
		/// While a rule editor is open, drags go to it. Otherwise only an OutcomeTemplate strictly
		/// inside DragDropArea's bounds is accepted.
		/// </summary>
		public IDragDrop OnDragOver(object dragData, System.Windows.Input.MouseEventArgs e)
		{
			if (_currentRulesEditor != null)
			{
				return _currentRulesEditor.OnDragOver(dragData, e);
			}
			else if (dragData is OutcomeTemplate)
			{
				Point v = e.GetPosition(DragDropArea);
				if (v.X > 0 && v.X < DragDropArea.ActualWidth && v.Y > 0 && v.Y < DragDropArea.ActualHeight)
				{
					return this;
				}
			}
			return null;
		}

		public void OnDrop(object dragData, System.Windows.Input.MouseEventArgs e)
		{
			if (dragData is OutcomeTemplate)
			{
				OutcomeTemplate template = dragData as OutcomeTemplate;
				AddOutcomes(template);
			}
		}

		/// <summary>
		/// Loads the template's XML asynchronously and allows only one load at a time. Whichever of
		/// the success or error handlers fires also detaches the other, so a template raises at
		/// most one callback here.
		/// </summary>
		private void AddOutcomes(OutcomeTemplate outcomeTemplate)
		{
			if (_isLoadedOutcome)
			{
				Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_OutcomeAlreadyDropped,false);
				return;
			}

			_isLoadedOutcome = true;
			this.LoaderAnimation.StartAnimation();


			EventHandler evt = null;
			EventHandler evt2 = null;
			evt = delegate(object sender2, EventArgs args2)
			{
				_isLoadedOutcome = false;
				LoaderAnimation.StopAnimation();
				ApplyOutcome(outcomeTemplate.OutcomeXml);
				outcomeTemplate.OutcomeXmlLoaded -= evt;
				evt = null;
				outcomeTemplate.OutcomeXmlLoadedError -= evt2;
				evt2 = null;
			};

			outcomeTemplate.OutcomeXmlLoaded += evt;

			evt2 = delegate(object sender2, EventArgs args2)
			{
				LoaderAnimation.StopAnimation();
				_isLoadedOutcome = false;
				Page.MainPage.ShowMessage(outcomeTemplate.OutcomeXmlLoadError, false);
				outcomeTemplate.OutcomeXmlLoadedError -= evt2;
				evt2 = null;
				outcomeTemplate.OutcomeXmlLoaded -= evt;
				evt = null;
			};

			outcomeTemplate.OutcomeXmlLoadedError += evt2;

			outcomeTemplate.LoadOutcomeXml();
		}

		private void ApplyOutcome(XDocument doc)
		{
			// Each Outcome element needs exactly one name and one type attribute, and each Rule
			// exactly one type attribute, because Single throws otherwise. Name collisions append
			// 2, 3 and so on.
			foreach (XElement outcomeElement in doc.Root.Elements().Where(tmp => { return tmp.Name == "Outcome"; }))
			{
				string outcomeName = outcomeElement.Attributes().Single(tmp => { return tmp.Name == "name"; }).Value;
				int i = 1;
				bool nameInUse = true;
				while (nameInUse)
				{
					nameInUse = false;
					foreach (NewOutcomeWizardLineControl child in this.OutcomesStack.Children)
					{
						if (string.Compare(outcomeName, child.OutcomeName.Text, StringComparison.OrdinalIgnoreCase) == 0)
						{
							i++;
							outcomeName = outcomeElement.Attributes().Single(tmp => { return tmp.Name == "name"; }).Value + i;
							nameInUse = true;
							break;
						}
					}
				}

				EventedList<Rule> rules = new EventedList<Rule>();
				uint id = 0;
				foreach (XElement ruleElement in outcomeElement.Elements().Where(tmp => {return tmp.Name == "Rule";}))
				{
					Rule rule = null;
					string type = ruleElement.Attributes().Single(tmp => { return tmp.Name == "type"; }).Value;
					if (type == "standard")
					{
						// "standard" rules become ActionRules only in client, non-start wizards
						// and are dropped elsewhere. All other types become ContextRules. Kept
						// rules get Ids 0, 1, 2 and so on in order.
						if (!_isServerWizard && !_isStartActivity && !_isServerWizard)
						{
							//If we are dealing with a start activity we will not be able to give the setting of an action
							rule = new ActionRule(ruleElement);
						}
					}
					else
					{
						rule = new ContextRule(ruleElement);
					}

					if (rule != null)
					{
						rule.Id = id;
						rules.Add(rule);
						id++;
					}
				}

				bool pointBack = false;
				var lineType = outcomeElement.Attributes().Single(tmp => { return tmp.Name == "type"; }).Value;
				switch (lineType)
				{
					case ("normal"):
						break;
					case "rework":
						pointBack = true;
						break;
					case "none":
						break;
					case "close":
						break;
				}

				bool apply = true;
				Activity pointToLevel = null;

				// A "rework" outcome points back to the source activity of the line identified by
				// _currentLineGuid. It is refused in server wizards and when that line starts at
				// the start activity. If no line matches the GUID, the row is added without
				// pointing back.
				if (pointBack)
				{
					if (this._isServerWizard)
					{
						//cannot point back on a server wizard
						apply = false;
					}
					else
					{
						//find level previous
						foreach (Line line in _process.Lines)
						{
							if (line.Guid.ToString("B") == _currentLineGuid)
							{
								if (line.From != _process.StartActivity)
								{
									pointToLevel = line.From;
									break;
								}
								apply = false;
								break;
							}
						}
					}
				}

				if (apply)
				{
					NewOutcomeWizardLineControl control = new NewOutcomeWizardLineControl(_currentActivityGuid, this, _process, this._level, outcomeName, string.Empty, rules, null, null, true);
					if (pointBack && pointToLevel != null)
					{
						control.PointBack(pointToLevel);
					}
					this.OutcomesStack.Children.Add(control);
					this.CheckButtons();
					control.OutcomeName.Focus();
					CheckActions();
				}
				else
				{
					Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.OutcomesWizard_NoBackOutcomes, false);
				}
			}
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			this.CheckButtons();
		}

		public void OnDragLeave(object dragdata, System.Windows.Input.MouseEventArgs e)
		{
			
		}
		#endregion

		
		/// <summary>
		/// Renames action rules by position when actions are edited. Example: old [A, B, C] and new
		/// [A, X] gives B rules becoming X, while rows with C rules are removed through the Remove
		/// path, which parks them in _deletedItems. Old lists that are empty or start with an empty
		/// entry skip the rewrite.
		/// </summary>
		internal void UpdateActions(string[] oldActions, string[] newActions)
		{
			if (oldActions.Length != 0 && !string.IsNullOrEmpty(oldActions[0]))
			{
				for (int i = 0; i < oldActions.Length; i++)
				{
					bool removedLine = true;
					while (removedLine)
					{
						removedLine = false;
						// After a row is removed the scan restarts for the same old action, since
						// Children has changed.
						foreach (NewOutcomeWizardLineControl child in this.OutcomesStack.Children)
						{
							if (child.Rules != null)
							{
								foreach (Rule rule in child.Rules)
								{
									if (rule is ActionRule)
									{
										ActionRule actionRule = rule as ActionRule;
										if (string.Compare(actionRule.SelectedAction, oldActions[i], StringComparison.OrdinalIgnoreCase) == 0)
										{
											//found an action
											bool foundInNewActions = false;
											foreach (string newAction in newActions)
											{
												if (string.Compare(newAction, oldActions[i], StringComparison.OrdinalIgnoreCase) == 0)
												{
													foundInNewActions = true;
													break;
												}
											}
											if (!foundInNewActions)
											{
												if (i < newActions.Length)
												{
													actionRule.SelectedAction = newActions[i];
												}
												else
												{
													//this one has gone walkies! Destroy!
													NewOutcomeWizardLineControl lineUnderConsideration = child;
													foreach (NewOutcomeWizardLineControl child2 in this.OutcomesStack.Children)
													{
														child2.IsSelected = false;
													}
													
													lineUnderConsideration.IsSelected = true;
													RemoveButton_Click(null, null);
													removedLine = true;
													break;
												}
											}
										}
									}
								}
							}

							if (removedLine)
							{
								break;
							}
						}
					}
				}
			}
			// Both fields now share the new array, so the next CheckActions treats it as the
			// original list.
			_actions = newActions;
			_originalActions = _actions;
		}

		#region IWizardControl members

		public bool ShowDataFieldsInContextBrowser
		{
			get { return true; }
		}

		public bool ShowReferenceFieldsInContextBrowser
		{
			get { return true; }
		}

		/// <summary>
		/// Every row needs a valid name, and names must be unique ignoring case, checked pairwise.
		/// Action rules are validated only for client, non-start activities.
		/// </summary>
		public bool IsComplete(bool showMessages)
		{
			//check for empty names
			foreach (NewOutcomeWizardLineControl control in this.OutcomesStack.Children)
			{
				if (control.CheckOutcomeName(showMessages) == false)
				{
					return false;
				}

				//check for duplicates
				foreach (NewOutcomeWizardLineControl control2 in this.OutcomesStack.Children)
				{
					if ((control2 != control) && (string.Compare(control2.OutcomeName.Text, control.OutcomeName.Text, StringComparison.OrdinalIgnoreCase) == 0))
					{
						if (showMessages)
						{
							Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.OutcomeWizardDuplicateOutcomeName, false);
						}
						return false;
					}
				}
			}

			if (!_isStartActivity && !_isServerWizard)
			{
				if (ValidateLineActions(showMessages) == false)
				{
					return false;
				}
			}

			return true;
		}

		public void SetWizardContainer(WizardContainer wizardContainer)
		{
			_wizardContainer = wizardContainer;
		}

		/// <summary>
		/// Focus moves to the Add button after a 200 ms delay.
		/// </summary>
		public void OnActivated()
		{
			MainApplication.MainApplicationControl.CallMethodWithDelay(200, new MainApplication.CallMethodWithDelayCallback(DoInitialFocus));
		}

		private void DoInitialFocus(params object[] parameters)
		{
			this.AddButton.Focus();
		}

		public String PageTitle
		{
			get
			{
				return _pageTitle;
			}
			set
			{
				_pageTitle = value;
			}
		}

		public String ContextBrowserHeading
		{
			get
			{
				return Sourcecode.WebDesigner.Designer.Resources.ContextBrowser_OutcomeTemplates;
			}
		}

		/// <summary>
		/// SetWizardContainer must have been called first, since this reads _wizardContainer
		/// directly.
		/// </summary>
		public String PageHeading
		{
			get
			{
				return _wizardContainer.GetStepName();
			}
		}

		public bool RequiresContextBrowser
		{
			get
			{
				return true;
			}
		}

		public bool RequiresUsersSearch
		{
			get
			{
				return false;
			}
		}

		public double RequiredHeight
		{
			get
			{
				return 220;
			}
		}

		public double RequiredWidth
		{
			get
			{
				return 510;
			}
		}

		/// <summary>
		/// Repeats the name and duplicate checks of IsComplete with messages always shown, but
		/// without the action-rule check.
		/// </summary>
		public bool BeforeNext()
		{
			foreach (NewOutcomeWizardLineControl control in this.OutcomesStack.Children)
			{
				if (control.CheckOutcomeName(true) == false)
				{
					return false;
				}

				//check for duplicates
				foreach (NewOutcomeWizardLineControl control2 in this.OutcomesStack.Children)
				{
					if ((control2 != control) && (string.Compare(control2.OutcomeName.Text, control.OutcomeName.Text, StringComparison.OrdinalIgnoreCase) == 0))
					{
						Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.OutcomeWizardDuplicateOutcomeName, false);
						return false;
					}
				}
			}
			return true;
		}

		public bool BeforeBack()
		{
			return true;
		}

		public bool ForceAllowNextButton()
		{
			return false;
		}

		public bool RequiresIcon
		{
			get
			{
				return true;
			}
		}

		public void OnDeactivated()
		{
		}

		public bool ContextBrowserUsesSilverlightDragDrop
		{
			get
			{
				
				return true;
			}
		}

		public string ContextBrowserType
		{
			get
			{
				return "Outcomes";
			}
		}

		public bool TryFinish()
		{
			return true;
		}

		public Point Location
		{
			get
			{
				return new Point(0, 0);
			}
			set
			{

			}
		}

		public void OnClose()
		{
		}

		public bool ForceAllowBackButton()
		{
			return false;
		}

		public void SetDragPanel(Panel panel)
		{
		}

		public bool IsMinMaxButtonEnabled
		{
			get
			{
				return _isMinMaxButtonEnabled;
			}
			set
			{
				_isMinMaxButtonEnabled = value;
			}
		}

		public void OnPageSizeMaximized(Size newSize)
		{
		}

		public void OnPageSizeRestored()
		{
		}

		/// <summary>
		/// The help topic depends only on whether this is the start activity.
		/// </summary>
		public int HelpId
		{
			get
			{
				if (_isStartActivity)
				{
					return 10155;
				}
				return 10114;
			}
		}
		#endregion

		/// <summary>
		/// Moves only the first selected row, by one place. It does nothing when that row is
		/// already last, and moving up likewise does nothing when it is first.
		/// </summary>
		private void MoveDownButton_Click(object sender, RoutedEventArgs e)
		{
			foreach (NewOutcomeWizardLineControl child in this.OutcomesStack.Children)
			{
				if (child.IsSelected)
				{
					int i = this.OutcomesStack.Children.IndexOf(child);
					if (i >= this.OutcomesStack.Children.Count - 1)
					{
						break;
					}

					this.OutcomesStack.Children.Remove(child);
					this.OutcomesStack.Children.Insert(i + 1, child);
					break;
				}
			}
			CheckButtons();
		}

		private void MoveUpButton_Click(object sender, RoutedEventArgs e)
		{
			foreach (NewOutcomeWizardLineControl child in this.OutcomesStack.Children)
			{
				if (child.IsSelected)
				{
					int i = this.OutcomesStack.Children.IndexOf(child);
					if (i <= 0)
					{
						break;
					}
					
					this.OutcomesStack.Children.Remove(child);
					this.OutcomesStack.Children.Insert(i - 1, child);
					break;
				}
			}
			CheckButtons();		
		}

		/// <summary>
		/// Enter and Escape map to the wizard's Next and Cancel only while no rule editor popup is
		/// open. The button key handlers below route here so these keys work whichever button has
		/// focus.
		/// </summary>
		private void OnKeyPress(Key key)
		{
			if (_isEnabled)
			{
				if (key == Key.Enter)
				{
					_wizardContainer.InvokeNext();
				}
				else
				{
					if (key == Key.Escape)
					{
						_wizardContainer.InvokeCancel();	
					}
				}
			}
		}

		private void UserControl_KeyDown(object sender, KeyEventArgs e)
		{
			OnKeyPress(e.Key);
		}

		private void AddButton_KeyDown(object sender, KeyEventArgs e)
		{
			OnKeyPress(e.Key);
		}

		private void EditButton_KeyDown(object sender, KeyEventArgs e)
		{
			OnKeyPress(e.Key);
		}

		private void RemoveButton_KeyDown(object sender, KeyEventArgs e)
		{
			OnKeyPress(e.Key);
		}

		private void RemoveAllButton_KeyDown(object sender, KeyEventArgs e)
		{
			OnKeyPress(e.Key);
		}

		private void MoveUpButton_KeyDown(object sender, KeyEventArgs e)
		{
			OnKeyPress(e.Key);
		}

		private void MoveDownButton_KeyDown(object sender, KeyEventArgs e)
		{
			OnKeyPress(e.Key);
		}


		public bool WaitForAsynchronousIsComplete()
		{
			return false;
		}

		public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
		{
			//do nothing
		}

		/// <summary>
		/// The page is ready on construction, so the host is notified synchronously.
		/// </summary>
		public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
		{
			onInitializationCompleted(this);
		}

		/// <summary>
		/// Appends any given action that is not already present, comparing with case, to _actions;
		/// _originalActions is left unchanged.
		/// </summary>
		internal void EnsureAllActions(string[] actions)
		{
			var _actionList = _actions != null ? new List<string>(_actions) : new List<string>();

			foreach (string newAct in actions)
			{
				if (!_actionList.Contains(newAct))
				{
					_actionList.Add(newAct);
				}
			}
			_actions = _actionList.ToArray();
		}
	}
}
