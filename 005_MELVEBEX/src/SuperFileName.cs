namespace MELVEBEX
{
    // SKELETON
    public class SuperFileName
    {
    }
}
