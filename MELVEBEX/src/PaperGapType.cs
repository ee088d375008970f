namespace MELVEBEX
{
    public enum PaperGapType
    {
        /// <summary>
        /// Unset is 255, outside the ordinary 0 to 3 range, so it never matches a real gap kind.
        /// </summary>
        Unset=255,
        None = 0,
        Hole,//孔型纸
        Gap,//连续纸的间隙
        Black,//连续纸的黑标
    }
}
