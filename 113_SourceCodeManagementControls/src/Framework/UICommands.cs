/*
 * Defines shared static command identifiers, each a CommandID that pairs one of two group Guids
 * with an integer. CommandID equality compares both the Guid and the number, so a command is
 * matched by the pair. The same number may therefore appear in both groups, but it must be unique
 * within one. Most IDs belong to MMCCommandGroup; only Configure and RemoveItem use
 * VSStandardCommandSet97.
 */
using System;
using System.ComponentModel.Design;

namespace SourceCode.Management.Controls.Framework
{
    public static class UICommands
    {
        /// <summary>
        /// Group Guid parsed from its string form; it is paired with most of the integer IDs below.
        /// </summary>
        public static readonly Guid MMCCommandGroup = new Guid("10E849D3-D9B3-4BC8-8E73-3B4A131F3688");

        /// <summary>
        /// Group Guid built from its numeric parts rather than parsed from a string.
        /// </summary>
        public readonly static Guid VSStandardCommandSet97 = new Guid(0x5efc7975, 0x14bc, 0x11cf, 0x9b, 0x2b, 0x00, 0xaa, 0x00, 0x57, 0x38, 0x19);

        /// <summary>
        /// A plain integer, not part of any CommandID defined here.
        /// </summary>
        public readonly static int DefaultPriority = 500;

        #region VSStandardCommandSet97
        /// <summary>
        /// Despite the region's name, it mixes IDs from both groups; Configure and RemoveItem are
        /// the only ones in VSStandardCommandSet97.
        /// </summary>
        public readonly static CommandID Configure = new CommandID(VSStandardCommandSet97, 28);

        /// <summary>
        /// The three remove commands are numbered 1101 (Remove), 1102 (RemoveAll) and 1103
        /// (RemoveWithDependencies) within MMCCommandGroup, declared out of numeric order.
        /// </summary>
        public readonly static CommandID Remove = new CommandID(MMCCommandGroup, 1101);

        public readonly static CommandID RemoveItem = new CommandID(VSStandardCommandSet97, 17);

        public readonly static CommandID RemoveWithDependencies = new CommandID(MMCCommandGroup, 1103);

        public readonly static CommandID RemoveAll = new CommandID(MMCCommandGroup, 1102);

        // Include/exclude all items
        public readonly static CommandID IncludeAll = new CommandID(MMCCommandGroup, 100);

        public readonly static CommandID ExcludeAll = new CommandID(MMCCommandGroup, 200);

        public readonly static CommandID AnalyzeAll = new CommandID(MMCCommandGroup, 300);

        public readonly static CommandID ShowVariables = new CommandID(MMCCommandGroup, 400);

        public readonly static CommandID AssignVariable = new CommandID(MMCCommandGroup, 500);

        public readonly static CommandID Filter = new CommandID(MMCCommandGroup, 900);

        /// <summary>
        /// The analyze commands take 1000 to 1003: Analyze 1000, AutoAnalyzeOn 1001, AutoAnalyzeOff
        /// 1002 and AnalyzeAndReset 1003.
        /// </summary>
        public readonly static CommandID AnalyzeAndReset = new CommandID(MMCCommandGroup, 1003);

        public readonly static CommandID Analyze = new CommandID(MMCCommandGroup, 1000);

        public readonly static CommandID AutoAnalyzeOn = new CommandID(MMCCommandGroup, 1001);

        public readonly static CommandID AutoAnalyzeOff = new CommandID(MMCCommandGroup, 1002);

        // Package 
        public readonly static CommandID AddItemToPackage = new CommandID(MMCCommandGroup, 1700);

        public readonly static CommandID Exclude = new CommandID(MMCCommandGroup, 2200);

        public readonly static CommandID Include = new CommandID(MMCCommandGroup, 2300);

        /// <summary>
        /// IncludeData and ExcludeData take 1201 and 1202, separate from Include at 2300 and
        /// Exclude at 2200.
        /// </summary>
        public readonly static CommandID IncludeData = new CommandID(MMCCommandGroup, 1201);

        public readonly static CommandID ExcludeData = new CommandID(MMCCommandGroup, 1202);

        /// <summary>
        /// The four packaging variants take the consecutive IDs 1301 to 1304.
        /// </summary>
        public readonly static CommandID PackageItem = new CommandID(MMCCommandGroup, 1301);

        public readonly static CommandID PackageItemWithDep = new CommandID(MMCCommandGroup, 1302);

        public readonly static CommandID PackageItemwithDepRef = new CommandID(MMCCommandGroup, 1303);

        public readonly static CommandID PackageByReference = new CommandID(MMCCommandGroup, 1304);

        public static readonly CommandID UseSource = new CommandID(MMCCommandGroup, 2000);

        public static readonly CommandID UseTarget = new CommandID(MMCCommandGroup, 2100);

        public static readonly CommandID SetAsDefault = new CommandID(MMCCommandGroup, 2400);

        public static readonly CommandID ChangeValue = new CommandID(MMCCommandGroup, 2500);
        #endregion

        #region Filter
        /// <summary>
        /// The filter variants take 601 to 606, apart from Filter itself at 900; FilterDefault is
        /// 605, between ShowConflictErrors and ShowConflictErrorsIndirect.
        /// </summary>
        public static readonly CommandID FilterShowAll = new CommandID(MMCCommandGroup, 601);

        public static readonly CommandID FilterShowDeploy = new CommandID(MMCCommandGroup, 602);

        public static readonly CommandID FilterShowUse = new CommandID(MMCCommandGroup, 603);

        public static readonly CommandID FilterShowConflictErrors = new CommandID(MMCCommandGroup, 604);

        public static readonly CommandID FilterDefault = new CommandID(MMCCommandGroup, 605);

        public static readonly CommandID FilterShowConflictErrorsIndirect = new CommandID(MMCCommandGroup, 606);
        #endregion
    }
}
