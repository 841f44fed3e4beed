/*
 * Builds a view-flow link field part from two other field parts: a workspace URL and a process
 * instance id. At runtime it places the workspace URL, a fixed ViewFlow page path and the process
 * instance id, in that order, into a temporary K2Field and returns that field's runtime data. Both
 * parts are persisted, reloaded and deep-cloned with the part. The part has no set-side runtime
 * data.
 */
using System;
using System.Xml.Serialization;

using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Framework.Serialization;
using SourceCode.Framework.Collections;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;

namespace SourceCode.Workflow.Design
{
	/// <summary>
	/// Represents a field part for the dynamic view flow url.
	/// </summary>
	public class ViewFlowUrlFieldPart : K2FieldPart
	{
		private const string _resolverId = "106C5886-18B1-4c09-BEB3-6F7342669D18";
		private K2FieldPartCollection _k2FieldParts;
		#region Constants

		// Context Data
		private const string ContextDataElementName = "cd";
		private const string ContextDataPartElementName = "p";
		private const string ContextDataVirtualizingPartElementName = "vp";

		#endregion

		#region Properties
		private K2FieldPart _workspaceUrl;

		public K2FieldPart WorkspaceURL
		{
			get { return _workspaceUrl; }
			set { OnNotifyPropertyChanged<K2FieldPart>("WorkspaceURL", ref _workspaceUrl, value); }
		}

		private K2FieldPart _procInstId;

		public K2FieldPart ProcInstID
		{
			get { return _procInstId; }
			set { OnNotifyPropertyChanged<K2FieldPart>("ProcInstID", ref _procInstId, value); }
		}

		/// <summary>
		/// Each read builds a new ValueTypePart holding the path segment that sits between the
		/// workspace URL and the process instance id.
		/// </summary>
		private ValueTypePart _fixedString
		{
			get { return new ValueTypePart(@"/ViewFlow/ViewFlow.aspx?ProcessID="); }
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="ViewFlowUrlFieldPart" /> class.
		/// </summary>
		public ViewFlowUrlFieldPart()
		{
		}

		/// <summary>
		/// Assigns through the property setters, so property-change notification is raised for both
		/// parts.
		/// </summary>
		public ViewFlowUrlFieldPart(K2FieldPart workspaceUrl, K2FieldPart procInstId) : this()
		{
			this.WorkspaceURL = workspaceUrl;
			this.ProcInstID = procInstId;
		}
		#endregion

		#region Private Members
		private string _viewFlowUrl = string.Empty;
		#endregion

		#region Protected Properties

		protected override string ResolverId
		{
			get { return _resolverId; }
		}

		#endregion

		#region Overridden Members

		public override string Description
		{
			get { return string.Empty; }
		}

		/// <summary>
		/// The display text comes from a resource string and does not depend on the parts that are
		/// set.
		/// </summary>
		public override string Text
		{
			get
			{
				string link = Resources.ViewFlowURLText;

				return link;
			}
		}

		protected override string SerializationName
		{
			get { return "VFURL"; }
		}

		public override string OnGetGetRuntimeData()
		{
			// Throws ArgumentNullException only when both the workspace URL and the process
			// instance id are null, since _fixedString is never null.
			if (null == WorkspaceURL && ProcInstID == null && _fixedString != null)
			{
				throw new ArgumentNullException();
			}
			// The parts are cloned into the field rather than added directly. The using block
			// disposes the temporary field once its runtime data has been returned.
			using (K2Field field = new K2Field())
			{
				field.Parts.Add(WorkspaceURL.Clone<K2FieldPart>());
				field.Parts.Add((K2FieldPart)_fixedString.Clone<ValueTypePart>());
				field.Parts.Add(ProcInstID.Clone<K2FieldPart>());

				return field.OnGetGetRuntimeData();
			}
		}

		public override string OnGetSetRuntimeData()
		{
			return string.Empty;
		}

		public override T Clone<T>()
		{
			ViewFlowUrlFieldPart part = base.Clone<ViewFlowUrlFieldPart>();
			// Each part that is set is cloned; an unset part stays null on the copy.
			part.WorkspaceURL = this.WorkspaceURL != null ? this.WorkspaceURL.Clone<K2FieldPart>() : null;
			part.ProcInstID = this.ProcInstID != null ? this.ProcInstID.Clone<K2FieldPart>() : null;

			return part as T;
		}

		protected override void OnSave(SourceCode.Framework.ISerializationInfo content)
		{
			base.OnSave(content);

			// _viewFlowUrl is only assigned in OnLoad, so a new instance saves an empty string
			// here.
			content.SetProperty("ViewFlowURL", _viewFlowUrl);

			content.SetProperty("WorkspaceURL", WorkspaceURL);
			content.SetProperty("ProcInstID", ProcInstID);
		}

		protected override void OnLoad(SourceCode.Framework.ISerializationInfo content)
		{
			base.OnLoad(content);
			
			// Each value is read only when its key is present, so a missing key leaves the current
			// value unchanged. The parts are assigned through their setters.
			if (content.HasProperty("ViewFlowURL"))
				_viewFlowUrl = content.GetPropertyAsString("ViewFlowURL");

			if (content.HasProperty("WorkspaceURL"))
				WorkspaceURL = content.GetPropertyAsPersistableObject("WorkspaceURL") as K2FieldPart;

			if (content.HasProperty("ProcInstID"))
				ProcInstID = content.GetPropertyAsPersistableObject("ProcInstID") as K2FieldPart;
		}

		#endregion

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}
		/// <summary>
		/// Passes false so only the base class's non-managed cleanup path runs during finalization.
		/// </summary>
		~ViewFlowUrlFieldPart()
		{
			Dispose(false);
		}
	}
}
