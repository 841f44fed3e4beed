/*
 * Builds immutable-looking descriptions of UI commands for toolbars and context menus. The
 * standard constructor maps each StandardCommandId value to a fixed bundle: command id, label,
 * image, group number, placement, optional parent command, tooltip and a default-action flag. The
 * two custom constructors take every value from the caller instead. Every public constructor
 * chains to the empty private one. The priority overload first runs the standard mapping and only
 * then overwrites Priority. Only Priority and CommandGroup have public setters, so callers can
 * still adjust them afterwards.
 */
namespace SourceCode.Management.Controls
{
	using System.ComponentModel.Design;
	using System.Diagnostics.CodeAnalysis;
	using SourceCode.Management.Controls.Framework;

	/// <summary>
	/// One definition per command; consumers read its properties to place and label the command.
	/// </summary>
	public class DefineCommand
	{
		/// <summary>
		/// No outside code can create a definition without arguments. Each public constructor
		/// chains here, and since it sets nothing, any property a constructor skips keeps its
		/// default: null, 0, false or the enum's zero value.
		/// </summary>
		private DefineCommand()
		{
		}

		/// <summary>
		/// Creates a command definition from a standard command.
		/// </summary>
		public DefineCommand(StandardCommandId command) : this()
		{
			// Set before the switch so every standard command starts with the default priority.
			// The two-argument overload relies on this order to replace it afterwards.
			this.Priority = UICommands.DefaultPriority;
			// There is no default branch. An enum value not listed here leaves CommandId, Text,
			// Image, ToolTipText and ParentCommand null, CommandGroup 0, and Placement at the
			// enum's zero value.
			switch (command)
			{
				case StandardCommandId.Configure:
					this.CommandId = UICommands.Configure;
					this.Text = Resources.ButtonConfigureTitle;
					this.Image = UIModelConstants.ConfigureImage;
					this.CommandGroup = 0;
					this.Placement = CommandGroupPlacement.Both;
					this.ToolTipText = Resources.ToolTipConfigure;
					// Only Configure and AnalyzeAll set HasDefaultAction to true; every other
					// standard command ends up false.
					this.HasDefaultAction = true;
					break;

				case StandardCommandId.UseTarget:
					this.CommandId = UICommands.UseTarget;
					this.Text = Resources.ActionUseExistingVersions;
					this.Image = UIModelConstants.UseExistingVersionImage;
					this.CommandGroup = 0;
					this.Placement = CommandGroupPlacement.Both;
					// UseTarget, UseSource, Exclude, Include and ChangeValue name Configure as
					// their parent. The remaining standard commands leave ParentCommand null.
					this.ParentCommand = UICommands.Configure;
					this.ToolTipText = Resources.ToolTipUseTarget;
					break;

				case StandardCommandId.UseSource:
					this.CommandId = UICommands.UseSource;
					this.Text = Resources.ActionCreateNewVersions;
					this.Image = UIModelConstants.CreateNewVersionImage;
					this.CommandGroup = 0;
					this.Placement = CommandGroupPlacement.Both;
					this.ParentCommand = UICommands.Configure;
					this.ToolTipText = Resources.ToolTipUseSource;
					break;

				case StandardCommandId.Exclude:
					this.CommandId = UICommands.Exclude;
					this.Text = Resources.ButtonExcludeTitle;
					this.Image = UIModelConstants.ExcludeImage;
					// Exclude and Include share Configure as parent with UseTarget and UseSource,
					// yet sit in group 2 rather than group 0.
					this.CommandGroup = 2;
					this.Placement = CommandGroupPlacement.Both;
					this.ParentCommand = UICommands.Configure;
					this.ToolTipText = Resources.ToolTipExclude;
					break;

				case StandardCommandId.Include:
					this.CommandId = UICommands.Include;
					this.Text = Resources.ButtonIncludeTitle;
					this.Image = UIModelConstants.IncludeImage;
					this.CommandGroup = 2;
					this.Placement = CommandGroupPlacement.Both;
					this.ParentCommand = UICommands.Configure;
					this.ToolTipText = Resources.ToolTipInclude;
					break;

				case StandardCommandId.IncludeData:
					this.CommandId = UICommands.IncludeData;
					this.Text = Resources.ButtonIncludeDataTitle;
					this.Image = UIModelConstants.IncludeDataImage;
					// IncludeData and ExcludeData share group 9 and appear only in the context
					// menu, with no parent command.
					this.CommandGroup = 9;
					this.Placement = CommandGroupPlacement.ContextMenu;
					this.ToolTipText = Resources.ToolTipIncludeData;
					break;

				case StandardCommandId.ExcludeData:
					this.CommandId = UICommands.ExcludeData;
					this.Text = Resources.ButtonExcludeDataTitle;
					this.Image = UIModelConstants.ExcludeDataImage;
					this.CommandGroup = 9;
					this.Placement = CommandGroupPlacement.ContextMenu;
					this.ToolTipText = Resources.ToolTipExcludeData;
					break;

				case StandardCommandId.PackageItem:
					this.CommandId = UICommands.PackageItem;
					this.Text = Resources.PackageItem;
					this.Image = UIModelConstants.PackageItemImage;
					this.CommandGroup = 0;
					this.Placement = CommandGroupPlacement.ContextMenu;
					this.ToolTipText = Resources.PackageItemTooltip;
					break;

				case StandardCommandId.PackageItemWithDep:
					this.CommandId = UICommands.PackageItemWithDep;
					this.Text = Resources.PackageItemWithDep;
					// The three PackageItem variants reuse the same image, group 0 and tooltip.
					// They differ only in CommandId and Text.
					this.Image = UIModelConstants.PackageItemImage;
					this.CommandGroup = 0;
					this.Placement = CommandGroupPlacement.ContextMenu;
					this.ToolTipText = Resources.PackageItemTooltip;
					break;
				case StandardCommandId.PackageItemWithDepRef:
					this.CommandId = UICommands.PackageItemwithDepRef;
					this.Text = Resources.PackageItemWithDepRef;
					this.Image = UIModelConstants.PackageItemImage;
					this.CommandGroup = 0;
					this.Placement = CommandGroupPlacement.ContextMenu;
					this.ToolTipText = Resources.PackageItemTooltip;
					break;
				case StandardCommandId.PackageByReference:
					this.CommandId = UICommands.PackageByReference;
					this.Text = Resources.PackageReferenceOnly;
					this.Image = UIModelConstants.PackageByReferenceImage;
					// PackageByReference shares group 1 with AssignVariable, separate from the
					// group 0 package commands.
					this.CommandGroup = 1;
					this.Placement = CommandGroupPlacement.ContextMenu;
					this.ToolTipText = Resources.PackageItemByReferenceTooltip;
					break;

				case StandardCommandId.AssignVariable:
					this.CommandId = UICommands.AssignVariable;
					this.Text = Resources.ButtonAssignVariableTitle;
					this.Image = UIModelConstants.VariableImage;
					this.CommandGroup = 1;
					this.Placement = CommandGroupPlacement.ContextMenu;
					this.ToolTipText = Resources.ToolTipAssignVariable;
					break;

				case StandardCommandId.AddItemToPackage:
					this.CommandId = UICommands.AddItemToPackage;
					this.Text = Resources.ButtonAddItemTitle;
					this.Image = UIModelConstants.AddImage;
					this.CommandGroup = 2;
					this.Placement = CommandGroupPlacement.Toolbar;
					this.ToolTipText = Resources.ToolTipAddItem;
					break;

				case StandardCommandId.IncludeAll:
					this.CommandId = UICommands.IncludeAll;
					this.Text = Resources.ButtonSelectAllTitle;
					this.Image = UIModelConstants.SelectAllImage;
					this.CommandGroup = 3;
					this.Placement = CommandGroupPlacement.Toolbar;
					this.ToolTipText = Resources.ToolTipIncludeAll;
					break;

				case StandardCommandId.ExcludeAll:
					this.CommandId = UICommands.ExcludeAll;
					this.Text = Resources.ButtonClearAllTitle;
					this.Image = UIModelConstants.ClearAllImage;
					this.CommandGroup = 3;
					this.Placement = CommandGroupPlacement.Toolbar;
					this.ToolTipText = Resources.ToolTipExcludeAll;
					break;

				case StandardCommandId.Remove:
					this.CommandId = UICommands.Remove;
					this.Text = Resources.ButtonRemoveTitle;
					this.Image = UIModelConstants.RemoveImage;
					this.CommandGroup = 4;
					this.Placement = CommandGroupPlacement.Toolbar;
					this.ToolTipText = Resources.ToolTipRemove;
					// Explicitly false, which matches the value an unassigned bool already has.
					this.HasDefaultAction = false;
					break;

				case StandardCommandId.AnalyzeAll:
					this.CommandId = UICommands.AnalyzeAll;
					this.Text = Resources.ButtonAnalyzeAllTitle;
					// AnalyzeAll, AnalyzeAndReset and Analyze share this image and group 5. Only
					// AnalyzeAll is a toolbar command with a default action.
					this.Image = UIModelConstants.AnalyseImage;
					this.CommandGroup = 5;
					this.Placement = CommandGroupPlacement.Toolbar;
					this.ToolTipText = Resources.ToolTipAnalyzeAll;
					this.HasDefaultAction = true;
					break;
				case StandardCommandId.AnalyzeAndReset:
					this.CommandId = UICommands.AnalyzeAndReset;
					this.Text = Resources.ButtonAnalyzeAndResetTitle;
					this.Image = UIModelConstants.AnalyseImage;
					this.CommandGroup = 5;
					this.Placement = CommandGroupPlacement.ContextMenu;
					this.ToolTipText = Resources.ToolTipAnalyzeAndReset;
					break;

				case StandardCommandId.Analyze:
					this.CommandId = UICommands.Analyze;
					this.Text = Resources.ButtonAnalyzeTitle;
					this.Image = UIModelConstants.AnalyseImage;
					this.CommandGroup = 5;
					this.Placement = CommandGroupPlacement.ContextMenu;
					this.ToolTipText = Resources.ToolTipAnalyze;
					break;

				case StandardCommandId.ShowVariables:
					this.CommandId = UICommands.ShowVariables;
					this.Text = Resources.ButtonVariablesTitle;
					this.Image = UIModelConstants.VariableImage;
					this.CommandGroup = 6;
					this.Placement = CommandGroupPlacement.Toolbar;
					this.ToolTipText = Resources.ToolTipShowVariables;
					break;

				case StandardCommandId.Filter:
					this.CommandId = UICommands.Filter;
					this.Text = Resources.ButtonFilterTitle;
					// Filter assigns no tooltip, so its ToolTipText stays null.
					this.Image = UIModelConstants.Uncategorized;
					this.CommandGroup = 7;
					this.Placement = CommandGroupPlacement.Toolbar;
					break;

				case StandardCommandId.SetAsDefault:
					this.CommandId = UICommands.SetAsDefault;
					this.Text = Resources.ButtonSetAsDefault;
					this.Image = UIModelConstants.SetAsDefaultImage;
					this.CommandGroup = 8;
					// SetAsDefault is the only command in group 8 and appears in both toolbar and
					// context menu.
					this.Placement = CommandGroupPlacement.Both;
					this.ToolTipText = Resources.ToolTipSetAsDefault;
					break;

				case StandardCommandId.ChangeValue:
					this.CommandId = UICommands.ChangeValue;
					this.Text = Resources.ButtonChangeValue;
					this.Image = UIModelConstants.ChangeValue;
					this.CommandGroup = 0;
					this.Placement = CommandGroupPlacement.Both;
					this.ParentCommand = UICommands.Configure;
					this.ToolTipText = Resources.ToolTipChangeValue;
					break;
			}
		}

