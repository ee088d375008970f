/*
 * Computes an item's initial minimum and preferred sizes through reference parameters.
 */
using System.Windows;

namespace MELVEBEX.Objects
{
	public interface IObjectSize
	{
        //计算放在纸张上体统计字符时显示的初始大小 View调用
        void CalcInitSize(ref Size minSize, ref Size preferSize);
    }
}
