/*
 * Stand-in for the QR code library Gma.QrCodeNet.Encoding, which no registry here serves: the
 * enums the program's pages use and one encode call that returns the module matrix of a text,
 * with the encoding itself handed to ZXing.Net. The quiet zone is the renderer's business, as in
 * the library: the matrix holds the symbol only.
 */
using System;
using System.Collections.Generic;
using ZXing;

namespace Gma.QrCodeNet.Encoding
{
    public enum ErrorCorrectionLevel { L, M, Q, H }

    public class QrEncoder
    {
        public QrEncoder(ErrorCorrectionLevel errorCorrectionLevel)
        {
            ErrorCorrectionLevel = errorCorrectionLevel;
        }

        public ErrorCorrectionLevel ErrorCorrectionLevel { get; set; }

        /// <summary>
        /// False when the text is empty or too long for a QR code at this level. Text outside
        /// ISO-8859-1 is encoded as UTF-8.
        /// </summary>
        public bool TryEncode(string content, out QrCode qrCode)
        {
            qrCode = null;
            if (string.IsNullOrEmpty(content))
                return false;
            var level = new[] { ZXing.QrCode.Internal.ErrorCorrectionLevel.L, ZXing.QrCode.Internal.ErrorCorrectionLevel.M,
                ZXing.QrCode.Internal.ErrorCorrectionLevel.Q, ZXing.QrCode.Internal.ErrorCorrectionLevel.H }[(int)ErrorCorrectionLevel];
            var hints = new Dictionary<EncodeHintType, object>();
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
                qrCode = new QrCode(new BitMatrix(ZXing.QrCode.Internal.Encoder.encode(content, level, hints).Matrix));
                return true;
            }
            catch (WriterException)
            {
                return false;
            }
        }
    }

    public class QrCode
    {
        internal QrCode(BitMatrix matrix)
        {
            Matrix = matrix;
        }

        public BitMatrix Matrix { get; private set; }
    }

    /// <summary>
    /// Square module matrix; true is a dark module, indexed [x, y] from the top left.
    /// </summary>
    public class BitMatrix
    {
        private readonly ZXing.QrCode.Internal.ByteMatrix matrix;

        internal BitMatrix(ZXing.QrCode.Internal.ByteMatrix matrix)
        {
            this.matrix = matrix;
        }

        public int Width { get { return matrix.Width; } }

        public bool this[int x, int y] { get { return matrix[x, y] == 1; } }
    }
}

namespace Gma.QrCodeNet.Encoding.Windows.Render
{
    /// <summary>
    /// Width of the light border around the symbol, in modules.
    /// </summary>
    public enum QuietZoneModules { Zero = 0, Two = 2, Four = 4 }
}
