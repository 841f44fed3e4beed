using System;
using System.Collections.Generic;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Comparers
{
    /// <summary>
    /// The key parts of a method/ property signature to use to compare.
    /// </summary>
    public class Signature
    {
        /// <summary>
		/// Initializes a new instance of the Signature class.
		/// </summary>
		/// <param name="name">The name of the method/ property.</param>
		/// <param name="displayName">The display name of the method/ property.</param>
		/// <param name="signatureType">The type of the method/ property.</param>
		public Signature(string name, string displayName, SignatureType signatureType)
        {
            this.Name = name;
            this.DisplayName = displayName;
            this.SignatureType = signatureType;
        }

		/// <summary>
		/// Initializes a new instance of the Signature class.
		/// </summary>
		/// <param name="name">The name of the method/ property.</param>
		/// <param name="displayName">The display name of the method/ property.</param>
		/// <param name="returnType">The return type of the method/ property.</param>
		/// <param name="signatureType">The type of the method/ property.</param>
		public Signature(string name, string displayName, string returnType, SignatureType signatureType)
        {
            this.Name = name;
            this.ReturnType = returnType;
            this.DisplayName = displayName;
            this.SignatureType = signatureType;
        }

        /// <summary>
        /// Gets or sets the name of the method/ property.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the display name of the method/ property.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the return type of the method/ property.
        /// </summary>
        public string ReturnType { get; set; }

        /// <summary>
        /// Gets or sets the method/ property type.
        /// </summary>
        public SignatureType SignatureType { get; set; }

        /// <summary>
        /// Determines whether the specified object is equal to the current signature.
        /// </summary>
        /// <param name="obj">The object to compare with the current signature.</param>
        /// <returns><c>true</c> if the specified object is a method/ property signature and is equal to the current signature; otherwise <c>false</c>.</returns>
        public override bool Equals(object obj)
        {
            // Any non-Signature, including null, is unequal. All four parts must match, and the
            // three strings compare ignoring case.
            if (obj is Signature)
            {
                Signature sig2 = obj as Signature;
                // Always compare
                bool name = string.Equals(Name, sig2.Name, StringComparison.OrdinalIgnoreCase);
                // With the three-argument constructor ReturnType stays null, and two nulls compare
                // equal here.
                bool returnType = string.Equals(ReturnType, sig2.ReturnType, StringComparison.OrdinalIgnoreCase);

                bool displayName = string.Equals(DisplayName, sig2.DisplayName, StringComparison.OrdinalIgnoreCase);
                bool type = this.SignatureType == sig2.SignatureType;

                return name && returnType && displayName && type;
            }

            return false;
        }

        /// <summary>
        /// Returns the hash code for the current signature.
        /// </summary>
        /// <returns>The hash code for the current signature.</returns>
        public override int GetHashCode()
        {
            // The hash uses the same four parts as Equals. Equals ignores case, so the hash only
            // agrees with it when the strings share casing.
            return AdvancedMath.CalculateHashCode(Name, DisplayName, ReturnType, SignatureType);
        }
    }

    /// <summary>
    /// Serves ass the service property comparer.
    /// </summary>
    public class ServiceObjectPropertyCollectionComparer : IEqualityComparer<ServiceObjectPropertyCollection>
    {
        /// <summary>
        /// Properties with these names are skipped on both sides, so adding or removing one of
        /// these fields never marks the collection as changed.
        /// </summary>
        private static List<string> excludedFields = new List<string> { 
			"FileLeafRef", 
			"SharePoint_TimeZone", 
			"SomeOtherUpgradeField",
			"SharedWithUsers",
			"SharedWithUsers_Value",
			"SharedWithDetails",
            "LastNamePhonetic", 
			"FirstNamePhonetic", 
			"CompanyPhonetic",
			"ComplianceAssetId",
			"_CommentCount",
			"_LikeCount",
			"MediaServiceImageTags", 
			"MediaServiceImageTags_Value"
            };

        /// <summary>
        /// Names starting with "K2_Int" are skipped unless they are listed here. Only
        /// "K2_Int_VersionComments" takes part in the comparison.
        /// </summary>
        private static List<string> includedInternalProperties = new List<string> 
        { 
            "K2_Int_VersionComments" 
        };

        /// <summary>
        /// Gets the change detector.
        /// </summary>
        private ServiceObjectComparer ServiceObjectComparer { get; set; }

        /// <summary>
        /// Initializes a new instance of the ServiceObjectPropertyCollectionComparer class.
        /// </summary>
        public ServiceObjectPropertyCollectionComparer(ServiceObjectComparer serviceObjectComparer)
        {
            this.ServiceObjectComparer = serviceObjectComparer;
        }

        /// <summary>
        /// Determines whether the specified service properties are equal.
        /// </summary>
        /// <param name="newServiceObjectProperties">The first service properties to compare.</param>
        /// <param name="currentServiceObjectProperties">The second service properties to compare.</param>
        /// <returns><c>true</c> if the specified service properties are equal; otherwise <c>false</c>.</returns>
        public bool Equals(ServiceObjectPropertyCollection newServiceObjectProperties, ServiceObjectPropertyCollection currentServiceObjectProperties)
        {
            // This stays true only if no property in either direction differs. Once it turns false
            // it never goes back to true.
            bool propertiesEqual = true;

            // A missing collection on either side counts as a change and is recorded as an
            // unspecified reason.
            if (newServiceObjectProperties == null || currentServiceObjectProperties == null)
            {
                ServiceObjectComparer.Change serviceObjectUnspecified = ServiceObjectComparer.Change.UnspecifiedChange;
                ServiceObjectComparer.AddChangeReason(serviceObjectUnspecified.ToString());
                return false;
            }

            foreach (ServiceObjectProperty newProperty in newServiceObjectProperties)
            {
                // The StartsWith check here uses the current culture and is case-sensitive.
                if (newProperty.Name.StartsWith("K2_Int") &&
                    !includedInternalProperties.Contains(newProperty.Name))                // Ignore all the K2_Int properties.
                    continue;
                
                if (excludedFields.Contains(newProperty.Name))                          // Ignore the unwanted SPFields.
                    continue;

                // The new property must exist in the stored set with the same display name. The
                // display name comparison is case-sensitive, unlike Signature.
                if (currentServiceObjectProperties.GetIndexByName(newProperty.Name) == -1 ||
                    currentServiceObjectProperties[newProperty.Name].Metadata.DisplayName != newProperty.Metadata.DisplayName)
                {
                    ServiceObjectComparer.Change serviceObjectUnspecified = ServiceObjectComparer.Change.UnspecifiedChange;
                    ServiceObjectComparer.AddChangeReason(serviceObjectUnspecified.ToString());
                    propertiesEqual = false;
                }

                // After the first difference, each later property skips the element comparison.
                // The name and display name checks still run and can add more reasons.
                if (!propertiesEqual)
                    continue;  // No need to process this round anymore. We know the properties are not equal..already.

                ServiceElementDefinitionCollection newFieldWhiteList = newProperty.Metadata.ServiceElements;
                ServiceElementDefinitionCollectionComparer elementComparer = new ServiceElementDefinitionCollectionComparer(this.ServiceObjectComparer);

                // If the element sets differ, the collections still count as equal when the helper
                // accepts the difference for this property.
                if (!elementComparer.Equals(newFieldWhiteList, currentServiceObjectProperties[newProperty.Name].Metadata.ServiceElements))
                {
                    bool isOk = CanIgnoreServicePropertyComparerDifference(newProperty, currentServiceObjectProperties[newProperty.Name]);

                    if (!isOk)
                    {
                        propertiesEqual = false;
                    }
                }
            }

            // The second pass finds stored properties that the new set no longer has. It also
            // compares elements starting from the stored side, because the element comparer only
            // walks its first argument.
            foreach (ServiceObjectProperty currentProperty in currentServiceObjectProperties)
            {
                if (currentProperty.Name.StartsWith("K2_Int") &&
                    !includedInternalProperties.Contains(currentProperty.Name))                 // Ignore all the K2_Int properties.
                    continue;
                
                if (excludedFields.Contains(currentProperty.Name))                              // Ignore the unwanted SPFields.
                    continue;

                // A stored property missing from the new set, or whose display name differs from
                // it, counts as a change here.
                if (newServiceObjectProperties.GetIndexByName(currentProperty.Name) == -1 ||
                    newServiceObjectProperties[currentProperty.Name].Metadata.DisplayName != currentProperty.Metadata.DisplayName)
                {
                    ServiceObjectComparer.Change serviceObjectUnspecified = ServiceObjectComparer.Change.UnspecifiedChange;
                    ServiceObjectComparer.AddChangeReason(serviceObjectUnspecified.ToString());
                    propertiesEqual = false;
                }

                if (!propertiesEqual)
                    continue;  // No need to process this round anymore. We know the properties are not equal..already.

                ServiceElementDefinitionCollection currentFieldWhiteList = currentProperty.Metadata.ServiceElements;
                ServiceElementDefinitionCollectionComparer elementComparer = new ServiceElementDefinitionCollectionComparer(this.ServiceObjectComparer);

                if (!elementComparer.Equals(currentFieldWhiteList, newServiceObjectProperties[currentProperty.Name].Metadata.ServiceElements))
                {
                    // Both arguments here come from the stored collection, so the helper compares
                    // the stored property with itself.
                    bool isOk = CanIgnoreServicePropertyComparerDifference(currentProperty, currentServiceObjectProperties[currentProperty.Name]);

                    if (!isOk)
                    {
                        propertiesEqual = false;
                    }
                }
            }

            // Without a null input and without any difference, the result is true.
            return propertiesEqual;                 // By Default SmartObject Property Collection is same. 
        }

        /// <summary>
        /// Returns the hash code for the specified service properties.
        /// </summary>

        /// <param name="serviceObjectProperties">The service properties for which a hash code is to be returned.</param>
        /// <returns>A hash code for the specified service properties.</returns>
        public int GetHashCode(ServiceObjectPropertyCollection serviceObjectProperties)
        {
            // This returns the comparer's own hash and ignores the argument, so hash-based lookups
            // cannot group equal collections.
            return base.GetHashCode();
        }

        /// <summary>
        /// Hack Method. For contentType and contentTypeId ignore the readOnly difference.
        /// Since the readonly attribute is reset for this two properties on serviceObjectPropertyCollection.
        /// It would mean that this two properties are always updated.
        /// </summary>
        private bool CanIgnoreServicePropertyComparerDifference(ServiceObjectProperty currentProperty, ServiceObjectProperty newProperty)
        {
            // The parameter names are swapped relative to the caller's arguments. The check itself
            // is symmetric: it holds when both properties are content-type fields that have a
            // "readonly" element.
            if (currentProperty.Name.Equals(SharePointField.ContentType) || currentProperty.Name.Equals(SharePointField.ContentTypeId))
            {
                if (currentProperty.Metadata.ServiceElements["readonly"] != null && newProperty.Metadata.ServiceElements["readonly"] != null)
                {
                    return true;
                }
            }

            return false;
        }

    }

    /// <summary>
    /// Serves ass the service elements comparer.
    /// </summary>
    public class ServiceElementDefinitionCollectionComparer : IEqualityComparer<ServiceElementDefinitionCollection>
    {
        /// <summary>
        /// When IgnoreUpgradeProperties is set, differences in these element names are neither
        /// recorded nor counted.
        /// </summary>
        private static List<string> newFieldServiceProperties = new List<string> { "Decimals", "LocaleId", "CurrencyLocaleId", "DisplayFormat", "defaultvalue", "DocumentSetServiceObjectReference" };
        /// <summary>
        /// Differences in these element names are never recorded and never counted.
        /// </summary>
        private static List<string> excludedFieldServiceProperties = new List<string> { "LookupListSiteUrl", "Percentage", "SiteServiceFolderPath", "ServiceFolderPath" };

        /// <summary>
        /// Gets the change detector.
        /// </summary>
        private ServiceObjectComparer ServiceObjectComparer { get; set; }

        /// <summary>
        /// Initializes a new instance of the ServiceElementDefinitionCollectionComparer class.
        /// </summary>
        public ServiceElementDefinitionCollectionComparer(ServiceObjectComparer serviceObjectComparer)
        {
            this.ServiceObjectComparer = serviceObjectComparer;
        }


        /// <summary>
        /// Determines whether the specified service elements are equal.
        /// </summary>
        /// <param name="newServiceElements">The first service elements to compare.</param>
        /// <param name="currentServiceElements">The second service elements to compare.</param>
        /// <returns><c>true</c> if the specified service elements are equal; otherwise <c>false</c>.</returns>
        public bool Equals(ServiceElementDefinitionCollection newServiceElements, ServiceElementDefinitionCollection currentServiceElements)
        {
            bool serviceElementsAreEqual = true;

            // This only walks the first collection. Elements that exist only in the second
            // collection are not detected here, so callers must compare in both directions.
            foreach (ServiceElementDefinition currentServiceElement in newServiceElements)
            {
                if (currentServiceElements.GetIndexByName(currentServiceElement.Name) == -1
                    || !(new ServiceElementDefinitionComparer(StringComparer.OrdinalIgnoreCase)).Equals(currentServiceElement, currentServiceElements[currentServiceElement.Name])
                    )
                {
                    if (!(newFieldServiceProperties.Contains(currentServiceElement.Name) &&
                        this.ServiceObjectComparer.IgnoreUpgradeProperties))
                    {
                        if (!excludedFieldServiceProperties.Contains(currentServiceElement.Name))
                        {
                            // A reason is recorded before the ListHash check, so a ListHash
                            // difference is logged but still leaves the sets equal.
                            ServiceObjectComparer.AddChangeReason(currentServiceElement.Name);
                            if (currentServiceElement.Name != "ListHash")
                                serviceElementsAreEqual = false;
                        }
                    }
                }
            }

            return serviceElementsAreEqual;
        }

        /// <summary>
        /// Returns the hash code for the specified service elements.
        /// </summary>

        /// <param name="serviceElements">The service elements for which a hash code is to be returned.</param>
        /// <returns>A hash code for the specified service elements.</returns>
        public int GetHashCode(ServiceElementDefinitionCollection serviceElements)
        {
            return base.GetHashCode();
        }
    }
}
