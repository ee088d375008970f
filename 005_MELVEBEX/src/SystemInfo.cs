namespace MELVEBEX
{
    // SKELETON
    public static class SystemInfo
    {
    }
}
