// Stand-in for the Paravit list control library, which is not served here: the library's fast
// (virtual-list) variant, which in the stand-in behaves exactly as ObjectListView.
namespace Paravit
{
    public class FastObjectListView : ObjectListView
    {
    }
}
