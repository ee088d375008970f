
/*
 * Item content that raises property changes and builds its property-page control.
 */
namespace MELVEBEX.Objects
{
	public interface IItemContent : IPropertyChanged
	{
        ItemTypeDesc ItemTypeDesc {get; } //Item类型描述对象,说明在属性对话框中显示的名称和图标
        //返回控件的属性设置控件列表
        UcPropertyPage CreatePropertyPage();
    }
}
