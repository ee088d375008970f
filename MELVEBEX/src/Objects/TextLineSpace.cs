/*
 * Line spacing choice: single, three named presets, or a custom value.
 */
namespace MELVEBEX.Objects
{
	public enum TextLineSpace
	{
		Single,
		Line1_2,
		Line1_5,
		Line2_0,
		Custom
	}
}
