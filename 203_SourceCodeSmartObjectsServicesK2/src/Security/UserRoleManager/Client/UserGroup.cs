namespace SourceCode.SmartObjects.Services.K2Management.Security.UserRoleManager.Client
{
    using System;

    /// <summary>
    /// User / Group entity
    /// </summary>
    public class UserGroup
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UserGroup"/> class.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="securityLabel">The security label.</param>
        /// <param name="name">The name.</param>
        public UserGroup(string type, string securityLabel, string name)
        {
            this.Type = type;
            // A null label is stored as an empty string.
            this.SecurityLabel = securityLabel ?? string.Empty;
            this.Name = name;
            // The domain is taken from the constructor name only, so later changes to Name do not
            // update Domain.
            this.SetDomain(name);
        }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the name of the display.
        /// </summary>
        /// <value>The name of the display.</value>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the domain.
        /// </summary>
        /// <value>The domain.</value>
        public string Domain { get; set; }

        /// <summary>
        /// Gets or sets the email.
        /// </summary>
        /// <value>The email.</value>
        public string Email { get; set; }

        /// <summary>
        /// Gets or sets the FQN.
        /// </summary>
        /// <value>The FQN.</value>
        public string FQN { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the label of the security.
        /// </summary>
        /// <value>The label of the security.</value>
        public string SecurityLabel { get; set; }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>The type.</value>
        public string Type { get; set; }

        /// <summary>
        /// Sets the domain.
        /// </summary>
        /// <param name="name">The name.</param>
        private void SetDomain(string name)
        {
            this.Domain = string.Empty;

            if (!string.IsNullOrEmpty(name))
            {
                // Only the first backslash counts: "A\\B\\C" gives the domain "A".
                int backSlashPos = name.IndexOf('\\');
                if (backSlashPos > -1)
                {
                    this.Domain = name.Substring(0, backSlashPos);
                }
            }
        }

        /// <summary>
        /// Generates the filter for the search.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <param name="searchType">Type of the search.</param>
        /// <param name="domain">The domain.</param>
        /// <exception cref="System.ArgumentOutOfRangeException">searchType</exception>
        internal static string GeneratePropertyFilter(string filter, SearchType searchType, string domain)
        {
            string domainFilter = string.Empty;
            // The domain filter is used only when the filter text is empty; a non-empty filter
            // ignores the domain.
            if (!string.IsNullOrEmpty(domain))
            {
                domainFilter = domain + "\\";
            }

            if (!string.IsNullOrEmpty(filter))
            {
                switch (searchType)
                {
                    // "*" is the wildcard, for example "jo" with StartsWith gives "jo*" and with
                    // Contains gives "*jo*".
                    case SearchType.StartsWith:
                        return filter + "*";
                    case SearchType.Contains:
                        return "*" + filter + "*";
                    case SearchType.EndsWith:
                        return "*" + filter;
                    case SearchType.EqualTo:
                        return filter;
                    default:
                        // Values outside the four known members throw, but only when a filter is
                        // given.
                        throw new ArgumentOutOfRangeException(nameof(searchType));
                }
            }

            // With an empty filter the result is "DOM\\", or an empty string when there is no
            // domain.
            return domainFilter;
        }
    }
}
