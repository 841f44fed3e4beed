namespace SourceCode.Forms.Controls.Web.Shared
{
	/// <summary>
	/// The set states are distinct powers of two, so they can be combined as bit flags; Unknown is the unset state.
	/// </summary>
	public enum ControlState
	{
		Designtime = 1,
		Runtime = 2,
        Preview = 4,
		Unknown = 0,
		ProdServer = 8,
		// Empty: a control with no content to style yet; Saved: a control whose definition is saved, so its ID is kept.
		Empty = 16,
		Saved = 32,
		// Other names the control packs use for the design and run states.
		Design = Designtime,
		Designer = Designtime,
		Run = Runtime,
		Published = Runtime,
		// Constrained: a control drawn without its outer styles; RenderedHism: an asset control rendered for its assets alone.
		Constrained = 64,
		RenderedHism = 128,
		// The states the core form controls (325) tell apart: the designer's and the runtime's browser views, the view
		// and popup at runtime, the design view that can't be edited, the control's own editor and configuration
		// panels, the save of a preview, the preview of the design and the binding of the control's data.
		DesignTime = Designtime,
		View = 256,
		DesignBrowser = 512,
		RuntimeBrowser = 1024,
		Popup = 2048,
		DesignReadOnly = 4096,
		Editor = 8192,
		Configure = 16384,
		PreviewSave = 32768,
		PreviewDesignTime = 65536,
		DataBind = 131072,
		Editing = Editor,
		// The control packs' (067) disabled state, and their names for the design, run and preview states.
		Disabled = 262144,
		Disable = Disabled,
		DESIGN = Designtime,
		Modeling = Designtime,
		Edit = Designtime,
		RUNTIME = Runtime,
		Rendering = Runtime,
		DesignTimeMockup = Preview,
		FormDesigner = Designtime,
		FormEdit = Runtime,
		// The reporting control pack's (076) names: authoring and design mode are the design state, development and active the live (run)
		// state; a read-only view and an error rendering are states of their own.
		Authoring = Designtime,
		DesignMode = Designtime,
		Development = Runtime,
		Active = Runtime,
		ReadOnly = 524288,
		Error = 1048576
	}
}
