namespace ViewProcessInstance
{
    /// <summary>
    /// An item of the status map that a hit test can return.
    /// </summary>
    public interface IItem
    {
    }
}
