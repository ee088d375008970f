using System.Windows.Controls;

namespace MELVEBEX.Objects
{
    // SKELETON: to be written (objects)
    public class Barcode2DPDF417 : Control
    {
    }
}
