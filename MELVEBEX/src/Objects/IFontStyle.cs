/*
 * Four boolean font flags that an item can read and toggle.
 */
namespace MELVEBEX.Objects
{
	public interface IFontStyle
	{
		bool FontBold { get; set; }
		bool FontItalic { get; set; }
		bool Underline { get; set; }
		bool Strikethrough { get; set; }
	}
}
