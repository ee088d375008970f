/*
 * Wraps a native library that encodes text into bar and space width strings for Code39, Code128,
 * ITF25 and Codabar, and adds a rule-based automatic choice among them. Each Generate method
 * passes fixed-capacity StringBuilder buffers to its P/Invoke entry point. A negative return code
 * or any thrown exception counts as failure and is reported as false with empty outputs.
 * GenerateAuto tries the generators in a fixed order using the public static settings, which every
 * caller in the process shares.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;

namespace Milelix.Barcode1D.Encoding
{
    public static class BCGEN1D
    {
        public const int MaxBarcodeLen = 55;

        /// <summary>
        /// The library is loaded by this file name on the first call; if it cannot be loaded, the
        /// P/Invoke call throws and the Generate methods catch that and return false.
        /// </summary>
        private const string BCGEN1D_NAME = "Milelix.Barcode1D.Encoding.bcgen1d.dll";

        #region DllImports
        /// <summary>
        /// Strings go to native code as ANSI byte strings, and bool parameters use the default
        /// 4-byte Win32 BOOL marshaling. Enum options are narrowed to one byte, so their numeric
        /// values must match what the native side expects.
        /// </summary>
        [DllImport(BCGEN1D_NAME, CharSet = CharSet.Ansi)]
        private static extern int DZ1DGenerateCode39([MarshalAs(UnmanagedType.LPStr)] string csText,
            bool invalidToDefault, bool showStartStopChar, byte verifyCharType,
            StringBuilder encodingResult, StringBuilder shownText);

        /// <summary>
        /// Takes no readable-text buffer; GenerateCode128 reports the input text as the readable
        /// text.
        /// </summary>
        [DllImport(BCGEN1D_NAME, CharSet = CharSet.Ansi)]
        private static extern int DZ1DGenerateCode128([MarshalAs(UnmanagedType.LPStr)] string csText,
            bool invalidToDefault, byte codeSet,
            StringBuilder encodingResult);

        [DllImport(BCGEN1D_NAME, CharSet = CharSet.Ansi)]
        private static extern int DZ1DGenerateITF25([MarshalAs(UnmanagedType.LPStr)] string csText,
            bool invalidToDefault, byte verifyCharType,
            StringBuilder encodingResult, StringBuilder shownText);

        [DllImport(BCGEN1D_NAME, CharSet = CharSet.Ansi)]
        private static extern int DZ1DGenerateCodabar([MarshalAs(UnmanagedType.LPStr)] string csText,
            bool invalidToDefault, bool showStartStopChar, byte verifyCharType, 
            byte leadingChar, byte tailingChar,
            StringBuilder encodingResult, StringBuilder shownText);
        #endregion DllImports

        #region Config Values
        /// <summary>
        /// Read only by GenerateAuto. Because these are public static fields, a change applies to
        /// every Auto-mode caller, including every control whose CodeEncodeType is Auto.
        /// </summary>
        public static bool Code39_ShowStartStopChar = false;
        public static VerifyCharType Code39_VerifyCharType = VerifyCharType.None;
        public static Code128CodeSet Code128_CodeSet = Code128CodeSet.Auto;
        public static VerifyCharType ITF25_VerifyCharType = VerifyCharType.None;
        public static bool Codabar_ShowStartStopChar = false;
        public static VerifyCharType Codabar_VerifyCharType = VerifyCharType.None;
        public static CodabarLeadingChar Codabar_LeadingChar = CodabarLeadingChar.Auto;
        public static CodabarLeadingChar Codabar_TailingChar = CodabarLeadingChar.Auto;
        #endregion Config Values

        #region Main methods
        /// <summary>
        /// Returns the first generator that succeeds: ITF25, then Codabar, then Code39 (all three
        /// with unsupported characters rejected), and last Code128 with unsupported characters
        /// replaced.
        /// </summary>
        public static CodeEncodingType GenerateAuto(string csText, out string encodingResult, out string shownText)
        {
            // ITF25 is tried only when the text length, plus one if a check character is added, is
            // even. For example, '12345' is skipped with no check character but tried with one.
            if ((csText.Length + (ITF25_VerifyCharType == VerifyCharType.None ? 0 : 1)) % 2 == 0 &&
                GenerateITF25(csText, false, ITF25_VerifyCharType, out encodingResult, out shownText))
            {
                return CodeEncodingType.ITF25;
            }
            else if (IsLikeCodabar(csText) &&
                GenerateCodabar(csText, false, Codabar_ShowStartStopChar, Codabar_VerifyCharType, Codabar_LeadingChar, Codabar_TailingChar,
                out encodingResult, out shownText))
            {
                return CodeEncodingType.Codabar;
            }
            else if (GenerateCode39(csText, false,
                Code39_ShowStartStopChar, Code39_VerifyCharType,
                out encodingResult, out shownText))
            {
                return CodeEncodingType.Code39;
            }
            else if (GenerateCode128(csText, true,
                Code128_CodeSet,
                out encodingResult, out shownText))
            {
                return CodeEncodingType.Code128;
            }
            // Every generator failed: outputs are empty and Invalid is returned, and the control
            // then keeps its previous result.
            encodingResult = "";
            shownText = "";
            return CodeEncodingType.Invalid;
        }

        /// <summary>
        /// True only for text of at least three characters whose first and last characters are A-D
        /// in either case; for example, 'a123B' passes and 'AB' is too short.
        /// </summary>
        private static bool IsLikeCodabar(string csText)
        {
            if (string.IsNullOrEmpty(csText)) return false;
            if (csText.Length <= 2) return false;
            var c = char.ToUpper(csText[0]);
            if (c < 'A' || c > 'D') return false;
            c = char.ToUpper(csText[csText.Length - 1]);
            if (c < 'A' || c > 'D') return false;

            return true;
        }
        #endregion Main methods

        #region Generation methods
        /// <summary>
        /// On a non-negative return code, returns true with both native outputs; otherwise, or on
        /// any exception, returns false with empty strings.
        /// </summary>
        public static bool GenerateCode39(string csText,
            bool invalidToDefault, bool showStartStopChar, VerifyCharType verifyCharType,
            out string encodingResult, out string shownText)
        {
            try
            {
                // The native call fills these fixed-capacity buffers, so their capacities limit
                // how long the encoding and readable text it returns can be.
                var enc = new StringBuilder(890);
                var text = new StringBuilder(64 + 1);
                var retCode = BCGEN1D.DZ1DGenerateCode39(csText,
                    invalidToDefault, showStartStopChar, (byte)verifyCharType,
                    enc, text);
                if (retCode >= 0)
                {
                    encodingResult = enc.ToString();
                    shownText = text.ToString();
                    return true;
                }
            }
            catch (System.Exception exc)
            {
                // Load and entry-point failures of the native library arrive here as exceptions;
                // they are only traced, and the caller sees a plain false.
                Trace.WriteLine("### [" + exc.Source + "] Exception: " + exc.Message);
                Trace.WriteLine("### " + exc.StackTrace);
            }
            encodingResult = "";
            shownText = "";
            return false;
        }

        public static bool GenerateCode128(string csText,
            bool invalidToDefault, Code128CodeSet codeSet,
            out string encodingResult, out string shownText)
        {
            try
            {
                // Same encoding buffer as the other generators, but there is no readable-text
                // buffer to fill.
                var enc = new StringBuilder(890);
                var retCode = BCGEN1D.DZ1DGenerateCode128(csText,
                    invalidToDefault, (byte)codeSet,
                    enc);
                if (retCode >= 0)
                {
                    encodingResult = enc.ToString();
                    // No readable text comes back from native code, so the input is shown as
                    // given, whatever the native side did with unsupported characters.
                    shownText = csText;
                    return true;
                }
            }
            catch (System.Exception exc)
            {
                Trace.WriteLine("### [" + exc.Source + "] Exception: " + exc.Message);
                Trace.WriteLine("### " + exc.StackTrace);
            }
            encodingResult = "";
            shownText = "";
            return false;
        }

        /// <summary>
        /// Same buffers and failure handling as GenerateCode39, with the check-character type
        /// passed as a byte.
        /// </summary>
        public static bool GenerateITF25(string csText,
            bool invalidToDefault, VerifyCharType verifyCharType,
            out string encodingResult, out string shownText)
        {
            try
            {
                var enc = new StringBuilder(890);
                var text = new StringBuilder(64 + 1);
                var retCode = BCGEN1D.DZ1DGenerateITF25(csText,
                    invalidToDefault, (byte)verifyCharType,
                    enc, text);
                if (retCode >= 0)
                {
                    encodingResult = enc.ToString();
                    shownText = text.ToString();
                    return true;
                }
            }
            catch (System.Exception exc)
            {
                Trace.WriteLine("### [" + exc.Source + "] Exception: " + exc.Message);
                Trace.WriteLine("### " + exc.StackTrace);
            }
            encodingResult = "";
            shownText = "";
            return false;
        }

        /// <summary>
        /// The leading and tailing choices are both passed as CodabarLeadingChar values narrowed to
        /// bytes, alongside the same buffers and failure handling as the other generators.
        /// </summary>
        public static bool GenerateCodabar(string csText,
            bool invalidToDefault, bool showStartStopChar, VerifyCharType verifyCharType,
            CodabarLeadingChar leadingChar, CodabarLeadingChar tailingChar,
            out string encodingResult, out string shownText)
        {
            try
            {
                var enc = new StringBuilder(890);
                var text = new StringBuilder(64 + 1);
                var retCode = BCGEN1D.DZ1DGenerateCodabar(csText,
                    invalidToDefault, showStartStopChar, (byte)verifyCharType, (byte)leadingChar, (byte)tailingChar,
                    enc, text);
                if (retCode >= 0)
                {
                    encodingResult = enc.ToString();
                    shownText = text.ToString();
                    return true;
                }
            }
            catch (System.Exception exc)
            {
                // As in the other generators, the exception is only traced and the method falls
                // through to the empty outputs and false.
                Trace.WriteLine("### [" + exc.Source + "] Exception: " + exc.Message);
                Trace.WriteLine("### " + exc.StackTrace);
            }
            encodingResult = "";
            shownText = "";
            return false;
        }
        #endregion Generation methods
    }
}
