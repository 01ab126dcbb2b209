// Stand-in for the ObjectListView library's FastObjectListView: the ObjectListView stand-in
// already serves its rows from the objects in virtual mode.
namespace BrightIdeasSoftware
{
    public class FastObjectListView : ObjectListView
    {
    }
}
