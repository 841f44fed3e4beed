/*
 * Holds fixed command identifiers for menus, toolbars and context menus. Each one is a CommandID
 * built from one of the GUIDs below and one of the private integer constants. Because the class
 * derives from StandardCommands, the inherited standard commands can be reached through it too. Of
 * the members declared here, only the GUIDs, the CommandID fields and one toolbar number are
 * public. A CommandID is identified by its GUID and number together, so a number only has to be
 * unique within its GUID.
 */
using System;
using System.ComponentModel.Design;

namespace SourceCode.Framework
{
	/// <summary>
	/// Defines standard CommandID objects for adding new commands to Visual Studio.
	/// </summary>
	public class StandardCommandIdentifiers : StandardCommands
	{
		#region Constants

		#region Visual Studio Menu and Toolbar Command IDs

		/// <summary>
		/// Both this value and mnuidObjectBrowserDesignerCtxMenu are 0x400. They stay distinct
		/// because ProcessDesignerCtxMenu pairs this one with guidStandardCommandWorkflow, while
		/// ObjectBrowserCtxMenu pairs the other with guidStandardCommandObjectBrowserCtx.
		/// </summary>
		private const int mnuidProcessDesignerCtxMenu = 0x400;
		private const int mnuidObjectBrowserDesignerCtxMenu = 0x400;
		/// <summary>
		/// Used here only for ObjectBrowserDynamicSubMenu, under guidStandardCommandsObjectBrowser;
		/// its project-system counterpart is mnuidDynamicCtxMenu (0x506).
		/// </summary>
		private const int mnuidObjectBrowserDynamicCtxMenu = 0x4506;
		/// <summary>
		/// This is the only public number in the class, and no CommandID here is built from it, so
		/// outside code has to pair it with a GUID itself.
		/// </summary>
		public const int mnuidObjBrowserToolbar = 0x402;
		/// <summary>
		/// The object browser's dynamic item has its own number, 0x4109, instead of reusing
		/// cmdidDynamicCtxItem (0x1109), while its other context items below reuse the
		/// project-system numbers.
		/// </summary>
		private const int cmdidObjectBrowserDynamicCtxItem = 0x4109;
		/// <summary>
		/// Written in decimal, unlike its neighbours; 1280 is 0x500.
		/// </summary>
		private const int mnuidViewCodeCtxItem = 1280;
		private const int mnuidDynamicCtxMenu = 0x506;
		private const int cmdidDynamicCtxItem = 0x1109;
		private const int cmdidKPRProjectCtxItem = 0x301;
		private const int cmdidSelectedItemVerbsCtxItem = 0x333;
		/// <summary>
		/// Shared by ViewCodeCtxMenuItem and ObjectBrowserViewCodeCtxMenuItem. Most context-item
		/// numbers here are used under two GUIDs, so changing one value moves both commands.
		/// </summary>
		private const int cmdidViewCodeCtxItem = 0x365;
		private const int cmdidViewActionCodeCtxItem = 0x868;
		private const int cmdidViewLabelCtxItem = 0x969;
		private const int cmdidShowCtxItem = 0x1069;
		private const int cmdidZoomCtxItem = 0x1089;
		private const int cmdidAlignCtxItem = 0x1099;
		private const int cmdidStandardCtxItem = 0x397;
		private const int cmdidDeleteCtxItem = 0x3c9;
		private const int cmdidPropertiesCtxItem = 0x1409;

		#endregion

		#region Custom Command IDs

		/// <summary>
		/// Of these, cmdidInclude, cmdidExclude, cmdidShowExtenderProjects and the three print
		/// numbers go with guidStandardCommands; every other one goes with
		/// guidStandardCommandsProjectSystem.
		/// </summary>
		private const int cmdidExport = 0x651;
		private const int cmdidToggleLine = 0x655;
		private const int cmdidToggleCollectCopy = 0x656;
		private const int cmdidConnectActivities = 0x657;
		private const int cmdidInclude = 0x754;
		private const int cmdidExclude = 0x755;
		private const int cmdidShowExtenderProjects = 0x756;
		private const int cmdidRotateLeft = 0x687;
		private const int cmdidRotateRight = 0x688;
		private const int cmdidK2Toolbox = 0x550;
		/// <summary>
		/// This value (0x300) and cmdidKPRProjectCtxItem (0x301) are adjacent numbers under the
		/// same GUID, so renumbering either one must not make it collide with the other.
		/// </summary>
		private const int cmdidK2ObjectBrowser = 0x300;
		private const int cmdidK2ErrorViewBrowser = 0x6400;
		private const int cmdidCancel = 0x653;
		private const int cmdidRefresh = 0x654;
		private const int cmdidPrint = 0x1B;
		private const int cmdidPrintPreview = 0xE4;
		private const int cmdidPrintDefault = 0x381;


		#endregion

		#endregion

		#region GUIDs

