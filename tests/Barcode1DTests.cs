/*
 * Checks the 1D generators of BCGEN1D against patterns built by hand. Each call returns a success
 * flag, the bar and space widths as a digit string (1 narrow, 2 wide, wider digits for Code128)
 * and the readable text. Expected strings are put together from per-character width constants, so
 * a failure points at the symbol that differs. Further tests cover which symbology automatic
 * selection settles on, and how characters a symbology can't hold are refused or replaced.
 */
using Milelix.Barcode1D.Encoding;
using Xunit;

namespace MELVEBEX.Tests
{
    public class Barcode1DTests
    {
        // Standard Code39 patterns (1 narrow, 2 wide), joined by a narrow gap.
        const string C39Star = "121121211", C39A = "211112112", C39One = "211211112", C39B = "112112112";
        /// <summary>
        /// Each Code39 character is followed by a narrow space, so joining with "1" gives, for
        /// start, A and stop, 121121211 1 211112112 1 121121211.
        /// </summary>
        static string C39(params string[] chars) { return string.Join("1", chars); }

        // Standard Code128 patterns: Start A/B/C, Stop.
        const string StartA = "211412", StartB = "211214", StartC = "211232", Stop = "2331112";

        [Fact]
        public void Code39MatchesStandardPatternsWithStartStopAndCheckChar()
        {
            // With both flags off the readable text is the data alone. The second flag, set in the
            // next call, adds the asterisks to the text; the first, as the invalid-character test
            // shows, swaps a character Code39 can't hold for 0.
            Assert.True(BCGEN1D.GenerateCode39("A", false, false, VerifyCharType.None, out var enc, out var text));
            Assert.Equal(C39(C39Star, C39A, C39Star), enc);
            Assert.Equal("A", text);

            Assert.True(BCGEN1D.GenerateCode39("A", false, true, VerifyCharType.None, out enc, out text));
            Assert.Equal("*A*", text);

            // Mod 43 of "1A" is 1 + 10 = 11, which is 'B'.
            Assert.True(BCGEN1D.GenerateCode39("1A", false, false, VerifyCharType.Mod43, out enc, out text));
            // The check character B sits between the data and the stop star, and it is also
            // appended to the readable text.
            Assert.Equal(C39(C39Star, C39One, C39A, C39B, C39Star), enc);
            Assert.Equal("1AB", text);
        }

        [Fact]
        public void Code128EncodesInEachCodeSet()
        {
            // 'A' is 33 in set A, 'a' is 65 in set B, "12" is 12 in set C; check = (start + value) % 103.
            Assert.True(BCGEN1D.GenerateCode128("A", false, Code128CodeSet.A, out var enc, out var text));
            // Start A is 103, so the check is (103 + 33) % 103 = 33, and the check symbol repeats
            // the data pattern 111323.
            Assert.Equal(StartA + "111323" + "111323" + Stop, enc);
            Assert.Equal("A", text);
            Assert.True(BCGEN1D.GenerateCode128("a", false, Code128CodeSet.B, out enc, out text));
            // Start B is 104: (104 + 65) % 103 = 66, whose pattern is 121421.
            Assert.Equal(StartB + "121124" + "121421" + Stop, enc);
            Assert.True(BCGEN1D.GenerateCode128("12", false, Code128CodeSet.C, out enc, out text));
            // Start C is 105: (105 + 12) % 103 = 14, whose pattern is 122231.
            Assert.Equal(StartC + "112232" + "122231" + Stop, enc);
            Assert.True(BCGEN1D.GenerateCode128("12", false, Code128CodeSet.Auto, out enc, out text));
            // For "12", Auto gives exactly the symbol of the forced set C.
            Assert.Equal(StartC + "112232" + "122231" + Stop, enc);
        }

        [Fact]
        public void Code128ForcedSetsRefuseWhatTheyCannotHold()
        {
            // A lower-case letter is outside set A, so forcing that set fails and leaves the
            // pattern empty.
            Assert.False(BCGEN1D.GenerateCode128("a", false, Code128CodeSet.A, out var enc, out var text));
            Assert.Equal("", enc);
            // Set C holds digit pairs only, so an odd count of digits fails even with replacement
            // on.
            Assert.False(BCGEN1D.GenerateCode128("123", true, Code128CodeSet.C, out enc, out text));
            Assert.True(BCGEN1D.GenerateCode128("1x", true, Code128CodeSet.C, out enc, out text));
            // With replacement on, "1x" is encoded as the pair 10 (221312). Its check, (105 + 10)
            // % 103 = 12, reuses the 112232 pattern of the earlier test.
            Assert.Equal(StartC + "221312" + "112232" + Stop, enc);
        }

