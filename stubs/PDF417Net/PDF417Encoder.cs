/*
 * Stand-in for the maker's PDF417 library Dz.PDF417Net.Encoding, which can't be had: the enums
 * the program's pages use and one encode call that returns the module matrix of a text, with the
 * encoding itself handed to ZXing.Net.
 */
using System;
using System.Collections.Generic;
using ZXing;
using ZXing.PDF417.Internal;

namespace Dz.PDF417Net.Encoding
{
    /// <summary>
    /// Data compaction: Auto switches between the three as the text needs.
    /// </summary>
    public enum CodeEncodingMode { Auto, Text, Byte, Numeric }

    /// <summary>
    /// Level n adds 2^(n+1) error correction codewords.
    /// </summary>
    public enum ErrorCorrectionLevel { Level0, Level1, Level2, Level3, Level4, Level5, Level6, Level7, Level8 }

    public class PDF417Encoder
    {
        public PDF417Encoder(CodeEncodingMode mode, ErrorCorrectionLevel level)
        {
            CodeEncodeMode = mode;
            ErrorCorrectLevel = level;
        }

        public CodeEncodingMode CodeEncodeMode { get; set; }
        public ErrorCorrectionLevel ErrorCorrectLevel { get; set; }

        /// <summary>
        /// Modules indexed [x, y], true for dark, without quiet zone; each row of codewords is
        /// four modules high. False when the text is empty, too long, or not allowed in the mode.
        /// </summary>
        public bool TryEncode(string content, out bool[,] modules)
        {
            modules = null;
            if (string.IsNullOrEmpty(content))
                return false;
            var hints = new Dictionary<EncodeHintType, object>();
            hints[EncodeHintType.MARGIN] = 0;
            hints[EncodeHintType.ERROR_CORRECTION] = (PDF417ErrorCorrectionLevel)(int)ErrorCorrectLevel;
            hints[EncodeHintType.PDF417_COMPACTION] = (Compaction)(int)CodeEncodeMode;
            foreach (char c in content)
            {
                if (c > '\u00ff')
                {
                    hints[EncodeHintType.CHARACTER_SET] = "UTF-8";
                    break;
                }
            }
            try
            {
                var matrix = new ZXing.PDF417.PDF417Writer().encode(content, BarcodeFormat.PDF_417, 0, 0, hints);
                modules = new bool[matrix.Width, matrix.Height];
                for (int y = 0; y < matrix.Height; y++)
                    for (int x = 0; x < matrix.Width; x++)
                        modules[x, y] = matrix[x, y];
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
