/*
 * Reports which UI aspects changed after a property edit, adjusting the preferred size.
 */
using System.Windows;

namespace MELVEBEX.Objects
{
    public interface IItemProperty
    {
        //属性值发生改变时,需返回界面修改枚举类型
        UcPPChangeType OnProperty(ref Size preferSize);
    }
}
