using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using IConnectionPointContainer = Microsoft.VisualStudio.OLE.Interop.IConnectionPointContainer;
using IPropertyNotifySink = Microsoft.VisualStudio.OLE.Interop.IPropertyNotifySink;
using IConnectionPoint = Microsoft.VisualStudio.OLE.Interop.IConnectionPoint;
using IEnumConnectionPoints = Microsoft.VisualStudio.OLE.Interop.IEnumConnectionPoints;
using Microsoft.VisualStudio.Project;

namespace SourceCode.VisualStudio
{
	/// <summary>
	/// The fixed Guid and the AutoDual class interface expose this class to automation. Because of
	/// AutoDual, adding or reordering public members changes the COM layout that clients bind to.
	/// </summary>
	[ComVisible(true), Guid("95EF195A-828C-418d-A2F6-F77D2640F199")]
	[ClassInterface(ClassInterfaceType.AutoDual), CLSCompliant(false)]
	public class ProjectNodeProperties : Microsoft.VisualStudio.Project.ProjectNodeProperties, IConnectionPointContainer, IEventSource<IPropertyNotifySink>
	{
		private Microsoft.VisualStudio.Project.ConnectionPointContainer container = new Microsoft.VisualStudio.Project.ConnectionPointContainer();

		public ProjectNodeProperties(ProjectNode node)
			: base(node)
		{
			// Registering as a property-notify event source lets automation clients connect
			// through FindConnectionPoint, which is delegated to the container.
			container.AddEventSource<IPropertyNotifySink>(this);
		}
		/// <summary>
		/// Gets the OutputFileName to the build.  It will VSLangProj80.OutputFileName through automation
		/// </summary>
		[Browsable(false)]
		public string OutputFileName
		{
			get
			{
				// Casts ProjectMgr to this package's ProjectNode. Any other project manager type
				// throws InvalidCastException.
				return ((ProjectNode)(this.Node.ProjectMgr)).OutputFileName;
			}
		}
		/// <summary>
		/// Returns/Sets the name of the assembly for this project.
		/// </summary>
		[Browsable(false)]
		public string AssemblyName
		{
			get
			{
				return this.Node.ProjectMgr.GetProjectProperty(ProjectFileConstants.AssemblyName);
			}
			set
			{
				this.Node.ProjectMgr.SetProjectProperty(ProjectFileConstants.AssemblyName, value);
			}
		}
		/// <summary>
		/// Called by the project to get the default namespace of the project. This is only used
		/// for namespace and intellisense purposes
		/// </summary>
		/// <remarks>Deprecated. Instead use RootNamespace</remarks>
		[Browsable(false)]
		public string DefaultNamespace
		{
			get
			{
				// DefaultNamespace and RootNamespace read and write the same "RootNamespace"
				// property, so setting either one changes both.
				return this.Node.ProjectMgr.GetProjectProperty("RootNamespace");
			}
			set
			{
				this.Node.ProjectMgr.SetProjectProperty("RootNamespace", value);
			}
		}
		/// <summary>
		/// Called by the project to get the defaultnamespace of the project. This is only used
		/// for namespace and intellisense purposes
		/// </summary>
		[Browsable(false)]
		public string RootNamespace
		{
			get
			{
				return this.Node.ProjectMgr.GetProjectProperty("RootNamespace");
			}
			set
			{
				this.Node.ProjectMgr.SetProjectProperty("RootNamespace", value);
			}
		}

		#region IConnectionPointContainer Members

		void IConnectionPointContainer.EnumConnectionPoints(out IEnumConnectionPoints ppEnum)
		{
			((IConnectionPointContainer)this.container).EnumConnectionPoints(out ppEnum);
		}

		void IConnectionPointContainer.FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP)
		{
			((IConnectionPointContainer)this.container).FindConnectionPoint(ref riid, out ppCP);
		}

		#endregion

		#region IEventSource<IPropertyNotifySink> Members

		void IEventSource<IPropertyNotifySink>.OnSinkAdded(IPropertyNotifySink sink)
		{
		}

		void IEventSource<IPropertyNotifySink>.OnSinkRemoved(IPropertyNotifySink sink)
		{
		}
		#endregion
	}
}
