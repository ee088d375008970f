using System.Windows.Controls;

namespace Beldator.Helpers
{
    // SKELETON
    public class EnableImage : Image
    {
    }
}
