/*
 * Checks how Blob stores cells, how a Blob moves to and from a BinaryFile image, and how
 * UnitDictionary adjusts decimal places when the unit changes.
 */
using EldaRix.Data;
using Xunit;

namespace EldaRix.Tests.Core
{
    public class BinaryFileTests
    {
        [Fact]
        public void ABlobSentToAnImageLoadsBackWithTheSameCells()
        {
            BinaryFile image = new BinaryFile(0x40);
            Blob sent = new Blob();
            Assert.True(sent.Create(2, 2, false));
            bool altered;
            sent.SetCellData(0, 0x1234, out altered);
            sent.SetCellData(1, 0xBEEF, out altered);
            // SendBlob writes the cells at 0x20 in the image. LoadBlob then fills a fresh Blob of
            // the same shape from that same place, so both cell values must come back unchanged.
            Assert.True(image.SendBlob(sent, 0x20));

            Blob loaded = new Blob();
            Assert.True(loaded.Create(2, 2, false));
            Assert.True(image.LoadBlob(loaded, 0x20));

            Assert.Equal(0x1234, loaded.GetCellData(0));
            Assert.Equal(0xBEEF, loaded.GetCellData(1));
        }

        [Fact]
        public void AnUnsignedEightByteCellKeepsTheValueWritten()
        {
            Blob blob = new Blob();
            Assert.True(blob.Create(8, 1, false));
            bool altered;
            Assert.True(blob.SetCellData(0, 0x1234, out altered));
            Assert.Equal(0x1234, blob.GetCellData(0));
            // WithinDecimalBounds must also accept the value that was just written to the
            // eight-byte unsigned cell.
            Assert.True(blob.WithinDecimalBounds(0x1234));
        }

        [Fact]
        public void ReverseAsciiTextPastTheTableEndIsRefused()
        {
            Blob blob = new Blob();
            Assert.True(blob.Create(1, 2, false));
            bool altered;
            // "ABC" has three characters, more than this table created with Create(1, 2, false)
            // can hold, so SetValue refuses it and returns false.
            Assert.False(blob.SetValue(0, "ABC", DataStringFormat.ReverseAscii, out altered));
        }

        [Fact]
        public void AFloatCellReportsAChangeAndAcceptsItsOwnValue()
        {
            Blob blob = new Blob();
            Assert.True(blob.CreateFloatingPoint(1, 1, 1, false));
            bool altered;
            Assert.True(blob.SetValue(0, 1.5, out altered));
            // The altered flag tells whether the stored value changed. The first write of 1.5
            // differs from what the new cell held; the second write finds 1.5 already there.
            Assert.True(altered);
            Assert.True(blob.SetValue(0, 1.5, out altered));
            Assert.False(altered);
        }

        [Fact]
        public void DecimalPlacesFollowAUnitChangeEitherWay()
        {
            // Millimetre to metre with 2 places gives 2 + 3 = 5. Metre to millimetre with 4 places
            // gives 4 - 3 = 1, and with 1 place the result stops at 0 instead of going to -2.
            Assert.Equal(5, UnitDictionary.AdjustDecimalPlaces(UnitDictionary.StandardUnits.Millimetre, UnitDictionary.StandardUnits.Metre, 2));
            Assert.Equal(1, UnitDictionary.AdjustDecimalPlaces(UnitDictionary.StandardUnits.Metre, UnitDictionary.StandardUnits.Millimetre, 4));
            Assert.Equal(0, UnitDictionary.AdjustDecimalPlaces(UnitDictionary.StandardUnits.Metre, UnitDictionary.StandardUnits.Millimetre, 1));
        }
    }
}
