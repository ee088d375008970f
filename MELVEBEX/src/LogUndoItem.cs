namespace MELVEBEX
{
    /// <summary>
    /// One recorded change of the designer; DesignerCanvas groups them into undo steps and
    /// replays them by their kind (create, delete, property change).
    /// </summary>
    public abstract class LogUndoItem
    {
    }
}
