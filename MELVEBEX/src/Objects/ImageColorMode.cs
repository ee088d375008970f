/*
 * Image color modes: full color, grayscale, or black and white.
 */
namespace MELVEBEX.Objects
{
    public enum ImageColorMode
    {
        TrueColor,
        GrayColor,
        BlackWhite,
    }
}
