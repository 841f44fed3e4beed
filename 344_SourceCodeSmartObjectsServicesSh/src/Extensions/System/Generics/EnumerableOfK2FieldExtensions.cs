/*
 * Finds fields by their SharePoint internal name and patches the FileLeafRef, LinkToItem and
 * LinkFilename fields for package and deployment. Each Adjust method looks up its field through
 * the IList overload, changes properties on it in place, and does nothing when the field is
 * absent.
 */
using System;
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;

namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Generics
{
    public static class EnumerableOfK2FieldExtensions
    {
        /// <summary>
        /// Gets the CALRELIO field by internal name.
        /// </summary>
        /// <param name="k2Fields">The k2 fields.</param>
        /// <param name="internalName">Name of the internal.</param>
        /// <returns>The CALRELIO Field containing the internal name</returns>
        public static IK2Field GetK2FieldByInternalName(this IList<IK2Field> k2Fields, string internalName)
        {
            foreach (IK2Field field in k2Fields)
            {
                // The match ignores case and returns the first hit in list order, or null when
                // none matches. Each field's internal name must be non-null.
                if (field.GetProperty<string>(SharePointField.InternalName).Equals(internalName, StringComparison.OrdinalIgnoreCase))
                {
                    return field;
                }
            }

            return null;
        }

        public static IK2Field GetK2FieldByInternalName(this HashSet<IK2Field> k2Fields, string internalName)
        {
            // HashSet order is unspecified, so if two fields differ only by case, which one is
            // returned is not fixed.
            foreach (IK2Field field in k2Fields)
            {
                if (field.GetProperty<string>(SharePointField.InternalName).Equals(internalName, StringComparison.OrdinalIgnoreCase))
                {
                    return field;
                }
            }

            return null;
        }

        public static void AdjustFileLeafNameFieldForPackageAndDeployment(this IList<IK2Field> k2Fields, bool isDoclib)
        {
            // This resolves to the IList overload, so the first match in list order wins.
            var field = GetK2FieldByInternalName(k2Fields, "FileLeafRef");
            if (field != null)
            {
                // With isDoclib true, Title becomes "Document", while TypeAsString is "File" in
                // both cases.
                var typeName = isDoclib ? "Document" : "File";

                field.SetProperty("Title", typeName); //the title should be File or Document depending on library type
                field.SetProperty(SharePointField.TypeAsString, "File");
            }
        }

        public static void AdjustLinkToItemFieldForPackageAndDeployment(this IList<IK2Field> k2Fields)
        {
            var field = GetK2FieldByInternalName(k2Fields, "LinkToItem");
            if (field != null)
            {
                field.SetProperty(SharePointField.EntityPropertyName, string.Empty); //as it is coming back from the server EntityPropertyName is empty
            }
        }

        public static void AdjustLinkFileNameFieldForPackageAndDeployment(this IList<IK2Field> k2Fields)
        {
            var field = GetK2FieldByInternalName(k2Fields, "LinkFilename");
            if (field != null)
            {
                // Points LinkFilename at the FileLeafRef internal name.
                field.SetProperty(SharePointField.EntityPropertyName, "FileLeafRef");
            }
        }
    }
}
