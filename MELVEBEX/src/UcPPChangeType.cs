/*
 * Byte flag set of property-page change effects; values combine bitwise, and OwnerCalc uses the
 * high bit.
 */
using System;

namespace MELVEBEX
{
    [Flags]
    public enum UcPPChangeType : byte
    {
        None = 0,
        General = 0x01,
        Position = 0x02,
        Dimension = 0x04,
        FontSize = 0x08,
        ItemData = 0x10,
        OwnerCalc = 0x80,
    }

}
