using System.Windows.Controls;

namespace MELVEBEX.Objects
{
    // SKELETON: to be written (objects)
    public class ObjectRectangle : Control
    {
    }
}
