/*
 * Adds a definition only if no existing one has the same PropertyName. The match uses
 * case-sensitive ordinal comparison whatever comparer the set itself uses, so the first definition
 * added wins.
 */
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;

namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Generics
{
    public static class EnumerableOfServicePropertyDefinition
    {
        public static void AddUnique(this ISet<IServicePropertyDefinition> servicePropertyDefinitions, IServicePropertyDefinition definition)
        {
            foreach (IServicePropertyDefinition definitionInList in servicePropertyDefinitions)
            {
                if (definitionInList.PropertyName.Equals(definition.PropertyName))
                {
                    return;
                }
            }

            servicePropertyDefinitions.Add(definition);
        }
    }
}
