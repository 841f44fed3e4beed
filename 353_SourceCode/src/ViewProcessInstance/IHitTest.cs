namespace ViewProcessInstance
{
    /// <summary>
    /// An item of the status map that answers whether a point of the map falls on it.
    /// </summary>
    public interface IHitTest
    {
        /// <summary>The item under the point, or null.</summary>
        IItem HitTest(int x, int y);
    }
}
