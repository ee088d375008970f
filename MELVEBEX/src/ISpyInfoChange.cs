/*
 * Receives a callback telling which kind of information has changed.
 */
namespace MELVEBEX
{
    public interface ISpyInfoChange
    {
        void OnInfoChanged(InfoChangeType type);
    }
}
