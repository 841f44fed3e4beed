/*
 * Extension methods on Eventing.Action that copy an action and add or detect a pair of parameter
 * mappings. One mapping builds a site URL from two view parameters; the other maps a control's
 * list ID. DoesDynamicUrlParametersExist builds its reference mappings by calling
 * AddDynamicUrlParameters on a scratch action, so the two methods stay in step: changing the added
 * mappings also changes what the check looks for.
 */
namespace SourceCode.Forms.Authoring
{
    using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Parameters;
    using System;

    public static class ActionExtensions
    {
        /// <summary>
        /// Creates a new action instance by copying the current action and its properties.
        /// </summary>
        /// <returns>Returns a new action</returns>
        public static Eventing.Action NewAction(this Eventing.Action action)
        {
            // Only ActionType, ExecutionType and Properties are carried over; Parameters and any
            // other members of the source action are not copied.
            Eventing.Action newAction = new Eventing.Action();
            newAction.ActionType = action.ActionType;
            newAction.ExecutionType = action.ExecutionType;

            // Each property is rebuilt through NewProperty as a new Property with the same name
            // and value.
            foreach (Property property in action.Properties)
            {
                newAction.Properties.Add(property.NewProperty());
            }

            return newAction;
        }
        /// <summary>
        /// Adds Dynamic URL parameters to the current action object.
        /// </summary>
        public static void AddDynamicUrlParameters(this Eventing.Action action, ControlExpression exp)
        {
            // exp is dereferenced without a check, so it must also be non-null.
            if (action == null) throw new ArgumentNullException(nameof(action));

            // This mapping must be added first, because DoesDynamicUrlParametersExist reads it
            // back as Parameters[0].
            action.Parameters.Add(new Eventing.Mapping()
            {
                SourceID = "SiteUrl",
                SourceType = Eventing.MappingSourceType.FormParameter,
                TargetID = ParameterDefinitions.SiteUrl.Name,
                TargetType = Eventing.MappingTargetType.Property,
                SourceValue =
                                        "<Source SourceID=\"RootWebUrl\" SourceName=\"RootWebUrl\" SourceType=\"ViewParameter\" />" +
                "<Source SourceID=\"SubsiteRelativeUrl\" SourceName=\"SubsiteRelativeUrl\" SourceType=\"ViewParameter\" />",
            });

            // The list mapping is added second and is read back as Parameters[1].
            action.Parameters.Add(new Eventing.Mapping()
            {
                SourceID = exp.Guid.ToString(),
                SourceName = exp.Name,
                SourceType = Eventing.MappingSourceType.Control,
                TargetID = ParameterDefinitions.ListId.Name,
                TargetName = ParameterDefinitions.ListId.Name,
                TargetDisplayName = ParameterDefinitions.ListId.DisplayName,
                TargetType = Eventing.MappingTargetType.Property
            });
        }

        /// <summary>
        /// Checks if Dynamic URL Parameters exist in the action object
        /// </summary>
        public static bool DoesDynamicUrlParametersExist(this Eventing.Action action, ControlExpression exp)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            if (action.Parameters == null) return false;

            // The scratch action yields the exact mappings that AddDynamicUrlParameters would add
            // for this exp, which gives the values to match against.
            Eventing.Action safeAction = new Eventing.Action();
            safeAction.AddDynamicUrlParameters(exp);
            Eventing.Mapping siteUrlMap = safeAction.Parameters[0];
            Eventing.Mapping guidMap = safeAction.Parameters[1];

            bool hasSiteUrl = false;
            bool hasGuid = false;

            foreach (Eventing.Mapping mapping in action.Parameters)
            {
                // SourceName and TargetName are not compared here because the site URL mapping
                // never sets them.
                if (mapping.SourceID == siteUrlMap.SourceID &&
                    mapping.SourceType == siteUrlMap.SourceType &&
                    mapping.TargetID == siteUrlMap.TargetID &&
                    mapping.TargetType == siteUrlMap.TargetType &&
                    mapping.SourceValue == siteUrlMap.SourceValue)
                {
                    hasSiteUrl = true;
                }

                if (mapping.SourceID == guidMap.SourceID &&
                    mapping.SourceType == guidMap.SourceType &&
                    mapping.SourceName == guidMap.SourceName &&
                    mapping.TargetID == guidMap.TargetID &&
                    mapping.TargetName == guidMap.TargetName &&
                    mapping.TargetDisplayName == guidMap.TargetDisplayName &&
                    mapping.TargetType == guidMap.TargetType)
                {
                    hasGuid = true;
                }

                // The flags persist across iterations, so the two matches may come from different
                // mappings in any order, for example [list, site].
                if (hasSiteUrl && hasGuid) return true;
            }
            // An empty collection, or one with only one of the two mappings, ends here.
            return false;
        }
    }
}
