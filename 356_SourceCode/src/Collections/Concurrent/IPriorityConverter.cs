#region Using Directives


#endregion

namespace SourceCode.Collections.Concurrent
{
    /// <summary>
    /// Defines priority converter. 
    /// </summary>
    public interface IPriorityConverter<TPriority>
    {
        /// <summary>
        /// Max number of priorities.
        /// </summary>
        int MaximumPriority { get; }

        /// <summary>
        /// Converts the priority to integral value.
        /// </summary>
        /// <param name="priority">The priority.</param>
        /// <returns>Integral value representing the priority. Always has to be less than <see cref="MaximumPriority"/></returns>
        int ConvertFromPriority(TPriority priority);

        /// <summary>
        /// Converts the integral value to priority value.
        /// </summary>
        /// <param name="integral">The integral value.</param>
        /// <returns>The priority value.</returns>
        TPriority ConvertToPriority(int integral);
    }
}