		/// <summary>
		/// Static readonly fields are initialised in textual order, so these GUIDs must stay above
		/// the CommandID fields. Moved below them, the CommandIDs would be built from Guid.Empty. A
		/// malformed string throws FormatException during type initialisation, which surfaces as
		/// TypeInitializationException on first use of the class.
		/// </summary>
		public static readonly Guid guidKPREditor = new Guid("303CB980-818D-4382-8D7B-8221204BE1AD");
		public static readonly Guid guidObjBrowserToolbar = new Guid("E0B82B77-7BF5-485c-A5DE-077B614B412B");
		public static readonly Guid guidStandardCommands = new Guid("5efc7975-14bc-11cf-9b2b-00aa00573819");
		public static readonly Guid guidStandardCommands2k = new Guid("1496A755-94DE-11D0-8C3F-00C04FC2AAE2");
		public static readonly Guid guidStandardCommandsProjectSystem = new Guid("64837387-4DE1-4909-B85E-51C445557EBD");
		public static readonly Guid guidStandardCommandWorkflow = new Guid("76B3EFFB-F98C-47d2-9FF7-DAF83402062A");
		public static readonly Guid guidStandardCommandsObjectBrowser = new Guid("CA237BEB-EC74-4303-9CEC-35562E944F8B");
		/// <summary>
		/// Used only for the ObjectBrowserCtxMenu menu itself; the items of that menu use
		/// guidStandardCommandsObjectBrowser.
		/// </summary>
		public static readonly Guid guidStandardCommandObjectBrowserCtx = new Guid("D94BBB68-6AFF-47be-AF89-577D65DCED83");

		#endregion

		#region CommandIDs

		#region Standard Command IDs

		/// <summary>
		/// The print commands share guidStandardCommands with the include, exclude and
		/// extender-project commands below, so their numbers must not clash with 0x754 to 0x756.
		/// </summary>
		public static readonly CommandID PrintCommand                        = new CommandID( guidStandardCommands, cmdidPrint);
		public static readonly CommandID PrintPreviewCommand                 = new CommandID( guidStandardCommands, cmdidPrintPreview);
		public static readonly CommandID PrintDefaultCommand                 = new CommandID( guidStandardCommands, cmdidPrintDefault);

		public static readonly CommandID ExcludeFromProjectCommand			= new CommandID(guidStandardCommands, cmdidExclude);
		public static readonly CommandID IncludeInProjectCommand				= new CommandID(guidStandardCommands, cmdidInclude);
		public static readonly CommandID ShowExtenderProjectsCommand			= new CommandID(guidStandardCommands, cmdidShowExtenderProjects);

		/// <summary>
		/// Each of these pairs guidStandardCommandsProjectSystem with a custom number.
		/// RotateLabelLeft and RotateLabelRight use the adjacent values 0x687 and 0x688.
		/// </summary>
		public static readonly CommandID ToolboxCommand							= new CommandID(guidStandardCommandsProjectSystem, cmdidK2Toolbox);
		public static readonly CommandID ErrorRepairCommand						= new CommandID(guidStandardCommandsProjectSystem, cmdidK2ErrorViewBrowser);
		public static readonly CommandID ObjectBrowserCommand					= new CommandID(guidStandardCommandsProjectSystem, cmdidK2ObjectBrowser);
		public static readonly CommandID CancelCommand							= new CommandID(guidStandardCommandsProjectSystem, cmdidCancel);
		public static readonly CommandID RefreshCommand							= new CommandID(guidStandardCommandsProjectSystem, cmdidRefresh);
		public static readonly CommandID ExportCommand							= new CommandID(guidStandardCommandsProjectSystem, cmdidExport);
		public static readonly CommandID ToggleLineCommand						= new CommandID(guidStandardCommandsProjectSystem, cmdidToggleLine);
		public static readonly CommandID ToggleCollectCopyCommand				= new CommandID(guidStandardCommandsProjectSystem, cmdidToggleCollectCopy);
		public static readonly CommandID ConnectActivitiesCommand				= new CommandID(guidStandardCommandsProjectSystem, cmdidConnectActivities);
		public static readonly CommandID RotateLabelLeft							= new CommandID(guidStandardCommandsProjectSystem, cmdidRotateLeft);
		public static readonly CommandID RotateLabelRight						= new CommandID(guidStandardCommandsProjectSystem, cmdidRotateRight);

		/// <summary>
		/// The only CommandID built under guidStandardCommandWorkflow.
		/// </summary>
		public static readonly CommandID ProcessDesignerCtxMenu					= new CommandID(guidStandardCommandWorkflow, mnuidProcessDesignerCtxMenu);

