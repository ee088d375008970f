using System.Windows;

namespace Beldator.Win
{
    // SKELETON
    public class SaveWindowPosition
    {
        public SaveWindowPosition(Window window, string registryPath) { }
    }
}
