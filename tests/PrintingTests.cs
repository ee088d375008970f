/*
 * Checks that millimetre lengths written by MyLengthHelper.ToString read back unchanged through
 * FromString. It also checks that ToStringZTE writes an empty string for a near-zero gap, which
 * FromString reads back as zero.
 */
using System.Globalization;
using System.Threading;
using Xunit;

namespace MELVEBEX.Tests
{
    // The label dialog's boxes: filled with MyLengthHelper.ToString/ToStringZTE, read back by
    // TextBoxExtension.GetLength (MyLengthHelper.FromString).
    public class PrintingTests
    {
        /// <summary>
        /// The invariant culture makes the expected strings such as "25.4" use a dot as the decimal
        /// separator, whatever the machine's settings are.
        /// </summary>
        public PrintingTests() { Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture; }

        [Theory]
        [InlineData(25.4, "25.4")]
        [InlineData(100.05, "100.05")]
        [InlineData(60, "60")]
        [InlineData(-1.5, "-1.5")]
        public void APapersLengthShownInTheDialogReadsBackUnchanged(double mm, string shown)
        {
            Assert.Equal(shown, MyLengthHelper.ToString(mm));
            Assert.Equal(mm, MyLengthHelper.FromString(MyLengthHelper.ToString(mm)));
        }

        [Fact]
        public void ANoGapShowsEmptyAndReadsBackAsZero()
        {
            Assert.Equal(string.Empty, MyLengthHelper.ToStringZTE(0.00001));
            Assert.Equal(0.0, MyLengthHelper.FromString(MyLengthHelper.ToStringZTE(0)));
        }
    }
}
