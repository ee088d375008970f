/*
 * Text line layout choices: automatic, single line, multiline, or couplet.
 */
namespace MELVEBEX.Objects
{
	public enum TextLineMode
	{
		Auto,
        SingleLine,
        MultiLine,
        Couplet,
    }
}
