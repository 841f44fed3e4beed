namespace ViewProcessInstance
{
    /// <summary>
    /// Which end of a line the user is dragging on the status map, if any.
    /// </summary>
    enum DragType
    {
        DragNothing,
        DragStart,
        DragFinish
    }
}
