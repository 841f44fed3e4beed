/*
 * Returns the SKU's first service plan that has an id and whose name contains the fragment, or
 * null when none match.
 */
using Microsoft.Graph;
using System.Linq;

namespace SourceCode.SmartObjects.Services.AzureActiveDirectory.Extensions
{
    public static class SubscribedSkuExtensions
    {
        public static ServicePlanInfo FirstServicePlan(this SubscribedSku sku, string planNameFragment) => sku.ServicePlans.FirstOrDefault(p => p.ServicePlanId != null && p.ServicePlanName.Contains(planNameFragment));
    }
}
