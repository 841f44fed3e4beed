/*
 * Validates, checks in, checks out, undoes check-out and moves designer objects, returning XML or
 * markup strings for the client to act on. Most entry points take a dictionary whose tuple key
 * holds an id in Item1 (a guid, or a number for categories and processes) and whose value is a
 * lower-case type name. Check-in turns these into contexts, adds the forms' views and style
 * profiles that the current user has checked out, runs analysis, and checks in only when the
 * override and validation flags allow it. Moving runs a full rights-check pass before any object
 * is moved, so a refused right stops the whole batch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Data;
using System.Xml;
using System.Security.Principal;
using System.Diagnostics.CodeAnalysis;
using SourceCode.Forms;
using SourceCode.Forms.Management;
using SourceCode.Forms.Utilities;
using SourceCode.Forms.Utilities.Design;
using SourceCode.Forms.AppFramework;
using SourceCode.Forms.Framework.Security;
using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.WebDesigner.Management;
using SourceCode.Authorization.Interfaces;
using SourceCode.Categories.Client;

namespace SourceCode.Forms.AppStudio
{
	public partial class AJAXCall : IHttpHandler
	{
		#region Functions

		/// <summary>
		/// Builds a delete prompt: forms and views that still exist and are used by workflows
		/// produce a warning with an HTML dependency tree, otherwise a plain confirmation. Only
		/// "form" and "view" entries are looked up, and their ids must parse as guids or Guid.Parse
		/// throws.
		/// </summary>
		private string ValidateDeleteObjects(Dictionary<Tuple<string, string, bool>, string> objects)
		{
			Dictionary<KeyValuePair<string, ItemType>, Dictionary<string, ItemType>> errordeps = new Dictionary<KeyValuePair<string, ItemType>, Dictionary<string, ItemType>>(); // key="id-type", value="name-type"
			SourceCode.Forms.Utilities.ItemType itType;
			Dictionary<string, SourceCode.Forms.Utilities.ItemType> dependencies;

			foreach (var mg in objects)
			{
				// Resetting to the default type on each pass lets the check below skip entries of
				// other types, or items that no longer exist.
				itType = default(SourceCode.Forms.Utilities.ItemType);
				dependencies = new Dictionary<string, SourceCode.Forms.Utilities.ItemType>();
				switch (mg.Value)
				{
					case "form":

						// if it is deletable
						Guid guid = Guid.Parse(mg.Key.Item1);

						if (FormsManager.CheckFormExists(guid))
						{
							itType = Utilities.ItemType.Form;
							// Dictionary.Add throws if the same workflow name comes back twice for
							// one item.
							foreach (string name in FormsManager.GetProcessesForForm(guid).ToList<string>())
								dependencies.Add(name, Utilities.ItemType.Workflow);
						}
						break;
					case "view":
						guid = Guid.Parse(mg.Key.Item1);
						if (FormsManager.CheckViewExists(guid))
						{
							itType = Utilities.ItemType.View;
							foreach (string name in FormsManager.GetProcessesForView(guid).ToList<string>())
								dependencies.Add(name, Utilities.ItemType.Workflow);
						}
						break;
				}
				if (itType != default(SourceCode.Forms.Utilities.ItemType) && dependencies.Count > 0)
					errordeps.Add(new KeyValuePair<string, Utilities.ItemType>(mg.Key.Item1, itType), dependencies);
			}

			// Picks the label from the distinct type values, with the count taken from all
			// objects. Two forms give "form" and SmartFormPlural, while a form plus a view give
			// "multitypes" and the lower-cased ItemsPlural. A single unknown type such as
			// "workflow" also falls to the item labels.
			List<string> ot = objects.Select(s => s.Value).Distinct().ToList();

			string objectType;
			if (ot.Count == 1)
				objectType = ot.First();
			else
				objectType = "multitypes";

			switch (objectType)
			{
				case "form":
					if (objects.Count == 1)
						objectType = Resources.ObjectNames.SmartFormSingular;
					else
						objectType = Resources.ObjectNames.SmartFormPlural;
					break;
				case "view":
					if (objects.Count == 1)
						objectType = Resources.ObjectNames.SmartViewSingular;
					else
						objectType = Resources.ObjectNames.SmartViewPlural;
					break;
				case "styleprofile":
					if (objects.Count == 1)
						objectType = Resources.ObjectNames.StyleProfileSingular;
					else
						objectType = Resources.ObjectNames.StyleProfilePlural;
					break;
				default: //multitypes
					if (objects.Count == 1)
						objectType = Resources.ObjectNames.ItemSingular.ToLower();
					else
						objectType = Resources.ObjectNames.ItemsPlural.ToLower();
					break;
			}
			StringBuilder sbResult = new StringBuilder();
			using (XmlWriter result = Forms.Utilities.XmlHelper.CreateXmlWriter(sbResult))
			{
				result.WriteStartElement("result");

				// With no blocked items the client gets a confirmation; otherwise it gets a
				// warning with a details attribute it can render.
				if (errordeps.Count == 0)
				{
					result.WriteAttributeString("type", "confirmation");
					result.WriteAttributeString("header", Resources.MessageBox.Confirmation);
					result.WriteAttributeString("message", String.Format(Resources.AppStudio.ObjectDeletionConfirmationText, objectType));
				}
				else
				{
					// Markup is a heading, then a list with one open node per blocked form or
					// view, each holding a nested list of workflows. Display names are
					// HTML-encoded, and the XmlWriter escapes the whole string again as an
					// attribute value.
					string depStructure = "";
					result.WriteAttributeString("type", "extendedmessage");
					result.WriteAttributeString("header", Resources.MessageBox.Warning);
					// Singular or plural wording follows the number of selected objects, not the
					// number that have dependencies.
					if (objects.Count == 1)
					{
						result.WriteAttributeString("message", String.Format(Resources.AppStudio.WorkflowDeletionDepWarningTextSingular, objectType));
						depStructure += String.Format("{0}<br>", String.Format(Resources.AppStudio.ObjectDependancyHeadingSingular, objectType));
					}
					else
					{
						result.WriteAttributeString("message", String.Format(Resources.AppStudio.WorkflowDeletionDepWarningTextPlural, objectType));
						depStructure += String.Format("{0}<br>", String.Format(Resources.AppStudio.ObjectDependancyHeadingPlural, objectType));
					}
					result.WriteAttributeString("extendedmessagetype", "warning");
					depStructure += "<ul>";
					foreach (var item in errordeps)
					{
						string ibyCat;
						string ibyCatTemplate = "<li class=\"{0} children open\"><a class=\"{0}\" title=\"{2}\">{1}</a><ul>";
						switch (item.Key.Value)
						{
							case Utilities.ItemType.Form:
								// The form is fetched again by id because errordeps keeps only the
								// id and type, and the display name and description are needed
								// here.
								Management.FormInfo form = FormsManager.GetForm(Guid.Parse(item.Key.Key));
								ibyCat = String.Format(ibyCatTemplate, "form", HttpUtility.HtmlEncode(form.DisplayName), getFormattedTooltipTextForItemName(Resources.AppStudio.SystemName, form.Name, form.Description));
								break;
							case Utilities.ItemType.View:
								Management.ViewInfo view = FormsManager.GetView(Guid.Parse(item.Key.Key));
								ibyCat = String.Format(ibyCatTemplate, "view", HttpUtility.HtmlEncode(view.DisplayName), getFormattedTooltipTextForItemName(Resources.AppStudio.SystemName, view.Name, view.Description));
								break;
							default: //workflow
								ibyCat = "";
								break;
						}
						depStructure += ibyCat;
						foreach (var dep in item.Value)
						{
							string ibyScatTemplate = "<li class=\"{0}\"><a class=\"{0}\" title=\"{2}\">{1}</a></li>";
							string ibyScat;
							switch (dep.Value)
							{
								case Utilities.ItemType.Workflow:
									// Only the text after the last backslash is shown, and the
									// full name goes into the tooltip. "A\B\Approve" shows
									// "Approve"; a name without a backslash gives LastIndexOf -1,
									// so Substring(0) keeps it whole.
									ibyScat = String.Format(ibyScatTemplate, "workflow", HttpUtility.HtmlEncode(dep.Key.Substring(dep.Key.LastIndexOf("\\") + 1)), getFormattedTooltipTextForItemName(Resources.AppStudio.FullyQualifiedName, dep.Key, ""));
									break;
								default:
									ibyScat = "";
									break;
							}
							depStructure += ibyScat;

						}
						depStructure += "</ul></li>";
					}
					result.WriteAttributeString("details", depStructure + "</ul>");
				}
				result.WriteEndElement();
			}
			return sbResult.ToString();
		}

		/// <summary>
		/// Returns a Result element of type success listing every item checked in, or type error
		/// with ErrorMessage elements explaining why nothing was checked in. Nothing is checked in
		/// unless every blocking rule passes.
		/// </summary>
		internal string CheckInObjects(Dictionary<Tuple<string, string, bool>, string> objects, bool overrideChecks = false, bool analysisOnCheckin = true, bool allowCheckInWithDependencyErrors = false)
		{
			ContextCollection contextItems = ConvertToContextCollection(objects);

			//Analysis should always be perfomed when allowCheckInWithDependencyErrors is true
			allowCheckInWithDependencyErrors &= analysisOnCheckin;

			// The expanded set is kept apart from contextItems, so later checks for checked-out
			// children and the single-or-multiple message still see only the caller's selection.
			ContextCollection checkedInItems = new ContextCollection();
			checkedInItems.AddRange(contextItems);

			FormsManager.GetStyleProfiles(checkedInItems.Where(c => c.ContextType == ContextType.StyleProfile).Select(c => c.Guid).ToList());

			List<Guid> formGuids = checkedInItems.Where(c => c.ContextType == ContextType.Form).Select(c => c.Guid).ToList();

			// True only when none of the selected forms has RenderVersion 2; with no forms
			// selected it is true.
			bool formsRV2Compliant = FormsManager.GetForms(formGuids).Forms.Where(c => c.RenderVersion == 2).ToList().Count == 0;

			// When we check in a form, we should always check any child views and style profiles (checked out by the same user) in at the same time             
			if (formGuids.Count > 0)
			{
				// Child views and style profiles checked out by the same user are added, with
				// Contains on the guid preventing duplicates of items already selected.
				foreach (Context context in GetFormViewContextsForCurrentUser(formGuids))
				{
					if (!checkedInItems.Contains(context.Guid))
						checkedInItems.Add(context);
				}

				foreach (Context context in GetFormStyleProfileContextsForCurrentUser(formGuids?.ToArray()))
				{
					if (!checkedInItems.Contains(context.Guid))
						checkedInItems.Add(context);
				}
			}

			// Collected after the expansion, so child views added above are also tested for
			// RenderVersion 2.
			List<Guid> viewGuids = checkedInItems.Where(c => c.ContextType == ContextType.View).Select(c => c.Guid).ToList();

			ViewExplorer checkedInViews = FormsManager.GetViews(viewGuids);

			// Folds in the form result, so this is false if any form or view has RenderVersion 2,
			// and it is the only flag that drives the customcodes warning.
			bool viewsRV2Compliant = formsRV2Compliant && checkedInViews.Views.Where(c => c.RenderVersion == 2).ToList().Count == 0;

			// check for checked out objects belonging to the forms being checked in
			ReferenceCollection checkedOutObjects = FindCheckedoutObjectsBelongToTheForms(contextItems);

			// With analysis off the error list stays empty, so analysis errors can never block;
			// allowCheckInWithDependencyErrors was cleared above for the same case.
			ReferenceCollection errors = new ReferenceCollection();
			if (analysisOnCheckin && checkedInItems.Count > 0)
				errors = FormsAnalyzer.Analyze(checkedInItems);

			bool checkedInSuccessfully = false;

			if (checkedInItems.Count > 0)
			{
				// Without override, check-in needs no checked-out children, no RenderVersion 2
				// items and no analysis errors. With override, children and render versions are
				// ignored, and only analysis errors block unless they are allowed. For example,
				// one checked-out child fails the first call; resending with overrideChecks true
				// checks in if analysis finds nothing.
				bool checkIn = false;
				// Check in only if there are no checked out children and there are no customcode issues and there are no errors unless overrideChecks is set.
				if (overrideChecks == false && checkedOutObjects.Count == 0 && formsRV2Compliant && viewsRV2Compliant && errors.Count == 0)
					checkIn = true;

				// Else check in if overrideChecks is set and there are no erros or checkedInWithErrors flag is set (meaning user accepted to abort deployment of assets that had final save errors)
				else if (overrideChecks == true && (errors.Count == 0 || allowCheckInWithDependencyErrors))
					checkIn = true;

				if (checkIn)
				{
					// The expanded set is checked in, so the added child views and style profiles
					// go in with the forms.
					FormsManager.CheckInContexts(checkedInItems);
					checkedInSuccessfully = true;
				}
			}

			StringBuilder sbResult = new StringBuilder();
			using (XmlWriter result = Forms.Utilities.XmlHelper.CreateXmlWriter(sbResult))
			{
				result.WriteStartElement("Result");
				// Each checked-in item, added children included, is listed with its lower-case
				// context type and guid.
				if (checkedInSuccessfully)
				{
					result.WriteAttributeString("type", "success");
					foreach (Context item in checkedInItems)
					{
						result.WriteStartElement("Item");
						result.WriteAttributeString("type", item.ContextType.ToString().ToLowerInvariant());
						result.WriteAttributeString("guid", item.Guid.ToString());
						result.WriteEndElement(); //item
					}
				}
				else
				{
					result.WriteAttributeString("type", "error");

					// These warnings exist only for a call without override; after an override
					// only dependency errors can explain a failure.
					if (overrideChecks == false)
					{
						if (checkedOutObjects.Count > 0)
						{
							result.WriteStartElement("ErrorMessage");
							result.WriteAttributeString("type", "warning");
							result.WriteAttributeString("validationtype", "associateditems");

							result.WriteElementString("Header", _resourceProvider.GetGlobalResourceValue<string>("MessageBox", "Warning"));
							result.WriteElementString("OverrideLabel", _resourceProvider.GetGlobalResourceValue<string>("AppStudio", "CheckInCheckedOutFormChildren"));
							// With one selected object the message names the first checked-out
							// object; otherwise a general message is used and the list goes in
							// Details.
							if (contextItems.Count == 1)
								result.WriteElementString("Message", String.Format(_resourceProvider.GetGlobalResourceValue<string>("AppStudio", "FormCheckInConfirmationText"), checkedOutObjects[0].DisplayName));
							else
								result.WriteElementString("Message", _resourceProvider.GetGlobalResourceValue<string>("AppStudio", "FormsCheckInConfirmationText"));
							result.WriteStartElement("Details");
							// WriteRaw inserts the collection's XML without escaping, so it must
							// already be well-formed.
							result.WriteRaw(checkedOutObjects.ToXml());
							result.WriteEndElement();
							result.WriteEndElement();
						}

						if (!viewsRV2Compliant)
						{
							result.WriteStartElement("ErrorMessage");
							result.WriteAttributeString("type", "warning");
							result.WriteAttributeString("validationtype", "customcodes");
							result.WriteEndElement();
						}
					}

					if (errors.Count > 0)
					{
						result.WriteStartElement("ErrorMessage");
						// Marked warning rather than error when errors may be overridden, and only
						// then is an override label written.
						result.WriteAttributeString("type", allowCheckInWithDependencyErrors ? "warning" : "error");
						result.WriteAttributeString("validationtype", "dependencyerrors");
						result.WriteElementString("Header", allowCheckInWithDependencyErrors ? _resourceProvider.GetGlobalResourceValue<string>("MessageBox","Warning") : _resourceProvider.GetGlobalResourceValue<string>("MessageBox", "Error"));
						if (allowCheckInWithDependencyErrors)
							result.WriteElementString("OverrideLabel", _resourceProvider.GetGlobalResourceValue<string>("AppStudio", "IgnoreAnalysisOnCheckinErrors"));
						// A single item gets a message naming the first error; for a context type
						// other than Form or View no Message element is written. Several items get
						// a general message plus the full error list.
						if (checkedInItems.Count == 1)
						{
							switch (checkedInItems[0].ContextType)
							{
								case ContextType.Form:
									result.WriteElementString("Message", String.Format(_resourceProvider.GetGlobalResourceValue<string>("AppStudio", "FormAnalysisOnCheckinErrorText"), errors[0].DisplayName));
									break;
								case ContextType.View:
									result.WriteElementString("Message", String.Format(_resourceProvider.GetGlobalResourceValue<string>("AppStudio", "ViewAnalysisOnCheckinErrorText"), errors[0].DisplayName));
									break;
							}
						}
						else
						{
							result.WriteElementString("Message", _resourceProvider.GetGlobalResourceValue<string>("AppStudio", "ItemsAnalysisOnCheckinErrorText"));
							result.WriteStartElement("Details");
							result.WriteRaw(errors.ToXml());
							result.WriteEndElement();
						}
						result.WriteEndElement();
					}
				}
				result.WriteEndElement();  //result

			}
			return sbResult.ToString();
		}

		/// <summary>
		/// Splits the contexts by type and checks out views, forms and style profiles in that
		/// order, then reports success listing every input context, including any of another type
		/// that was not passed to a check-out call.
		/// </summary>
		public string CheckOutObjects(ContextCollection objects)
		{
			List<Guid> views = objects.Where(o => o.ContextType == ContextType.View).Select(o => o.Guid).ToList();
			List<Guid> formGuids = objects.Where(o => o.ContextType == ContextType.Form).Select(o => o.Guid).ToList();
			List<Guid> spGuids = objects.Where(o => o.ContextType == ContextType.StyleProfile).Select(o => o.Guid).ToList();

			if (views.Count > 0)
				CheckOutSmartViews(views);

			if (formGuids.Count > 0)
				CheckOutSmartForms(formGuids);

			if (spGuids.Count > 0)
				CheckOutStyleProfiles(spGuids);

			StringBuilder sbResult = new StringBuilder();
			using (XmlWriter result = Forms.Utilities.XmlHelper.CreateXmlWriter(sbResult))
			{
				result.WriteStartElement("Result");
				result.WriteAttributeString("type", "success");
				foreach (Context context in objects)
				{
					result.WriteStartElement("Item");
					result.WriteAttributeString("type", context.ContextType.ToString().ToLowerInvariant());
					result.WriteAttributeString("guid", context.Guid.ToString());
					result.WriteEndElement(); //item
				}
				result.WriteEndElement(); //result
			}
			return sbResult.ToString();
		}

		/// <summary>
		/// Mirrors CheckOutObjects: undoes check-out for views, forms and style profiles in that
		/// order, then lists every input context as a success.
		/// </summary>
		public string UndoCheckOutObjects(ContextCollection objects)
		{
			List<Guid> views = objects.Where(o => o.ContextType == ContextType.View).Select(o => o.Guid).ToList();
			List<Guid> formGuids = objects.Where(o => o.ContextType == ContextType.Form).Select(o => o.Guid).ToList();
			List<Guid> spGuids = objects.Where(o => o.ContextType == ContextType.StyleProfile).Select(o => o.Guid).ToList();

			if (views.Count > 0)
				UndoCheckOutSmartViews(views);

			if (formGuids.Count > 0)
				UndoCheckOutSmartForms(formGuids);

			if (spGuids.Count > 0)
				UndoCheckOutStyleProfiles(spGuids);

			StringBuilder sbResult = new StringBuilder();
			using (XmlWriter result = Forms.Utilities.XmlHelper.CreateXmlWriter(sbResult))
			{
				result.WriteStartElement("Result");
				result.WriteAttributeString("type", "success");
				foreach (Context context in objects)
				{
					result.WriteStartElement("Item");
					result.WriteAttributeString("type", context.ContextType.ToString().ToLowerInvariant());
					result.WriteAttributeString("guid", context.Guid.ToString());
					result.WriteEndElement(); //item
				}
				result.WriteEndElement(); //result
			}
			return sbResult.ToString();
		}

		/// <summary>
		/// Moves objects into category catid, returning "&lt;success /&gt;" or an error string, or
		/// throwing UnauthorizedActionException for the first missing right. Every right is checked
		/// before the first move, so a refusal moves nothing.
		/// </summary>
		private string MoveObjects(Dictionary<Tuple<string, string, bool>, string> objects, int catid)
		{
			//Ensure that we have security on move all
			bool isExternalCategory = objects.Any(o => o.Value.ToLower() != "category");
			// The manager flag is true whenever any object is not a category.
			CategoryManager manager = CategoryClient.GetCategoryManager(1, isExternalCategory, true);

			//Check if entire category has write rights to all objects
			Category category = manager.Categories.GetCategoryById(catid);

			// Rights are bit flags in ObjectRights; the target must grant AddItem or nothing is
			// checked further.
			if ((category.ObjectRights & (long)GeneralRights.AddItem) == 0)
			{
				throw new UnauthorizedActionException(this.IdentityReference.ID, this.IdentityReference.FullyQualifiedName.FQN, GeneralRights.AddItem, category.Metadata.DisplayName, CategoryServer.dataType.Category.ToString());
			}

			// Holds the first refused right; once it is set, both loops stop and the exception is
			// thrown after them.
			GeneralRights? invalidRight = null;
			string invalidItemName = null;
			CategoryServer.dataType invalidItemType = CategoryServer.dataType.Category;

			foreach (KeyValuePair<Tuple<string, string, bool>, string> kvp in objects)
			{
				if (kvp.Value.ToLower() == "category")
				{
					// A category cannot move into itself or any of its descendants: moving 5 into
					// 5, or into 12 where 12 lies under 5, returns the error. Convert.ToInt32
					// throws on a non-numeric id.
					if (Convert.ToInt32(kvp.Key.Item1) == catid || IsDescendentCategory(manager, Convert.ToInt32(kvp.Key.Item1), catid))
						return "<error>" + Resources.AppStudio.MoveCategoryDescendantErrorMessage + "</error>";

					Category movingCategory = manager.Categories.GetCategoryById((Convert.ToInt32(kvp.Key.Item1)));
					Category originalParentCategory = manager.Categories.GetCategoryById(movingCategory.ParentCatId);

					// A new category with the same name under the target is used only for name
					// validation, and the move is refused with an XML-encoded message when
					// ValidateCategory returns true.
					Category c2 = manager.NewCategory();
					c2.Name = movingCategory.Name;
					c2.Metadata.DisplayName = movingCategory.Metadata.DisplayName;
					c2.SetParentCategory(category);

					//validate name against DB and Engine
					if (CategoryClient.ValidateCategory(c2, movingCategory.Metadata.DisplayName))
						return "<error><Message>" + XmlHelper.XmlEncode(string.Format(Resources.Categories.CategoryMovingErrorText, movingCategory.Metadata.DisplayName)) + "</Message></error>";

					// A moving category needs RemoveItem on itself and AddItem on its current
					// parent; here break leaves the outer loop directly.
					if ((movingCategory.ObjectRights & (long)GeneralRights.RemoveItem) == 0)
					{
						invalidRight = GeneralRights.RemoveItem;
						invalidItemName = movingCategory.Metadata.DisplayName;
						invalidItemType = CategoryServer.dataType.Category;
						break;
					}

					if ((originalParentCategory.ObjectRights & (long)GeneralRights.AddItem) == 0)
					{
						invalidRight = GeneralRights.AddItem;
						invalidItemName = originalParentCategory.Metadata.DisplayName;
						invalidItemType = CategoryServer.dataType.Category;
						break;
					}

					continue;
				}

				// Other objects are found by scanning every category for a data entry whose Data
				// equals the id and whose DataType name matches the type, ignoring case. The entry
				// needs RemoveItem and the category holding it needs AddItem. Break leaves only
				// this scan, and the check below ends the outer loop.
				foreach (Category item in manager.Categories)
				{
					CategoryData categoryItem = item.DataList.Where(d => d.Data.Equals(kvp.Key.Item1) && d.DataType.ToString().Equals(kvp.Value, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
					if (categoryItem != null)
					{
						if ((categoryItem.ObjectRights & (long)GeneralRights.RemoveItem) == 0)
						{
							invalidRight = GeneralRights.RemoveItem;
							invalidItemName = categoryItem.Name;
							invalidItemType = categoryItem.DataType;
							break;
						}

						if ((item.ObjectRights & (long)GeneralRights.AddItem) == 0)
						{
							invalidRight = GeneralRights.AddItem;
							invalidItemName = item.Metadata.DisplayName;
							invalidItemType = CategoryServer.dataType.Category;
							break;
						}
					}
				}

				if (invalidRight != null)
					break;

			}

			if (invalidRight != null)
				throw new UnauthorizedActionException(this.IdentityReference.ID, this.IdentityReference.FullyQualifiedName.FQN, invalidRight.Value, invalidItemName, invalidItemType.ToString());

			// Reached only when every check passed; moves run in input order, routed by type name.
			foreach (KeyValuePair<Tuple<string, string, bool>, string> kvp in objects)
			{
				if (kvp.Value.ToLower() == "category") //If a category type is being moved
					MoveCategory(Convert.ToInt32(kvp.Key.Item1), catid);
				else if (kvp.Value.ToLower() == "workflow") //If a workflow is being moved
				{
					int processId = 0;
					//Support for method overload using process id, node process name
					if (int.TryParse(kvp.Key.Item1, out processId) && processId > 0)
						MoveProcess(Framework.GetProcess(Convert.ToInt32(kvp.Key.Item1)), catid);
					else
						MoveProcess(Framework.GetProcess(kvp.Key.Item2), catid);
				}
				else
					MoveObject(new Guid(kvp.Key.Item1), catid, kvp.Value.ToLower());
			}

			return "<success />";
		}

		/// <summary>
		/// Returns contexts for the views used by the given forms that are checked out by the
		/// current user, compared ignoring case. A null or empty CheckedOutBy becomes an empty
		/// string, so such views never match a non-empty user.
		/// </summary>
		private ContextCollection GetFormViewContextsForCurrentUser(IEnumerable<Guid> formGuids)
		{
			ContextCollection childrenToCheckout = new ContextCollection();

			List<ViewInfo> views = FormsManager.GetViewsForForms(formGuids).Views;

			foreach (ViewInfo view in views)
			{
				string checkedOutBy = String.IsNullOrEmpty(view.CheckedOutBy) ? String.Empty : view.CheckedOutBy.ToLower();

				if (view.IsCheckedOut && CurrentUser.Equals(checkedOutBy, StringComparison.InvariantCultureIgnoreCase))
					childrenToCheckout.Add(new Context(ContextType.View, view.Guid, view.Name));
			}

			return childrenToCheckout;

		}

		#endregion

	}
}