        [Fact]
        public void ITF25EncodesDigitPairsWithCheckDigit()
        {
            // ITF start 1111, stop 211; pairs interleave the bars of the first digit with the spaces of the second.
            Assert.True(BCGEN1D.GenerateITF25("1234", false, VerifyCharType.None, out var enc, out var text));
            // Pair 12 takes the bars of 1 (2,1,1,1,2) and the spaces of 2 (1,2,1,1,2);
            // interleaving them gives 2112111122.
            Assert.Equal("1111" + "2112111122" + "2121121112" + "211", enc);
            Assert.Equal("1234", text);

            // Mod 10 of "123" (weights 3,1 from the right) is 6.
            Assert.True(BCGEN1D.GenerateITF25("123", false, VerifyCharType.Mod10, out enc, out text));
            // 3·3 + 2·1 + 1·3 = 14, so the check digit is 10 - 4 = 6. The digits then pair as 12
            // and 36, and pair 36 interleaves the bars 22111 with the spaces 12211.
            Assert.Equal("1111" + "2112111122" + "2122121111" + "211", enc);
            Assert.Equal("1236", text);
        }

        [Fact]
        public void CodabarUsesChosenStartAndStopChars()
        {
            const string C = "1112122", D = "1112221", A = "1122121", B = "1212112";
            const string One = "1111221", Two = "1112112", Three = "2211111";
            Assert.True(BCGEN1D.GenerateCodabar("A123B", false, true, VerifyCharType.None,
                CodabarLeadingChar.C, CodabarLeadingChar.D, out var enc, out var text));
            // The chosen C and D replace the A and B written in the data, both in the pattern and,
            // since the third argument is true, in the readable text.
            Assert.Equal(string.Join("1", C, One, Two, Three, D), enc);
            Assert.Equal("C123D", text);

            Assert.True(BCGEN1D.GenerateCodabar("a123B", false, false, VerifyCharType.None,
                CodabarLeadingChar.Auto, CodabarLeadingChar.Auto, out enc, out text));
            Assert.Equal(string.Join("1", A, One, Two, Three, B), enc);
            // With Auto the data's own start and stop are kept, and a lower-case a counts as A.
            // With the third argument false, the text drops the start and stop.
            Assert.Equal("123", text);
        }

        [Fact]
        public void GenerateAutoPicksTheFirstSymbologyThatFits()
        {
            // Text of digits only goes to ITF25, text framed by A-D to Codabar, upper case to
            // Code39, and lower case, which none of those hold, to Code128.
            Assert.Equal(CodeEncodingType.ITF25, BCGEN1D.GenerateAuto("1234567890", out var enc, out var text));
            Assert.Equal(CodeEncodingType.Codabar, BCGEN1D.GenerateAuto("A123B", out enc, out text));
            Assert.Equal(CodeEncodingType.Code39, BCGEN1D.GenerateAuto("ABC", out enc, out text));
            Assert.Equal(CodeEncodingType.Code128, BCGEN1D.GenerateAuto("abc", out enc, out text));
            Assert.Equal("abc", text);

            // Empty input matches no symbology and leaves both outputs empty rather than null.
            Assert.Equal(CodeEncodingType.Invalid, BCGEN1D.GenerateAuto("", out enc, out text));
            Assert.Equal("", enc);
            Assert.Equal("", text);
        }

        [Fact]
        public void InvalidCharIsRefusedOrReplacedByZero()
        {
            // With replacement off, one bad character fails the whole call and empties both
            // outputs.
            Assert.False(BCGEN1D.GenerateCode39("a", false, false, VerifyCharType.None, out var enc, out var text));
            Assert.Equal("", enc);
            Assert.Equal("", text);

            Assert.True(BCGEN1D.GenerateCode39("a", true, false, VerifyCharType.None, out enc, out text));
            // The expected pattern comes from encoding "0" itself, so this check doesn't depend on
            // a hand-written width table for 0.
            BCGEN1D.GenerateCode39("0", false, false, VerifyCharType.None, out var zero, out _);
            Assert.Equal(zero, enc);
            Assert.Equal("0", text);

            // A-D inside Codabar data are start/stop characters only.
            Assert.False(BCGEN1D.GenerateCodabar("A1B2B", false, true, VerifyCharType.None,
                CodabarLeadingChar.Auto, CodabarLeadingChar.Auto, out enc, out text));
            // With replacement off, ITF25 likewise fails on any non-digit.
            Assert.False(BCGEN1D.GenerateITF25("12x4", false, VerifyCharType.None, out enc, out text));
        }
    }
}