		/// <summary>
		/// Context-menu entries under guidStandardCommandsProjectSystem. Most of the same numbers
		/// appear again below under guidStandardCommandsObjectBrowser.
		/// </summary>
		public static readonly CommandID KPRProjectCtxMenuItem					= new CommandID(guidStandardCommandsProjectSystem, cmdidKPRProjectCtxItem);
		public static readonly CommandID ViewCodeCtxMenuItem					= new CommandID(guidStandardCommandsProjectSystem, cmdidViewCodeCtxItem);
		public static readonly CommandID ViewActionCodeCtxMenuItem				= new CommandID(guidStandardCommandsProjectSystem, cmdidViewActionCodeCtxItem);
		public static readonly CommandID ViewLabelCtxMenuItem					= new CommandID(guidStandardCommandsProjectSystem, cmdidViewLabelCtxItem);
		public static readonly CommandID ShowCtxMenuItem							= new CommandID(guidStandardCommandsProjectSystem, cmdidShowCtxItem);
		public static readonly CommandID ZoomCtxMenuItem							= new CommandID(guidStandardCommandsProjectSystem, cmdidZoomCtxItem);
		public static readonly CommandID AlignCtxMenuItem						= new CommandID(guidStandardCommandsProjectSystem, cmdidAlignCtxItem);
		public static readonly CommandID DynamicCtxMenuItem						= new CommandID(guidStandardCommandsProjectSystem, cmdidDynamicCtxItem);
		public static readonly CommandID PropertiesCtxMenuItem					= new CommandID(guidStandardCommandsProjectSystem, cmdidPropertiesCtxItem);
		/// <summary>
		/// DynamicSubMenu is the menu itself (0x506), whereas DynamicCtxMenuItem is an item
		/// (0x1109) under the same GUID.
		/// </summary>
		public static readonly CommandID DynamicSubMenu							= new CommandID(guidStandardCommandsProjectSystem, mnuidDynamicCtxMenu);
		/// <summary>
		/// Built from the same GUID and cmdidZoomCtxItem as ZoomCtxMenuItem, so the two compare
		/// equal under CommandID.Equals.
		/// </summary>
		public static readonly CommandID ZoomMenuCtxItem							= new CommandID(guidStandardCommandsProjectSystem, cmdidZoomCtxItem);
		public static readonly CommandID SelectedItemVerbsCtxMenuItem			= new CommandID(guidStandardCommandsProjectSystem, cmdidSelectedItemVerbsCtxItem);
		public static readonly CommandID StandardCtxMenuItem						= new CommandID(guidStandardCommandsProjectSystem, cmdidStandardCtxItem);
		public static readonly CommandID DeleteCtxMenuItem						= new CommandID(guidStandardCommandsProjectSystem, cmdidDeleteCtxItem);
		/// <summary>
		/// Uses guidStandardCommandObjectBrowserCtx rather than guidStandardCommandsObjectBrowser,
		/// which is the GUID of the object browser items that follow.
		/// </summary>
		public static readonly CommandID ObjectBrowserCtxMenu					= new CommandID(guidStandardCommandObjectBrowserCtx, mnuidObjectBrowserDesignerCtxMenu);

		/// <summary>
		/// Object browser counterparts of the project-system context items above: the same numbers
		/// under guidStandardCommandsObjectBrowser, so each is a distinct command.
		/// </summary>
		public static readonly CommandID ObjectBrowserViewCodeCtxMenuItem		= new CommandID(guidStandardCommandsObjectBrowser, cmdidViewCodeCtxItem);
		public static readonly CommandID ObjectBrowserViewActionCodeCtxMenuItem	= new CommandID(guidStandardCommandsObjectBrowser, cmdidViewActionCodeCtxItem);
		public static readonly CommandID ObjectBrowserViewLabelCtxMenuItem		= new CommandID(guidStandardCommandsObjectBrowser, cmdidViewLabelCtxItem);
		public static readonly CommandID ObjectBrowserShowCtxMenuItem			= new CommandID(guidStandardCommandsObjectBrowser, cmdidShowCtxItem);
		public static readonly CommandID ObjectBrowserZoomCtxMenuItem			= new CommandID(guidStandardCommandsObjectBrowser, cmdidZoomCtxItem);
		public static readonly CommandID ObjectBrowserAlignCtxMenuItem			= new CommandID(guidStandardCommandsObjectBrowser, cmdidAlignCtxItem);
		public static readonly CommandID ObjectBrowserDynamicCtxMenuItem		= new CommandID(guidStandardCommandsObjectBrowser, cmdidObjectBrowserDynamicCtxItem);
		public static readonly CommandID ObjectBrowserPropertiesCtxMenuItem		= new CommandID(guidStandardCommandsObjectBrowser, cmdidPropertiesCtxItem);
		public static readonly CommandID ObjectBrowserDynamicSubMenu			= new CommandID(guidStandardCommandsObjectBrowser, mnuidObjectBrowserDynamicCtxMenu);
		/// <summary>
		/// Equal under CommandID.Equals to ObjectBrowserZoomCtxMenuItem, since both use the same
		/// GUID and number.
		/// </summary>
		public static readonly CommandID ObjectBrowserZoomMenuCtxItem			= new CommandID(guidStandardCommandsObjectBrowser, cmdidZoomCtxItem);
		public static readonly CommandID ObjectBrowserSelectedItemVerbsCtxMenuItem = new CommandID(guidStandardCommandsObjectBrowser, cmdidSelectedItemVerbsCtxItem);

		#endregion

		#endregion
	}
}
