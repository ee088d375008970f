/*
 * Distinguishes a table source from a view, with values 0 and 1.
 */
namespace MELVEBEX
{
	public enum TableType
	{
        Table=0,
		View=1,
	}
}
