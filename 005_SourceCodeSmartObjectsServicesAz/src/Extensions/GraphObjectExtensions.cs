/*
 * Adapts Graph collection pages: turns a possibly null page into a list, and picks the first
 * enabled SKU with a matching part number and a service plan whose name contains a fragment.
 */
using Microsoft.Graph;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.SmartObjects.Services.AzureActiveDirectory.Extensions
{
    public static class GraphObjectExtensions
    {
        public static IEnumerable<T> GetEnumerable<T>(this ICollectionPage<T> values) where T : DirectoryObject
        {
            return values == null ? new List<T>() : values.ToList();
        }

        public static SubscribedSku FirstSkuWithPlan(this ICollectionPage<SubscribedSku> skus, string licenseSku, string servicePlanName, bool checkUsed = false)
        {
            var matchingSkus = skus.Where(s => s.SkuPartNumber == licenseSku &&
                                      s.CapabilityStatus == Constants.SubscriptionSku.EnabledStatus &&
                                      s.ServicePlans.Any(p => p.ServicePlanId != null
                                                           && p.ServicePlanName.Contains(servicePlanName)));
            // With checkUsed, enabled prepaid units must exceed consumed units: 10 enabled and 10
            // consumed is skipped, 10 and 9 qualifies.
            if (checkUsed)
                return matchingSkus.FirstOrDefault(s => s.PrepaidUnits.Enabled != null && (s.PrepaidUnits.Enabled - s.ConsumedUnits > 0));
            return matchingSkus.FirstOrDefault();
        }
    }
}
