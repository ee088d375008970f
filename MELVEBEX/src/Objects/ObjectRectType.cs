namespace MELVEBEX.Objects
{
    /// <summary>
    /// 图形种类
    /// </summary>
    public enum ObjectRectType
    {
        /// <summary>
        /// 长方形
        /// </summary>
        Rectangle,
        /// <summary>
        /// 角部倒圆长方形
        /// </summary>
        RoundRectangle,
        /// <summary>
        /// 正圆
        /// </summary>
        Circle,
        /// <summary>
        /// 椭圆
        /// </summary>
        Ellipse,
    }
}
