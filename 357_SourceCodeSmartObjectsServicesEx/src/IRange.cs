namespace SourceCode.SmartObjects.Services.Exchange
{
    /// <summary>
    /// Interface defining a range, with a start and end of a given type.
    /// </summary>
    public interface IRange<T>
    {
        /// <summary>
        /// Gets the range sstart.
        /// </summary>
        T Start { get; }

        /// <summary>
        /// Gets the range end.
        /// </summary>
        T End { get; }

        /// <summary>
        /// Checks whether this range has any overlap with a range.
        /// </summary>
        /// <param name="range">The range to check against.</param>
        /// <returns>Whether our range overlaps with the given range.</returns>
        bool Intersects(IRange<T> range);
    }
}
