namespace MELVEBEX
{
    public enum ObjectType
    {
        /// <summary>
        /// Select is the pointer tool rather than a printable element.
        /// </summary>
        Select, //选择
        Barcode1D, //1维条码
        Barcode2D, //2维条码
        PDF417, //PDF-417条码
        Text, //文字
        Table, // 表格
        Image,//图片
        Line,//直线
        Rectangle,//矩形
    }
}
