/*
 * Options of the 1D encoders. VerifyCharType, Code128CodeSet and CodabarLeadingChar go to the
 * native encoder narrowed to bytes, so their numbers are what it reads.
 */
namespace Milelix.Barcode1D.Encoding
{
    public enum CodeEncodingType
    {
        Auto,
        Invalid,
        Code39,
        Code128,
        ITF25,
        Codabar,
    }

    public enum VerifyCharType : byte
    {
        None = 0,
        Mod43 = 1,      // Code39
        Mod10 = 2,      // ITF25
        Mod16 = 3,      // Codabar
    }

    public enum Code128CodeSet : byte
    {
        Auto = 0,
        A = 1,
        B = 2,
        C = 3,
    }

    public enum CodabarLeadingChar : byte
    {
        Auto = 0,
        A = (byte)'A',
        B = (byte)'B',
        C = (byte)'C',
        D = (byte)'D',
    }

    public enum ReadableTextPosition
    {
        None,
        Top,
        Bottom,
    }
}
