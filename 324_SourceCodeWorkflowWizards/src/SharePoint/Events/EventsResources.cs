using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;

namespace SourceCode.Workflow.Wizards.SharePoint.Events
{
	[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
	[DebuggerNonUserCode]
	internal class EventsResources
	{
		internal EventsResources()
		{
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		internal static ResourceManager ResourceManager
		{
			get
			{
				if (EventsResources.resourceMan == null)
				{
					ResourceManager resourceManager = new ResourceManager("SourceCode.Workflow.Wizards.SharePoint.Events.EventsResources", typeof(EventsResources).Assembly);
					EventsResources.resourceMan = resourceManager;
				}
				return EventsResources.resourceMan;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		internal static CultureInfo Culture
		{
			get
			{
				return EventsResources.resourceCulture;
			}
			set
			{
				EventsResources.resourceCulture = value;
			}
		}

		internal static string btnContentType
		{
			get
			{
				return EventsResources.ResourceManager.GetString("btnContentType", EventsResources.resourceCulture);
			}
		}

		internal static string btnList
		{
			get
			{
				return EventsResources.ResourceManager.GetString("btnList", EventsResources.resourceCulture);
			}
		}

		internal static string btnTestSiteURL
		{
			get
			{
				return EventsResources.ResourceManager.GetString("btnTestSiteURL", EventsResources.resourceCulture);
			}
		}

		internal static string chkRunAdvancedMode
		{
			get
			{
				return EventsResources.ResourceManager.GetString("chkRunAdvancedMode", EventsResources.resourceCulture);
			}
		}

		internal static string confirmationTitle
		{
			get
			{
				return EventsResources.ResourceManager.GetString("confirmationTitle", EventsResources.resourceCulture);
			}
		}

		internal static string errorInvalidFolioFieldPart
		{
			get
			{
				return EventsResources.ResourceManager.GetString("errorInvalidFolioFieldPart", EventsResources.resourceCulture);
			}
		}

		internal static string errorLoadAction
		{
			get
			{
				return EventsResources.ResourceManager.GetString("errorLoadAction", EventsResources.resourceCulture);
			}
		}

		internal static string errorNoEventsSelected
		{
			get
			{
				return EventsResources.ResourceManager.GetString("errorNoEventsSelected", EventsResources.resourceCulture);
			}
		}

		internal static string errorPagesInWizardInValid
		{
			get
			{
				return EventsResources.ResourceManager.GetString("errorPagesInWizardInValid", EventsResources.resourceCulture);
			}
		}

		internal static string errorPropertyWizardNotFound
		{
			get
			{
				return EventsResources.ResourceManager.GetString("errorPropertyWizardNotFound", EventsResources.resourceCulture);
			}
		}

		internal static string errorSaveAction
		{
			get
			{
				return EventsResources.ResourceManager.GetString("errorSaveAction", EventsResources.resourceCulture);
			}
		}

		internal static string errorSeriousErrorLoadingData
		{
			get
			{
				return EventsResources.ResourceManager.GetString("errorSeriousErrorLoadingData", EventsResources.resourceCulture);
			}
		}

		internal static string errorUnknownErrorLoadingData
		{
			get
			{
				return EventsResources.ResourceManager.GetString("errorUnknownErrorLoadingData", EventsResources.resourceCulture);
			}
		}

		internal static string errorWindowTitle
		{
			get
			{
				return EventsResources.ResourceManager.GetString("errorWindowTitle", EventsResources.resourceCulture);
			}
		}

		internal static string labelAdd
		{
			get
			{
				return EventsResources.ResourceManager.GetString("labelAdd", EventsResources.resourceCulture);
			}
		}

		internal static string labelConfirmDeleteItem
		{
			get
			{
				return EventsResources.ResourceManager.GetString("labelConfirmDeleteItem", EventsResources.resourceCulture);
			}
		}

		internal static string labelContentType
		{
			get
			{
				return EventsResources.ResourceManager.GetString("labelContentType", EventsResources.resourceCulture);
			}
		}

		internal static string labelContextEvent
		{
			get
			{
				return EventsResources.ResourceManager.GetString("labelContextEvent", EventsResources.resourceCulture);
			}
		}

		internal static string labelDeselectAll
		{
			get
			{
				return EventsResources.ResourceManager.GetString("labelDeselectAll", EventsResources.resourceCulture);
			}
		}

		internal static string labelEdit
		{
			get
			{
				return EventsResources.ResourceManager.GetString("labelEdit", EventsResources.resourceCulture);
			}
		}

		internal static string labelEvents
		{
			get
			{
				return EventsResources.ResourceManager.GetString("labelEvents", EventsResources.resourceCulture);
			}
		}

		internal static string labelEventsForContentTypes
		{
			get
			{
				return EventsResources.ResourceManager.GetString("labelEventsForContentTypes", EventsResources.resourceCulture);
			}
		}

		internal static string labelEventsForListItems
		{
			get
			{
				return EventsResources.ResourceManager.GetString("labelEventsForListItems", EventsResources.resourceCulture);
			}
		}

		internal static string labelEventsForLists
		{
			get
			{
				return EventsResources.ResourceManager.GetString("labelEventsForLists", EventsResources.resourceCulture);
			}
		}

		internal static string labelEventsForWeb
		{
			get
			{
				return EventsResources.ResourceManager.GetString("labelEventsForWeb", EventsResources.resourceCulture);
			}
		}

		internal static string labelFieldAdded
		{
			get
			{
				return EventsResources.ResourceManager.GetString("labelFieldAdded", EventsResources.resourceCulture);
			}
		}

		internal static string labelFieldDeleted
		{
			get
			{
				return EventsResources.ResourceManager.GetString("labelFieldDeleted", EventsResources.resourceCulture);
			}
		}

		internal static string labelFieldUpdated
		{
			get
			{
				return EventsResources.ResourceManager.GetString("labelFieldUpdated", EventsResources.resourceCulture);
			}
		}

		internal static string labelItemAdded
		{
			get
			{
				return EventsResources.ResourceManager.GetString("labelItemAdded", EventsResources.resourceCulture);
			}
		}

		internal static string labelItemAttachmentAdded
		{
			get
			{
				return EventsResources.ResourceManager.GetString("labelItemAttachmentAdded", EventsResources.resourceCulture);
			}
		}

		internal static string labelItemAttachmentDeleted
		{
			get
			{
				return EventsResources.ResourceManager.GetString("labelItemAttachmentDeleted", EventsResources.resourceCulture);
			}
		}

		internal static string labelItemCheckedIn
		{
			get
			{
				return EventsResources.ResourceManager.GetString("labelItemCheckedIn", EventsResources.resourceCulture);
			}
		}

		internal static string labelItemCheckedOut
		{
			get
			{
				return EventsResources.ResourceManager.GetString("labelItemCheckedOut", EventsResources.resourceCulture);
			}
		}

		internal static string labelItemDeleted
		{
			get
			{
				return EventsResources.ResourceManager.GetString("labelItemDeleted", EventsResources.resourceCulture);
			}
		}

		internal static string labelItemFileConverted
		{
			get
			{
				return EventsResources.ResourceManager.GetString("labelItemFileConverted", EventsResources.resourceCulture);
			}
		}

		internal static string labelItemFileMoved
		{
			get
			{
				return EventsResources.ResourceManager.GetString("labelItemFileMoved", EventsResources.resourceCulture);
			}
		}

		internal static string labelItemUncheckedOut
		{
			get
			{
				return EventsResources.ResourceManager.GetString("labelItemUncheckedOut", EventsResources.resourceCulture);
			}
		}

		internal static string labelItemUpdated
		{
			get
			{
				return EventsResources.ResourceManager.GetString("labelItemUpdated", EventsResources.resourceCulture);
			}
		}

		internal static string labelList
		{
			get
			{
				return EventsResources.ResourceManager.GetString("labelList", EventsResources.resourceCulture);
			}
		}

		internal static string labelListItem
		{
			get
			{
				return EventsResources.ResourceManager.GetString("labelListItem", EventsResources.resourceCulture);
			}
		}

		internal static string labelMiniWizardTitle
		{
			get
			{
				return EventsResources.ResourceManager.GetString("labelMiniWizardTitle", EventsResources.resourceCulture);
			}
		}

		internal static string labelProcessPropertyWizardDisplayName
		{
			get
			{
				return EventsResources.ResourceManager.GetString("labelProcessPropertyWizardDisplayName", EventsResources.resourceCulture);
			}
		}

		internal static string labelProcessWizardDescription
		{
			get
			{
				return EventsResources.ResourceManager.GetString("labelProcessWizardDescription", EventsResources.resourceCulture);
			}
		}

		internal static string labelProcessWizardDisplayName
		{
			get
			{
				return EventsResources.ResourceManager.GetString("labelProcessWizardDisplayName", EventsResources.resourceCulture);
			}
		}

		internal static string labelRemove
		{
			get
			{
				return EventsResources.ResourceManager.GetString("labelRemove", EventsResources.resourceCulture);
			}
		}

		internal static string labelRemoveAll
		{
			get
			{
				return EventsResources.ResourceManager.GetString("labelRemoveAll", EventsResources.resourceCulture);
			}
		}

		internal static string labelSelectAll
		{
			get
			{
				return EventsResources.ResourceManager.GetString("labelSelectAll", EventsResources.resourceCulture);
			}
		}

		internal static string labelSource
		{
			get
			{
				return EventsResources.ResourceManager.GetString("labelSource", EventsResources.resourceCulture);
			}
		}

		internal static string labelSourceType
		{
			get
			{
				return EventsResources.ResourceManager.GetString("labelSourceType", EventsResources.resourceCulture);
			}
		}

		internal static string labelWebDeleted
		{
			get
			{
				return EventsResources.ResourceManager.GetString("labelWebDeleted", EventsResources.resourceCulture);
			}
		}

		internal static string labelWebMoved
		{
			get
			{
				return EventsResources.ResourceManager.GetString("labelWebMoved", EventsResources.resourceCulture);
			}
		}

		internal static string labelWebs
		{
			get
			{
				return EventsResources.ResourceManager.GetString("labelWebs", EventsResources.resourceCulture);
			}
		}

		internal static string lblSiteUrlEmpty
		{
			get
			{
				return EventsResources.ResourceManager.GetString("lblSiteUrlEmpty", EventsResources.resourceCulture);
			}
		}

		internal static string lblSiteUrlException
		{
			get
			{
				return EventsResources.ResourceManager.GetString("lblSiteUrlException", EventsResources.resourceCulture);
			}
		}

		internal static string pageActionSelection_InfoBarContent
		{
			get
			{
				return EventsResources.ResourceManager.GetString("pageActionSelection_InfoBarContent", EventsResources.resourceCulture);
			}
		}

		internal static string pageActionSelection_TitleBarContent
		{
			get
			{
				return EventsResources.ResourceManager.GetString("pageActionSelection_TitleBarContent", EventsResources.resourceCulture);
			}
		}

		internal static string pageConnectionSettings_InfoBarContent
		{
			get
			{
				return EventsResources.ResourceManager.GetString("pageConnectionSettings_InfoBarContent", EventsResources.resourceCulture);
			}
		}

		internal static string pageConnectionSettings_TitleBarContent
		{
			get
			{
				return EventsResources.ResourceManager.GetString("pageConnectionSettings_TitleBarContent", EventsResources.resourceCulture);
			}
		}

		internal static string pageEventsSelection_InfoBarContent
		{
			get
			{
				return EventsResources.ResourceManager.GetString("pageEventsSelection_InfoBarContent", EventsResources.resourceCulture);
			}
		}

		internal static string pageEventsSelection_TitleBarContent
		{
			get
			{
				return EventsResources.ResourceManager.GetString("pageEventsSelection_TitleBarContent", EventsResources.resourceCulture);
			}
		}

		internal static string pageEventsSelectionSettings_InfoBarContent
		{
			get
			{
				return EventsResources.ResourceManager.GetString("pageEventsSelectionSettings_InfoBarContent", EventsResources.resourceCulture);
			}
		}

		internal static string pageEventsSelectionSettings_TitleBarContent
		{
			get
			{
				return EventsResources.ResourceManager.GetString("pageEventsSelectionSettings_TitleBarContent", EventsResources.resourceCulture);
			}
		}

		internal static string pageFinished_InfoBarContent
		{
			get
			{
				return EventsResources.ResourceManager.GetString("pageFinished_InfoBarContent", EventsResources.resourceCulture);
			}
		}

		internal static string pageFinished_TitleBarContent
		{
			get
			{
				return EventsResources.ResourceManager.GetString("pageFinished_TitleBarContent", EventsResources.resourceCulture);
			}
		}

		internal static string pageMetaDataSettings_InfoBarContent
		{
			get
			{
				return EventsResources.ResourceManager.GetString("pageMetaDataSettings_InfoBarContent", EventsResources.resourceCulture);
			}
		}

		internal static string pageMetaDataSettings_TitleBarContent
		{
			get
			{
				return EventsResources.ResourceManager.GetString("pageMetaDataSettings_TitleBarContent", EventsResources.resourceCulture);
			}
		}

		internal static string pageWelcome_InfoBarContent
		{
			get
			{
				return EventsResources.ResourceManager.GetString("pageWelcome_InfoBarContent", EventsResources.resourceCulture);
			}
		}

		internal static string pageWelcome_TitleBarContent
		{
			get
			{
				return EventsResources.ResourceManager.GetString("pageWelcome_TitleBarContent", EventsResources.resourceCulture);
			}
		}

		internal static string txbContentType
		{
			get
			{
				return EventsResources.ResourceManager.GetString("txbContentType", EventsResources.resourceCulture);
			}
		}

		internal static string txbFolio
		{
			get
			{
				return EventsResources.ResourceManager.GetString("txbFolio", EventsResources.resourceCulture);
			}
		}

		internal static string txbList
		{
			get
			{
				return EventsResources.ResourceManager.GetString("txbList", EventsResources.resourceCulture);
			}
		}

		internal static string txbSPSiteURL
		{
			get
			{
				return EventsResources.ResourceManager.GetString("txbSPSiteURL", EventsResources.resourceCulture);
			}
		}

		internal static string txbSummaryPageDescription
		{
			get
			{
				return EventsResources.ResourceManager.GetString("txbSummaryPageDescription", EventsResources.resourceCulture);
			}
		}

		internal static string txbWelcomDescriptionMessage
		{
			get
			{
				return EventsResources.ResourceManager.GetString("txbWelcomDescriptionMessage", EventsResources.resourceCulture);
			}
		}

		private static ResourceManager resourceMan;

		private static CultureInfo resourceCulture;
	}
}