		/// <summary>
		/// Creates a command definition from a standard command with a specific
		/// priority.
		/// </summary>
		public DefineCommand(StandardCommandId command, int priority) : this(command)
		{
			// Runs after the chained standard constructor has finished, so this value replaces
			// UICommands.DefaultPriority. For example, passing 5 yields Priority 5 with all other
			// standard values unchanged.
			this.Priority = priority;
		}

		/// <summary>
		/// Creates a custom command definition.
		/// </summary>
		public DefineCommand(CommandID commandId, int group, CommandID parentCommand, string text, string description, System.Drawing.Image image, CommandGroupPlacement placement, int priority) : this()
		{
			// Every argument is stored as given, with no checks. ToolTipText stays null and
			// HasDefaultAction stays false with this overload.
			this.CommandGroup = group;
			this.ParentCommand = parentCommand;
			this.Text = text;
			this.Priority = priority;
			this.Placement = placement;
			this.Image = image;
			// Description is assigned only by the custom constructors. Standard commands leave it
			// null.
			this.Description = description;
			this.CommandId = commandId;
		}

		/// <summary>
		/// Creates a custom command definition.
		/// </summary>
		public DefineCommand(CommandID commandId, int group, CommandID parentCommand, string text, string description, System.Drawing.Image image, CommandGroupPlacement placement, int priority, string toolTip) : this()
		{
			// Identical to the previous overload except that it also stores toolTip.
			// HasDefaultAction still stays false.
			this.CommandGroup = group;
			this.ParentCommand = parentCommand;
			this.Text = text;
			this.Priority = priority;
			this.Placement = placement;
			this.Image = image;
			this.Description = description;
			this.CommandId = commandId;
			this.ToolTipText = toolTip;
		}

		/// <summary>
		/// Publicly settable, so the value can differ from the one the constructor chose.
		/// </summary>
		public int Priority
		{
			get;
			set;
		}

		/// <summary>
		/// CommandId and the properties below can be set only inside this class, so after
		/// construction they change only through their own constructors.
		/// </summary>
		public CommandID CommandId
		{
			get; private set;
		}
		public CommandID ParentCommand
		{
			get; private set;
		}
		public System.Drawing.Image Image
		{
			get; private set;
		}
		public string Description
		{
			get; private set;
		}
		public string Text
		{
			get; private set;
		}
		/// <summary>
		/// Unlike the other descriptive properties, the group number has a public setter and can be
		/// reassigned after construction.
		/// </summary>
		public int CommandGroup
		{
			get; set;
		}
		public CommandGroupPlacement Placement
		{
			get; private set;
		}

		/// <summary>
		/// May be null for Filter, for unlisted standard commands, and for the custom constructor
		/// without a toolTip argument.
		/// </summary>
		public string ToolTipText
		{
			get; private set;
		}

		/// <summary>
		/// True only for the Configure and AnalyzeAll standard commands; the custom constructors
		/// never set it.
		/// </summary>
		public bool HasDefaultAction
		{
			get; private set;
		}
	}
}
