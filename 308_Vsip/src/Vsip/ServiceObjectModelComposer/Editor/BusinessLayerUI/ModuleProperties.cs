/*
 * Wraps an editor object that implements iNetModuleHeader and exposes its module name for reading
 * and writing and its package type for reading only, with each property passing straight through
 * to the wrapped editor.
 */
using QWhale.Editor;
using QWhale.Syntax;
using SourceCode.ServiceObjectModel;
using SourceCode.ServiceObjectModel.Core.Debugging;
using SourceCode.ServiceObjectModel.Server.Runtime.Backend;
using SourceCode.ServiceObjectModel.UI.Shared.Ext;
using SourceCode.Workflow.Serialization;
using System.ComponentModel;
using System.Reflection;
using Vsip.ServiceObjectModelComposer.Editor.XEntityUtils;

namespace Vsip.ServiceObjectModelComposer.Editor.BusinessLayerUI {
	#region Module Properties Wrapper

	public class ModuleProperties {
        #region Local Properties

        iNetModuleHeader editor = null;

        #endregion Local Properties

		#region Constructor

		public ModuleProperties(object Editor) {
			// The as cast yields null for an object that is not an iNetModuleHeader, and any later
			// property access then throws a NullReferenceException.
			editor = Editor as iNetModuleHeader;
		}

		#endregion Constructor

		#region Public Properties

		public string Name {
			get {
				return editor.ModuleName;
			}
			set {
				editor.ModuleName = value;
			}
		}

		/// <summary>
		/// There is no setter, so the package type cannot be changed through this wrapper.
		/// </summary>
		public SupportedPackages Packagetype {
			get {
				return editor.ComponentPackagetype;
			}
		}

		#endregion Public Properties
	}

	#endregion Module Properties Wrapper

}
