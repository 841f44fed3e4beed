namespace SourceCode.Forms.Rendering.Web
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Web;
	using System.Web.Script.Serialization;
	using System.Web.UI;
	using SourceCode.Forms.Client;
	using SourceCode.Forms.Controls.Web.Shared;
	using Control = SourceCode.Forms.Client.Control;

	/// <summary>
	/// Class to store indexes of controls when we are using tab indexes,
	/// access tab indexes preset in the GET Form Version
	/// and add the Tab Index Controller Heirarchy JavaScript (CIC).
	/// </summary>
	internal class TabIndexer
	{
		/// <summary>
		/// TabIndexer stored in this key in the context
		/// </summary>
		private const String CONTEXT_ITEM_NAME = "SCTabIndexes";
		/// <summary>
		/// The property holding user preset tabindexes
		/// </summary>
		private const String CONTROL_PROPERTY_NAME = "TabIndex";
		/// <summary>
		/// Identifier for form and view level controls in
		/// the tab index controller heirarchy
		/// </summary>
		public const Int16 FORM_LEVEL_CONTROL = -5;
		/// <summary>
		/// Defines the max logical tab index for a control (the smallest
		/// logical value for a control). If a control's preset
		/// tab index value is greater than this value,
		/// its tab index will be set to this value.
		/// </summary>
		public const Int16 CONTROL_LOGICAL_MAX_TAB_INDEX = 127;
		/// <summary>
		/// Defines the logical tab index base (in terms of a tab
		/// set in the GET Form Version) of all controls on
		/// a form control. If the control's tab index
		/// is preset, it will be added to this value.
		/// </summary>
		public const Int16 FORM_LOGICAL_MAX_TAB_INDEX = 32512;

		/// <summary>
		/// True iff its has been verified that any controls
		/// used actually have preset user tab indices.
		/// </summary>
		Boolean? _hasUserSpecifiedTabIndices;

		public Dictionary<String, Int16> TabIndexes = new Dictionary<String, Int16>();

		/// <summary>
		/// Defines the tab index base (in terms of a tab
		/// set in the GET Form Version) for controls on forms
		/// in three digit decimal places (FFFFVVVVVVVV). Form
		/// control view base indices are a multiple of this number.
		///
		/// Example: set index 1 = formLevelTabIndex 256
		/// VVVVVVVV will range from 001 - 256
		/// </summary>
		public const Int16 FORM_LEVEL_INDEX_BASE = 256;

		/// <summary>
		/// Defines the tab index increment (in terms of a tab
		/// set in the GET Form Version) for controls on forms
		/// in three digit decimal places (FFFFVVVVVVVV). Form
		/// control view base indices are a multiple of this number.
		/// 
		/// Example: set index 2 = formLevelTabIndex 512
		///					set index 3 = formLevelTabIndex 768
		/// </summary>
		public const Int16 FORM_LEVEL_INDEX_INCREMENT = 256;

		/// <summary>
		/// A dictionary of the controls that are currently
		/// being rendered
		/// </summary>
		public Dictionary<String, Int16> ControlViewTabIndexes = new Dictionary<String, Int16>();

		/// <summary>
		/// This should only be called from BuildTabIndexes methods
		/// </summary>
		private TabIndexer()
		{
		}

		/// <summary>
		/// Returns the tab index dictionary for controls in the current context. If the
		/// tab index dictionary has not been built, a new tabindexer will be returned with
		/// a HasUserSpecifiedTabIndex calculation, TabCalculation will be disabled
		/// and the method will return 0 for all calls to GetTabindex.
		/// </summary>
		/// <returns>The tab index dictionary</returns>
		public static TabIndexer GetTabIndexer()
		{
			// One TabIndexer is kept per request in HttpContext.Items; the first one stored wins.
			if (HttpContext.Current.Items[CONTEXT_ITEM_NAME] is TabIndexer tabIndexer)
			{
				return tabIndexer;
			}

			// An indexer made here has calculation disabled, so every GetTabIndex call on it
			// returns 0 for the rest of the request.
			tabIndexer = new TabIndexer();

			// We create an empty TabIndexer in this case so that tabindex value
			// calculation is not attempted (an expensive operation) more than once
			// per page load. We don't use the tabindex for design time UX so no need
			// to calculate when in design mode.
			tabIndexer.DisableTabIndexCalculation();

			// Storing it also makes any later BuildTabIndexes call in this request do nothing,
			// since both check for an existing item first.
			HttpContext.Current.Items[CONTEXT_ITEM_NAME] = tabIndexer;
			return tabIndexer;
		}

		/// <summary>
		/// Builds a dictionary of control indexes for view level controls in the context
		/// and register a Tab Index Controller Heirarchy JS object on the page. This page
		/// is only called once per page load.
		/// </summary>
		/// <param name="view">The view to create a dictionary with</param>
		/// <param name="page">The page on which the JS object will be registered</param>
		public static void BuildTabIndexes(View view, Page page)
		{
			// Runs only while no indexer is stored yet; a later call leaves the first result and
			// the registered script unchanged.
			if (HttpContext.Current.Items[CONTEXT_ITEM_NAME] == null)
			{
				var controlViewIndices = new Dictionary<String, Int16>(StringComparer.OrdinalIgnoreCase);
				var controlTabIndices = new Dictionary<String, Int16>(StringComparer.OrdinalIgnoreCase);
				var tabIndexer = new TabIndexer();

				if (tabIndexer.HasUserSpecifiedTabIndices(view))
				{
					// View controls are keyed by the empty Guid, the same prefix used for
					// form-level controls, followed by the control Guid.
					var controlKeyFormat = Guid.Empty.ToString() + "_{0}";
					// A base of 0 adds the user index to nothing, so index 3 gives 3 and an unset
					// 0 gives 127.
					Int16 form0TabIndex = 0;

					foreach (var control in view.Controls)
					{
						if (SupportsTabbing(control))
						{
							var key = String.Format(controlKeyFormat, control.Guid);
							var userIndex = control.Properties.GetInt16(CONTROL_PROPERTY_NAME);

							var mult = GetViewLevelTabIndex(userIndex, form0TabIndex);
							// Add throws on a duplicate key, so two controls with one Guid stop
							// the build before anything is stored.
							controlViewIndices.Add(key, mult);
							controlTabIndices.Add(key, FORM_LEVEL_CONTROL);
						}
					}
				}

				// The lookup table is set even when no indices were found, leaving it empty and
				// making the script report false.
				tabIndexer.TabIndexes = controlViewIndices;

				HttpContext.Current.Items[CONTEXT_ITEM_NAME] = tabIndexer;
				AddJsonToPage(page, controlTabIndices);
			}
		}

		/// <summary>
		/// Build a dictionary of control indexes for view and form level controls in the context
		/// and register a Tab Index Controller Heirarchy JS object on the page. This page
		/// is only called once per page load.
		/// </summary>
		/// <param name="form"></param>
		/// <param name="page"></param>
		public static void BuildTabIndexes(Form form, Page page)
		{
			if (HttpContext.Current.Items[CONTEXT_ITEM_NAME] == null)
			{
				var controlViewIndices = new Dictionary<String, Int16>(StringComparer.OrdinalIgnoreCase);
				var controlTabIndices = new Dictionary<String, Int16>(StringComparer.OrdinalIgnoreCase);
				var tabIndexer = new TabIndexer();

				if (tabIndexer.HasUserSpecifiedTabIndices(form))
				{
					var controlKeyFormat = Guid.Empty.ToString() + "_{0}";

					foreach (var control in form.Controls)
					{
						if (SupportsTabbing(control))
						{
							var key = String.Format(controlKeyFormat, control.Guid);
							var userIndex = control.Properties.GetInt16(CONTROL_PROPERTY_NAME);

							// With the form-level base each preset index n becomes 256 + 256 * (n
							// - 1) + 127, for example 2 gives 639.
							var mult = GetViewLevelTabIndex(userIndex, FORM_LEVEL_CONTROL);
							controlViewIndices.Add(key, mult);
							controlTabIndices.Add(key, FORM_LEVEL_CONTROL);
						}
					}

					foreach (var viewInstance in form.ViewInstances)
					{
						var controlKeyGuidFormat = viewInstance.Guid.ToString() + "_{0}";
						// The view's own index comes from its area item and picks its 256-wide
						// band; the same value is sent to the client as the parent.
						var currentViewIndex = viewInstance.AreaItem.Properties.GetInt16(CONTROL_PROPERTY_NAME);
						var formLevelTabIndex = GetFormLevelTabIndex(currentViewIndex);

						foreach (var control in viewInstance.View.Controls)
						{
							if (SupportsTabbing(control))
							{
								var key = String.Format(controlKeyGuidFormat, control.Guid);
								var userIndex = control.Properties.GetInt16(CONTROL_PROPERTY_NAME);

								var mult = GetViewLevelTabIndex(userIndex, formLevelTabIndex);
								controlViewIndices.Add(key, mult);
								// Keys carry the view instance Guid, so the same view placed twice
								// gets separate entries.
								controlTabIndices.Add(key, currentViewIndex);
							}
						}
					}
				}

				tabIndexer.TabIndexes = controlViewIndices;

				HttpContext.Current.Items[CONTEXT_ITEM_NAME] = tabIndexer;
				AddJsonToPage(page, controlTabIndices);
			}
		}

		/// <summary>
		/// Registers the Tab Index Controller Heirarchy JS object on the page
		/// </summary>
		/// <param name="page">The page</param>
		/// <param name="controlTabIndices">Dictionary object mapping controlViewGuid to parent.</param>
		private static void AddJsonToPage(Page page, Dictionary<String, Int16> controlTabIndices)
		{
			var sb = new System.Text.StringBuilder();
			// The JSON maps each control key to its parent level, -5 for form-level controls or
			// the view's preset index.
			var jsonHeirarchy = new JavaScriptSerializer().Serialize(controlTabIndices);
			var hasControlTabIndices = controlTabIndices.Count > 0;

			sb.AppendLine(@"
				if(typeof SourceCode === ""undefined"")SourceCode = {};
				if(typeof SourceCode.Forms === ""undefined"")SourceCode.Forms = {};
				if(typeof SourceCode.Forms.Controls === ""undefined"")SourceCode.Forms.Controls = {};
				if(typeof SourceCode.Forms.Controls.Web === ""undefined"")SourceCode.Forms.Controls.Web = {};
			");
			// The constants go to the browser as page globals so client code can use the same
			// ranges as this class.
			sb.AppendLine($@"
				SourceCode.Forms.Controls.Web.controlTabIndexHierarchy={jsonHeirarchy};
				FORM_LEVEL_INDEX_BASE={FORM_LEVEL_INDEX_BASE};
				FORM_LEVEL_INDEX_INCREMENT={FORM_LEVEL_INDEX_INCREMENT};
				CONTROL_LOGICAL_MAX_TAB_INDEX={CONTROL_LOGICAL_MAX_TAB_INDEX};
				FORM_LOGICAL_MAX_TAB_INDEX={FORM_LOGICAL_MAX_TAB_INDEX};
				FORM_LEVEL_CONTROL={FORM_LEVEL_CONTROL};
				CALCULATED_TAB_INDEXES={hasControlTabIndices.ToString().ToLower()}
				");

			// The same type and key are used every time, so a second registration on one page is
			// ignored.
			page.ClientScript.RegisterClientScriptBlock(page.GetType(), "GlobalJsonObjects", sb.ToString(), true);
		}

		/// <summary>
		/// When built, gets the tab index heirarachy from the TabIndexer in the current
		/// context and returns the tab index for the control
		/// </summary>
		/// <param name="controlID">The GUID of the control whose tab index the caller would
		/// like to retrieve.</param>
		/// <returns>Returns the tab index of the control</returns>
		public Int16 GetTabIndex(String controlID)
		{
			Int16 tabIndex = 0;

			// If the FormControl has TabIndices, use the heirarchy to 
			// get the tab index
			if (_hasUserSpecifiedTabIndices == true)
			{
				var tabIndexer = HttpContext.Current.Items[CONTEXT_ITEM_NAME] as TabIndexer;

				if (tabIndexer == null)
				{
					return 0;
				}

				// A key not found leaves the value at 0.
				tabIndexer.TabIndexes?.TryGetValue(controlID, out tabIndex);
			}

			return tabIndex;
		}

		/// <summary>
		/// Returns the tab index for the control relative to the FormControl tab index range
		/// </summary>
		/// <param name="userSpecifiedTabIndex">The tab index preset in the GET Form Version</param>
		/// <param name="formLevelTabIndex">The overarching form layer tab index</param>
		/// <returns>The tab index relative to form control tab index range</returns>
		private static Int16 GetViewLevelTabIndex(Int16 userSpecifiedTabIndex, Int16 formLevelTabIndex)
		{
			// A base of -1 carries through unchanged, whatever the control's own index.
			if (formLevelTabIndex == -1)
			{
				return formLevelTabIndex;
			}

			var viewLevelTabIndex = userSpecifiedTabIndex;

			if (viewLevelTabIndex != -1)
			{
				// An unset index of 0 becomes 127 so such controls come after the preset ones in
				// the same band.
				if (viewLevelTabIndex == 0)
				{
					viewLevelTabIndex = CONTROL_LOGICAL_MAX_TAB_INDEX;
				}

				//Views generated at runtime will have an area index of 
				//0, this scenario is supported and view level indices
				//above the CONTROL_LOGICAL_MAX_TAB_INDEX will be set 
				//in a way that prevents the controls in that view having
				//the same tab index they would have if they were on a form.
				if (formLevelTabIndex == FORM_LEVEL_CONTROL && viewLevelTabIndex > 0)
				{
					// Int16 arithmetic wraps for large indices; 128 gives 256 + 32512 + 127, which
					// wraps to a negative value.
					viewLevelTabIndex = (Int16)(FORM_LEVEL_INDEX_BASE + (FORM_LEVEL_INDEX_INCREMENT * (viewLevelTabIndex - 1)) + 127);
				}
				else
				{
					// The control index is added to the view band; view index 2 and control index
					// 5 give 512 + 5 = 517.
					viewLevelTabIndex = (Int16)(formLevelTabIndex + viewLevelTabIndex);
				}
			}

			return viewLevelTabIndex;
		}

		/// <summary>
		/// Returns the form contorl layer tab index base
		/// </summary>
		/// <param name="setIndex">The tab index preset in teh GET Form Version</param>
		/// <returns></returns>
		private static Int16 GetFormLevelTabIndex(Int16 setIndex)
		{
			// Negative values are returned as they are, so -1 stays -1 and switches off the
			// control step above.
			var tabIndex = setIndex;
			if (setIndex > 0)
			{
				// Index n maps to 256 * n, for example 1 gives 256 and 3 gives 768.
				tabIndex = (Int16)((FORM_LEVEL_INDEX_INCREMENT * (setIndex - 1)) + FORM_LEVEL_INDEX_BASE);
			}
			else if (setIndex == 0)
			{
				// An unset view index of 0 is placed at 32512, after every preset view band.
				tabIndex = FORM_LOGICAL_MAX_TAB_INDEX;
			}

			return tabIndex;
		}

		/// <summary>
		/// Returns true if any form level controls in the form
		/// have a set tabindex in the get form version. This
		/// method disabled TabIndex calculation for FormControl
		/// instances when no controls have set indices. This provides
		/// a minor performance optimization in cases where the user did
		/// not set any form-level controls.
		/// 
		/// This method only performs the calculation on its
		/// first call. After it has been performed for the
		/// first time, its value is stored for future calls.
		/// </summary>
		/// <param name="form">The form to examine.</param>
		public Boolean HasUserSpecifiedTabIndices(Form form)
		{
			// Perform the calculation on first call, return stored value on subsequent calls
			if (_hasUserSpecifiedTabIndices != null)
			{
				// Once stored, this result is shared by both overloads and by
				// DisableTabIndexCalculation on the same instance.
				return _hasUserSpecifiedTabIndices.GetValueOrDefault();
			}

			// Test form-level controls for TabIndex property values != 0.
			// If found, return true.
			var hasUserSpecifiedTabIndices = form.Controls.Any((control) => control.Properties.GetInt32(CONTROL_PROPERTY_NAME) != 0);
			if (hasUserSpecifiedTabIndices)
			{
				// The user preset at least one form-level control index, set now and return.
				_hasUserSpecifiedTabIndices = true;
				return true;
			}

			// Test view level controls for TabIndex property values != 0. Stop the search if one is found.
			var viewGuids = new HashSet<Guid>();

			foreach (ViewInstance viewInstance in form.ViewInstances)
			{
				// Repeated views are checked once, so the scan grows with distinct views, not
				// instances.
				if (!viewGuids.Contains(viewInstance.View.Guid))
				{
					// If a view is not in the list yet, perform the property value check, so that
					// each view is checked only once, even if the user uses the same view more
					// than once on the same form.
					if (viewInstance.View.Controls.Any(control => control.Properties.GetInt32(CONTROL_PROPERTY_NAME) > 0))
					{
						// Leaving early skips adding the Guid, which is harmless because the
						// result is already true.
						hasUserSpecifiedTabIndices = true;
						break;
					}

					viewGuids.Add(viewInstance.View.Guid);
				}
			}

			// Set the field to the calculation value and return it.
			_hasUserSpecifiedTabIndices = hasUserSpecifiedTabIndices;
			return hasUserSpecifiedTabIndices;
		}

		/// <summary>
		/// Returns true iff the View has a preset view-level tab index. 
		/// If the calculation has already been performed, the value stored by the
		/// calculation will be returned.
		/// </summary>
		/// <param name="view">The View to evaluate.</param>
		/// <returns>True iff the view has a preset viw-level tab index.</returns>
		public Boolean HasUserSpecifiedTabIndices(View view)
		{
			if (_hasUserSpecifiedTabIndices != null)
			{
				return _hasUserSpecifiedTabIndices.GetValueOrDefault();
			}

			// Only values above zero count, so a view with just -1 or 0 indices gets no calculated
			// order.
			var hasUserSpecifiedTabIndices = view.Controls.Any((control) => control.Properties.GetInt32(CONTROL_PROPERTY_NAME) > 0);
			_hasUserSpecifiedTabIndices = hasUserSpecifiedTabIndices;
			return hasUserSpecifiedTabIndices;
		}

		/// <summary>
		/// Disables Tab Index calculation. Useful when you are certain
		/// that controls will not use tab indexes, such as when loading
		/// a modeler or work-centre view, we do not use tab indexes
		/// at design time.
		/// </summary>
		public void DisableTabIndexCalculation()
		{
			// Setting false rather than null stops later HasUserSpecifiedTabIndices calls from
			// recalculating.
			_hasUserSpecifiedTabIndices = false;
		}

		/// <summary>
		/// Returns true iff the control type has an applicable tab index property.
		/// </summary>
		/// <param name="control"></param>
		/// <returns></returns>
		private static Boolean SupportsTabbing(Control control)
		{
			// The check is a plain text match on the type's property definition, so the quoting
			// and spacing must match exactly.
			return
				control != null &&
				control.Type != null &&
				control.Type.Properties != null &&
				control.Type.Properties.Contains("ID=\"TabIndex\"");
		}
	}
}
