namespace MELVEBEX
{
    // SKELETON
    public abstract class LogUndoItem
    {
    }
}
