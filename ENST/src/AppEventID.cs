/*
 * Lists the kinds of data event: added, removed, changed and selection changed.
 */
namespace ENST
{
    public enum AppEventID
    {
        dataAdded = 0,
        dataRemoved = 1,
        dataChanged = 2,
        dataSelectionChanged = 3,
    }
}
