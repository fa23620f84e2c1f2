/*
 * The drag state of a scrolling list (BaseListContents). None is the state before the list's Start.
 */
namespace JALRERA.UI
{
    public enum ScrollState
    {
        None,
        Wait,
        BeginDrag,
        EndDrag
    }
}
