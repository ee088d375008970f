namespace MELVEBEX
{
    // SKELETON: to be written (external data)
    public class DataManager : PropertyChangedObject
    {
    }
}
