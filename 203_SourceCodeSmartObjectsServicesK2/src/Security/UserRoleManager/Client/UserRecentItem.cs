namespace SourceCode.SmartObjects.Services.K2Management.Security.UserRoleManager.Client
{
    using System;
    using System.Collections.Generic;
    using SourceCode.Hosting.Server.Interfaces;

    /// <summary>
    /// User Recent Item entity.
    /// </summary>
    /// <seealso cref="SourceCode.SmartObjects.Services.K2Management.Security.UserRoleManager.Client.User" />
    public class UserRecentItem : User
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UserRecentItem"/> class.
        /// </summary>
        /// <param name="securityLabel">The security label.</param>
        /// <param name="createdAt">The created at.</param>
        public UserRecentItem(string securityLabel, DateTime? createdAt)
            : base(securityLabel, null)
        {
            // The base constructor gets a null name, so Domain starts empty and Name is set
            // afterwards from the properties.
            this.CreatedAt = createdAt;
        }

        /// <summary>
        /// Gets or sets the time of created date.
        /// </summary>
        /// <value>
        /// The created at.
        /// </value>
        public DateTime? CreatedAt { get; set; }

        /// <summary>
        /// Convert to ICachedIdentity to UserRecentItem.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="createdAt">The created at.</param>
        /// <returns>
        /// Converted value.
        /// </returns>
        internal static UserRecentItem Convert(ICachedIdentity value, DateTime? createdAt)
        {
            // The label comes from the identity's fully qualified name and not from a value passed
            // in.
            var item = new UserRecentItem(value.FullyQualifiedName.Label, createdAt)
            {
                FQN = value.FullyQualifiedName.FQN,
            };

            // Only the four known property keys are copied; any other keys are ignored.
            foreach (var pair in (IDictionary<string, object>)value.Properties)
            {
                switch (pair.Key)
                {
                    case "Name":
                        // Convert.ToString turns a null value into an empty string.
                        item.Name = System.Convert.ToString(pair.Value);
                        break;
                    case "Description":
                        item.Description = System.Convert.ToString(pair.Value);
                        break;
                    case "Email":
                        item.Email = System.Convert.ToString(pair.Value);
                        break;
                    case "DisplayName":
                        item.DisplayName = System.Convert.ToString(pair.Value);
                        break;
                }
            }

            return item;
        }
    }
}
