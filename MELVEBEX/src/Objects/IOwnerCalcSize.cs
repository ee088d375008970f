/*
 * Lets the hosting owner size an item and apply position changes to it.
 */
using System.Windows;

namespace MELVEBEX.Objects
{
    public interface IOwnerCalcSize
    {
        //由宿主计算控件大小
        void OwnerCalcSize(ref Size preferSize);
        void ChangePosition(ItemPositionChangeInfo changeInfo);
    }
}
