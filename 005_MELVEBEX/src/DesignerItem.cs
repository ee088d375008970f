using System.Windows.Controls;

namespace MELVEBEX
{
    // SKELETON: to be written (designer core)
    public class DesignerItem : ContentControl
    {
    }
}
