/*
 * Change kinds as single-bit values; All is 0xffff, so it contains every listed bit.
 */
namespace MELVEBEX
{
    public enum InfoChangeType
    {
        None = 0,
        Date = 1,
        Time = 2,
        TimeSS = 4,
        Clipboard = 8,
        DatabaseData = 256,
        SystemData = 512,
        DocumentData = 1024,
        SequenceData = 32768,
        All = 0xffff,
    }
}
