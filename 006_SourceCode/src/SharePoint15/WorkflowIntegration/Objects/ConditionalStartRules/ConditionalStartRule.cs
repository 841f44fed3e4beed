using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace SourceCode.SharePoint15.WorkflowIntegration.Objects.ConditionalStartRules
{
    /// <summary>
    /// A rule is a flat list of filter lines plus groups that cover ranges of those lines, saved as
    /// one XML element.
    /// </summary>
    public class ConditionalStartRule : IConditionalStartRule
    {
        public bool RequiresSync { get; set; }
        public bool OverrideRequiresSync { get; set; }

        public string Name { get; set; }
        public int EventType { get; set; }

        public List<IResolvable> Filters { get; set; }
        public List<IResolvable> Groups { get; set; }

        private Resolver _resolver = new Resolver();

        public ConditionalStartRule()
        {
            Filters = new List<IResolvable>();
            Groups = new List<IResolvable>();
        }

        public static ConditionalStartRule Parse(XElement element)
        {
            ConditionalStartRule rule = new ConditionalStartRule();
            // EventType and Name are required; a missing attribute throws here, while the two sync
            // flags default to false when absent.
            rule.EventType = int.Parse(element.Attribute("EventType").Value);
            rule.Name = element.Attribute("Name").Value;
            if (element.Attribute("RequiresSync") != null)
                rule.RequiresSync = bool.Parse(element.Attribute("RequiresSync").Value);
            if (element.Attribute("OverrideRequiresSync") != null)
                rule.OverrideRequiresSync = bool.Parse(element.Attribute("OverrideRequiresSync").Value);
            // Filter lines keep their document order, which the 1-based group indexes depend on.
            foreach (var conditionLine in element.Elements("FilterLine"))
            {
                rule.Filters.Add(FilterLine.Parse(conditionLine));
            }
            foreach (var conditionLine in element.Elements("FilterGroup"))
            {
                rule.Groups.Add(FilterGroup.Parse(conditionLine));
            }
            return rule;
        }

        /// <summary>
        /// Only FilterLine and FilterGroup items are written, so resolved placeholders added during
        /// Resolve are never saved.
        /// </summary>
        public XElement ToXElement()
        {
            XElement element = new XElement("ConditionalStartRule");
            var nameAttribute = new XAttribute("Name", Name);
            element.Add(nameAttribute);
            var eventTypeAttribute = new XAttribute("EventType", EventType);
            element.Add(eventTypeAttribute);
            var requiresSyncAttribute = new XAttribute("RequiresSync", RequiresSync);
            element.Add(requiresSyncAttribute);
            var overrideRequiresSyncAttribute = new XAttribute("OverrideRequiresSync", OverrideRequiresSync);
            element.Add(overrideRequiresSyncAttribute);

            foreach (var item in Filters)
            {
                if (item is FilterLine)
                {
                    element.Add((item as FilterLine).ToXElement());
                }
            }
            foreach (var item in Groups)
            {
                if (item is FilterGroup)
                {
                    element.Add((item as FilterGroup).ToXElement());
                }
            }
            return element;
        }

        /// <summary>
        /// Resolve mutates Filters and Groups in place, so calling it twice on the same instance
        /// works on already nested and nulled lists.
        /// </summary>
        public bool Resolve(Dictionary<string, object> sourceValues)
        {            
            _resolver = new Resolver(sourceValues);

            if (Groups.Count > 0)
            {
                //Nest the groups based on how big the IndexSize is
                NestGroups();
                //Filter out any NULLS
                Filters = Filters.Where(x => x != null).ToList();
                //Add the remaining group to the list of items to be resolved
                IResolvable output = _resolver.Resolve(Groups);
                // The group result joins the remaining lines, and the whole rule passes only if
                // every item resolves true.
                Filters.Add(output);
            }
            return _resolver.LogicalOperatorResolve(_resolver, Filters, LogicalOperator.And).ResolvedValue;
        }

        public string GenerateTitle(string beforePropertyText)
        {
            StringBuilder builder = new StringBuilder();
            int filterCount = 0;
            // The cast assumes Filters holds only FilterLine items, as it does after Parse and
            // before Resolve.
            foreach (FilterLine item in Filters)
            {
                // The first line's logical operator is not printed, since it has nothing before it
                // to join.
                if (filterCount == 0)
                {
                    builder.Append(item.GenerateTitle(beforePropertyText));
                }
                else
                {
                    builder.Append(" ");
                    builder.Append(item.LogicalOperator.ToString());
                    builder.Append(" ");
                    builder.Append(item.GenerateTitle(beforePropertyText));
                }
                filterCount++;
            }
            return builder.ToString().TrimEnd().TrimStart();
        }

        /// <summary>
        /// Populates a group with its items from the CondiitionalStartRule
        /// </summary>
        public void PopulateGroupWithItems(FilterGroup group)
        {
            // StartIndex and StopIndex are 1-based and inclusive, so StartIndex 2 and StopIndex 4
            // take Filters[1] through Filters[3].
            for (int i = group.StartIndex - 1; i <= group.StopIndex - 1; i++)
            {
                group.Items.Add(Filters.ElementAt(i));
            }
        }

        /// <summary>
        /// Gets a group's items from the Collection of values current in the CondiitionalStartRule.
        /// Then it sets those items to null in the CondiitionalStartRule. In order to resolve everything correctly.
        /// </summary>
        private void GetGroupItems(FilterGroup group)
        {
            for (int i = group.StartIndex - 1; i <= group.StopIndex - 1; i++)
            {
                // Slots already nulled by an earlier group are skipped, so each line ends up in at
                // most one group.
                if (Filters.Count > 0 && Filters.ElementAt(i) != null)
                    group.Items.Add(Filters.ElementAt(i));
            }
            //Take the current items and set them to null
            foreach (IResolvable item in group.Items)
            {
                // Nulling the slot instead of removing it keeps the positions of later lines,
                // which other groups still index by.
                int index = Filters.IndexOf(item);
                if (index > -1)
                {
                    Filters[index] = null;
                }
            }
        }

        /// <summary>
        /// A group counts as nestable when a larger group shares its start or its stop index.
        /// </summary>
        private bool CanBeNested(FilterGroup current)
        {
            foreach(FilterGroup item in Groups)
            {
                if(item.IndexSize > current.IndexSize)
                {
                    //If current has the same start or end point we can nest that group into it
                    if(current.StartIndex == item.StartIndex || current.StopIndex == item.StopIndex)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The function searches through the allGroups collection and finds any child groups that currentGroup can nest in. 
        /// Then it adds those child groups to the currentgroup items collection
        /// </summary>
        internal List<IResolvable> GetChildGroups(IEnumerable<FilterGroup> allGroups, FilterGroup currentGroup)
        {
            // This copy is the working list; groups moved into currentGroup are removed from it
            // and the rest is returned.
            List<FilterGroup> groupsToBeRemoved = allGroups.ToList();

            for(int i = 0; i < groupsToBeRemoved.Count; i++)
            {
                //Ignore the current group
                if (currentGroup.StartIndex != groupsToBeRemoved[i].StartIndex || currentGroup.StopIndex != groupsToBeRemoved[i].StopIndex)
                {
                    //If the current group is greater then or equal to what we are checking then we can add it to the Items collection.
                    if ((currentGroup.StartIndex == groupsToBeRemoved[i].StartIndex && currentGroup.StopIndex >= groupsToBeRemoved[i].StopIndex)
                        || (currentGroup.StartIndex < groupsToBeRemoved[i].StartIndex && currentGroup.StopIndex >= groupsToBeRemoved[i].StopIndex))
                    {
                        //Copy the current items from the collection
                        GetGroupItems(groupsToBeRemoved[i]);
                        currentGroup.Items.Add(groupsToBeRemoved[i]);
                        //Remove the group from the list because it can no longer be resolved
                        groupsToBeRemoved.RemoveAt(i);
                        //Start the index from the beginning looking at a fresh copy of the groups collection
                        i = -1;
                    }
                }
            }
            return groupsToBeRemoved.Cast<IResolvable>().ToList();
        }

        /// <summary>
        /// Finds and nests any combinable Groups into their parent group
        /// </summary>
        private void NestGroups()
        {
            // Smallest ranges come first so inner groups claim their lines before enclosing
            // groups.
            Groups = Groups.OrderBy(x => (x as FilterGroup).IndexSize).ToList();
            var groupCount = Groups.Count;
            for (int i = 0; i < Groups.Count; i++)
            {            
                //Each time we remove something from the collection we start the loop again because the collection has changed and we need to reset everything
                Groups = GetChildGroups(Groups.Cast<FilterGroup>().ToList(), Groups[i] as FilterGroup);
            }
            //If we removed 1 or more groups from the collection then keep checking to see if more grouping is nessecary
            if(groupCount != Groups.Count)
            {
                // Recursion stops once a pass removes no group.
                NestGroups();
            }
            //Once the nesting is done, we need to fill up the remaining groups with their items.
            foreach(FilterGroup _group in Groups)
            {
                // Top-level groups take only the lines not already claimed by their nested
                // children.
                GetGroupItems(_group);
            }
        }
    }
}
