using System.Windows.Controls;

namespace MELVEBEX
{
    // SKELETON
    public class CommandComboBox : ComboBox
    {
    }
}
