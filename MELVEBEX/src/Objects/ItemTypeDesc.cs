namespace MELVEBEX.Objects
{
    /// <summary>
    /// Name and icon of an item type, shown as the header of its property dialog.
    /// </summary>
    public class ItemTypeDesc
    {
        public string TypeName { get; set; }
        public string IconFile { get; set; }
    }
}
