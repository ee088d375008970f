using System.Windows.Controls;

namespace MELVEBEX
{
    // SKELETON
    public class RulerCanvas : Panel
    {
        protected virtual void UpdateChildrenPosition() { }
    }
}
