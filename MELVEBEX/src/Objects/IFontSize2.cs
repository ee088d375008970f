/*
 * Reads and sets an item's font size, possibly updating its preferred size.
 */
using System.Windows;

namespace MELVEBEX.Objects
{
    public interface IFontSize2
    {
        double GetFontSize();
        void SetFontSize(double fontSize, ref Size? preferSize);
    }
}
