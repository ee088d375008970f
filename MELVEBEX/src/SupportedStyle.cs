/*
 * Font style support as bit values, so several styles can be combined.
 */
namespace MELVEBEX
{
    public enum SupportedStyle
    {
        None = 0,
        Normal = 0x1,
        Italic = 0x2,
        Oblique = 0x4,
    }
}
