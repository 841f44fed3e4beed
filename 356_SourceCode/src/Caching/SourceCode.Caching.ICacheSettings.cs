#region Using Directives

using System;

#endregion

namespace SourceCode.Caching
{
    /// <summary>
    /// Settings read by a cache: an on/off switch, capacity, how often expired items are checked,
    /// initial and sliding lifetimes, and tracing.
    /// </summary>
    public interface ICacheSettings
    {
        /// <summary>
        /// Gets a value indicating whether this instance is enabled.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is enabled; otherwise, <c>false</c>.
        /// </value>
        bool Enabled { get; }

        /// <summary>
        /// Gets the capacity.
        /// </summary>
        /// <value>The capacity.</value>
        int Capacity { get; }

        /// <summary>
        /// Gets the check expired interval.
        /// </summary>
        /// <value>The check expired interval.</value>
        TimeSpan CheckExpiredInterval { get; }

        /// <summary>
        /// Gets the duration of the initial.
        /// </summary>
        /// <value>The duration of the initial.</value>
        TimeSpan InitialDuration { get; }

        /// <summary>
        /// Gets the duration of the slide.
        /// </summary>
        /// <value>The duration of the slide.</value>
        TimeSpan SlidingDuration { get; }

        /// <summary>
        /// Gets a value indicating whether this instance has tracing is enabled.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance tracing is enabled; otherwise, <c>false</c>.
        /// </value>
        bool TraceEnabled { get; }
    }
}
