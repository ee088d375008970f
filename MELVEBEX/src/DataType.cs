namespace MELVEBEX
{
    public enum DataType
    {
        /// <summary>
        /// Numbers are explicit so stored values keep their meaning if members are reordered.
        /// </summary>
        Const = 0, //常量
        Sequence = 1, //连续字段
        Database = 2, //数据库
        Document = 3, //单证
        System = 4, //系统
        DateTime = 5, //日期
        Clipboard = 6, //剪贴板
        Combined = 7, //合成字段
    }
}
