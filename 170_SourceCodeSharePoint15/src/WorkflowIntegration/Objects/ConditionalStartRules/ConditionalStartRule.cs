namespace SourceCode.SharePoint15.WorkflowIntegration.Objects.ConditionalStartRules
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Xml.Linq;

    /// <summary>
    /// Conditional Start Rule
    /// </summary>
    public class ConditionalStartRule : IConditionalStartRule
    {
        /// <summary>
        /// Replaced on every Resolve call so each evaluation sees only the values passed in.
        /// </summary>
        private Resolver _resolver = new Resolver();

        /// <summary>
        /// Initializes a new instance of the <see cref="ConditionalStartRule"/> class.
        /// </summary>
        public ConditionalStartRule()
        {
            this.Filters = new List<IResolvable>();
            this.Groups = new List<IResolvable>();
        }

        /// <summary>
        /// Gets or sets a value indicating whether [requires sync].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [requires sync]; otherwise, <c>false</c>.
        /// </value>
        public bool RequiresSync
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [override requires sync].
        /// </summary>
        /// <value>
        /// <c>true</c> if [override requires sync]; otherwise, <c>false</c>.
        /// </value>
        public bool OverrideRequiresSync
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the event type.
        /// </summary>
        /// <value>The event type.</value>
        public int EventType
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the filters.
        /// </summary>
        /// <value>The filters.</value>
        public List<IResolvable> Filters
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the groups.
        /// </summary>
        /// <value>The groups.</value>
        public List<IResolvable> Groups
        {
            get;
            set;
        }

        /// <summary>
        /// Parses the xml element.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns></returns>
        public static ConditionalStartRule Parse(XElement element)
        {
            var newRule = new ConditionalStartRule();

            // EventType and Name are required: a missing attribute throws a NullReferenceException
            // and a non-numeric EventType a FormatException.
            newRule.EventType = int.Parse(element.Attribute("EventType").Value);
            newRule.Name = element.Attribute("Name").Value;

            // The sync flags are optional and default to false when absent.
            if (element.Attribute("RequiresSync") != null)
            {
                newRule.RequiresSync = bool.Parse(element.Attribute("RequiresSync").Value);
            }

            if (element.Attribute("OverrideRequiresSync") != null)
            {
                newRule.OverrideRequiresSync = bool.Parse(element.Attribute("OverrideRequiresSync").Value);
            }

            // parse filters
            var filters = element.Elements("FilterLine");
            // Filters keep document order, and group StartIndex and StopIndex refer to it
            // one-based.
            foreach (var filter in filters)
            {
                newRule.Filters.Add(FilterLine.Parse(filter));
            }

            // parse groups
            var groups = element.Elements("FilterGroup");
            // Groups are parsed flat; nesting is derived later from their index ranges in
            // NestGroups.
            foreach (var group in groups)
            {
                newRule.Groups.Add(FilterGroup.Parse(group));
            }

            return newRule;
        }

        /// <summary>
        /// Converts to xelement.
        /// </summary>
        /// <returns></returns>
        public XElement ToXElement()
        {
            XElement element = new XElement("ConditionalStartRule");

            // A null Name makes the XAttribute constructor throw ArgumentNullException.
            XAttribute nameAttribute = new XAttribute("Name", this.Name);
            element.Add(nameAttribute);

            XAttribute eventTypeAttribute = new XAttribute("EventType", this.EventType);
            element.Add(eventTypeAttribute);

            XAttribute requiresSyncAttribute = new XAttribute("RequiresSync", this.RequiresSync);
            element.Add(requiresSyncAttribute);

            XAttribute orverrideRequiresSyncAttribute = new XAttribute("OverrideRequiresSync", this.OverrideRequiresSync);
            element.Add(orverrideRequiresSyncAttribute);

            // write filters
            foreach (var filterRaw in this.Filters)
            {
                // Entries that are not FilterLine, such as a group added by Resolve, are skipped
                // and never written.
                if (filterRaw is FilterLine)
                {
                    element.Add((filterRaw as FilterLine).ToXElement());
                }
            }

            // write groups
            foreach (var groupRaw in this.Groups)
            {
                if (groupRaw is FilterGroup)
                {
                    element.Add((groupRaw as FilterGroup).ToXElement());
                }
            }

            return element;
        }

        /// <summary>
        /// Resolves this instance.
        /// </summary>
        /// <returns></returns>
        public bool Resolve(Dictionary<string, object> sourceValues)
        {
            // Resolving mutates Filters and Groups, so the same instance should not be resolved
            // twice.
            this._resolver = new Resolver(sourceValues);

            // Group members are moved out of Filters into their groups: their slots become null
            // and are dropped, then the resolved groups are appended as a single item.
            if (this.Groups.Count > 0)
            {
                this.NestGroups();

                this.Filters = this.Filters.Where(x => x != null).ToList();
                var resolvedGroup = this._resolver.Resolve(this.Groups);
                this.Filters.Add(resolvedGroup);
            }

            // All remaining top-level items are combined with And; with no groups, every filter
            // line must hold.
            return this._resolver.LogicalOperatorResolve(this._resolver, this.Filters, LogicalOperator.And).ResolvedValue;
        }

        /// <summary>
        /// Generates the title.
        /// </summary>
        /// <param name="beforePropertyText">Text for suffixed before SharePoint fields</param>
        /// <returns></returns>
        public string GenerateTitle(string beforePropertyText)
        {
            StringBuilder titleBuilder = new StringBuilder();

            int level = 0;
            // The cast throws InvalidCastException if Filters holds anything but FilterLine, as it
            // does after Resolve.
            foreach (FilterLine filterLine in this.Filters)
            {
                // The first line's LogicalOperator is never printed; each later line is prefixed
                // by its own operator, e.g. "(A Equals 1) Or (B Equals 2)".
                if (level == 0)
                {
                    //// normal filterline with no logical operator
                    titleBuilder.Append(filterLine.GenerateTitle(beforePropertyText));
                }
                else
                {
                    titleBuilder.Append(" ");
                    titleBuilder.Append(filterLine.LogicalOperator.ToString());
                    titleBuilder.Append(" ");
                    titleBuilder.Append(filterLine.GenerateTitle(beforePropertyText));
                }

                level++;
            }

            // Trim only removes outer whitespace; the inner spacing stays.
            return titleBuilder.ToString().TrimEnd().TrimStart();
        }

        /// <summary>
        /// Populates the group with items from filters.
        /// </summary>
        /// <param name="group">The group.</param>
        public void PopulateGroupWithItems(FilterGroup group)
        {
            // StartIndex and StopIndex are one-based and inclusive: StartIndex 2, StopIndex 3
            // takes Filters[1] and Filters[2]. An out-of-range index throws.
            for (int i = group.StartIndex - 1; i <= (group.StopIndex - 1); i++)
            {
                group.Items.Add(this.Filters.ElementAt(i));
            }
        }

        /// <summary>
        /// Retrieves the filter line items from the collection of filters in the root condition.
        /// </summary>
        /// <param name="group"></param>
        private void GetGroupItems(FilterGroup group)
        {
            for (int i = group.StartIndex - 1; i <= (group.StopIndex - 1); i++)
            {
                // Slots already taken by an earlier group are null and skipped, so each filter
                // ends up in one group at most.
                if (this.Filters.Count > 0 && this.Filters.ElementAt(i) != null)
                {
                    group.Items.Add(this.Filters.ElementAt(i));
                }
            }

            foreach (var item in group.Items)
            {
                // IndexOf finds the first matching reference, and that slot is nulled so the
                // filter is not also evaluated at top level.
                var filterIndex = this.Filters.IndexOf(item);
                if (filterIndex > -1)
                {
                    // Remove filter
                    this.Filters[filterIndex] = null;
                }
            }
        }

        /// <summary>
        /// Determines whether this instance [can be nested] the specified current.
        /// </summary>
        /// <param name="current"></param>
        /// <returns></returns>
        private bool CanBeNested(FilterGroup current)
        {
            foreach (FilterGroup group in this.Groups)
            {
                // Check that this is a child. ie, within the range of a parent
                if (group.IndexSize > current.IndexSize)
                {
                    // Only groups sharing a start or an end boundary with the larger one count as
                    // nested here.
                    if (current.StartIndex == group.StartIndex || current.StopIndex == group.StopIndex)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        internal List<IResolvable> GetChildGroups(IEnumerable<FilterGroup> allGroups, FilterGroup currentGroup)
        {
            List<FilterGroup> allGroupsList = allGroups.ToList();
            for (int i = 0; i < allGroupsList.Count; i++)
            {
                // A group with the very same range as currentGroup is never taken as its own
                // child.
                if (currentGroup.StartIndex != allGroupsList[i].StartIndex || currentGroup.StopIndex != allGroupsList[i].StopIndex)
                {
                    // A group is a child when currentGroup starts at or before it and ends at or
                    // after it. Example: current 1..4 takes 1..2 and 3..4.
                    if ((currentGroup.StartIndex == allGroupsList[i].StartIndex && currentGroup.StopIndex >= allGroupsList[i].StopIndex)
                        || ((currentGroup.StartIndex < allGroupsList[i].StartIndex) && (currentGroup.StopIndex >= allGroupsList[i].StopIndex)))
                    {
                        this.GetGroupItems(allGroupsList[i]);
                        currentGroup.Items.Add(allGroupsList[i]);
                        allGroupsList.RemoveAt(i);
                        // Resetting to -1 restarts the scan at index 0 after RemoveAt, so no
                        // element is skipped after the shift.
                        i = -1;
                    }
                }
            }

            return allGroupsList.Cast<IResolvable>().ToList();
        }

        /// <summary>
        /// Nests the groups.
        /// </summary>
        private void NestGroups()
        {
            // Sorted by ascending range size so smaller groups are handled first when parents
            // collect their children.
            this.Groups = this.Groups.OrderBy(x => (x as FilterGroup).IndexSize).ToList();
            int i = this.Groups.Count;

            for (int j = 0; j < this.Groups.Count; j++)
            {
                // Each pass can shrink Groups, so Count is re-read every loop.
                this.Groups = this.GetChildGroups(this.Groups.Cast<FilterGroup>().ToList(), this.Groups[j] as FilterGroup);
            }

            // Recurse while a pass still removed groups; it stops once a full pass nests nothing
            // more.
            if (i != this.Groups.Count)
            {
                this.NestGroups();
            }

            // Top-level groups take the filter lines left in their range after child groups have
            // claimed theirs.
            foreach (FilterGroup group in this.Groups)
            {
                this.GetGroupItems(group);
            }
        }
    }
}
