/*
 * Enums for moving a paper up or down, and for a paper flag word that packs a gap type and a print
 * direction into one integer, each part with its own mask.
 */
namespace Milelix.PaperLibrary
{
    //////////
    //
    /// 纸张移动方式
    //
    //////////
    public enum MoveFlag
    {
        None,
        Up,         // 上移
        Down,       // 下移
    }

    //////////
    //
    /// 纸张类型信息
    //
    //////////
    public enum PaperFlags
    {
        // 纸张的间隙类型信息，必需值
        dz_paper_gap_none   = 1,
        dz_paper_gap_hole   = 64,		// 连续纸定位孔纸张
        dz_paper_gap_gap	= 96,		// 间隙纸张
        dz_paper_gap_black	= 128,		// 黑标纸张
        /// <summary>
        /// 225 covers bits 0 and 5 to 7, which hold 1, 64, 96 and 128, and does not overlap bits 1
        /// and 2, which dz_paper_dir_mask (6) selects.
        /// </summary>
        dz_paper_gap_mask	= 225,		// 纸张类型掩码

        // 纸张的方向信息，必需值
        dz_paper_dir_normal   = 0x0000 << 1,	// 标签纸张方向和打印机一致
        dz_paper_dir_left90   = 0x0001 << 1,	// 标签纸张方向和打印机方向左偏90度
        /// <summary>
        /// After the shift the direction values are 0, 2, 6 and 4, so a black-mark paper turned
        /// right 90 degrees is 128 | 6 = 134.
        /// </summary>
        dz_paper_dir_right90  = 0x0003 << 1,	// 标签纸张方向和打印机方向右偏90度
        dz_paper_dir_rotate180= 0x0002 << 1,	// 标签纸张方向和打印机方向左偏或右偏180度
        dz_paper_dir_mask     = 0x0003 << 1,	// 纸张方向掩码

        // 程序中使用的名称，与上面的值相同
        PF_PAPER_NONE    = dz_paper_gap_none,
        PF_PAPER_HOLE    = dz_paper_gap_hole,
        PF_PAPER_BMARK   = dz_paper_gap_black,
        PF_ROTATE_NORMAL = dz_paper_dir_normal,
        PF_ROTATE_RL90   = dz_paper_dir_left90,
        PF_ROTATE_180    = dz_paper_dir_rotate180,
        PF_ROTATE_LR90   = dz_paper_dir_right90,
    }
}
