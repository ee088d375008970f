namespace MELVEBEX.Objects
{
    // SKELETON
    public class ItemTypeDesc
    {
    }
}
