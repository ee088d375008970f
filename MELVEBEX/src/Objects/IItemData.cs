/*
 * Item holding a data property that applies display text, possibly updating its preferred size.
 */
using System.Windows;

namespace MELVEBEX.Objects
{
	public interface IItemData
	{
        DataProperty ItemData { get; set; }
        //对原始数据转换为可显示数据,不同设备大小返回的值可能不同,所以需要引用. 改动属性对话框列表的条件
        void ApplyShownData(string shownData, ref Size? preferSize);
    }
}
