namespace MELVEBEX
{
    /// <summary>
    /// Negative, zero or positive as item1 sorts before, with or after item2.
    /// </summary>
    public delegate int ItemComparer(DesignerItem item1, DesignerItem item2);
}
