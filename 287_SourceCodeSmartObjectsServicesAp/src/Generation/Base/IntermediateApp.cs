/*
 * Holds the in-memory model of an app being generated: its names, owner, feature flags, workspace
 * ids, style, workflow and a list of components, each carrying intermediate forms, views and
 * SmartObjects. The constructor seeds one component per AppComponentType value, and the lookup
 * methods walk those components in list order, usually returning the first match or null. Derived
 * classes fill in the empty virtual hooks, while the base publishes SmartObjects through
 * SmartObjectCreator. CreateAppSettingValues builds settings holding placeholder values that
 * FormatAppSettings later swaps for form URLs and names, so forms must exist before formatting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Categories.Client;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Management;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Client;
using SourceCode.Workflow.Authoring;
using Resources = SourceCode.SmartObjects.Services.AppWizard.Resources;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Base
{
	internal class IntermediateApp
	{
		/// <summary>
		/// Static and mutable, so one value is shared by every instance; it is not read anywhere in
		/// this class.
		/// </summary>
		public static string HomeCategory = "Apps";
		public XmlAppObject xmlApp;
		public string DisplayName;
		public string SystemName;
		public string NameSpace;
		public string Category;
		public string Description;
		public string AppOwnerFQN;

		public Guid RegisteredAppId;
		public Guid ApplicationTypeId;
		public Guid LandingFormId;
		public AppType AppType;
		public string AppTypeDisplayName;
		/// <summary>
		/// Cache for the owner's resolved display name; an empty string means no lookup has
		/// succeeded yet.
		/// </summary>
		string _appOwnerDisplayName = string.Empty;
		/// <summary>
		/// Used as the value of the first app setting built by CreateAppSettingValues, so it must
		/// be assigned before that call.
		/// </summary>
		public string Abbreviation = string.Empty;

		public IntermediateWorkflow Workflow;
		public IntermediateSmartObject HeaderSmartObject;

		public List<IntermediateAppComponent> AppComponents;
		public List<IntermediateAppSetting> AppSettings;
		public List<IntermediateSmartObject> RegistrationSmartObjects;

		public bool IsDraftEnabled;
		public bool IsDeletePhysical;
		public bool IsCommentEnabled;
		public bool IsAttachmentEnabled;

		public Guid WorkspaceSchemeId;
		public Guid WorkspaceHeaderId;
		public string WorkspaceHeaderName;

		public AppStyle AppStyle;

		public ChildNode FamilyTree;

		/// <summary>
		/// Each instance gets fresh random ids for the registered app and landing form. The loop
		/// adds exactly one component per AppComponentType value, which the GetAppComponent-based
		/// helpers below rely on as long as AppComponents is not replaced.
		/// </summary>
		public IntermediateApp()
		{
			AppComponents = new List<IntermediateAppComponent>();
			AppSettings = new List<IntermediateAppSetting>();
			RegistrationSmartObjects = new List<IntermediateSmartObject>();
			RegisteredAppId = Guid.NewGuid();
			LandingFormId = Guid.NewGuid();
			AppStyle = new AppStyle();

			foreach (AppComponentType componentType in Enum.GetValues(typeof(AppComponentType)))
				AppComponents.Add((new IntermediateAppComponent(componentType)));
		}

		/// <summary>
		/// Joins the namespace and system name with a dot, e.g. NameSpace "Acme" and SystemName
		/// "Leave" give "Acme.Leave"; a null part concatenates as empty, giving ".Leave".
		/// </summary>
		public string ArtifactPrefix
		{
			get
			{
				return (NameSpace + "." + SystemName);
			}
		}

		/// <summary>
		/// Resolves lazily on first read: runs the UMUser SmartObject's Get_User_Details method
		/// with the owner FQN and reads DisplayName. The result is cached only when non-empty, so a
		/// failed or empty lookup is retried on every access.
		/// </summary>
		public string AppOwnerDisplayName
		{
			get
			{
				if (string.IsNullOrEmpty(_appOwnerDisplayName) && !string.IsNullOrEmpty(AppOwnerFQN))
				{
					// A SmartObjectException from the server is swallowed so reading the property
					// never fails for that reason; other exception types still propagate.
					try
					{
						SmartObject smoUMUser = ConnectionSettings.SmartObjectClientServer.GetSmartObject("UMUser");
						smoUMUser.MethodToExecute = "Get_User_Details";
						smoUMUser.Properties["FQN"].Value = AppOwnerFQN;
						ConnectionSettings.SmartObjectClientServer.ExecuteScalar(smoUMUser);
						_appOwnerDisplayName = smoUMUser.Properties["DisplayName"].Value;
					}
					catch (SmartObjectException smoEx)
					{
						smoEx.ToString();
					}
				}

				// Falls back to the raw FQN when no display name could be resolved, so callers get
				// null only when AppOwnerFQN is itself null.
				return string.IsNullOrEmpty(_appOwnerDisplayName) ? AppOwnerFQN : _appOwnerDisplayName;
			}
		}

		/// <summary>
		/// Empty in the base class; derived app types override it to read their own XML details.
		/// </summary>
		public virtual void ParseAppSpecificDetails(XmlAppObject xmlAppObject)
		{
		}

		/// <summary>
		/// Empty in the base class; derived app types override it to build their SmartObjects
		/// before publishing.
		/// </summary>
		public virtual void CreateSmartObjects(AppCreator appCreator)
		{
		}

		/// <summary>
		/// Hands this whole app to a new SmartObjectCreator and disposes the creator once
		/// publishing returns.
		/// </summary>
		public virtual void PublishSmartObjects(AppCreator appCreator)
		{
			SmartObjectCreator smartObjectCreator = new SmartObjectCreator(appCreator);
			smartObjectCreator.PublishSmartObjects(this);
			smartObjectCreator.Dispose();
		}

		/// <summary>
		/// Empty in the base class; derived app types override it to generate their forms and
		/// views.
		/// </summary>
		public virtual void CreateFormsAndViews(AppCreator appCreator)
		{
		}

		/// <summary>
		/// Rewrites placeholder values in the settings of appCreator.IApp, not this instance's own
		/// list, so the two must refer to the same data for the result to show here. The overview
		/// form is looked up once up front; the admin and landing forms are looked up per matching
		/// setting.
		/// </summary>
		public virtual void FormatAppSettings(AppCreator appCreator, string runtimeUrl, string workspaceUrl)
		{
			IntermediateForm overviewForm = GetFormsByType(FormType.AppOverview).FirstOrDefault();

			// The else-if chain means only the first matching rule changes a given setting, and
			// settings matching no rule keep their value.
			foreach(IntermediateAppSetting iSetting in appCreator.IApp.AppSettings)
			{
				if (iSetting.Value == "Expression: " + Constants.FrameworkDeployConfigAdminExpression)
				{
					// Indexing with [0] requires at least one Administration form, otherwise a
					// matching setting throws. With runtimeUrl "R" and form system name "X" the
					// value becomes "R/Form.aspx?_name=X".
					iSetting.Value = runtimeUrl + "/Form.aspx?_name=" + GetFormsByType(FormType.Administration)[0].SystemName;
				}
				else if (iSetting.Value == "Expression: " + Constants.FrameworkDeployConfigLandingExpression)
				{
					// Same shape as the administration link, using the first Landing form, which
					// must exist when this setting is present.
					iSetting.Value = runtimeUrl + "/Form.aspx?_name=" + GetFormsByType(FormType.Landing)[0].SystemName;
				}
				else if (overviewForm != null && iSetting.Value == "App Overview Form System Name")
				{
					iSetting.Value = overviewForm.SystemName;
				}
				else if (iSetting.Value == "Expression: " + Constants.FrameworkDeployConfigManagementExpression)
				{
					// The management link is replaced with the workspace URL unchanged, with no
					// form name appended.
					iSetting.Value = workspaceUrl;
				}
			}
		}

		/// <summary>
		/// Replaces any existing list, so earlier settings are dropped. SortBy is computed from
		/// Count before each Add, numbering entries 1, 2, 3 and so on without gaps. Specific
		/// settings get a new random Guid on every call, while generic ones use fixed Guids so they
		/// keep the same id across apps. Abbreviation, DisplayName, Workflow and AppStyle are read
		/// at call time and must already be set.
		/// </summary>
		public void CreateAppSettingValues()
		{
			AppSettings = new List<IntermediateAppSetting>();

			// App Reference Abbreviation
			AppSettings.Add(new IntermediateAppSetting
			{
				AppSettingType = AppSettingType.AppSettingSpecific,
				Guid = Guid.NewGuid(),
				SortBy = AppSettings.Count + 1,
				Title = "App Reference Abbreviation",
				Value = Abbreviation,
				Detail = "All App Instance reference number will be prefixed with this abbreviation in the format XXX - 0000000"
			});

			// Workflow Report Title Text
			AppSettings.Add(new IntermediateAppSetting
			{
				AppSettingType = AppSettingType.AppSettingSpecific,
				Guid = Guid.NewGuid(),
				SortBy = AppSettings.Count + 1,
				Title = "Workflow Report Title Text",
				Value = DisplayName,
				Detail = "This title is used to populate the workflow reporting controls with application relevant text"
			});

			// Primary Workflow System Name
			if (Workflow != null)
			{
				// Added only when a workflow exists, so every later setting's SortBy is one lower
				// for apps without a workflow, e.g. the overview form entry is 3 instead of 4.
				AppSettings.Add(new IntermediateAppSetting
				{
					AppSettingType = AppSettingType.AppSettingSpecific,
					Guid = Guid.NewGuid(),
					SortBy = AppSettings.Count + 1,
					Title = "Primary Workflow",
					Value = Workflow != null ? (Workflow.ProcessName) : String.Empty,
					Detail = "Reporting controls will load data relevant to this workflow"
				});
			}

			// App Overview Form System Name
			AppSettings.Add(new IntermediateAppSetting
			{
				AppSettingType = AppSettingType.AppSettingSpecific,
				Guid = Guid.NewGuid(),
				SortBy = AppSettings.Count + 1,
				Title = "App Overview Form",
				Value = "App Overview Form System Name",
				Detail = "Email notifications will provide a link to launch the application overview form"
			});

			// Administration URL
			AppSettings.Add(new IntermediateAppSetting
			{
				AppSettingType = AppSettingType.AppSettingSpecific,
				Guid = Guid.NewGuid(),
				SortBy = AppSettings.Count + 1,
				Title = "Administration Reference Link",
				Value = "Expression: Non-Hperlink Administration Full URL",
				Detail = "Full URL to the Administration form. Used if administrators want to copy and distribute application links"
			});

			// Landing form
			AppSettings.Add(new IntermediateAppSetting
			{
				AppSettingType = AppSettingType.AppSettingSpecific,
				Guid = Guid.NewGuid(),
				SortBy = AppSettings.Count + 1,
				Title = "Landing Form Reference Link",
				Value = "Expression: Non-Hperlink Landing Full URL",
				Detail = "Full URL to the Landing form. Used if administrators want to copy and distribute application links"
			});

			// CALRELIO Management Link
			AppSettings.Add(new IntermediateAppSetting
			{
				AppSettingType = AppSettingType.AppSettingGeneric,
				Guid = new Guid("5d088f15-94d7-4b4f-abee-51cc6b96b9b2"),
				SortBy = AppSettings.Count + 1,
				Title = "CALRELIO Management Reference Link",
				Value = "Expression: Non-Hperlink K2Management Full URL",
				Detail = "Full URL to the CALRELIO Management form. Used if administrators want to copy and distribute application links."
			});

			// CALRELIO Management Rehative URL
			AppSettings.Add(new IntermediateAppSetting
			{
				AppSettingType = AppSettingType.AppSettingGeneric,
				Guid = new Guid("52902029-7d39-4718-9a1e-46fcf90999fe"),
				SortBy = AppSettings.Count + 1,
				Title = "CALRELIO Management Relative URL",
				Value = "/Management",
				Detail = "Relative path the CALRELIO Management site."
			});

			// Standalone Smart Phone Width
			AppSettings.Add(new IntermediateAppSetting
			{
				AppSettingType = AppSettingType.AppSettingGeneric,
				Guid = new Guid("3be93b51-29bf-4df5-8d21-3a421aca5389"),
				SortBy = AppSettings.Count + 1,
				Title = "App Host Standalone Min Width",
				Value = "550",
				Detail = "The minimum width allowed for forms hosted as standalone apps. Form Parameter AppHost with a value of SA required to get this setting.",
				AppSettingGroup = AppSettingGroup.AppHost
			});

			// Standalone Phablet Width
			AppSettings.Add(new IntermediateAppSetting
			{
				AppSettingType = AppSettingType.AppSettingGeneric,
				Guid = new Guid("eed160cb-49f2-4f18-b19d-c4477edec661"),
				SortBy = AppSettings.Count + 1,
				Title = "App Host Standalone Max Width",
				Value = "1100",
				Detail = "The maximum width allowed for forms hosted as standalone apps. Form Parameter AppHost with a value of SA required to get this setting.",
				AppSettingGroup = AppSettingGroup.AppHost
			});

			// Workspace App Width
			AppSettings.Add(new IntermediateAppSetting
			{
				AppSettingType = AppSettingType.AppSettingGeneric,
				Guid = new Guid("99f58e87-dc8e-46aa-893f-de44048527bc"),
				SortBy = AppSettings.Count + 1,
				Title = "App Host Workspace Min Width",
				Value = "550",
				Detail = "The minimum width allowed for forms hosted as Workspace hosted apps.  Form Parameter AppHost with a value of WS required to get this setting.",
				AppSettingGroup = AppSettingGroup.AppHost
			});

			// Workspace Form Width
			AppSettings.Add(new IntermediateAppSetting
			{
				AppSettingType = AppSettingType.AppSettingGeneric,
				Guid = new Guid("08afadb9-3484-41d2-8c60-ec5d0b7dd758"),
				SortBy = AppSettings.Count + 1,
				Title = "App Host Workspace Max Width",
				Value = "1100",
				Detail = "The maximum width allowed for forms hosted as Workspace hosted apps. Form Parameter AppHost with a value of WS required to get this setting.",
				AppSettingGroup = AppSettingGroup.AppHost
			});

			// SharePoint App Width
			AppSettings.Add(new IntermediateAppSetting
			{
				AppSettingType = AppSettingType.AppSettingGeneric,
				Guid = new Guid("2b08e057-bbcd-40f9-9d9e-16309e232d58"),
				SortBy = AppSettings.Count + 1,
				Title = "App Host SharePoint Min Width",
				Value = "550",
				Detail = "The minimum width allowed for forms hosted as SharePoint hosted apps.  Form Parameter AppHost with a value of SP required to get this setting.",
				AppSettingGroup = AppSettingGroup.AppHost
			});

			// SharePoint Form Width
			AppSettings.Add(new IntermediateAppSetting
			{
				AppSettingType = AppSettingType.AppSettingGeneric,
				Guid = new Guid("f3c376d1-122f-4f4a-b4d5-f555dac3531b"),
				SortBy = AppSettings.Count + 1,
				Title = "App Host SharePoint Max Width",
				Value = "1100",
				Detail = "The maximum width allowed for forms hosted as SharePoint hosted apps.  Form Parameter AppHost with a value of SP required to get this setting.",
				AppSettingGroup = AppSettingGroup.AppHost
			});

			// Workdesk App Width
			AppSettings.Add(new IntermediateAppSetting
			{
				AppSettingType = AppSettingType.AppSettingGeneric,
				Guid = new Guid("3e49cb1e-6783-4593-973b-5d48197947e5"),
				SortBy = AppSettings.Count + 1,
				Title = "App Host Workdesk Min Width",
				Value = "550",
				Detail = "The minimum width allowed for forms hosted as Workdesk hosted apps. Form Parameter AppHost with a value of WD required to get this setting.",
				AppSettingGroup = AppSettingGroup.AppHost
			});

			//Workdesk Form Width
			AppSettings.Add(new IntermediateAppSetting
			{
				AppSettingType = AppSettingType.AppSettingGeneric,
				Guid = new Guid("b7ffba13-a077-4e2d-ba4b-f24681460733"),
				SortBy = AppSettings.Count + 1,
				Title = "App Host Workdesk Max Width",
				Value = "1100",
				Detail = "The maximum width allowed for forms hosted as Workdesk hosted apps. Form Parameter AppHost with a value of WD required to get this setting.",
				AppSettingGroup = AppSettingGroup.AppHost
			});

			// The two colour settings copy AppStyle's current values; changing AppStyle afterwards
			// does not update them.
			AppSettings.Add(new IntermediateAppSetting
			{
				AppSettingType = AppSettingType.AppSettingGeneric,
				Guid = new Guid("2757ee94-adf7-42f3-a627-4f52fc3142e8"),
				SortBy = AppSettings.Count + 1,
				Title = "Form Color",
				Value = AppStyle.FormColor,
				Detail = "Form Color associated with this form.",
				AppSettingGroup = AppSettingGroup.AppHost
			});

			AppSettings.Add(new IntermediateAppSetting
			{
				AppSettingType = AppSettingType.AppSettingGeneric,
				Guid = new Guid("b6e97ea0-e47e-4c79-be0a-05d027e76707"),
				SortBy = AppSettings.Count + 1,
				Title = "Page Color",
				Value = AppStyle.PageColor,
				Detail = "Page Color associated with this form.",
				AppSettingGroup = AppSettingGroup.AppHost
			});
		}

		/// <summary>
		/// Searches only the framework component, checking its views, then forms, then
		/// SmartObjects, and returns the first whose FrameworkType matches. Unlike most lookups
		/// here it throws instead of returning null, with the missing type in the message.
		/// </summary>
		public IntermediateObject GetFrameworkObject(FrameworkType frameworkType)
		{
			IntermediateAppComponent frameworkComponent = GetAppComponent(AppComponentType.AppFramework);

			IntermediateObject frameworkObject = frameworkComponent.IntermediateViews.Cast<IntermediateObject>()
				.Concat(frameworkComponent.IntermediateForms)
				.Concat(frameworkComponent.IntermediateSmartObjects)
				.FirstOrDefault(s => s.FrameworkType == frameworkType);

			if (frameworkObject == null)
			{
				throw new Exception(string.Format(Resources.errorNullFrameworkObject, frameworkType));
			}
			return frameworkObject;
		}

		/// <summary>
		/// Adds default columns to every default-value row of each lookup SmartObject. IsDeleted is
		/// added as "No" only when the row lacks it, but SortBy is appended unconditionally, so
		/// each call adds one more SortBy value per row.
		/// </summary>
		public void PopulateLookupDefaultValues()
		{
			foreach (IntermediateSmartObject iSo in GetAppComponent(AppComponentType.AppLookup).IntermediateSmartObjects)
			{
				foreach (List<XmlValue> default_row in iSo.DefaultValues)
				{
					if(!default_row.Any(v => v.name == "IsDeleted"))
						default_row.Add(new XmlValue { name = "IsDeleted", text = "No" });
					// SortBy is the row's 1-based position: the third row has IndexOf 2 and gets
					// "3".
					default_row.Add(new XmlValue { name = "SortBy", text = (iSo.DefaultValues.IndexOf(default_row) + 1).ToString() });
				}
			}
		}

		/// <summary>
		/// Returns the first component of the given type, or null if AppComponents no longer
		/// contains one.
		/// </summary>
		public IntermediateAppComponent GetAppComponent(AppComponentType appComponentType)
		{
			return AppComponents.FirstOrDefault(iac => iac.AppComponentType == appComponentType);
		}

		/// <summary>
		/// Matches both form type and object name, returning the first match in component order or
		/// null.
		/// </summary>
		public IntermediateForm GetForm(FormType type, string objectName)
		{
			foreach (IntermediateAppComponent iac in AppComponents)
			{
				foreach (IntermediateForm iForm in iac.IntermediateForms)
				{
					if (type == iForm.FormType && objectName == iForm.ObjectName)
						return iForm;
				}
			}
			return null;
		}

		public IntermediateForm GetForm(Guid guid)
		{
			foreach (IntermediateAppComponent iac in AppComponents)
			{
				foreach (IntermediateForm iForm in iac.IntermediateForms)
				{
					if (iForm.Guid == guid)
						return iForm;
				}
			}
			return null;
		}

		/// <summary>
		/// Compares types with ==, so only an exact class match counts, not a derived class.
		/// </summary>
		public IntermediateForm GetForm(Type classType)
		{
			foreach (IntermediateAppComponent iac in AppComponents)
			{
				foreach (IntermediateForm iForm in iac.IntermediateForms)
				{
					if (classType == iForm.ClassType)
						return iForm;
				}
			}
			return null;
		}

		/// <summary>
		/// Collects every form of the type across all components, in component order; the result is
		/// empty, never null, when none match.
		/// </summary>
		public List<IntermediateForm> GetFormsByType(FormType formType)
		{
			List<IntermediateForm> foundForms = new List<IntermediateForm>();

			foreach (IntermediateAppComponent iac in AppComponents)
			{
				foreach (IntermediateForm iForm in iac.IntermediateForms)
				{
					if (iForm.FormType == formType)
						foundForms.Add(iForm);
				}
			}
			return foundForms;
		}

		/// <summary>
		/// Returns the component's first SmartObject, or null if it has none; a missing component
		/// makes the call throw.
		/// </summary>
		public IntermediateSmartObject GetSmartObjectByType(AppComponentType appComponentType)
		{
			return GetAppComponent(appComponentType).IntermediateSmartObjects.FirstOrDefault();
		}

		/// <summary>
		/// Collects every view of the given ViewType across all components; empty when none match.
		/// </summary>
		public List<IntermediateView> GetViewsByType(ViewType viewType)
		{
			List<IntermediateView> foundViews = new List<IntermediateView>();

			foreach (IntermediateAppComponent iac in AppComponents)
			{
				foreach (IntermediateView iView in iac.IntermediateViews)
				{
					if (iView.ViewType == viewType)
						foundViews.Add(iView);
				}
			}
			return foundViews;
		}

		public IntermediateView GetView(Type classType)
		{
			foreach (IntermediateAppComponent iac in AppComponents)
			{
				foreach (IntermediateView iView in iac.IntermediateViews)
				{
					if (classType == iView.ClassType)
						return iView;
				}
			}
			return null;
		}

		/// <summary>
		/// Same as the ViewType overload but filters on the sub type.
		/// </summary>
		public List<IntermediateView> GetViewsByType(ViewSubType viewSubType)
		{
			List<IntermediateView> foundViews = new List<IntermediateView>();

			foreach (IntermediateAppComponent iac in AppComponents)
			{
				foreach (IntermediateView iView in iac.IntermediateViews)
				{
					if (iView.ViewSubType == viewSubType)
						foundViews.Add(iView);
				}
			}
			return foundViews;
		}

		/// <summary>
		/// Requires both the type and the sub type to match.
		/// </summary>
		public List<IntermediateView> GetViewsByType(ViewType viewType, ViewSubType viewSubType)
		{
			List<IntermediateView> foundViews = new List<IntermediateView>();

			foreach (IntermediateAppComponent iac in AppComponents)
			{
				foreach (IntermediateView iView in iac.IntermediateViews)
				{
					if (iView.ViewType == viewType && iView.ViewSubType == viewSubType)
						foundViews.Add(iView);
				}
			}
			return foundViews;
		}

		/// <summary>
		/// The break leaves only the inner loop, so the search continues into later components and
		/// a later match overwrites an earlier one. The result is the first matching form in the
		/// last component that has one, not the first overall as GetFormsByType(...)[0] would give.
		/// </summary>
		public IntermediateForm GetAppFormByType(FormType formType)
		{
			IntermediateForm foundForm = null;

			foreach (IntermediateAppComponent iac in AppComponents)
			{
				foreach (IntermediateForm iForm in iac.IntermediateForms)
				{
					if (iForm.FormType == formType)
					{
						foundForm = iForm;
						break;
					}
				}
			}
			return foundForm;
		}

		/// <summary>
		/// Reads IDColumn from the first SmartObject of the primary component; it throws if that
		/// component is missing or holds no SmartObjects.
		/// </summary>
		public string GetPrimaryIdName()
		{
			return AppComponents.FirstOrDefault(appCom => appCom.AppComponentType == AppComponentType.AppPrimary)
				.IntermediateSmartObjects.FirstOrDefault().IDColumn;
		}

		/// <summary>
		/// Compares object names with ordinal string equality, so casing must match exactly.
		/// </summary>
		public IntermediateSmartObject GetSmartObjectByObjectName(string name)
		{
			foreach (IntermediateAppComponent iac in AppComponents)
			{
				foreach (IntermediateSmartObject iSo in iac.IntermediateSmartObjects)
				{
					if (name == iSo.ObjectName)
						return iSo;
				}
			}
			return null;
		}

		public IntermediateView GetView(ViewType type, string objectName)
		{
			foreach (IntermediateAppComponent iac in AppComponents)
			{
				foreach (IntermediateView iView in iac.IntermediateViews)
				{
					if (type == iView.ViewType && objectName == iView.ObjectName)
						return iView;
				}
			}
			return null;
		}

		public IntermediateView GetView(ViewSubType subType, string objectName)
		{
			foreach (IntermediateAppComponent iac in AppComponents)
			{
				foreach (IntermediateView iView in iac.IntermediateViews)
				{
					if (subType == iView.ViewSubType && objectName == iView.ObjectName)
						return iView;
				}
			}
			return null;
		}

		public IntermediateView GetView(ViewType type, ViewSubType subType)
		{
			foreach (IntermediateAppComponent iac in AppComponents)
			{
				foreach (IntermediateView iView in iac.IntermediateViews)
				{
					if (type == iView.ViewType && subType == iView.ViewSubType)
						return iView;
				}
			}
			return null;
		}

		public IntermediateView GetView(ViewType type, ViewSubType subType, string objectName)
		{
			foreach (IntermediateAppComponent iac in AppComponents)
			{
				foreach (IntermediateView iView in iac.IntermediateViews)
				{
					if (type == iView.ViewType && subType == iView.ViewSubType && objectName == iView.ObjectName)
						return iView;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the view with this Guid, or null when no component holds it.
		/// </summary>
		public IntermediateView GetView(Guid viewId)
		{
			foreach (IntermediateAppComponent iac in AppComponents)
			{
				foreach (IntermediateView iView in iac.IntermediateViews)
				{
					if (iView.Guid == viewId)
						return iView;
				}
			}
			return null;
		}

		/// <summary>
		/// Appends the enum's name to the app category with a backslash, e.g. Category "Apps\Leave"
		/// and a member named X give "Apps\Leave\X".
		/// </summary>
		public string FormatCategory(CategoryType type)
		{
			return Category + "\\" + type;
		}

		/// <summary>
		/// Appends each type in array order as a further backslash-separated level; an empty array
		/// returns Category unchanged.
		/// </summary>
		public string FormatCategory(CategoryType[] structure)
		{
			String category = Category;
			foreach(CategoryType type in structure)
			{
				category += "\\" + type;
			}
			return category;
		}
	}

}
