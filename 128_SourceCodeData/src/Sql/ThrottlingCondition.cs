using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.Text.RegularExpressions;

namespace SourceCode.Data.Sql
{
    /// <summary>
    /// Describes the throttling reported by a SQL error 40501, from the reason code at the end of its message.
    /// </summary>
    public sealed class ThrottlingCondition
    {
        private static readonly Regex ReasonCode = new Regex(@"Code:\s*(\d+)", RegexOptions.CultureInvariant);

        private readonly List<ThrottleResource> _throttledResources = new List<ThrottleResource>();

        private ThrottlingCondition()
        {
            ThrottlingMode = ThrottlingMode.Unknown;
        }

        /// <summary>
        /// Gets which requests the throttling rejects.
        /// </summary>
        public ThrottlingMode ThrottlingMode { get; private set; }

        /// <summary>
        /// Gets the resources that are throttled, with the kind of throttling of each.
        /// </summary>
        public IEnumerable<ThrottleResource> ThrottledResources
        {
            get { return _throttledResources; }
        }

        /// <summary>
        /// Reads the condition from <paramref name="error"/>. The two low bits of the reason code give the mode; from bit 8
        /// on, each resource type takes two bits giving its throttling type. Without a reason code the mode is unknown.
        /// </summary>
        public static ThrottlingCondition FromError(SqlError error)
        {
            if (error == null)
                throw new ArgumentNullException("error");

            ThrottlingCondition condition = new ThrottlingCondition();
            Match match = ReasonCode.Match(error.Message ?? string.Empty);
            int code;
            if (!match.Success || !int.TryParse(match.Groups[1].Value, NumberStyles.None, CultureInfo.InvariantCulture, out code))
                return condition;

            condition.ThrottlingMode = (ThrottlingMode)(code & 3);
            for (int resource = (int)ThrottledResourceType.PhysicalDatabaseSpace; resource <= (int)ThrottledResourceType.WorkerThreads; resource++)
            {
                ThrottlingType type = (ThrottlingType)((code >> (8 + 2 * resource)) & 3);
                if (type != ThrottlingType.None)
                    condition._throttledResources.Add(new ThrottleResource((ThrottledResourceType)resource, type));
            }

            return condition;
        }
    }
}
