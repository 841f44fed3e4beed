/*
 * Conversion and lookup helpers for item-reference code. ToCLRType maps a SharePoint field-type
 * name to a CLR type, and ToSmartObjectType maps a CLR type to a SmartObject type name.
 * EnsureImage returns a cached object browser image from a dictionary the caller owns. The
 * constants supply identifier strings and XPath format strings. The methods share no state and
 * need no call order; each works only on its arguments.
 */
#region Namespaces

using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms.Integration;
using SourceCode.Design;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Management;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.CoreServices;
using SourceCode.Workflow.ItemReferences.Base;
using SourceCode.Workflow.ItemReferences.Base.Schemas;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.Plugins.Properties;
using SourceCode.Workflow.Activation;
using SourceCode.Framework.Deployment;
using System.Linq;
using SourceCode.Workflow.Management;
using SourceCode.HostClientAPI;
using SourceCode.SharePoint.WebServices.Client;
using SourceCode.SharePoint.WebServices.Client.Metadata.Constants;
using SourceCode.Workflow.SharePoint.Common;
using SourceCode.ResolverFramework;
using SourceCode.Workflow.VisualDesigners;

#endregion

namespace SourceCode.Workflow.Plugins.ItemReferences
{
	internal static class Helpers
	{
		#region Constants

		#region public const string CRMMetadataItemReferenceSmartObjectGUID = "FAA1BF09-BAEB-422C-AF64-4EFE9F3C744F";

		public const string CRMMetadataItemReferenceSmartObjectGUID = "FAA1BF09-BAEB-422C-AF64-4EFE9F3C744F";

		#endregion

		#region public const string SharePointMetadataItemReferenceSmartObjectGUID = "0AE77BAE-0CBD-456C-BF18-55BD194010A7";

		public const string SharePointMetadataItemReferenceSmartObjectGUID = "0AE77BAE-0CBD-456C-BF18-55BD194010A7";

		#endregion

        #region public const string SharePointMetadataDocumentSetReferenceSmartObjectGUID = "69AF9ADC-CC12-436B-B276-934084DD3A47";

        public const string SharePointMetadataDocumentSetReferenceSmartObjectGUID = "69AF9ADC-CC12-436B-B276-934084DD3A47";

        #endregion

        #region public const string ItemRefXPathFormat = "itemReferences/itemReference[@type='{0}'][@id='{1}']/items";

        /// <summary>
        /// Formatted with {0} as the reference type and {1} as the id, it selects the items element
        /// of the matching itemReference, relative to the current node. It uses unprefixed XPath
        /// names, so it only matches elements that have no namespace.
        /// </summary>
        public const string ItemRefXPathFormat = "itemReferences/itemReference[@type='{0}'][@id='{1}']/items";

        #endregion

		#region public const string ItemRefExtendedXPathFormat = "/*[local-name()='itemReferences']/*[local-name()='itemReference'][(@type='{0}')][(@id='{1}')]/*[local-name()='items']";

		/// <summary>
		/// Same selection as ItemRefXPathFormat, but anchored at the document root and tested with
		/// local-name(), so the elements match whatever namespace they carry.
		/// </summary>
		public const string ItemRefExtendedXPathFormat = "/*[local-name()='itemReferences']/*[local-name()='itemReference'][(@type='{0}')][(@id='{1}')]/*[local-name()='items']";

		#endregion
		#endregion

        #region public static Type ToCLRType(string sharePointFieldTypeString)

        /// <summary>
        /// Maps by exact, case-sensitive name; for example "Note" and "URL" both give string, and
        /// "Counter" gives int, the same as "Integer".
        /// </summary>
        public static Type ToCLRType(string sharePointFieldTypeString)
        {
            switch (sharePointFieldTypeString)
            {
                // Returns null instead of throwing, so callers must handle a null type for this
                // name.
                case "Invalid":
                    return null;

                case "Integer":
                    return typeof(int);

                case "Text":
                    return typeof(System.String);

                case "Note":
                    return typeof(System.String);

                case "DateTime":
                    return typeof(DateTime);

                case "Counter":
                    return typeof(System.Int32);

                case "Boolean":
                    return typeof(System.Boolean);

                // Number becomes Single; passed on to ToSmartObjectType, this falls to the default
                // and yields "Text", because system.single has no case there.
                case "Number":
                    return typeof(System.Single);

                case "URL":
                    return typeof(System.String);

                // These listed names share the default path: each throws, as does any unlisted or
                // null name, with the field type in the message.
                case "Choice":
                case "Lookup":
                case "Currency":
                case "Computed":
                case "Threading":
                case "Guid":
                case "MultiChoice":
                case "GridChoice":
                case "Calculated":
                case "File":
                case "Attachments":
                case "User":
                case "Recurrence":
                case "CrossProjectLink":
                case "ModStat":
                case "Error":
                case "ContentTypeId":
                case "PageSeparator":
                case "ThreadIndex":
                case "WorkflowStatus":
                case "AllDayEvent":
                case "WorkflowEventType":
                case "MaxItems":
                default:
                    throw new NotImplementedException(
                        string.Format("SharePoint Field Type Conversion for '{0}' not implemented", sharePointFieldTypeString));
            }
        }

        #endregion

        #region public static string ToSmartObjectType(Type tp)

        /// <summary>
        /// Matches on the lowercased full type name from Type.ToString, so System.Int32 becomes
        /// "system.int32" and yields "Number"; a null tp throws NullReferenceException.
        /// </summary>
        public static string ToSmartObjectType(Type tp)
        {
            switch (tp.ToString().ToLower())
            {
                case "system.string":
                    return "Text";
                case "system.int64":
                case "system.int32":
                    return "Number";
                case "system.guid":
                    return "Guid";
                case "system.decimal":
                case "system.double":
                    return "Decimal";
                case "system.datetime":
                    return "DateTime";
                case "system.boolean":
                    return "YesNo";
                // Any unlisted type, such as Single, byte[] or Nullable<int> (named
                // System.Nullable`1[System.Int32]), is treated as Text.
                default:
                    return "Text";
            }
        }

        #endregion

        #region internal static string ResolveItemReferenceSetting(Settings setting, EnvironmentInstance environmentInstance)

        /// <summary>
        /// Resolves the item reference setting.
        /// </summary>
        /// <param name="setting">The setting.</param>
        /// <param name="environmentInstance">The environment instance.</param>
        /// <returns>The setting as text.</returns>
        internal static string ResolveItemReferenceSetting(Settings setting, EnvironmentInstance environmentInstance)
        {
            // Returns the text produced by the setting's ToString.
            return setting.ToString();
        }

        #endregion

		/// <summary>
		/// Get-or-add cache: the first call for a key builds an image from icon and
		/// objectBrowserType and stores it in images. Later calls return the stored image and
		/// disregard the icon and type passed.
		/// </summary>
		public static ObjectBrowserImage  EnsureImage(Dictionary<string,ObjectBrowserImage> images,string imageKey,Icon icon, Type objectBrowserType)
		{
			ObjectBrowserImage image = null;
			// A null imageKey makes ContainsKey throw ArgumentNullException.
			if (! images.ContainsKey(imageKey))
			{
				image = new ObjectBrowserImage(icon,objectBrowserType);
				images.Add(imageKey,image);
			}
			else
			{
				image = images[imageKey];
			}

			return image;
		}
	}
}
