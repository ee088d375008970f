namespace MELVEBEX.Objects
{
    // Marker interfaces: the designer tests an item's content against them to know which
    // Control properties it may read and set.

    /// <summary>The content's Control.FontFamily is its font.</summary>
    public interface IFontFamily { }
    /// <summary>The content's Control.FontSize is its font size (content with its own rule uses IFontSize2).</summary>
    public interface IFontSize { }
    /// <summary>The content's Control.HorizontalContentAlignment aligns its content.</summary>
    public interface IHorizontalContentAlignment { }
    /// <summary>The content's Control.VerticalContentAlignment aligns its content.</summary>
    public interface IVerticalContentAlignment { }
    /// <summary>The content's width is not changed by the same-width commands.</summary>
    public interface INChangeWidth { }
    /// <summary>The content's height is not changed by the same-height commands.</summary>
    public interface INChangeHeight { }
}
