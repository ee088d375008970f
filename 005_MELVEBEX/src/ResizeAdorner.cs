using System.Windows.Controls;
using System.Windows.Documents;

namespace MELVEBEX
{
    // SKELETON
    public class ResizeAdorner : Adorner
    {
        public ResizeAdorner(ContentControl item) : base(item) { }
    }

    public class ResizeChrome : Control
    {
    }
}
