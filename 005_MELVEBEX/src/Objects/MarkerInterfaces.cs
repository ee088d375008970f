namespace MELVEBEX.Objects
{
    // SKELETON
    public interface IFontFamily { }
    public interface IFontSize { }
    public interface IHorizontalContentAlignment { }
    public interface IVerticalContentAlignment { }
    public interface INChangeWidth { }
    public interface INChangeHeight { }
}
