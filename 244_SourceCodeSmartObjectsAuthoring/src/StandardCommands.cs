/*
 * Defines the command identifiers of the SmartObject designer on top of the inherited standard
 * set. Every identifier pairs the same GUID, also exposed on its own as SODDesigner, with a
 * distinct integer, so commands are told apart only by that number.
 */
using System;
using SourceCode.Framework;

namespace SourceCode.SmartObjects.Authoring
{
	public class StandardCommands : StandardCommandIdentifiers
	{
        /// <summary>
        /// Group GUID shared by all the DesignerCommandId fields below. Changing it here does not
        /// change them, since each field repeats the literal.
        /// </summary>
        public static Guid SODDesigner = new Guid("1937366F-DA82-405d-9BAF-F87E2CC30A23");

        /// <summary>
        /// Mode, dialog and property-list commands (add, edit, remove, reorder) take the
        /// consecutive ids 0 to 10.
        /// </summary>
        public static DesignerCommandId AdvancedMode = new DesignerCommandId(new Guid("1937366F-DA82-405d-9BAF-F87E2CC30A23"), 0);
        public static DesignerCommandId SimpleMode = new DesignerCommandId(new Guid("1937366F-DA82-405d-9BAF-F87E2CC30A23"), 1);
        public static DesignerCommandId Assosciations = new DesignerCommandId(new Guid("1937366F-DA82-405d-9BAF-F87E2CC30A23"), 2);
        public static DesignerCommandId Settings = new DesignerCommandId(new Guid("1937366F-DA82-405d-9BAF-F87E2CC30A23"), 3);
        public static DesignerCommandId AddProperty = new DesignerCommandId(new Guid("1937366F-DA82-405d-9BAF-F87E2CC30A23"), 4);
        public static DesignerCommandId EditProperty = new DesignerCommandId(new Guid("1937366F-DA82-405d-9BAF-F87E2CC30A23"), 5);
        public static DesignerCommandId RemoveProperty = new DesignerCommandId(new Guid("1937366F-DA82-405d-9BAF-F87E2CC30A23"), 6);
        public static DesignerCommandId RemoveAllProperties = new DesignerCommandId(new Guid("1937366F-DA82-405d-9BAF-F87E2CC30A23"), 7);
        public static DesignerCommandId SmartBoxSettings = new DesignerCommandId(new Guid("1937366F-DA82-405d-9BAF-F87E2CC30A23"), 8);
        public static DesignerCommandId MovePropertyUp = new DesignerCommandId(new Guid("1937366F-DA82-405d-9BAF-F87E2CC30A23"), 9);
        public static DesignerCommandId MovePropertyDown = new DesignerCommandId(new Guid("1937366F-DA82-405d-9BAF-F87E2CC30A23"), 10);

        /// <summary>
        /// Method commands continue the sequence with ids 11 to 15.
        /// </summary>
        public static DesignerCommandId AddMethod = new DesignerCommandId(new Guid("1937366F-DA82-405d-9BAF-F87E2CC30A23"), 11);
        public static DesignerCommandId EditMethod = new DesignerCommandId(new Guid("1937366F-DA82-405d-9BAF-F87E2CC30A23"), 12);
        public static DesignerCommandId RemoveMethod = new DesignerCommandId(new Guid("1937366F-DA82-405d-9BAF-F87E2CC30A23"), 13);
        public static DesignerCommandId RemoveMethods = new DesignerCommandId(new Guid("1937366F-DA82-405d-9BAF-F87E2CC30A23"), 14);
        public static DesignerCommandId CreateSmartBoxMethods = new DesignerCommandId(new Guid("1937366F-DA82-405d-9BAF-F87E2CC30A23"), 15);

        /// <summary>
        /// Toolbar visibility commands use ids 16 to 18.
        /// </summary>
        public static DesignerCommandId HideToolBar = new DesignerCommandId(new Guid("1937366F-DA82-405d-9BAF-F87E2CC30A23"), 16);
        public static DesignerCommandId HidePropertiesToolBar = new DesignerCommandId(new Guid("1937366F-DA82-405d-9BAF-F87E2CC30A23"), 17);
        public static DesignerCommandId HideMethodToolBar = new DesignerCommandId(new Guid("1937366F-DA82-405d-9BAF-F87E2CC30A23"), 18);

		/// <summary>
		/// Jumps to 501, so the consecutive run above can grow past 18 without colliding with this
		/// id until it reaches 501.
		/// </summary>
		public static DesignerCommandId GroupSmartObjectMethods = new DesignerCommandId(new Guid("1937366F-DA82-405d-9BAF-F87E2CC30A23"), 501);
	}
}
