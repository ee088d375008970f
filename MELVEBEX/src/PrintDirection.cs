/*
 * Print orientation: unrotated, rotated 90 degrees either way, or 180 degrees.
 */
namespace MELVEBEX
{
	public enum PrintDirection
	{
		Horizontal = 0,
		RotateLeft90 = 1,
        RotateRight90 = 2,
        Rotate180 = 3,
    }
}
