// Stand-in for DLToolkit.Forms.Controls' FlowListView: a ListView whose Init the app calls at start.
using Xamarin.Forms;

namespace DLToolkit.Forms.Controls
{
    public class FlowListView : ListView
    {
        public static void Init() { }
    }
}
